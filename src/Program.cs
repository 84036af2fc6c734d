using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows;
using SytaTia.Resources;

namespace SytaTia
{
    internal static class Program
    {
        public static readonly string IxtelinFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixtelin");

        /// <summary>
        /// WPF requires an STA thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var options = CliOptions.Parse(args);
            if (options.ParseError != null)
            {
                Console.Error.WriteLine(options.ParseError);
                return 2;
            }
            // Help, then version, are handled before anything that can throw, and help wins when
            // both are given.
            if (options.ShowHelp)
            {
                Console.WriteLine("Usage: SytaTia [-h|--help] [-v|--version] [--check-update]");
                Console.WriteLine("       SytaTia [-c|--collect] [-o|--output DIR] [--thx] [--mappings] [--date yyyy-MM-dd] [--time HH:mm]");
                return 0;
            }
            if (options.ShowVersion)
            {
                // Three components, e.g. "1.0.0".
                Console.WriteLine(typeof(Program).Assembly.GetName().Version.ToString(3));
                return 0;
            }
            try
            {
                // Update check takes precedence over --collect. With neither, the window opens.
                if (options.CheckUpdate)
                {
                    var update = UpdateChecker.Check(ConfigurationManager.AppSettings["UpdateUrl"]);
                    Console.WriteLine(update.IsNewer
                        ? string.Format(Strings.NewVersionAvailable, update.LatestVersion) + " " + update.DownloadUrl
                        : "SytaTia is up to date.");
                    return 0;
                }
                if (options.Collect)
                {
                    Console.WriteLine(LogCollector.Collect(options, IxtelinFolder, null, CancellationToken.None));
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            return ShowWindow(options);
        }

        private static int ShowWindow(CliOptions options)
        {
            return new Application().Run(new MainWindow(options));
        }
    }
}
