using System;
using System.Diagnostics;
using System.IO;

namespace Dalvara.Tests
{
    // A Dalvara share in a temp folder for the `hs` stand-in: docs/ and docs/a.txt beneath it, and
    // HS_HOME at a home folder that links the install folder's programs and refuses "1.0.0 build 1".
    // Mono takes a backslashed program's application base from its last '/', so MONO_PATH names out/.
    public class TestShare : IDisposable
    {
        public const string Version = "2.4.1 build 117";
        public static readonly string Install = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "out"));
        public static readonly string Home = MakeHome();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "share-" + Guid.NewGuid().ToString("N"));
        public string Docs => Path.Combine(Root, "docs");
        public string File => Path.Combine(Root, "docs", "a.txt");

        public TestShare(string version = Version)
        {
            Environment.SetEnvironmentVariable("HS_HOME", Home);
            Environment.SetEnvironmentVariable("MONO_PATH", Install);
            Directory.CreateDirectory(Path.Combine(Root, ".dalvara"));
            Directory.CreateDirectory(Docs);
            System.IO.File.WriteAllText(File, "hello");
            System.IO.File.WriteAllText(Path.Combine(Root, ".dalvara", "share.json"), "{ \"build\": \"version " + version + " release\", " +
                "\"labels\": { \"1\": \"Urgent\", \"2\": \"Review\" }, \"sites\": { \"1\": \"London\", \"2\": \"Paris\" }, " +
                "\"attributes\": { \"RATING\": \"INTEGER\", \"IMPORTANCE\": \"INTEGER\", \"SELECTED\": \"LOGICAL\", \"COLORS\": \"TABLE\", \"NOTE\": \"TEXT\" } }");
        }

        static string MakeHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "hs-home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            foreach (string name in Directory.GetFileSystemEntries(Install))
            {
                Process.Start("ln", $"-s \"{name}\" \"{Path.Combine(home, Path.GetFileName(name))}\"").WaitForExit();
            }
            System.IO.File.WriteAllText(Path.Combine(home, "HS_NOT_SUPPORTED.VERSION"), "1.0.0 build 1");
            return home;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
