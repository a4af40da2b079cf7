/*
 * Checks that the driver accepts a file and a folder inside a fresh test share and reports the
 * share's version string, and that a path outside any share throws Win32Exception. Dispose deletes
 * the share.
 */
using System;
using System.ComponentModel;
using System.IO;
using ValroRel;
using Xunit;

namespace Dalvara.Tests
{
    public class DriverTests : IDisposable
    {
        readonly TestShare share = new TestShare();

        public void Dispose() => share.Dispose();

        [Fact]
        public void IsDalvaraPathReadsTheSharesVersion()
        {
            var driver = new DalvaraIoctlDriver();
            Assert.True(driver.isDalvaraPath(share.File, out var version));
            Assert.Equal(TestShare.Version, version);
            Assert.True(driver.isDalvaraPath(share.Docs, out version));
            Assert.Equal(new Version(2, 4, 1, 117), ValroRel.Util.ParseVersion(version));
            Assert.Throws<Win32Exception>(() => driver.isDalvaraPath(Path.GetTempPath(), out version));
        }
    }
}
