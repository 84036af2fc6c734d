using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SytaTia.Resources;

namespace SytaTia
{
    /// <summary>
    /// Carries a user-facing reason plus a suggestion. Suggestion may be null, as for the missing
    /// Synapse folder, and the window then shows an empty last line.
    /// </summary>
    internal class CollectionFailedException : Exception
    {
        public readonly string Suggestion;

        public CollectionFailedException(string reason, string suggestion) : base(reason)
        {
            Suggestion = suggestion;
        }
    }

    internal static class LogCollector
    {
        /// <summary>
        /// 25 MiB, i.e. 26,214,400 bytes. The finished zip must not exceed this.
        /// </summary>
        private const long SizeLimit = 25L * 1024 * 1024;

        /// <summary>
        /// Copies the selected logs into a private temp folder, zips them into the output folder
        /// and returns the zip path. On any exception, including cancellation and the size check,
        /// the zip this call created is deleted. The temp folder is always removed.
        /// </summary>
        public static string Collect(CliOptions options, string ixtelinFolder, IProgress<string> progress, CancellationToken token)
        {
            string synapseLogs = Path.Combine(ixtelinFolder, "Synapse", "Logs");
            // Synapse logs are mandatory. THX logs and the mapping store are copied only if their
            // folders exist.
            if (!Directory.Exists(synapseLogs))
                throw new CollectionFailedException(Strings.RequiresSynapse, null);

            // A fresh GUID folder per run, so concurrent runs never share or delete each other's
            // files.
            string temp = Path.Combine(Path.GetTempPath(), "SytaTia-" + Guid.NewGuid().ToString("N"));
            string logs = Path.Combine(temp, "logs");
            string output = options.OutputDirectory ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string zip = Path.Combine(output, "IxtelinLogs-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".zip");
            bool zipCreated = false;
            try
            {
                progress?.Report(Strings.CollectingStatus);
                // The destination layout inside logs becomes the entry layout inside the zip.
                CopyFolder(synapseLogs, Path.Combine(logs, "Synapse", "Logs"), token);
                if (options.IncludeThx)
                    CopyFolder(Path.Combine(ixtelinFolder, "THX", "Logs"), Path.Combine(logs, "THX", "Logs"), token);
                if (options.IncludeMappings)
                {
                    // The store is copied outside logs and read from the copy. Only the readable
                    // mappings.txt gets zipped, and the live store is never opened.
                    string store = Path.Combine(temp, "leveldb");
                    CopyFolder(Path.Combine(ixtelinFolder, "Synapse", "Local Storage", "leveldb"), store, token);
                    WriteMappings(store, Path.Combine(logs, "mappings.txt"));
                }
                File.WriteAllText(Path.Combine(logs, "issue.txt"), string.Format(CultureInfo.InvariantCulture,
                    "{0:yyyy-MM-dd} {1:00}:{2:00}", options.IssueDate, options.Hour, options.Minute));

                progress?.Report(Strings.ProcessingStatus);
                Directory.CreateDirectory(output);
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    // Set only after Open succeeded, so the catch never deletes a same-named file
                    // this call did not create.
                    zipCreated = true;
                    foreach (string file in Directory.GetFiles(logs, "*", SearchOption.AllDirectories))
                    {
                        token.ThrowIfCancellationRequested();
                        // The relative path keeps subfolders. Backslashes become '/' so entries
                        // read "Synapse/Logs/synapse.log".
                        archive.CreateEntryFromFile(file, file.Substring(logs.Length + 1).Replace('\\', '/'));
                    }
                }
                // Measured after the archive is disposed, because the file length is final only
                // then. The throw falls into the catch below, which deletes the oversized zip.
                if (new FileInfo(zip).Length > SizeLimit)
                    throw new CollectionFailedException(Strings.FailLimitReason, Strings.FailLimitSuggestion);
                return zip;
            }
            catch
            {
                if (zipCreated)
                    File.Delete(zip);
                throw;
            }
            finally
            {
                // Runs after the catch, so the temp folder goes in every outcome.
                if (Directory.Exists(temp))
                    Directory.Delete(temp, true);
            }
        }

        private static void CopyFolder(string from, string to, CancellationToken token)
        {
            // A missing source is skipped without error. WriteMappings then relies on LevelDB to
            // report the missing store.
            if (!Directory.Exists(from))
                return;
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                token.ThrowIfCancellationRequested();
                // LevelDB's LOCK file holds no data, and a running app may keep it locked.
                if (Path.GetFileName(file) == "LOCK")
                    continue;
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// Dumps every key/value pair of the copied LevelDB store as "key = value" lines in key
        /// order, as UTF-8 without BOM.
        /// </summary>
        private static void WriteMappings(string store, string mappings)
        {
            IntPtr options = LevelDB.leveldb_options_create();
            IntPtr error;
            // Disabled so a missing or empty store fails with an IOException instead of silently
            // producing an empty file.
            LevelDB.leveldb_options_set_create_if_missing(options, 0);
            IntPtr db = LevelDB.leveldb_open(options, store, out error);
            LevelDB.leveldb_options_destroy(options);
            if (error != IntPtr.Zero)
            {
                string text = Marshal.PtrToStringAnsi(error);
                // The error string is allocated by LevelDB and must be released after copying it
                // to a managed string.
                LevelDB.leveldb_free(error);
                throw new IOException(text);
            }

            IntPtr readOptions = LevelDB.leveldb_readoptions_create();
            IntPtr iterator = LevelDB.leveldb_create_iterator(db, readOptions);
            try
            {
                using (var writer = new StreamWriter(mappings, false, new UTF8Encoding(false)))
                {
                    for (LevelDB.leveldb_iter_seek_to_first(iterator); LevelDB.leveldb_iter_valid(iterator) != 0; LevelDB.leveldb_iter_next(iterator))
                    {
                        UIntPtr keyLength, valueLength;
                        string key = Read(LevelDB.leveldb_iter_key(iterator, out keyLength), keyLength);
                        writer.WriteLine(key + " = " + Read(LevelDB.leveldb_iter_value(iterator, out valueLength), valueLength));
                    }
                }
            }
            finally
            {
                // The iterator must be destroyed before the database is closed.
                LevelDB.leveldb_iter_destroy(iterator);
                LevelDB.leveldb_readoptions_destroy(readOptions);
                LevelDB.leveldb_close(db);
            }
        }

        /// <summary>
        /// Copies a native buffer of the given length and decodes it as UTF-8, so non-ASCII text
        /// such as an en dash survives.
        /// </summary>
        private static string Read(IntPtr data, UIntPtr length)
        {
            var bytes = new byte[(int)length];
            Marshal.Copy(data, bytes, 0, bytes.Length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
