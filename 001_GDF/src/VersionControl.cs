using System;
using System.Net.Http;
using System.Net;
using Urho;
using System.IO;

namespace GDF
{
    public class VersionControl
    {
        public const string VERSION = "20.06";
        
        public static string LatestVersion
        {
            get
            {
                string[] versionInfo = getVersionInfo();
                // A line such as "label:value" splits into ["label", "value"], and the second part
                // is returned.
                string[] versionInfoParts = versionInfo[1].Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

                return versionInfoParts[1];
            }
        }

        public static bool VersionIsActive
        {
            get
            {
                string[] versionInfo = getVersionInfo();
                // The line is split on both ':' and ',', so the label is compared as well. Each
                // trimmed part is matched exactly against VERSION.
                string[] versionInfoParts = versionInfo[0].Split(new string[] { ":", "," }, StringSplitOptions.RemoveEmptyEntries);

                foreach(string v in versionInfoParts)
                {
                    if (VERSION == v.Trim()) return true;
                }
                return false;
            }
        }

        public static string RegisteredTo
        {
            get
            {
                // The first line of the local key file is sent as the key, and the first line of
                // the reply, trimmed, is the name. It returns null when there is no file, no reply
                // line or an empty first line.
                if (!File.Exists("registrationkey.txt")) return null;
                StreamReader reader = File.OpenText("registrationkey.txt");
                string key = reader.ReadLine();
                reader.Dispose();
                string[] s = getRegistrationName(key);
                if (s.Length == 0) return null;
                if (string.IsNullOrEmpty(s[0])) return null;
                return s[0].Trim();
            }
        }

        private static string[] getVersionInfo()
        {
            return GetHttpFileLines("versions.txt");
        }
        private static string[] getRegistrationName(string key)
        {
            return GetHttpFileLines("registrationkeys.php?key=" + key);
        }

        private static string[] GetHttpFileLines(string filename)
        {
            var request = (HttpWebRequest)WebRequest.Create("https://updates.example/gdf/" + filename);

            request.Method = "GET";
            request.Accept = "text/html";
            request.UserAgent = "GDF";

            var response = (HttpWebResponse)request.GetResponse();
            string responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

            // Only "\n" splits lines, so a "\r" from CRLF endings stays on each line; the callers
            // that Trim drop it.
            return responseString.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
