/*
 * Builds, reads, extracts and prunes zip archives with SharpZipLib, working from directories, file
 * lists, streams or byte arrays. Archives are written through ZipFile update sessions: each Add
 * wraps a stream in StreamDataSource, and that stream is read when CommitUpdate runs, so every
 * source stream stays open until after the commit. The flat-list path names entries through
 * FlatListNameTransform and adds a REPORT_FILE_NAME entry that maps each source path to its entry
 * name. DeleteFilesFromArchive later rewrites that report and removes the other entries whose file
 * name matches none of the given masks. Extraction sends each entry path through
 * GetEntryPathInDirectory, which rejects any entry that would land outside the target directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Stateless static helpers, plus one protected instance path so that a subclass can override
    /// CreateStreamToZip and supply its own source streams.
    /// </summary>
    public class Zipper
    {
         /// <summary>
         /// Copy buffer size of 64 KiB, used for extraction and for splicing.
         /// </summary>
         private const int BUFFER_SIZE = 65536;
        /// <summary>
        /// Entry name of the report that ZipFromFlatListToFileInternal writes.
        /// DeleteFilesFromArchive rewrites this entry and leaves it out of its deletion pass.
        /// </summary>
        public const string REPORT_FILE_NAME = "_FileList_.txt";

        /// <summary>
        /// Converts the stream to byte array.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>The byte array representing the stream</returns>
        public static byte[] StreamToByteArray(Stream stream)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(stream, "stream");
            // Returns null instead of throwing when the stream cannot be both read and rewound.
            // The whole stream is returned no matter where its position was.
            if (!(stream.CanRead && stream.CanSeek))
            {
                return null;
            }

            int length = (int)stream.Length;
            var bytes = new byte[length];
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(bytes, 0, length);
            return bytes;
        }

        /// <summary>
        /// Zips every file under sourceDirectory, recursively, into zipFileName. FileMode.Create
        /// overwrites an existing archive.
        /// </summary>
        public static void ZipFromDirectory(string zipFileName, string sourceDirectory)
        {
            ZipFilesToFile(zipFileName, sourceDirectory, null);
        }

        /// <summary>
        /// Any existing archive is deleted first, and only the listed file names are zipped, with
        /// entry paths relative to sourceDirectory.
        /// </summary>
        public static void ZipFromListToFile(string zipFileName, string sourceDirectory, IEnumerable<string> filesToAdd)
        {
            File.Delete(zipFileName);
            ZipFilesToFile(zipFileName, sourceDirectory, filesToAdd);
        }

        /// <summary>
        /// Keeps only the entries whose file name matches at least one mask and deletes the rest.
        /// Returns the number of entries left in the archive, even when the update failed. With
        /// null masks both regex lists are empty, so every entry and every report line is removed.
        /// </summary>
        public static long DeleteFilesFromArchive(string zipFilePath, string filesToSkipMasks)
        {
            // Substring-style regexes for report lines. Those lines have the form "source ->
            // entry", so an unanchored match is needed there. The anchored set built next is
            // tested against bare entry file names.
            IList<Regex> filesToSkipRegexs = CreateFileMasksRegexs(filesToSkipMasks, false);
            IList<Regex> filesToSkipRegexsForExactNameMatch = CreateFileMasksRegexs(filesToSkipMasks, true);

            using (ZipFile zipFile = new ZipFile(zipFilePath))
            {
                try
                {
                    // The report is edited in its own update session, which is committed before
                    // the deletion pass starts.
                    int fileListEntryIndex = zipFile.FindEntry(REPORT_FILE_NAME, true);
                    if (fileListEntryIndex >= 0)
                    {
                        ZipEntry fileListEntry = zipFile[fileListEntryIndex];

                        // Modify file list
                        byte[] dataBuffer = new byte[fileListEntry.Size];
                        Stream fileListEntryStream = zipFile.GetInputStream(fileListEntry);
                        // The buffer is sized from the entry's uncompressed Size, so the whole
                        // report is read in one call.
                        fileListEntryStream.ReadEx(dataBuffer, 0, dataBuffer.Length);

                        string fileListContent = Encoding.Default.GetString(dataBuffer);
                        List<string> fileListEntries = new List<string>(fileListContent.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));

                        // Walks backwards so that RemoveAt does not shift the indexes still to be
                        // visited.
                        for (int i = fileListEntries.Count - 1; i >= 0; i--)
                        {
                            if (ShouldDeleteEntry(fileListEntries[i], filesToSkipRegexs))
                            {
                                fileListEntries.RemoveAt(i);
                            }
                        }

                        // Once no report line survives, the report entry itself is dropped instead
                        // of being stored empty.
                        if (fileListEntries.Count == 0)
                        {
                            zipFile.BeginUpdate();
                            zipFile.Delete(fileListEntry);
                            CommitUpdateAndPreserveAccessControl(zipFile);
                        }
                        else
                        {
                            // The surviving lines are rejoined with the same separator used to
                            // split them. Adding under the existing entry name replaces the old
                            // report.
                            using (MemoryStream fileListStream = new MemoryStream(Encoding.Default.GetBytes(string.Join(Environment.NewLine, fileListEntries.ToArray()))))
                            {
                                zipFile.BeginUpdate();
                                zipFile.Add(new StreamDataSource(fileListStream), fileListEntry.Name);
                                CommitUpdateAndPreserveAccessControl(zipFile);
                            }
                        }
                    }

                    // Delete files
                    bool nameTransformSetToWindows = false;
                    zipFile.BeginUpdate();
                    // Deletions are queued in the update session and take effect at the commit,
                    // which is why removing entries inside this loop is allowed.
                    foreach (ZipEntry zipEntry in zipFile)
                    {
                        if (string.Compare(zipEntry.Name, REPORT_FILE_NAME, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            // Going to modify name transform to Windows just once - when we see the first entry with back slash in entry name.
                            if (zipEntry.Name.Contains("\\") && !nameTransformSetToWindows)
                            {
                                zipFile.NameTransform = new WindowsNameTransform();
                                nameTransformSetToWindows = true;
                            }

                            // Only the file-name part of the entry is matched, and against the
                            // anchored regexes. For example, mask "*.log" keeps "logs/app.log" and
                            // deletes "logs/app.txt".
                            if (ShouldDeleteEntry(Path.GetFileName(zipEntry.Name), filesToSkipRegexsForExactNameMatch))
                            {
                                zipFile.Delete(zipEntry);
                            }
                        }
                    }

                    // The ACL of the archive file is captured before this commit and restored
                    // after it.
                    CommitUpdateAndPreserveAccessControl(zipFile);
                }
                catch (Exception ex)
                {
                    // Failures are logged, not rethrown. Any open update is aborted so that no
                    // partial change is committed, and the method still returns the current count.
                    Log.Warn(ex, string.Format("Failed to update archive: {0}", zipFile));
                    if (zipFile.IsUpdating)
                    {
                        zipFile.AbortUpdate();
                    }
                }

                return zipFile.Count;
            }
        }

        /// <summary>
        /// Splits fileMasks on ";" and line breaks and turns each mask into a case-insensitive
        /// regex. A null input yields an empty list. With fullTextMatch each regex must match the
        /// whole string.
        /// </summary>
        public static IList<Regex> CreateFileMasksRegexs(string fileMasks, bool fullTextMatch)
        {
            var regexs = new List<Regex>();

            if (fileMasks != null)
            {
                string[] fileMasksArray = StringUtil.SplitAndTrim(fileMasks, new[] { ";", "\r\n", "\n" }, ignoreCase: true);
                foreach (string fileMask in fileMasksArray)
                {
                    regexs.Add(FileMaskToRegex(fileMask, fullTextMatch));
                }
            }

            return regexs;
        }

        /// <summary>
        /// Creates a throwaway instance so that the protected generic worker, and its overridable
        /// CreateStreamToZip, can run. Returns only the files that were actually added.
        /// </summary>
        public static IEnumerable<FileSystemInfo> ZipFromFlatListToFile(string zipFilePath, IEnumerable<FileSystemInfo> filesToAdd,
                                                                        bool throwException, bool preserveDirectoryStructure)
        {
            var zipper = new Zipper();
            return zipper.ZipFromFlatListToFileInternal(zipFilePath, filesToAdd, throwException, preserveDirectoryStructure);
        }

        /// <summary>
        /// Adapts an already open stream to SharpZipLib's IStaticDataSource. It does not own the
        /// stream; whoever opened the stream disposes it, after CommitUpdate has read from it.
        /// </summary>
        public class StreamDataSource : IStaticDataSource
        {
            private readonly Stream m_stream;
            public StreamDataSource(Stream stream)
            {
                m_stream = stream;
            }

            /// <summary>
            /// Returns the same stream on every call, so the stream's position at commit time
            /// decides what gets written.
            /// </summary>
            public Stream GetSource()
            {
                return m_stream;
            }
        }

        /// <summary>
        /// Writes inputStream as a single entry named entryName into a new archive, replacing any
        /// existing file. The commit happens inside the using block while inputStream is still
        /// open.
        /// </summary>
        public static void ZipFromStreamToFile(string zipFileName, string entryName, Stream inputStream)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(inputStream, "inputStream");
            QUAREVIAUtils.Verify(inputStream.CanRead, "Error in Zipper. Can't read the input stream.");

            File.Delete(zipFileName);

            using (var zip = ZipFile.Create(zipFileName))
            {
                zip.BeginUpdate();
                zip.Add(new StreamDataSource(inputStream), entryName);
                zip.CommitUpdate();
            }
        }

		/// <summary>
		/// Builds an in-memory archive with one entry per dictionary pair, where the key is the
		/// entry name and the stream is its content. The caller owns the returned stream, which is
		/// positioned at 0.
		/// </summary>
		public static Stream ZipFromStreamsToStream(IDictionary<string, Stream> inputStreams)
		{
		    QUAREVIAUtils.VerifyArgumentNotNull(inputStreams, "inputStream");
            foreach(var inputStream in inputStreams.Values)
            {
                QUAREVIAUtils.Verify(inputStream.CanRead, "Error in Zipper. Can't read the input stream.");
            }

            var stream = new MemoryStream();

            using (var zip = ZipFile.Create(stream))
            {
                // Keeps the MemoryStream open when the ZipFile is disposed, so it can be rewound
                // and returned.
                zip.IsStreamOwner = false;
                // Each pair gets its own update session, so each stream is read and written before
                // the next one is added.
                foreach (var pair in inputStreams)
                {
                    zip.BeginUpdate();
                    zip.Add(new StreamDataSource(pair.Value), pair.Key);
                    zip.CommitUpdate();
                } 
            }
		    

			QUAREVIAUtils.Verify(stream.CanSeek, "Error in Zipper. Can't seek in the output stream.");
            stream.Seek(0, SeekOrigin.Begin);
		    return stream;
		}

        /// <summary>
        /// Concatenates the existing files in order into one stream and stores the result as a
        /// single entry. Paths that do not exist are skipped silently.
        /// </summary>
        public static void SpliceAndZipToFile(string zipFileName, string entryName, IEnumerable<string> filesToSplice)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(filesToSplice, "filesToSplice");

            using (Stream spliceStream = SpliceFilesToStream(filesToSplice))
            {
                ZipFromStreamToFile(zipFileName, entryName, spliceStream);
            }
        }

        /// <summary>
        /// MemoryStream.ToArray copies the full contents whatever the position, so the rewind done
        /// inside ZipFilesToMemoryStream does not matter here.
        /// </summary>
        public static byte[] ZipFromListToByteArray(string sourceDirectory, IEnumerable<string> filesToAdd) 
        {
            using (var memoryStream = ZipFilesToMemoryStream(sourceDirectory, filesToAdd))
                return memoryStream.ToArray();
        }


        /// <summary>
        /// Thrown by ListFiles when the archive path does not exist.
        /// </summary>
        [Serializable]
        public class MissingZipFileException : QUAREVIAException
        {
            public MissingZipFileException()
            { }

            public MissingZipFileException(string message)
                : base(message)
            { }

            public MissingZipFileException(string message, Exception innerException)
                : base(message, innerException)
            { }
        }

        /// <summary>
        /// Thrown by GetEntryPathInDirectory when an entry path would resolve outside the
        /// extraction directory.
        /// </summary>
        [Serializable]
        public class ZipEntryNotInContainedInDirectory : QUAREVIAException
        {
            public ZipEntryNotInContainedInDirectory()
            { }

            public ZipEntryNotInContainedInDirectory(string message)
                : base(message)
            { }

            public ZipEntryNotInContainedInDirectory(string message, Exception innerException)
                : base(message, innerException)
            { }
        }

        /// <summary>
        /// Lists the paths that extraction into destinationPath would produce, without extracting
        /// anything. The file is opened read-only with FileShare.Read.
        /// </summary>
        public static string[] ListFiles(string zipFileName, string destinationPath)
        {
            if (!File.Exists(zipFileName))
            {
                throw new MissingZipFileException();
            }

            using (Stream inputStream = new FileStream(zipFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return ListFiles(inputStream, destinationPath);
            }
        }

        public static string[] ListFiles(Stream stream, string destinationPath)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(stream, "stream");

            var result = new List<string>();
            using (var zipFile = new ZipFile(stream))
            {
                foreach (ZipEntry zipEntry in zipFile)
                {
                    if (!zipEntry.IsDirectory)
                    {
                        // Directory entries are skipped. Zip entries use '/', which is swapped for
                        // the platform separator, so "a/b.txt" under "C:\out" becomes
                        // "C:\out\a\b.txt" on Windows.
                        result.Add(Path.Combine(destinationPath, zipEntry.Name.Replace('/', Path.DirectorySeparatorChar)));
                    }
                }
            }

            return result.ToArray();
        }

        public static void UnzipToDirectory(string zipFileName, string targetDirectory)
        {
            using (Stream inputStream = new FileStream(zipFileName, FileMode.Open))
            {
                UnzipToDirectory(inputStream, targetDirectory);
            }
        }

        /// <summary>
        /// Extracts every entry, or only the entries under directoryInZipForExtraction. Those
        /// entries are re-rooted so that the named directory's contents land directly in
        /// targetDirectory.
        /// </summary>
        public static void UnzipToDirectory(Stream inputStream, string targetDirectory, string directoryInZipForExtraction = null)
        {
            if (!Directory.Exists(targetDirectory))
                Directory.CreateDirectory(targetDirectory);

            using (var zipFile = new ZipFile(inputStream))
            {
                foreach (ZipEntry entry in zipFile)
                {
                    string newEntryName = entry.Name;
                    if (!string.IsNullOrEmpty(directoryInZipForExtraction))
                    {
                        if (!DirectoryUtil.PathStartsWith(entry.Name, directoryInZipForExtraction))
                        {
                            continue; // not contained in the directory to extract from zip
                        }

                        // Removes the directory prefix from the entry path. For example, with
                        // "data" as the directory, "data/x/y.txt" is written as "x/y.txt" under
                        // targetDirectory.
                        newEntryName = DirectoryUtil.GetRelativePath(entry.Name, directoryInZipForExtraction);
                    }

                    // Throws before anything is written if the resolved path escapes
                    // targetDirectory.
                    var fullEntryPath = GetEntryPathInDirectory(targetDirectory, newEntryName);

                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(fullEntryPath);
                    }
                    else
                    {
                        // Parent folders are created on demand, because an archive may hold file
                        // entries without matching directory entries.
                        var targetFileInfo = new FileInfo(fullEntryPath);
                        if (!targetFileInfo.Directory.Exists)
                        {
                            targetFileInfo.Directory.Create();
                        }

                        using (var newFile = File.Create(targetFileInfo.FullName))
                        {
                            var buffer = new byte[BUFFER_SIZE];
                            StreamUtils.Copy(zipFile.GetInputStream(entry), newFile, buffer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unzip the file which has been written into a MemoryStream by maksing use of a ZipFile
        /// </summary>
        /// <param name="inputStream">the ZipFile which in would be opened</param>
        /// <param name="destinationPath">the destination path the file would be Zip into</param>
        /// <returns>The full file path</returns>
        public static string UnzipMemoryStreamToFile(MemoryStream inputStream, string destinationPath)
        {
            // Extracts only the first file entry and returns its path, or null if the archive has
            // no file entries. Any later entries are ignored.
            if (!Directory.Exists(destinationPath))
                Directory.CreateDirectory(destinationPath);

            using (var zipFile = new ZipFile(inputStream))
            {
                foreach (ZipEntry entry in zipFile)
                {
                    if (!entry.IsDirectory)
                    {
                        var fullEntryPath = GetEntryPathInDirectory(destinationPath, entry.Name);
                        var targetFileInfo = new FileInfo(fullEntryPath);
                        if (!targetFileInfo.Directory.Exists)
                        {
                            targetFileInfo.Directory.Create();
                        }

                        using (var newFile = File.Create(targetFileInfo.FullName))
                        {
                            var buffer = new byte[BUFFER_SIZE];
                            StreamUtils.Copy(zipFile.GetInputStream(entry), newFile, buffer);
                        }
                        // Returning here leaves the loop early; the using blocks still dispose the
                        // new file and the ZipFile.
                        return fullEntryPath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the name of the zip entry.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="fileName">the file name to look for (first found).</param>
        /// <returns>The entry name, or null if no entry has that file name.</returns>
        /// <exception cref="ICSharpCode.SharpZipLib.Zip.ZipException">Thrown when zip stream is invalid</exception>
        public static string GetZipEntryName(Stream stream, string fileName)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(stream, "stream");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(fileName, "fileName");

            // IsStreamOwner is false, so disposing the ZipFile leaves the caller's stream open.
            var zipFile = new ZipFile(stream)
            {
                IsStreamOwner = false
            };
            using (zipFile)
            {
                foreach (ZipEntry zipEntry in zipFile)
                {
                    // Only the file-name part is compared, ignoring case, so "docs/Readme.TXT"
                    // matches "readme.txt" and the full entry name "docs/Readme.TXT" is returned.
                    if (StringComparer.InvariantCultureIgnoreCase.Equals(Path.GetFileName(zipEntry.Name), fileName))
                    {
                        return zipEntry.Name;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Adds each file in its own update session, so one failing file does not lose the ones
        /// already committed. The report entry is added last and lists a "source -&gt; entry" line
        /// for each success and an "Error" line for each failure.
        /// </summary>
        protected IEnumerable<T> ZipFromFlatListToFileInternal<T>(string zipFilePath, IEnumerable<T> filesToAdd, bool throwException, bool preserveDirectoryStructure)
            where T : FileSystemInfo
        {
            QUAREVIAUtils.VerifyArgument(!CollectionsUtil.IsEmpty(filesToAdd), "filesToAdd collection is empty.");

            var addedFiles = new List<T>();
            // FileMode.Create truncates any existing archive at this path.
            using (var zipFileStream = new FileStream(zipFilePath, FileMode.Create))
            {
                using (var zip = ZipFile.Create(zipFileStream))
                {
                    var transform = new FlatListNameTransform();
                    var zipEntryFactory = zip.EntryFactory as ZipEntryFactory;
                    QUAREVIAUtils.VerifyNotNull(zipEntryFactory, "zipEntryFactory not initialized.");
                    // With the Fixed time setting, each entry's timestamp is taken from
                    // FixedDateTime, which is set per file just before its Add.
                    zipEntryFactory.Setting = ZipEntryFactory.TimeSetting.Fixed;
                    
                    // Without the transform, entries keep their full source path as their name;
                    // with it, rooted paths are reduced to unique bare file names.
                    if (!preserveDirectoryStructure)
                    {
                        zip.NameTransform = transform;    
                    }
                    
                    var report = new StringBuilder();
                    foreach (var fileToAdd in filesToAdd)
                    {
                        try
                        {
                            // The source stream is disposed only after CommitUpdate has read it,
                            // because the commit is inside this using block.
                            using (Stream inputStream = CreateStreamToZip(fileToAdd))
                            {
                                string entryPath = fileToAdd.FullName;
                                zipEntryFactory.FixedDateTime = fileToAdd.LastWriteTime;
                                zip.BeginUpdate();
                                zip.Add(new StreamDataSource(inputStream), entryPath);
                                // This lookup has to follow Add, because the transform records the
                                // full-path-to-entry-name mapping only when Add names the entry.
                                if (!preserveDirectoryStructure)
                                {
                                    entryPath = transform.GetAddedEntryName(entryPath);
                                }

                                report.AppendFormat("{0} -> {1}", fileToAdd.FullName, entryPath).AppendLine();
                                zip.CommitUpdate();
                                addedFiles.Add(fileToAdd);
                            }
                        }
                        catch (Exception ex)
                        {
                            // When throwException is true, the first failure stops the whole run
                            // and propagates. The report is not written in that case.
                            if (throwException)
                            {
                                throw;
                            }
                            Log.Warn(ex, "Failed to add file to zip archive: {0}.", fileToAdd);
                            report.AppendFormat("{0} -> Error: {1}", fileToAdd, ex.Message).AppendLine();
                            // Aborting discards only this file's pending update. The files already
                            // committed stay in the archive.
                            if (zip.IsUpdating)
                            {
                                zip.AbortUpdate();
                            }
                        }
                    }
                    

                    // The report is written even if every file failed, so a run that added nothing
                    // still yields an archive holding only the report.
                    try
                    {
                        using (Stream reportStream = new MemoryStream(Encoding.Default.GetBytes(report.ToString())))
                        {
                            zip.BeginUpdate();
                            zip.Add(new StreamDataSource(reportStream), REPORT_FILE_NAME);
                            zip.CommitUpdate();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (throwException)
                        {
                            throw;
                        }

                        Log.Warn(ex, "Failed to add file to zip archive: {0}.", REPORT_FILE_NAME);
                        if (zip.IsUpdating)
                        {
                            zip.AbortUpdate();
                        }
                    }
               
                }
            }

            // Only files whose commit succeeded are returned, in input order.
            return addedFiles;
        }

        protected virtual Stream CreateStreamToZip(FileSystemInfo fileToAdd)
        {
            // FileShare.ReadWrite lets files that other processes hold open for writing still be
            // read.
            var fileStream = new FileStream(fileToAdd.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return fileStream;
        }

        /// <summary>
        /// Zips into memory and rewinds the stream so that the caller can read it from the start.
        /// The caller disposes the stream.
        /// </summary>
        private static MemoryStream ZipFilesToMemoryStream(string sourceDirectory, IEnumerable<string> filesToAdd)
        {
            var stream = new MemoryStream();
            ZipFilesToStream(stream, sourceDirectory, filesToAdd);
            QUAREVIAUtils.Verify(stream.CanSeek, "Error in Zipper. Can't seek in the splice stream.");
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// With filesToAdd null, the whole of sourceDirectory is zipped recursively. Otherwise only
        /// matching file names are added. Entry paths are made relative to sourceDirectory by the
        /// ZipNameTransform set below.
        /// </summary>
        private static void ZipFilesToStream(Stream outputStream, string sourceDirectory, IEnumerable<string> filesToAdd)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(outputStream, "outputStream");
            QUAREVIAUtils.Verify(outputStream.CanWrite, "Can't write to the output stream.");

            ProcessFileHandler processFile = null;

            // IsStreamOwner is false, so disposing the ZipFile leaves outputStream open. The
            // caller keeps ownership, which ZipFilesToMemoryStream needs in order to rewind and
            // return the stream.
            using (ZipFile activeZipFile = ZipFile.Create(outputStream))
            {
                activeZipFile.IsStreamOwner = false;
                activeZipFile.BeginUpdate();

                // Ensure relative path is calculated from the sourceDirectory.
                activeZipFile.NameTransform = new ZipNameTransform(Path.GetFullPath(sourceDirectory));

                if (filesToAdd != null)
	            {
		            foreach (var filePath in filesToAdd)
		            {
                        // Each listed path is resolved to an absolute path, and its own directory
                        // is scanned recursively.
                        var sourceDir = Path.GetDirectoryName(Path.GetFullPath(filePath));
                        var fileName = Path.GetFileName(filePath);
	                    var scanner = new FileSystemScanner(string.Empty);
                        // Any file in that directory tree whose name equals the listed name,
                        // ignoring case, is added. A same-named file in a subdirectory is
                        // therefore included as well.
                        scanner.ProcessFile = (sender, args) =>
                        {
                            if (args != null
                                && args.Name != null
                                && string.Equals(Path.GetFileName(args.Name), fileName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                activeZipFile.Add(args.Name);
                            }

                        };
                        scanner.Scan(sourceDir, true);
		            }
	            }
                else
                {
	                var scanner = new FileSystemScanner(string.Empty);
                    scanner.ProcessFile = processFile = (processFile ?? ((sender, args) => { activeZipFile.Add(args.Name); }));
                    scanner.Scan(sourceDirectory, true);
                }

                activeZipFile.CommitUpdate();
            }
        }

        /// <summary>
        /// The FileStream owns the archive file and is closed by this using block, after
        /// ZipFilesToStream has committed.
        /// </summary>
        private static void ZipFilesToFile(string zipFileName, string sourceDirectory, IEnumerable<string> filesToAdd)
        {
            using (FileStream fileStreamToZip = new FileStream(zipFileName, FileMode.Create))
            {
                ZipFilesToStream(fileStreamToZip, sourceDirectory, filesToAdd);
            }
        }

        /// <summary>
        /// Concatenates the files byte for byte into one MemoryStream, rewound to 0. Missing paths
        /// contribute nothing, so if none exist the result is an empty stream.
        /// </summary>
        private static Stream SpliceFilesToStream(IEnumerable<string> filesToSplice)
        {
            var spliceStream = new MemoryStream();
            foreach (string filePath in filesToSplice)
            {
                if (!File.Exists(filePath))
                    continue;

                using (var fileStream = File.OpenRead(filePath))
                {
                    var dataBuffer = new byte[BUFFER_SIZE];
                    StreamUtils.Copy(fileStream, spliceStream, dataBuffer);
                }
            }
            QUAREVIAUtils.Verify(spliceStream.CanSeek, "Error in Zipper. Can't seek in the splice stream.");
            spliceStream.Seek(0, SeekOrigin.Begin);
            return spliceStream;
        }

        /// <summary>
        /// Returns the combined path, unnormalised, only if its full form is the directory itself
        /// or lies inside it; otherwise it throws.
        /// </summary>
        private static string GetEntryPathInDirectory(string directory, string entryName)
        {
            string entryPath = Path.Combine(directory, entryName);
            string separator = Path.DirectorySeparatorChar.ToString();
            // Trailing separators are trimmed on both paths so that "C:\out\" and "C:\out" compare
            // as equal.
            string fullDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullEntryPath = Path.GetFullPath(entryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // The separator is appended before the prefix test so that "C:\out2\f" is not treated
            // as inside "C:\out". An entry such as "../x.txt" under "C:\out" resolves to
            // "C:\x.txt" and throws.
            if (!string.Equals(fullEntryPath, fullDirectory, StringComparison.OrdinalIgnoreCase)
                && !fullEntryPath.StartsWith(fullDirectory + separator, StringComparison.OrdinalIgnoreCase))
            {
                throw new ZipEntryNotInContainedInDirectory(string.Format("Zip entry '{0}' is outside of directory '{1}'.", entryName, directory));
            }

            return entryPath;
        }

        /// <summary>
        /// Saves the file's security descriptor, commits, and then writes that descriptor back onto
        /// the archive path, so the archive's ACL after the commit matches the ACL it had before.
        /// Requires zipFile to be backed by a named file on disk.
        /// </summary>
        private static void CommitUpdateAndPreserveAccessControl(ZipFile zipFile)
        {
            byte[] securityDescriptor = File.GetAccessControl(zipFile.Name).GetSecurityDescriptorBinaryForm();
            zipFile.CommitUpdate();
    
            var fileSecurity = new FileSecurity();
            fileSecurity.SetSecurityDescriptorBinaryForm(securityDescriptor);
            File.SetAccessControl(zipFile.Name, fileSecurity);
        }

        private static Regex FileMaskToRegex(string fileMask, bool fullTextMatch)
        {
            // Escapes the mask and then turns the escaped wildcards back into regex tokens. For
            // example, "a?.*" becomes "a.\..*": "?" matches any one character and "*" matches any
            // run of characters.
            string pattern = Regex.Escape(fileMask).Replace("\\?", ".").Replace("\\*", ".*");
            if (fullTextMatch)
            {
                // Anchoring makes "*.log" match "x.log" but not "x.log.bak". Unanchored, the
                // pattern matches anywhere in the text.
                pattern = string.Format("^{0}$", pattern);
            }

            return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        /// <summary>
        /// Returns true only when the entry matches none of the regexes. A match means the entry is
        /// kept, and an empty regex list deletes everything.
        /// </summary>
        private static bool ShouldDeleteEntry(string entry, IEnumerable<Regex> skipRegexs)
        {
            foreach (Regex fileToSkipRegex in skipRegexs)
            {
                if (fileToSkipRegex.IsMatch(entry))
                {
                    return false;
                }
            }

            return true;
        }
    }
    /// <summary>
    /// Names zip entries for the flat-list path: directories get the default transform, and rooted
    /// file paths are reduced to their file name, with " (n)" added on a repeated name. One
    /// instance must stay with one archive, because it remembers every name it has produced.
    /// </summary>
    public class FlatListNameTransform : INameTransform
    {

        public string TransformDirectory(string name)
        {
            return new ZipNameTransform().TransformDirectory(name);
        }

        /// <summary>
        /// Non-rooted names pass through unchanged and are not recorded. Null or empty input gives
        /// an empty string.
        /// </summary>
        public string TransformFile(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            string result = name;
            if (Path.IsPathRooted(name))
            {
                var file = Path.GetFileName(name);
                result = file;
                int state;
                // A repeated file name, compared ignoring case, gets the next counter. For
                // example, C:\a\x.txt gives "x.txt" with counter 0, D:\b\x.txt gives "x (1).txt",
                // and a third x.txt gives "x (2).txt".
                if (_addedFiles.TryGetValue(file, out state))
                {
                    result = string.Format("{0} ({2}){1}", Path.GetFileNameWithoutExtension(file), Path.GetExtension(file), ++state);
                }
                // On a first sighting, TryGetValue leaves state at 0, so 0 is stored. Later calls
                // store the incremented value.
                _addedFiles[file] = state;
                _addedFilesNames[name] = result;
            }

            return result;
        }

        /// <summary>
        /// Maps a full source path back to the entry name it was given. Paths never seen by
        /// TransformFile come back unchanged.
        /// </summary>
        public string GetAddedEntryName(string entryName)
        {
            string result;
            return _addedFilesNames.TryGetValue(entryName, out result) ? result : entryName;
        }

        /// <summary>
        /// Holds the last duplicate counter per bare file name, ignoring case.
        /// </summary>
        private readonly Dictionary<string, int> _addedFiles = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Maps each full source path to its final entry name, for the report.
        /// </summary>
        private readonly Dictionary<string, string> _addedFilesNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
    }
}
