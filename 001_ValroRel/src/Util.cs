/*
 * Decides whether a version reported as "major.minor.patch build N" is supported by comparing it
 * with a cutoff version read from a file in the home directory. ParseVersion turns such text into
 * a four-part Version. IsHsVersionSupported loads the cutoff once under a lock, caches it in a
 * static field, and accepts a version only if it is strictly greater than the cutoff.
 */
using MelbeRa;
using Serilog;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using System;
using System.IO;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AlsaRo;
namespace ValroRel {
    public class Util {

        static object lockObj = new object();
        readonly static string hsNotSupportedVersionFile = $"{HSToolCaller.getHomeDir()}/HS_NOT_SUPPORTED.VERSION";
        private static Version hsNotSupportedVersion;
        /// <summary>
        /// The dots are unescaped, so any single character may separate the numbers; "1.2.3 build
        /// 4" yields Version 1.2.3.4.
        /// </summary>
        readonly static Regex hsVersionRegex = new Regex(@"(\d+).(\d+).(\d+)\s*build\s*(\d+)", RegexOptions.IgnoreCase);


        public static Version ParseVersion(string versionStr) {
            Match match = hsVersionRegex.Match(versionStr);
            if (match.Success) {
                // A digit run larger than int.MaxValue makes int.Parse throw an OverflowException.
                return new Version(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value), int.Parse(match.Groups[4].Value));
            } else {
                return null;
            }
        }

        public static bool IsHsVersionSupported(Version hsVersion) {
            lock (lockObj) {
                // The cutoff is read only on the first call, so later edits to the file are not
                // seen until the process restarts.
                if (hsNotSupportedVersion == null) {
                    if (!File.Exists(hsNotSupportedVersionFile)) {
                        // If there is no file, all versions are supported
                        hsNotSupportedVersion = new Version(0, 0, 0, 0);
                    } else {
                        string hsNotSupportedVersionStr = File.ReadAllText(hsNotSupportedVersionFile);
                        if (string.IsNullOrEmpty(hsNotSupportedVersionStr)) {
                            // If there is no version number in the file, all versions are supported
                            hsNotSupportedVersion = new Version(0, 0, 0, 0);
                        } else {
                            hsNotSupportedVersionStr = hsNotSupportedVersionStr.Trim();
                            Version currNotSupportedVersion = ParseVersion(hsNotSupportedVersionStr);
                            if (currNotSupportedVersion != null) {
                                hsNotSupportedVersion = currNotSupportedVersion;
                            } else {
                                // Text that doesn't match the pattern becomes a very high cutoff,
                                // so almost no version counts as supported.
                                hsNotSupportedVersion = new Version(9999, 9999, 9999, 9999);
                            }
                        }
                    }
                }
            }
            return hsVersion.CompareTo(hsNotSupportedVersion) > 0;
        }
    }
}
