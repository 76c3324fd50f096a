/*
 * A named manifest that returns content configs, either all of them or those of one ContentType,
 * plus its view configs.
 */
namespace Zenvoro.Content
{
	public interface IContentManifest
	{
		#region === Get/Set Fields ===

		string ContentName
		{
			get;
		}
		#endregion

		#region === Methods ===

		IContentConfig[] GetAllContentConfigs();
		IContentConfig[] GetAllContentConfigs(ContentType ofType);

		IViewConfig[] GetAllViewConfigs();
		#endregion
	}
}
