namespace Zenvoro.Content
{
	/// <summary>
	/// Content config_ video.
	/// </summary>
	public interface IContentConfig_Video : IContentConfig
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// This interface has no comment for this flag.
		/// </summary>
		bool ThreeDVideo
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance should loop.
		/// </summary>
		/// <value><c>true</c> if this instance loop; otherwise, <c>false</c>.</value>
		bool Loop
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance applies the key frame tex.
		/// </summary>
		/// <value><c>true</c> if this instance apply key frame tex; otherwise, <c>false</c>.</value>
		bool ApplyKeyFrameTex
		{
			get;
		}

		/// <summary>
		/// Gets the key frame tex url.
		/// </summary>
		/// <value>The key frame tex URL.</value>
		string KeyFrameTexUrl
		{
			// KeyFrameTexUrl and FullKeyFrameTexPath are two distinct values.
			get;
		}

		/// <summary>
		/// Gets the full key frame tex path.
		/// </summary>
		/// <value>The full key frame tex path.</value>
		string FullKeyFrameTexPath
		{
			get;
		}

		/// <summary>
		/// Gets the material configs.
		/// </summary>
		/// <value>The material configs.</value>
		IMaterialConfig[] MaterialConfigs
		{
			// MaterialConfigs and MaterialNames are separate arrays. Nothing here ties their
			// lengths or order together.
			get;
		}

		/// <summary>
		/// Gets the name of the material.
		/// </summary>
		/// <value>The name of the material.</value>
		string[] MaterialNames
		{
			get;
		}
		#endregion
	}
}
