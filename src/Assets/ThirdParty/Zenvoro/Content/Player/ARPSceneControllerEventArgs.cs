/*
 * Event data for a scene controller's loading and unloading, with one class each for a content
 * load, a content unload and the whole unload. Each carries a progress value and an error string.
 * The content classes also carry the content's name and content, and the load class adds its
 * config. Values are set only in the constructors; the last class has protected setters, so
 * subclasses can change them.
 */
using System;

namespace Zenvoro.Content
{
	public class ARPSceneControllerContentLoadEventArgs : EventArgs
	{
		public ARPSceneControllerContentLoadEventArgs(string Name, ISceneContent Content, IContentConfig Config, float Progress, string Error)
		{
			this.Name = Name;
			this.Content = Content;
			this.Config = Config;
			this.Progress = Progress;
			this.Error = Error;
		}

		public string Name { get; private set; }
		public ISceneContent Content { get; private set; }
		public IContentConfig Config { get; private set; }
		public float Progress { get; private set; }
		public string Error { get; private set; }
	}

	public class ARPSceneControllerContentUnloadEventArgs : EventArgs
	{
		public ARPSceneControllerContentUnloadEventArgs(string Name, ISceneContent Content, float Progress, string Error)
		{
			this.Name = Name;
			this.Content = Content;
			this.Progress = Progress;
			this.Error = Error;
		}

		public string Name { get; private set; }
		public ISceneContent Content { get; private set; }
		public float Progress { get; private set; }
		public string Error { get; private set; }
	}

	public class ARPSceneControllerUnloadEventArgs : EventArgs
	{
		public ARPSceneControllerUnloadEventArgs(float Progress, string Error)
		{
			this.Progress = Progress;
			this.Error = Error;
		}

		public float Progress { get; protected set; }
		public string Error { get; protected set; }
	}
}
