using System;
using System.Net;

namespace SytaTia
{
    /// <summary>
    /// Reads a text file whose first non-empty line is a version and whose second is the download
    /// link.
    /// </summary>
    internal class UpdateChecker
    {
        public Version LatestVersion;
        public string DownloadUrl;

        public bool IsNewer
        {
            // An equal version is not newer.
            get { return LatestVersion > typeof(UpdateChecker).Assembly.GetName().Version; }
        }

        public static UpdateChecker Check(string address)
        {
            using (var client = new WebClient())
            {
                // Splitting on both '\r' and '\n' with empty entries removed accepts LF and CRLF
                // files alike.
                string[] lines = client.DownloadString(address).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                return new UpdateChecker { LatestVersion = new Version(lines[0].Trim()), DownloadUrl = lines[1].Trim() };
            }
        }
    }
}
