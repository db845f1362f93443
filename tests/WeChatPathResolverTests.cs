/*
 * Each test builds registry keys under HKCU\SOFTWARE\Tencent, install folders under a random
 * temporary root and plugin files under the profile's AppData. It then calls
 * WeChatPathResolver.GetWeChatPaths and compares the executable path, the install folder and the
 * version prefix as one tuple. The constructor runs Dispose first, so any leftovers from an
 * earlier run are cleared before the test builds its own state.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace wxocr.Tests
{
    // Each case starts and ends with no Tencent keys in Mono's registry and no plugin folders under the profile.
    public class WeChatPathResolverTests : IDisposable
    {
        private static readonly string Profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public WeChatPathResolverTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Passing false makes the call do nothing when the key is absent.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Tencent", false);
            foreach (string dir in new[] { root, Path.Combine(Profile, "AppData") })
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        // Registers an install folder under the key and returns its version folder.
        private string Install(string keyName, string versionDir)
        {
            // Each install folder is named after its registry key, so a version 3 and a version 4
            // install can exist side by side.
            string installPath = Path.Combine(root, keyName);
            Directory.CreateDirectory(Path.Combine(installPath, versionDir));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Tencent\" + keyName))
            {
                key.SetValue("InstallPath", installPath);
            }
            return Path.Combine(installPath, versionDir);
        }

        private static string Plugin(string pluginsDir, string file)
        {
            // The path goes through one numbered folder level before extracted, and the file is
            // created there with empty content.
            string extracted = Path.Combine(Profile, "AppData/Roaming/Tencent", pluginsDir, "7", "extracted");
            Directory.CreateDirectory(extracted);
            File.WriteAllText(Path.Combine(extracted, file), "");
            return Path.Combine(extracted, file);
        }

        private static (string, string, string) Resolve()
        {
            var paths = WeChatPathResolver.GetWeChatPaths();
            // Backslashes are turned into slashes so the results compare equal to the Path.Combine
            // paths built here on Mono; the null-conditional calls let missing results stay null.
            return (paths.OcrExePath?.Replace('\\', '/'), paths.InstallDir?.Replace('\\', '/'), paths.VersionPrefix);
        }

        [Fact]
        public void Version4WithPluginGivesItsDll()
        {
            string dir = Install("Weixin", "4.0.5.13");
            string dll = Plugin("xwechat/XPlugin/Plugins/WeChatOcr", "wxocr.dll");
            Assert.Equal((dll, dir, "4.x"), Resolve());
        }

        [Fact]
        public void Version4WithoutPluginDoesNotFallBackTo3()
        {
            string dir = Install("Weixin", "4.0.5.13");
            Install("WeChat", "[3.9.12.17]");
            Plugin("WeChat/XPlugin/Plugins/WeChatOCR", "WeChatOCR.exe");
            // Even with a complete version 3 install and plugin present, a version 4 install wins
            // and reports no executable.
            Assert.Equal((null, dir, "4.x"), Resolve());
        }

        [Fact]
        public void Only3GivesItsExe()
        {
            string dir = Install("WeChat", "[3.9.12.17]");
            string exe = Plugin("WeChat/XPlugin/Plugins/WeChatOCR", "WeChatOCR.exe");
            Assert.Equal((exe, dir, "3.x"), Resolve());
        }

        [Fact]
        public void NoInstallGivesNulls()
        {
            // The casts give the expected tuple the same (string, string, string) type as
            // Resolve's result.
            Assert.Equal(((string)null, (string)null, (string)null), Resolve());
        }
    }
}
