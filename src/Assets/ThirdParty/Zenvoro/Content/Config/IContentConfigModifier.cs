/*
 * Holds setters for values that IContentConfig exposes read-only: name, URL, level, platform,
 * relative path, load instructions and child configs. SetBaseDirectory has no getter of the same
 * name.
 */
namespace Zenvoro.Content
{
	/// <summary>
	/// Content config modifier.
	/// </summary>
	public interface IContentConfigModifier
	{
		#region === Methods ===

		void SetName(string name);
		void SetUrl(string url);
		void SetContentLevel(int contentLevel);
		void SetPlatform(ContentPlatform platform);
		void SetBaseDirectory(string dir);
		void SetRelativeFilePath(string path);
		void SetInstructions(IContentConfigLoadInstructions toVal);
		void SetChildConfigs(params IContentConfig[] childConfigs);
		#endregion
	}
}
