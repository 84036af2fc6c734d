/*
 * Converts the command-line argument array into a CliOptions whose public fields the caller reads
 * afterward. Parse walks the arguments once, sets switches and takes the following argument as the
 * value for --output, --date and --time. Flags match case-insensitively, unknown arguments are
 * ignored, and bad values set ParseError instead of throwing.
 */
namespace SytaTia
{
    /// <summary>
    /// Parsed command-line options.
    /// </summary>
    internal class CliOptions
    {
        public bool ShowHelp;
        public bool ShowVersion;
        public bool CheckUpdate;
        public bool Collect;            // create a zip automatically and exit (no GUI)
        public string OutputDirectory;  // optional override for the zip destination
        public bool IncludeThx;              // THX / audio-stack diagnostics (only collected with --thx)
        public bool IncludeMappings;         // device-mappings / app-profile diagnostics

        // --date yyyy-MM-dd / --time HH:mm - the issue/report date & approximate time.
        // They default to the system clock when not given.
        public System.DateTime IssueDate = System.DateTime.Today;
        public int Hour   = System.DateTime.Now.Hour;
        public int Minute = System.DateTime.Now.Minute;

        /// <summary>
        /// Each error assignment overwrites the last, so only the final failure is kept, and a
        /// later valid flag does not clear it.
        /// </summary>
        public string ParseError;       // non-null when a flag value was invalid

        public static CliOptions Parse(string[] args)
        {
            var o = new CliOptions();
            // A null array yields the defaults: every switch off, date and time from the system
            // clock.
            if (args == null) return o;

            for (int i = 0; i < args.Length; i++)
            {
                // A null element becomes empty and matches no case; values are read from the
                // original array, so output paths keep their case.
                var a = (args[i] ?? string.Empty).ToLowerInvariant();
                switch (a)
                {
                    case "-h": case "/?": case "--help":
                        o.ShowHelp = true; break;
                    case "-v": case "--version":
                        o.ShowVersion = true; break;
                    case "--check-update":
                        o.CheckUpdate = true; break;
                    case "-c": case "--collect":
                        o.Collect = true; break;
                    case "-o": case "--output":
                        // The pre-increment consumes the value so the loop never reinterprets it
                        // as a flag.
                        if (i + 1 < args.Length) o.OutputDirectory = args[++i];
                        else o.ParseError = "--output requires a directory path.";
                        break;
                    case "--thx":      o.IncludeThx      = true; break;
                    case "--mappings": o.IncludeMappings = true; break;

                    case "--date":
                        if (i + 1 < args.Length)
                        {
                            System.DateTime d;
                            // On failure the value is still consumed and IssueDate keeps its
                            // default, so a single-digit month or day is rejected.
                            if (System.DateTime.TryParseExact(args[++i], "yyyy-MM-dd",
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    System.Globalization.DateTimeStyles.None, out d))
                                o.IssueDate = d;
                            else
                                o.ParseError = "Invalid --date value. Use the format yyyy-MM-dd.";
                        }
                        else o.ParseError = "--date requires a value (yyyy-MM-dd).";
                        break;
                    case "--time":
                        if (i + 1 < args.Length)
                        {
                            System.DateTime t;
                            // Accepting both formats lets "9:05" and "09:05" give hour 9, minute
                            // 5, while "25:00" fails and leaves the defaults.
                            if (System.DateTime.TryParseExact(args[++i], new[] { "HH:mm", "H:mm" },
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    System.Globalization.DateTimeStyles.None, out t))
                            { o.Hour = t.Hour; o.Minute = t.Minute; }
                            else
                                o.ParseError = "Invalid --time value. Use the format HH:mm.";
                        }
                        else o.ParseError = "--time requires a value (HH:mm).";
                        break;
                }
            }
            // When a flag repeats, its last value wins.
            return o;
        }
    }
}
