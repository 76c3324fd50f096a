/*
 * Describes one manifest item, located either by a path relative to a base directory or by an
 * explicit url; setting one clears the other. Url falls back to a file url built from the full
 * path. The copy constructor lets typed subclasses take over every common field and fix their own
 * content type.
 */
using System;
using System.Linq;

namespace Zenvoro.Content
{
	/* One item of a manifest: a file below the content's base directory, or an explicit url */
	public class ContentConfig : IContentConfig, IContentConfigModifier
	{
		#region Content

		private string name;
		private int contentLevel;
		private string relativeFilePath;
		private string baseDirectory;
		private string url;
		private ContentType type;
		private ContentPlatform platform;
		private IContentConfigLoadInstructions instructions;
		/// <summary>
		/// Starts empty, and SetChildConfigs turns null into an empty array, so ChildConfigs does
		/// not return null.
		/// </summary>
		private IContentConfig[] childConfigs = new IContentConfig[0];

		#endregion

		#region Constructors

		public ContentConfig()
		{
		} // End of ContentConfig.ContentConfig

		public ContentConfig(string name, string relativeFilePath)
		{
			this.name = name;
			this.relativeFilePath = relativeFilePath;
		} // End of ContentConfig.ContentConfig

		/// <summary>
		/// Copies references: the copy shares the source's child array and instructions object, and
		/// only the type is replaced.
		/// </summary>
		public ContentConfig(ContentConfig from, ContentType type)
		{
			name = from.name;
			contentLevel = from.contentLevel;
			relativeFilePath = from.relativeFilePath;
			baseDirectory = from.baseDirectory;
			url = from.url;
			platform = from.platform;
			instructions = from.instructions;
			childConfigs = from.childConfigs;
			this.type = type;
		} // End of ContentConfig.ContentConfig

		#endregion

		#region IContentConfig

		public string Name { get { return name; } }
		public int ContentLevel { get { return contentLevel; } }
		public string RelativeFilePath { get { return relativeFilePath; } }
		public string FullFilePath { get { return FullPathFor(relativeFilePath); } }
		/// <summary>
		/// An explicit url wins; otherwise it is derived from the path, and it is null when there
		/// is no path.
		/// </summary>
		public string Url { get { return url ?? UrlFor(relativeFilePath); } }
		public bool IsExplicitlyUrl { get { return url != null; } }
		public ContentType Type { get { return type; } }
		public ContentPlatform Platform { get { return platform; } }
		public IContentConfigLoadInstructions Instructions { get { return instructions; } }
		public IContentConfig[] ChildConfigs { get { return childConfigs; } }

		#endregion

		#region IContentConfigModifier

		public void SetName(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Clears the relative path, so FullFilePath becomes null.
		/// </summary>
		public void SetUrl(string url)
		{
			this.url = url;
			relativeFilePath = null;
		}

		public void SetContentLevel(int contentLevel)
		{
			this.contentLevel = contentLevel;
		}

		public void SetPlatform(ContentPlatform platform)
		{
			this.platform = platform;
		}

		public void SetBaseDirectory(string dir)
		{
			baseDirectory = dir;
		}

		/// <summary>
		/// Clears the explicit url, so Url is derived from the path again.
		/// </summary>
		public void SetRelativeFilePath(string path)
		{
			relativeFilePath = path;
			url = null;
		}

		public void SetPath(string relativePath, string baseDir)
		{
			SetRelativeFilePath(relativePath);
			SetBaseDirectory(baseDir);
		}

		public void SetInstructions(IContentConfigLoadInstructions toVal)
		{
			instructions = toVal;
		}

		public void SetChildConfigs(params IContentConfig[] childConfigs)
		{
			this.childConfigs = childConfigs ?? new IContentConfig[0];
		}

		#endregion

		#region Paths

		protected string FullPathFor(string relativePath)
		{
			if (string.IsNullOrEmpty(relativePath)) return null;
			// With no base directory, the relative path is used unchanged.
			if (string.IsNullOrEmpty(baseDirectory)) return relativePath;
			return baseDirectory.TrimEnd('/') + "/" + relativePath;
		} // End of ContentConfig.FullPathFor

		protected string UrlFor(string relativePath)
		{
			var fullPath = FullPathFor(relativePath);
			if (fullPath == null) return null;
			return "file://" + string.Join("/", fullPath.Split('/').Select(Uri.EscapeDataString));
		} // End of ContentConfig.UrlFor

		#endregion

		public override string ToString()
		{
			// Url is shown here as the resolved value, so it may be a derived file url.
			return string.Format("{0} ({1}: {2})", name, type, Url);
		}
	} // End of ContentConfig
} // End of namespace Zenvoro.Content
