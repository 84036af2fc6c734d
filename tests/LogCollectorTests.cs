using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using SytaTia.Resources;
using Xunit;

namespace SytaTia
{
    public class LogCollectorTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own fake Ixtelin folder, removed in Dispose.
        /// </summary>
        private readonly string ixtelin = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly CliOptions options = new CliOptions { IncludeThx = true, IncludeMappings = true, IssueDate = new DateTime(2026, 12, 1), Hour = 14, Minute = 5 };

        public LogCollectorTests()
        {
            Write("Synapse/Logs/synapse.log", "s");
            // A nested folder verifies that subfolders are copied with their paths.
            Write("Synapse/Logs/old/synapse1.log", "o");
            Write("THX/Logs/thx.log", "t");
            // Inside the fake folder, so Dispose also removes produced zips.
            options.OutputDirectory = Path.Combine(ixtelin, "out");
        }

        private void Write(string name, string text)
        {
            string file = Path.Combine(ixtelin, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        public void Dispose()
        {
            Directory.Delete(ixtelin, true);
        }

        private void CopyStore()
        {
            string store = Directory.CreateDirectory(Path.Combine(ixtelin, "Synapse/Local Storage/leveldb")).FullName;
            // Fixture store shipped next to the test binaries.
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "leveldb")))
                File.Copy(file, Path.Combine(store, Path.GetFileName(file)));
        }

        private static string Entry(ZipArchive zip, string name)
        {
            using (var reader = new StreamReader(zip.GetEntry(name).Open()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void CollectsLogsMappingsAndIssueTime()
        {
            CopyStore();
            string path = LogCollector.Collect(options, ixtelin, null, CancellationToken.None);

            Assert.Equal(options.OutputDirectory, Path.GetDirectoryName(path));
            using (var zip = ZipFile.OpenRead(path))
            {
                // Ordinal order puts uppercase "THX" before lowercase "issue".
                Assert.Equal(new[] { "Synapse/Logs/old/synapse1.log", "Synapse/Logs/synapse.log", "THX/Logs/thx.log", "issue.txt", "mappings.txt" },
                    zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
                // LevelDB yields keys sorted, hence mouse before profile. The en dash checks UTF-8
                // decoding.
                Assert.Equal("mouse = button5=copy" + Environment.NewLine + "profile = Gaming – default" + Environment.NewLine, Entry(zip, "mappings.txt"));
                // Minute 5 is padded to "05".
                Assert.Equal("2026-12-01 14:05", Entry(zip, "issue.txt"));
            }
        }

        [Fact]
        public void FailsWithoutStoreAndWithoutSynapse()
        {
            // IncludeMappings is on but no store exists. The copy skips it, and opening with
            // create_if_missing off throws.
            var error = Assert.Throws<IOException>(() => LogCollector.Collect(options, ixtelin, null, CancellationToken.None));
            Assert.Contains("does not exist", error.Message);


            // Without Synapse logs the precondition fails before anything is copied.
            Directory.Delete(Path.Combine(ixtelin, "Synapse/Logs"), true);
            var missing = Assert.Throws<CollectionFailedException>(() => LogCollector.Collect(options, ixtelin, null, CancellationToken.None));
            Assert.Equal(Strings.RequiresSynapse, missing.Message);
        }

        private class CancelOnZipping : IProgress<string>
        {
            public readonly CancellationTokenSource Source = new CancellationTokenSource();

            /// <summary>
            /// Cancels once copying is done, so the first per-entry check throws after the zip file
            /// was created.
            /// </summary>
            public void Report(string status)
            {
                if (status == Strings.ProcessingStatus)
                    Source.Cancel();
            }
        }

        [Fact]
        public void CancelledCollectionLeavesNothing()
        {
            CopyStore();
            var progress = new CancelOnZipping();
            Assert.Throws<OperationCanceledException>(() => LogCollector.Collect(options, ixtelin, progress, progress.Source.Token));

            Assert.Empty(Directory.GetFiles(options.OutputDirectory));
            // Searches the whole temp folder, so any SytaTia- folder there fails the test.
            Assert.Empty(Directory.GetDirectories(Path.GetTempPath(), "SytaTia-*"));
        }
    }
}
