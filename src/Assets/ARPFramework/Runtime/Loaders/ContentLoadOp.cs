using System.Collections;
using eldalio.Operations;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Base of the per-type load ops: steps Load, which sets the loaded content.
	/// </summary>
	public abstract class ContentLoadOp : SimpleOperation<IContentLoadOp>, IContentLoadOp
	{
		protected ContentLoadOp(IContentConfig config)
		{
			this.Config = config;
			this.curOp = this.Load();
		}

		public ContentType LoaderType
		{
			get { return this.Config.Type; }
		}

		public IContentConfig Config { get; private set; }

		public ISceneContent LoadedContent { get; protected set; }

		protected abstract IEnumerator Load();
	}
}
