using System;
using System.IO;
using Xunit;

namespace SytaTia
{
    public class ProgramTests
    {
        [Fact]
        public void ParsesEveryFlag()
        {
            // Mixes short and long forms. A single-digit hour like "9:05" is accepted.
            var o = CliOptions.Parse(new[] { "--help", "-v", "--check-update", "-c", "-o", "Out", "--thx", "--mappings", "--date", "2026-12-01", "--time", "9:05" });

            Assert.True(o.ShowHelp && o.ShowVersion && o.CheckUpdate && o.Collect && o.IncludeThx && o.IncludeMappings);
            Assert.Equal("Out", o.OutputDirectory);
            Assert.Equal(new DateTime(2026, 12, 1), o.IssueDate);
            Assert.Equal(9, o.Hour);
            Assert.Equal(5, o.Minute);
            Assert.Null(o.ParseError);
        }

        [Fact]
        public void ReportsBadValues()
        {
            // Month 13 and hour 24 are out of range. -o without a value is rejected.
            Assert.StartsWith("Invalid --date", CliOptions.Parse(new[] { "--date", "2026-13-01" }).ParseError);
            Assert.StartsWith("Invalid --time", CliOptions.Parse(new[] { "--time", "24:00" }).ParseError);
            Assert.StartsWith("--output requires", CliOptions.Parse(new[] { "-o" }).ParseError);
        }

        [Fact]
        public void MainPrintsUsageAndVersionAndRejectsBadArguments()
        {
            var output = new StringWriter();
            Console.SetOut(output);
            // Swallows the parse error text written by the last call.
            Console.SetError(new StringWriter());

            // The test expects "/?" to print usage.
            Assert.Equal(0, Program.Main(new[] { "/?" }));
            Assert.Contains("--collect", output.ToString());
            Assert.Equal(0, Program.Main(new[] { "--version" }));
            // EndsWith because output accumulates across calls. The test assumes assembly version
            // 1.0.0.
            Assert.EndsWith("1.0.0" + Environment.NewLine, output.ToString());
            // Parsing fails on the non-ISO date before any collection starts.
            Assert.Equal(2, Program.Main(new[] { "--collect", "--date", "1.12.2026" }));
        }

        [Fact]
        public void UpdateCheckerComparesWithOwnVersion()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "1.1.0\nhttp://127.0.0.1:8765/\n");
            // WebClient also reads file URIs, so no server is needed.
            var update = UpdateChecker.Check(new Uri(file).AbsoluteUri);
            Assert.True(update.IsNewer);
            Assert.Equal("http://127.0.0.1:8765/", update.DownloadUrl);

            // The own version with CRLF endings must parse and compare as not newer.
            File.WriteAllText(file, typeof(Program).Assembly.GetName().Version + "\r\nhttp://127.0.0.1:8765/\r\n");
            Assert.False(UpdateChecker.Check(new Uri(file).AbsoluteUri).IsNewer);
            File.Delete(file);
        }
    }
}
