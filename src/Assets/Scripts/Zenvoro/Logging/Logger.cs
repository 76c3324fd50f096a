/*
 * Keeps a plain-text log file in which each line starts with a one-character marker: a space for a
 * normal entry and '#' for a commented one. Every public read and index query reopens the file
 * through LogFile, which creates the file and its directory when they are missing. The marker is
 * removed before text is returned. All indices are zero-based raw line numbers, and blank lines
 * are counted. Commenting rewrites only the marker byte of the chosen lines, in place, so the rest
 * of the file is left as it is.
 */
namespace Zenvoro.Logging
{
    using System;
    using System.IO;
    using System.Linq;

    using UnityEngine;

    /***********************************************************************
	 * 	Logger
	 **********************************************************************/
    public class Logger
    {
        /// <summary>
        /// Path given at construction; it never changes, and LogFile creates and reopens the file
        /// from it.
        /// </summary>
        private string filepath;
        /// <summary>
        /// Cached handle for filepath; it stays null until LogFile first succeeds.
        /// </summary>
        private FileInfo logFile;

        public Logger(string atFilepath)
        {
            this.filepath = atFilepath;
        }

        /// <summary>
        /// Returns a FileInfo for filepath, creating an empty file first if none exists. If any
        /// exception is thrown, it is swallowed and the previous cached value (possibly null) is
        /// returned, so callers must check for null.
        /// </summary>
        private FileInfo LogFile
        {
            get
            {
                if (this.logFile != null)
                {
                    // FileInfo caches its state, so Refresh is needed for Exists to notice a file
                    // deleted since the last access.
                    this.logFile.Refresh();
                }

                if (this.logFile == null || !this.logFile.Exists)
                {
                    try
                    {
                        // The file is created only when it is absent, because File.Create would
                        // truncate an existing log.
                        if (!File.Exists(this.filepath))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(this.filepath));
                            // The handle returned by File.Create is disposed at once so that later
                            // OpenText and AppendText calls can open the file.
                            using (File.Create(this.filepath))
                            {
                            }
                        }

                        this.logFile = new FileInfo(this.filepath);
                    }
                    catch
                    {
                    }
                }

                return this.logFile;
            }
        }

        #region Getters

        public string Filepath
        {
            get
            {
                return this.filepath;
            }
        }

        /// Same as GetLogs() (complete set of all logs)
        public string[] Logs
        {
            get
            {
                return this.GetLogs();
            }
        }

        /// Same as GetCommentedLogs() (complete set of all commented logs)
        public string[] CommentedLogs
        {
            get
            {
                return this.GetCommentedLogs();
            }
        }

        /// Same as GetUncommentedLogs() (complete set of all uncommented logs)
        public string[] UncommentedLogs
        {
            get
            {
                return this.GetUncommentedLogs();
            }
        }

        /// <summary>
        /// Counts blank lines toward the index but never matches them; returns -1 when no line
        /// starts with '#'.
        /// </summary>
        public int IndexOfCommented
        {
            get
            {
                return this.FirstIndex(this.IsCommented);
            }
        }

        public int IndexOfUncommented
        {
            get
            {
                return this.FirstIndex(this.IsUncommented);
            }
        }

        public int LastIndexOfCommented
        {
            get
            {
                return this.LastIndex(this.IsCommented);
            }
        }

        public int LastIndexOfUncommented
        {
            get
            {
                return this.LastIndex(this.IsUncommented);
            }
        }

        /// <summary>
        /// Reading LogFile can create the file, so this check can return true for a file that has
        /// just been made empty.
        /// </summary>
        public bool IsValidLogFile
        {
            get
            {
                if (this.LogFile == null)
                {
                    return false;
                }

                if (!this.LogFile.Exists)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Counts every raw line, blank ones included, and returns 0 when the file cannot be
        /// obtained.
        /// </summary>
        public int LineCount
        {
            get
            {
                if (this.LogFile != null)
                {
                    int count = 0;
                    using (StreamReader reader = this.logFile.OpenText())
                    {
                        while (reader.ReadLine() != null)
                        {
                            count++;
                        }
                    }

                    return count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Reads and strips every line into an array just to count it, so each call costs a full
        /// pass over the file.
        /// </summary>
        public int LogCount
        {
            get
            {
                return this.GetLogs().Count();
            }
        }

        public int UncommentedLogCount
        {
            get
            {
                return this.GetUncommentedLogs().Length;
            }
        }

        public int CommentedLogCount
        {
            get
            {
                return this.GetCommentedLogs().Length;
            }
        }

        #endregion

        /// <summary>
        /// Appends the message to the log file as a new uncommented log
        /// </summary>
        public void Log(string message)
        {
            // Null and empty messages are dropped, so every line Log writes has at least two
            // characters: the marker plus text.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            if (this.LogFile == null)
            {
                return;
            }

            if (this.LogFile != null && message != null)
            {
                // Writes the line as a space marker, then the message, then a newline; the file is
                // opened and closed again on every call.
                using (StreamWriter writer = this.logFile.AppendText())
                    writer.WriteLine(this.GenerateLogString(message));
            }
        }

        /// <summary>
        /// Sets the ‘commented’ status of the log at (atIndex) to be ‘true’
        /// </summary>
        public void CommentLog(int atIndex)
        {
            // The index is passed both as the start and as the only explicit index, so the scan
            // stops right after that line.
            PerformCommentLogs(atIndex, atIndex);
        }

        /// <summary>
        /// Sets the ‘commented’ status of the logs at the range [atIndex, atIndex+length) to be ‘true’
        /// </summary>
        /// <param name="length">Relative, not absolute</param>
        public void CommentLogs(int atIndex, int length)
        {
            // For example, atIndex 3 with length 2 gives [3, 4]. A length of 0 gives an empty
            // array, which PerformCommentLogs treats as no list, so every line from atIndex onward
            // is commented. A negative length throws when the array is allocated.
            int[] explicitIndices = new int[length];
            for (int i = 0; i < explicitIndices.Length; i++)
            {
                explicitIndices[i] = i + atIndex;
            }

            PerformCommentLogs(atIndex, explicitIndices);
        }

        /// <summary>
        /// Sets the ‘commented’ status of all logs from fromIndex to the end to be ‘true’
        /// </summary>
        /// <param name="fromIndex">From index.</param>
        public void CommentAll(int fromIndex = 0)
        {
            // No explicit indices are passed, so the params array is empty and every non-blank
            // line from fromIndex onward is commented.
            PerformCommentLogs(fromIndex);
        }

        /// <summary>
        /// Returns the log at (atIndex).
        /// If returns string.Empty, most likely means that file failed to be found.
        /// </summary>
        /// <returns>The log at index 'atIndex'.</returns>
        public string GetLog(int atIndex)
        {
            // Returns an empty string when atIndex is past the end, when it is negative, or when
            // the file cannot be opened.
            var logs = GetLogs(atIndex, 1);
            return logs.Length > 0 ? logs[0] : string.Empty;
        }

        public string[] GetLogs(int startIndex = 0, int maxLength = 0)
        {
            return ReadLogs(startIndex, maxLength, (s) => true);
        }

        public string[] GetUncommentedLogs(int startIndex = 0, int maxLength = 0)
        {
            // Negating IsCommented accepts blank lines, so they are returned here as empty
            // strings, while IndexOfUncommented, which uses IsUncommented, skips them.
            return ReadLogs(startIndex, maxLength, (arg) => ! IsCommented(arg));
        }

        public string[] GetCommentedLogs(int startIndex = 0, int maxLength = 0)
        {
            return ReadLogs(startIndex, maxLength, (arg) => IsCommented(arg));
        }

        public int IndexOf(string log)
        {
            if (!string.IsNullOrEmpty(log))
            {
                // Compares the text after the marker, so a line matches whether it is commented or
                // not; for example, both " abc" and "#abc" match "abc".
                return FirstIndex((s) => s.Length > 0 ? s.Substring(1) == log : false);
            }

            return -1;
        }

        public int LastIndexOf(string log)
        {
            if (!string.IsNullOrEmpty(log))
            {
                return LastIndex((s) => s.Length > 0 ? s.Substring(1) == log : false);
            }

            return -1;
        }

        public int UncommentedIndexOf(string log)
        {
            if (!string.IsNullOrEmpty(log))
            {
                // Same comparison as IndexOf, but a line whose marker is '#' is rejected before
                // the text is compared.
                return FirstIndex((s) => s.Length > 0 && s[0] != '#' ? s.Substring(1) == log : false);
            }

            return -1;
        }

        public int UncommentedLastIndexOf(string log)
        {
            if (!string.IsNullOrEmpty(log))
            {
                return LastIndex((s) => s.Length > 0 && s[0] != '#' ? s.Substring(1) == log : false);
            }

            return -1;
        }

        /// <summary>
        /// Skips startIndex raw lines, then tests each following raw line (marker included) against
        /// condition and returns the matches with their markers removed. Returns an empty array
        /// when the file is unavailable or has fewer than startIndex lines.
        /// </summary>
        private string[] ReadLogs(int startIndex, int maxLength, LogConditionDelegate condition)
        {
            if (this.LogFile != null)
            {
                using (StreamReader reader = this.logFile.OpenText())
                {
                    int log = 0;

                    string s;
                    // For example, startIndex 2 on a one-line file ends with log at 1, so the
                    // check below returns an empty array; a negative startIndex never matches and
                    // also ends there.
                    while (log != startIndex && (s = reader.ReadLine()) != null)
                    {
                        log++;
                    }

                    if (log != startIndex)
                    {
                        return new string[0];
                    }

                    var all = new System.Collections.Generic.List<string>();
                    if (condition == null)
                    {
                        condition = (arg) => true;
                    }

                    // maxLength limits the number of matching logs returned, not the number of
                    // lines read; 0 or less means no limit.
                    if (maxLength > 0)
                    {
                        while (all.Count < maxLength && (s = reader.ReadLine()) != null)
                        {
                            if (condition(s))
                                all.Add(this.ParseLogString(s));
                        }
                    }
                    else
                    {
                        while ((s = reader.ReadLine()) != null)
                        {
                            if (condition(s))
                                all.Add(this.ParseLogString(s));
                        }
                    }

                    return all.ToArray();
                }
            }

            return new string[0];
        }

        /// <summary>
        /// Reads the whole file on every call and collects the zero-based line numbers whose raw
        /// text satisfies condition.
        /// </summary>
        private int[] AllIndices(LogConditionDelegate condition)
        {
            if (this.LogFile != null)
            {
                var all = new System.Collections.Generic.List<int>();

                using (StreamReader reader = LogFile.OpenText())
                {
                    int log = 0;

                    string s;
                    while ((s = reader.ReadLine()) != null)
                    {
                        if (condition(s))
                        {
                            all.Add(log);
                        }

                        log++;
                    }
                }

                return all.ToArray();
            }

            return new int[0];
        }

        /// <summary>
        /// Returns the first matching line number, or -1 when nothing matches or the file is
        /// unavailable.
        /// </summary>
        private int FirstIndex(LogConditionDelegate condition)
        {
            var indices = AllIndices(condition);
            if (indices != null && indices.Length > 0)
                return indices[0];

            return -1;
        }

        private int LastIndex(LogConditionDelegate condition)
        {
            var indices = AllIndices(condition);
            if (indices != null && indices.Length > 0)
                return indices[indices.Length - 1];

            return -1;
        }

        /// <summary>
        /// Moves forward through the file once, using one stream for both reading and writing. It
        /// tracks each line's byte offset and, for each selected line that is not yet commented,
        /// overwrites the first byte with '#'. With an explicit list, only those indices at or
        /// after fromIndex are changed; without one, every non-blank line from fromIndex on is
        /// changed.
        /// </summary>
        private void PerformCommentLogs(int fromIndex, params int[] explicitIndices)
        {
            if (this.LogFile == null)
            {
                return;
            }

            // An empty list is turned into null, which means "comment everything from fromIndex"
            // below.
            if (explicitIndices == null || explicitIndices.Length == 0)
            {
                explicitIndices = null;
            }
            else if (explicitIndices.Length > 1)
            {
                // Sorting lets the single forward pass match the indices in ascending order.
                System.Array.Sort(explicitIndices);
            }

            // The highest explicit index; the loop stops once it is passed. -1 means read to the
            // end of the file.
            int commentUntilIndex = explicitIndices != null ? explicitIndices[explicitIndices.Length - 1] : - 1;

            BinaryWriter writer = null;
            try
            {
                bool commentLog;
                int writeIndex, currentExplicitIndex ;
                writeIndex = currentExplicitIndex = 0;
                long writeIndexByteOffset = 0;

                // OpenOrCreate with the default access opens the file for reading and writing, so
                // the reader and the BinaryWriter share one stream and one position.
                using (FileStream fStream = this.logFile.Open(FileMode.OpenOrCreate))
                {
                    writer = new BinaryWriter(fStream);

                    using (StreamReader reader = new StreamReader(fStream, new System.Text.UTF8Encoding(false)))
                    {
                        System.Text.Encoding encoding = null;
                        char[] comment = new char[1] { '#' };
                        string s;
                        while (!reader.EndOfStream && (s = reader.ReadLine()) != null)
                        {
                            // The first line, or a byte-order mark detected by the reader, changes
                            // CurrentEncoding; the preamble length is added so that offsets skip
                            // any BOM bytes.
                            if (encoding != reader.CurrentEncoding)
                            {
                                encoding = reader.CurrentEncoding;
                                writeIndexByteOffset += reader.CurrentEncoding.GetPreamble().Length;
                            }

                            // The offset of the next line assumes that this line ended with
                            // Environment.NewLine in the same encoding, which is how Log writes
                            // lines.
                            int byteLength = encoding.GetByteCount(s + Environment.NewLine);
                            // Blank lines and lines before fromIndex are not changed, but they
                            // still move the offset and the line index forward below.
                            if (s.Length > 0 && writeIndex >= fromIndex)
                            {
                                var commentSymbol = s[0];

                                commentLog = false;
                                if (explicitIndices == null)
                                {
                                    commentLog = ! IsCommented(s);
                                }
                                else if (currentExplicitIndex < explicitIndices.Length)
                                {
                                    // Explicit indices below the current line are skipped one per
                                    // line, so the pointer catches up with writeIndex.
                                    var currentExplicitValue = explicitIndices[currentExplicitIndex];
                                    if (writeIndex == currentExplicitValue)
                                    {
                                        commentLog = ! IsCommented(s);
                                        currentExplicitIndex++;
                                    }
                                    else if (writeIndex > currentExplicitValue)
                                    {
                                        currentExplicitIndex++;
                                    }
                                }

                                if (commentLog)
                                    commentSymbol = '#'; // force comment

                                // A write happens only when the marker changes, so lines that are
                                // already commented are left untouched.
                                if (commentSymbol != s[0])
                                {
                                    // write new line
                                    comment[0] = commentSymbol;
                                    byte[] commentBytes = encoding.GetBytes(comment);

                                    // In UTF-8, both the space and '#' are single bytes, so
                                    // replacing the marker keeps the line's length and every later
                                    // offset the same.
                                    writer.Seek((int)writeIndexByteOffset, SeekOrigin.Begin);
                                    writer.Write(commentBytes);
                                    // Moves to the start of the next line, then discards the
                                    // reader's buffer so reading resumes from the stream at that
                                    // point instead of from stale buffered bytes.
                                    writer.Seek(byteLength - commentBytes.Length, SeekOrigin.Current);

                                    // discard the reader's stale buffer
                                    reader.DiscardBufferedData();
                                }
                            }

                            // The offset and line index advance for every line, changed or not, so
                            // that writeIndex matches the indices used by AllIndices.
                            writeIndexByteOffset += byteLength;
                            writeIndex++;

                            // Once the highest explicit index has been handled, the rest of the
                            // file is not read.
                            if (commentUntilIndex != -1 && writeIndex > commentUntilIndex)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Closing the BinaryWriter also closes the shared FileStream.
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
            }
        }

        /// <summary>
        /// Removes the marker. Lines shorter than two characters are returned unchanged, so ""
        /// stays "" and "#" stays "#".
        /// </summary>
        private string ParseLogString(string s)
        {
            if (s.Length < 2)
            {
                return s;
            }

            return s.Substring(1);
        }

        /// <summary>
        /// The leading space is the uncommented marker that IsCommented and ParseLogString rely on.
        /// </summary>
        private string GenerateLogString(string msg)
        {
            return ' ' + msg;
        }

        /// <summary>
        /// Tests the raw line, marker included; an empty line is never commented.
        /// </summary>
        private bool IsCommented(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }

            return s[0] == '#';
        }

        /// <summary>
        /// Unlike the negation of IsCommented, this returns false for an empty line, so blank lines
        /// are neither commented nor uncommented here.
        /// </summary>
        private bool IsUncommented(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }

            return s[0] != '#';
        }

        /// <summary>
        /// Predicate over one raw line as stored in the file, with its marker still attached.
        /// </summary>
        public delegate bool LogConditionDelegate(string log);
    }
}
