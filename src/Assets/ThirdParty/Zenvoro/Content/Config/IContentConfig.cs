namespace Zenvoro.Content
{
	/// <summary>
	/// Content config.
	/// </summary>
	public interface IContentConfig
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		string Name
		{
			get;
		}

		/// <summary>
		/// Gets the level of the content.
		/// </summary>
		/// <value>The content level, if not specified this will be 0 = level 0.</value>
		int ContentLevel
		{
			get;
		}

		/// <summary>
		/// Gets the file path.
		/// </summary>
		/// <value>The file path.</value>
		string RelativeFilePath
		{
			get;
		}

		/// <summary>
		/// IContentConfigModifier offers SetBaseDirectory and SetRelativeFilePath, but no setter
		/// for this full path.
		/// </summary>
		string FullFilePath
		{
			get;
		}

		/// <summary>
		/// Gets the URL.
		/// </summary>
		/// <value>The URL.</value>
		string Url
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is URL, overriding the file path.
		/// </summary>
		/// <value><c>true</c> if this instance is URL; otherwise, <c>false</c>.</value>
		bool IsExplicitlyUrl
		{
			get;
		}

		/// <summary>
		/// Gets the type of the content.
		/// </summary>
		/// <value>The type.</value>
		ContentType Type
		{
			get;
		}

		/// <summary>
		/// Gets the platform.
		/// </summary>
		/// <value>The platform.</value>
		ContentPlatform Platform
		{
			get;
		}

		/// <summary>
		/// The instructions hold nullable flags, so an unspecified value is distinct from false or
		/// zero.
		/// </summary>
		IContentConfigLoadInstructions Instructions
		{
			get;
		}

		/// <summary>
		/// Children have the same type, so code that walks configs must recurse and cope with an
		/// empty array.
		/// </summary>
		IContentConfig[] ChildConfigs
		{
			get;
		}
		#endregion
	}
}
