using System;

namespace Zenvoro.Content
{
	#region === Enums ===

	/// <summary>
	/// Comparison operator.
	/// </summary>
	public enum ComparisonOperator
	{
		/// <summary>
		/// Unknown is -1, so default(ComparisonOperator) is None, not Unknown.
		/// </summary>
		Unknown = -1,
		None = 0,
		EqualTo,
		NotEqualTo,
		LessThan,
		GreaterThan,
		LessThanOrEqualTo,
		GreaterThanOrEqualTo
	}

	/// <summary>
	/// The platform that this piece of content is associated with.
	/// </summary>
	public enum ContentPlatform
	{
		/// <summary>
		/// Zero is Unknown, so an unset field reads as Unknown.
		/// </summary>
		Unknown = 0,

		iOS,

		Android,

		OSX,

		Windows,

		WindowsPhone
	}

	/// <summary>
	/// The format type of the given content.
	/// </summary>
	public enum ContentType
	{
		/// <summary>
		/// Later members take implicit values, so inserting one shifts every value after it and
		/// changes what stored numbers mean.
		/// </summary>
		Unknown = 0,

		Obj,

		Collada,

		AssetBundle,

		Texture,

		Video,

		Audio,

		QCARDataset,

		WebPage,

		ChannelUI,
		SceneUI,

		Analytics,

		Panorama
	}

	#endregion
}
