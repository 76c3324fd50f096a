/*
 * Copies bytes from a stream, a byte array or another file into a destination file in fixed-size
 * chunks. The copy runs as an enumerator kept in curOp, so it can be spread over several MoveNext
 * calls. Because C# iterators run lazily, input checks, directory creation and stream opening all
 * happen on the first MoveNext, and their exceptions surface there. Both streams are closed when
 * the copy ends, when it fails, or in Dispose if it is abandoned.
 */
using System.Collections;
using System.IO;
using eldalio.Operations;

namespace Zenvoro.Content.Cache
{
	public class FileWriteOperation : SimpleOperation<IFileWriteOperation>, IFileWriteOperation
	{
		/// <summary>
		/// Number of chunk writes between yields; with 0 the loop never yields, so the whole copy
		/// finishes within one MoveNext.
		/// </summary>
		public uint StepsPerMove = 1;

		public FileWriteOperation(Stream stream, string toFilePath) : this(stream, toFilePath, 4096)
		{
		}

		public FileWriteOperation(Stream stream, string toFilePath, int bufferSize)
		{
			this.bufferSize = bufferSize;
			// The given stream is closed when the copy ends or fails, so the caller gives up
			// ownership of it.
			iStream = stream;
			curOp = CacheLogic(toFilePath);
		}

		public FileWriteOperation(byte[] bytes, string toFilePath) : this(bytes, toFilePath, 4096)
		{
		}

		public FileWriteOperation(byte[] bytes, string toFilePath, int bufferSize)
		{
			this.bufferSize = bufferSize;
			curOp = CacheEnumerator(bytes, toFilePath);
		}

		public FileWriteOperation(string fromFilepath, string toFilePath) : this(fromFilepath, toFilePath, 4096)
		{
		}

		public FileWriteOperation(string fromFilepath, string toFilePath, int bufferSize)
		{
			this.bufferSize = bufferSize;
			curOp = CacheEnumerator(fromFilepath, toFilePath);
		}

		public string FilePath { get { return filePath; } }
		public int BufferSize { get { return bufferSize; } }

		IEnumerator CacheEnumerator(byte[] bytes, string toFilePath)
		{
			if(bytes == null || bytes.Length == 0)
				throw new System.Exception("No data to cache.");

			try
			{
				iStream = new MemoryStream(bytes);
			}
			catch (System.Exception e)
			{
				if(iStream != null)
					iStream.Close();
				throw new System.Exception("Failed to create memory stream", e);
			}

			// Each step of the shared copy loop is forwarded as one outer step, so StepsPerMove
			// pacing applies unchanged.
			IEnumerator op = CacheLogic(toFilePath);
			while(op.MoveNext())
				yield return false;
		}

		IEnumerator CacheEnumerator(string fromFilepath, string toFilePath)
		{
			if(string.IsNullOrEmpty(fromFilepath))
				throw new System.Exception("No input filepath provided.");
			if(fromFilepath == toFilePath)
				throw new System.Exception("Input filepath cannot match destination filepath.");

			try
			{
				iStream = File.OpenRead(fromFilepath);
			}
			catch (System.Exception e)
			{
				if(iStream != null)
					iStream.Close();
				throw new System.Exception("Failed to create memory stream", e);
			}

			IEnumerator op = CacheLogic(toFilePath);
			while(op.MoveNext())
				yield return false;
		}

		IEnumerator CacheLogic(string toFilePath)
		{
			if(iStream == null)
				throw new System.Exception("No input stream provided.");
			if(string.IsNullOrEmpty(toFilePath))
				throw new System.Exception("No filepath provided.");

			Directory.CreateDirectory(Path.GetDirectoryName(toFilePath));

			if(bufferSize <= 0)
				throw new System.Exception("Incorrect buffer size provided: " + bufferSize);

			long streamSize = 0;
			try
			{
				oStream = new FileStream(toFilePath, FileMode.Create);
				streamSize = iStream.Length;
			}
			catch (System.Exception e)
			{
				if(iStream != null)
					iStream.Close();
				if(oStream != null)
					oStream.Close();
				throw new System.Exception("Failed to create file stream at " + toFilePath, e);
			}

			int dataCap = bufferSize;
			int size = dataCap;
			int stepCounter = 0;
			byte[] data = new byte[dataCap];
			// Example: 10000 bytes with buffer 4096 and StepsPerMove 1 give reads of 4096, 4096
			// and 1808 bytes, yielding after each with progress about 0.41, 0.82 and 1.0; the next
			// Read returns 0 and ends the loop.
			while ( (size = iStream.Read(data, 0, dataCap)) > 0)
			{
				try
				{
					oStream.Write(data, 0, size);
				}
				catch (System.Exception e)
				{
					if(iStream != null)
						iStream.Close();
					if(oStream != null)
						oStream.Close();
					throw new System.Exception("Failed writing stream at " + toFilePath, e);
				}

				// Progress stays 0 for a stream whose reported length is zero or less.
				curProgress = streamSize <= 0 ? 0 : (float)iStream.Position / (float)streamSize;

				if(StepsPerMove > 0 && ++stepCounter >= StepsPerMove)
				{
					stepCounter = 0;
					yield return false;
				}
			}

			curProgress = 1;

			iStream.Close();
			iStream = null;
			oStream.Close();
			oStream = null;

			// FilePath is only set here, after a complete copy, so it stays null while the copy
			// runs or after a failure.
			filePath = toFilePath;
		}
		
		/// <summary>
		/// Closes whichever streams are still open when the copy is abandoned midway, and drops the
		/// enumerator.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (!disposed) {
				if(iStream != null)
				{
					iStream.Close();
					iStream = null;
				}
				if(oStream != null)
				{
					oStream.Close();
					oStream = null;
				}
				curOp = null;
			}
			
			disposed = true;
		}
		
		
		private int bufferSize;
		private string filePath;
		private Stream iStream;
		private Stream oStream;
		private bool disposed = false;
	}
}
