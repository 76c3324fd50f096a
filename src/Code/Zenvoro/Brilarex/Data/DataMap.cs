/*
 * Holds a value of type T together with a root directory; the parameterless constructor leaves
 * both at their defaults, which is null for reference types.
 */
using System.IO;

namespace Brilarex.Data
{
	public class DataMap<T> : IDataMap<T>
	{
		public DataMap() : this(default(T), default(DirectoryInfo))
		{
        }

		public DataMap(T Data, DirectoryInfo RootDirectory)
		{
			this.Data = Data;
			this.RootDirectory = RootDirectory;
		}

		public T Data
		{
			get;
			set;
		}

		public DirectoryInfo RootDirectory
		{
			get;
			set;
		}
	}
}
