/*
 * Declares the contracts for a store that keeps data and files on disk per string ID under a
 * storage directory. Data goes in through Set as one type and comes back from the getters as
 * another. Files are attached per ID by copy or not, into a relative directory. The two delegates
 * describe a conversion from input data to a string and from a string back to output data.
 */
using UnityEngine;
using System;
using System.IO;

namespace Brilarex.Data {
	public delegate string GenerateCacheStringDelegate<TInputData>(TInputData data);
	/// <summary>
	/// Input and output are separate type parameters, so what Set accepts need not match what
	/// GetData returns. Data and files are handled apart per ID, as the paired Has, Drop and
	/// file-size members show.
	/// </summary>
	public interface IFileSystemDataBridge<TInputData, TOutputData> {
		string StorageDir { get; }

		TOutputData[] GetCachedData ();
		TOutputData[] GetCachedData (Predicate<TOutputData> match);
		string[] GetCachedIDs ();
		bool HasID (string id);
		bool HasData (string id);
		bool HasFiles (string id);
		TOutputData GetData (string id);
		string GetDataDirectory (string id);
		IDataMap<TOutputData> GetDataMap (string id);
		string[] GetDataFiles (string id);

		void DropAll ();
		void DropID (string id);
		void DropData (string id);
		void DropFiles (string id);
		int DropAllIDs (Predicate<string> match);
		string[] FindAllIDs (Predicate<string> match);

		void Set (string id, TInputData data);
		bool SetFiles (string id, string intoRelDir, bool copy, params string[] filePaths);
		bool SetFilesFromDirectory (string id, string intoRelDir, bool copy, string directory);
		bool InsertFiles (string id, string intoRelDir, bool copy, params string[] filePaths);

		long GetFileSize (string id);
		long GetFileSize (string id, bool filesOnly);

		DateTime? GetCacheTimeUTC (string id);
		void SetCacheTime (string id, DateTime toTime);
	}

	public interface IDataMap<T> {
		T Data { get; }
		DirectoryInfo RootDirectory { get; }
	}

	/// <summary>
	/// This is the inverse shape of GenerateCacheStringDelegate: it takes a string and yields
	/// output data.
	/// </summary>
	public delegate TOutputData LoadObjectFromCacheStringDelegate<TOutputData> (string fromCacheString);
}
