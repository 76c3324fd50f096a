/*
 * Static file helpers: deletes that check for existence first, moving or copying sets of paths
 * into a target directory while keeping their layout relative to their common parent, listing
 * directory contents with optional attribute filtering, and summing file sizes. The public move
 * methods wrap throwing Perform...Unsafe variants and turn any exception into false.
 * FileUtilException reports a source path that does not exist.
 */
#region usings
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
#endregion

namespace Brilarex.Utils 
{
	#region FileUtils
	public class FileUtils
	{
		#region delete
		/** Returns true if the file was deleted. */
		public static bool DeleteFile(string path)
		{
			// Returns true only when the file existed and the delete succeeded. A missing path or
			// a failed delete gives false.
			if (File.Exists(path)) {
				try {
					File.Delete(path);
				} catch {
					return false;
				}
				return true; 
			}
			return false;
		}
		
		public static bool DeleteDirectory(string dir)
		{
			// Deletes recursively. Returns true only when the directory existed and was removed.
			if (Directory.Exists(dir)) {
				try {
					Directory.Delete(dir, true);
				} catch {
					return false;
				}
				return true;
			}
			return false;
		}
		#endregion
		
		#region move
		public static bool MoveDirectory(string dir, string intoDir, bool copy)
		{
			return FileUtils.PerformMoveDirectory(dir, intoDir, copy);
		}
		
		public static bool MoveFile(string file, string intoDir, bool copy)
		{
			return FileUtils.MoveFiles(new string[]{file}, intoDir, copy);
		}

		public static bool MoveFiles(string[] files, string intoDir, bool copy)
		{
			return FileUtils.PerformMoveFiles(files, intoDir, copy);
		}
		#endregion
		
		#region check
		public static bool DirectoryIsEmpty(string dir)
		{
			// Directory.GetFiles throws for a missing directory, so callers must check that it
			// exists first.
			if (Directory.GetFiles(dir).Length > 0) {
				return false;
			}
			
			if (Directory.GetDirectories(dir).Length > 0) {
				return false;
			}
			
			return true;
		}
		#endregion
		
		#region directory size
		public static long GetDirSize(string dirPath)
		{
			return PerformGetDirSize(dirPath, true);
		}
		#endregion
		
		#region shared directories
		public static string[] GetFilepathsOutOfDirectory(string dir, bool recursive)
		{
			return GetPathsOutOfDirectory(
				dir, recursive, includeFiles: true, includeDirs: false);
		}
		
		public static string[] GetDirectoriesOutOfDirectory(string dir, bool recursive)
		{
			return GetPathsOutOfDirectory(
				dir, recursive, includeFiles: false, includeDirs: true);
		}
		
		public static string[] GetPathsOutOfDirectory(
			string dir, bool recursive, bool includeFiles, bool includeDirs)
		{
			return GetPathsOutOfDirectory(
				dir, recursive, includeFiles, includeDirs, 
				null);
		}

		public static string[] GetPathsOutOfDirectory(
			string dir, bool recursive, bool includeFiles, bool includeDirs,
			FileAttributes? excludedAttrs)
		{
			// Returns an empty array for a null, empty or missing directory, or when both include
			// flags are false.
			if (string.IsNullOrEmpty(dir) 
			    || ! Directory.Exists(dir)) {
				return new string[0];
			}
			
			if (! includeFiles && ! includeDirs) {
				return new string[0];
			}

			List<string> allPaths = new List<string>();
			List<string> allDirs = null;
			if (includeFiles) {
				// The result order is this directory's files, then its subdirectories, then each
				// subdirectory's contents in turn.
				string[] filePaths = Directory.GetFiles(dir);

				if (excludedAttrs == null) {
					allPaths.AddRange(filePaths);
				} else {
					FileAttributes excludedAttrsVal = excludedAttrs.Value;
					for (int z = 0; z < filePaths.Length; z++) {
						// A path is skipped when its attributes share any bit with excludedAttrs.
						if ((File.GetAttributes(filePaths[z]) 
						    & excludedAttrsVal) == 0) {
							allPaths.Add(filePaths[z]);
						}
					}
				}
			} 
			
			// Subdirectories are listed when recursing even if they are not returned, because they
			// are needed to descend.
			if (includeDirs || recursive) {
				string[] dirPaths = Directory.GetDirectories(dir);

				if (excludedAttrs == null) {
					allDirs = new List<string>(dirPaths);
				} else {
					allDirs = new List<string>();
					FileAttributes excludedAttrsVal = excludedAttrs.Value;
					for (int z = 0; z < dirPaths.Length; z++) {
						if ((File.GetAttributes(dirPaths[z]) 
						    & excludedAttrsVal) == 0) {
							allDirs.Add(dirPaths[z]);
						}
					}
				}

				if (includeDirs && allDirs.Count > 0) {
					allPaths.AddRange(allDirs);
				}
			} 
			
			// Directories removed by the attribute filter are not descended into either.
			if (recursive && allDirs != null) {
				for (int z = 0; z < allDirs.Count; z++) {
					allPaths.AddRange(
						GetPathsOutOfDirectory(
							allDirs[z], recursive, includeFiles, includeDirs, excludedAttrs));
				}
			} 
			
			return allPaths.ToArray();
		}
		
		// no effort to simplify algorithm yet
		// it is a fairly complicated situation, also hardly ever run
		public static string GetSharedDirectory(string[] fromFilepaths)
		{
			// Finds the deepest directory common to all paths. For example, with '/' as separator,
			// "/x/a/1.png" and "/x/a/b/2.png" give "/x/a".
			if (fromFilepaths.Length > 0) {
				if (string.IsNullOrEmpty(fromFilepaths[0])) {
					return string.Empty;
				}
				
				string shared = Path.GetDirectoryName(fromFilepaths[0]);
				
				char[] dirSystemDelim = new char[]{Path.DirectorySeparatorChar};
				
				// A null or empty entry after the first ends the search with an empty result.
				for (int z = 1; z < fromFilepaths.Length; z++) {
					if (string.IsNullOrEmpty(fromFilepaths[z])) {
						// no shared directory possible
						shared = string.Empty;
						
						break;
					}
					
					// Get the directory for the file...
					string tmpPath = Path.GetDirectoryName(fromFilepaths[z]);
					string builtPath = string.Empty;
					
					// If they're equal, we're finished.
					if (tmpPath == shared) {
						continue;
					}
					
					// Tracing "/x/a/b" against shared "/x/a": the pieces "", "x", "a" build "",
					// "/x", "/x/a", which all match. "/x/a/b" goes past shared and stops the loop.
					string[] splitPath = tmpPath.Split(dirSystemDelim);
					
					string lastMatchingPath = shared;
					
					// Otherwise, we build up until no longer similar.
					for (int y = 0; y < splitPath.Length; y++) {
						// Create stuff like C:\, foo\, bar\, hop,\...
						// with y, yy, yyy.
						builtPath += splitPath[y];
						
						// If we haven't gone past shared directory or gone beyond
						// the file's path, we've found a new shared directory.
						if (tmpPath.StartsWith(builtPath) 
							&& (shared == builtPath
							    || shared.StartsWith(builtPath + Path.DirectorySeparatorChar))) 
						{
							lastMatchingPath = builtPath;
						} else {
							break;
						}
						builtPath += Path.DirectorySeparatorChar;
					}
					
					// Each later path can only shorten shared, never lengthen it.
					shared = lastMatchingPath;
				}
				
				
				return shared;
			} else {
				return string.Empty;
			}
		}
		
		public static void RemoveSharedDirectoryFromFilepaths(ref string[] filepaths)
		{
			string sharedDir;
			RemoveSharedDirectoryFromFilepaths(ref filepaths, out sharedDir);
		}
		
		public static void RemoveSharedDirectoryFromFilepaths(
			ref string[] filepaths, out string sharedDir)
		{
			sharedDir = string.Empty;
			
			if (filepaths == null || filepaths.Length < 1) {
				return;
			}
			
			sharedDir = GetSharedDirectory(filepaths);
			
			// With no shared directory, the paths are left unchanged.
			if (sharedDir.Length == 0) {
				return;
			}
			
			for (int z = 0; z < filepaths.Length; z++) {
				if (!string.IsNullOrEmpty(filepaths[z])) {
					// The separator after sharedDir stays, so "/x/a/b/2.png" becomes "/b/2.png".
					filepaths[z] = filepaths[z].Substring(sharedDir.Length);				
				}
			}
		}
		#endregion
		
		#region main
		private static bool PerformMoveFiles(string[] files, string intoDir, bool copy) 
		{
			// Any exception, including FileUtilException, becomes false.
			try {
				FileUtils.PerformMoveFilesUnsafe(files, intoDir, copy);
			} catch {
				return false;
			}
			
			return true;
		}
		
		private static void PerformMoveFilesUnsafe(string[] files, string intoDir, bool copy) 
		{
			// compare paths minus shared directory.
			string sharedDir = string.Empty;
			string targetDir = intoDir;
			
			// After stripping, each relative path is joined to sharedDir to find the source and to
			// intoDir to find the target, so a lone file "/x/a/1.png" lands as intoDir + "/1.png".
			FileUtils.RemoveSharedDirectoryFromFilepaths(ref files, out sharedDir);

			for (int z = 0; z < files.Length; z++) {
				// could happen during simple reorganization process
				if (string.IsNullOrEmpty(files[z])) {
					continue;
				}
				
				string fileToMove = sharedDir + files[z];
				string pathToMoveTo = targetDir + files[z];

				if (File.Exists(fileToMove)) {
					// An existing target file is deleted first, so File.Copy and File.Move don't
					// fail on it.
					if (File.Exists(pathToMoveTo)) {
						// delete the existing file
						File.Delete(pathToMoveTo);
					}

					Directory.CreateDirectory(Path.GetDirectoryName(pathToMoveTo));

					if (copy) {
						File.Copy(fileToMove, pathToMoveTo);
					} else {
						File.Move(fileToMove, pathToMoveTo);
					}
				} else if (Directory.Exists(fileToMove)) {
					// A directory whose target is absent is moved or copied as a whole. An
					// existing target gets the directory's files merged into it.
					if (! Directory.Exists(pathToMoveTo)) {
						FileUtils.PerformMoveDirectoryUnsafe(
							fileToMove, 
							pathToMoveTo, copy);
					} else {
						FileUtils.PerformMoveFilesUnsafe(
							FileUtils.GetFilepathsOutOfDirectory(fileToMove, true),
							pathToMoveTo, copy);
					}
				} else {
					// A missing source throws. Entries handled earlier stay moved or copied.
					throw new FileUtilException("File does not exist at: " + fileToMove);
				}
			}
		}
		#endregion

		#region directory
		private static bool PerformMoveDirectory(string dir, string intoDir, bool copy) 
		{
			try {
				FileUtils.PerformMoveDirectoryUnsafe(dir, intoDir, copy);
			} catch {
				return false;
			}
			
			return true;
		}
		
		/** Moves a filepath into another filepath.
		  * Copies subfiles and subdirectories.
		  * 
		  * Will remove files/directories in the targeted directory, if applicable */
		private static void PerformMoveDirectoryUnsafe(string dir, string intoDir, bool copy)
		{
			// Both checks throw ArgumentException, which PerformMoveDirectory turns into false.
			if (string.IsNullOrEmpty(dir)) {
				throw new System.ArgumentException("No input directory provided", "dir");
			}
			
			if (! Directory.Exists(dir)) {
				throw new System.ArgumentException("Directory to copy doesn't appear to exist", "dir");
			}
			
			
			
			// ensure directory doesn't exist
			if (Directory.Exists(intoDir)) {
				// remove directory
				Directory.Delete(intoDir, true);
			}
			
			// Any existing intoDir has already been deleted above, so the result holds only what
			// came from dir.
			if (! copy) {
				// make sure the parent directory exists
				try {
					string parentDirectory = Path.GetDirectoryName(intoDir);
					if (! Directory.Exists(parentDirectory)) {
						Directory.CreateDirectory(parentDirectory);
					}
				} catch { }
				
				// Directory.Move needs the target to be absent and its parent to exist, which the
				// steps above arrange.
				Directory.Move(dir, intoDir);
			} else {
				// create destination directory
				Directory.CreateDirectory(intoDir);
				
				// copy all files in the input directory
				// into the output directory
				string[] fileNames = Directory.GetFiles(dir);
				foreach (string fileInInputDir in fileNames) {
					string fileInOutputDir = 
						intoDir + "/" + fileInInputDir.Substring(dir.Length);
					File.Copy(fileInInputDir, fileInOutputDir);
				}
				
				// copy subdirectories and subdirectory files 
				// into the output directory
				// do this recursively
				fileNames = Directory.GetDirectories(dir);
				foreach (string subDirectory in fileNames ) {
					string subDirInOutputDir = 
						intoDir + "/" + subDirectory.Substring(dir.Length);
					FileUtils.PerformMoveDirectoryUnsafe(
						subDirectory, subDirInOutputDir, copy);
				}
			}
		}
		#endregion
		
		#region manualSizeCalculation
		private static long PerformGetDirSize(string dir, bool includeSubDirs) 
		{			
			if (! Directory.Exists(dir)) {
				// -1 marks a missing directory, as distinct from an empty one, which gives 0.
				return -1; 
			}
			
			long byteCount = 0;
			
			// Reparse points are filtered out, so linked files and directories are neither counted
			// nor followed.
			foreach (string curPath 
				in FileUtils.GetPathsOutOfDirectory(
					dir, 
					recursive: includeSubDirs, 
					includeFiles: true, 
					includeDirs: false,
					excludedAttrs: FileAttributes.ReparsePoint)) 
			{
				FileInfo curInfo = new FileInfo(curPath);
				// Files that vanish between listing and measuring add nothing.
				if (curInfo.Exists) {
					byteCount += curInfo.Length;
				}	
			}
			
			return byteCount;
		}
		#endregion
	}
	#endregion

	
	#region FileUtilException
	/// <summary>
	/// Raised by the move helpers when a source path is neither a file nor a directory.
	/// </summary>
	[Serializable]
	public class FileUtilException : Exception
	{
		#region overloaded ctors
		public FileUtilException() : base() {}
		
		public FileUtilException(string message)
			: base (message) {}
		
		public FileUtilException(string message, Exception inner)
			: base (message, inner) {}
		#endregion
		
		#region ctors
		// A constructor is needed for serialization when an
		// exception propagates from a remoting server to the client.
		protected FileUtilException(SerializationInfo info,
		                            StreamingContext context)
			: base (info, context) {}
		#endregion
	}
	#endregion
}
