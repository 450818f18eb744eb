/*
 * Checks three installer behaviours with xUnit: AppConfig exposes version "1.0.0" and install size
 * "300", InstallService.UnZip extracts the program, uninstaller and icon once Costura's loader is
 * attached, and the loader returns null for a name it does not list.
 */
using System;
using System.IO;
using Xunit;

namespace Installer.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void AppConfigReadsVersionAndInstallSizeFromMainConfig()
        {
            var appConfig = new AppConfig();

            Assert.Equal("1.0.0", appConfig.Version);
            Assert.Equal("300", appConfig.InstallSize);
        }

        [Fact]
        public void UnZipExtractsTheBundledProgramWithSharpZipLibServedFromTheExe()
        {
            // With the zip library absent from the base directory, UnZip can only find it through
            // the loader attached next.
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ICSharpCode.SharpZipLib.dll")));
            Costura.AssemblyLoader.Attach();
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            try
            {
                InstallService.UnZip(path);

                Assert.True(File.Exists(Path.Combine(path, "SolreNoStudent.exe")));
                Assert.True(File.Exists(Path.Combine(path, "SolreNoStudentUnInstaller.exe")));
                Assert.True(File.Exists(Path.Combine(path, "logo.ico")));
            }
            finally
            {
                // Recursive delete clears the extracted files even when an assertion fails.
                Directory.Delete(path, true);
            }
        }

        [Fact]
        public void LoaderResolvesUnlistedNameToNull()
        {
            Assert.Null(Costura.AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs("Unlisted.Library, Version=1.0.0.0")));
        }
    }
}
