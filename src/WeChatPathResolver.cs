/*
 * Finds an installed WeChat and its OCR component by reading the current user's registry and
 * checking folders under the user profile. It returns the OCR binary path, a versioned install
 * folder and a version label. The 4.x registry key is tried first, and the 3.x key is read only
 * when that yields no 4.x folder. Each branch searches its own plugin folder for its own OCR file
 * name. Any exception during the search turns the whole result into three nulls, and the message
 * is written to the console.
 */
using System;
using System.IO;
using Microsoft.Win32;

public class WeChatPathResolver
{
    /// <summary>
    /// Each part of the tuple can be null on its own. For example, a found 4.x folder with no
    /// wxocr.dll in the plugin folder gives (null, folder, "4.x"). Form1.RunOcrDirectly goes on
    /// only when both the OCR path and the install folder are non-empty.
    /// </summary>
    public static (string OcrExePath, string InstallDir, string VersionPrefix) GetWeChatPaths()
    {
        string ocrExePath = null;
        string installDir = null;
        string versionPrefix = null;

        try
        {
            // 先检查最新版微信 4.x
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Tencent\Weixin"))
            {
                if (key != null)
                {
                    // A missing value and a non-string value both become null through the as cast,
                    // so the folder scan is skipped.
                    string installPath = key.GetValue("InstallPath") as string;
                    if (!string.IsNullOrEmpty(installPath))
                    {
                        // Only subfolders whose names start with "4." count. When several match,
                        // the first one GetDirectories returns is taken, and that order is up to
                        // the file system, so it need not be the highest version.
                        var versionDirs = Directory.GetDirectories(installPath, "4.*");
                        if (versionDirs.Length > 0)
                        {
                            installDir = versionDirs[0];
                            versionPrefix = "4.x";
                        }
                    }
                }
            }

            // 检查微信 4.x 的 OCR 路径
            if (versionPrefix == "4.x")
            {
                string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string ocrDir = Path.Combine(userProfile, @"AppData\Roaming\Tencent\xwechat\XPlugin\Plugins\WeChatOcr");

                if (Directory.Exists(ocrDir))
                {
                    // The plugin folder holds one subfolder per plugin build. The first one whose
                    // extracted folder contains wxocr.dll wins, so for 4.x the returned OcrExePath
                    // names a DLL.
                    var subDirs = Directory.GetDirectories(ocrDir);
                    foreach (var dir in subDirs)
                    {
                        string extractedDir = Path.Combine(dir, "extracted");
                        if (Directory.Exists(extractedDir))
                        {
                            string wxocrDllPath = Path.Combine(extractedDir, "wxocr.dll");
                            if (File.Exists(wxocrDllPath))
                            {
                                ocrExePath = wxocrDllPath;
                                break;
                            }
                        }
                    }
                }
            }

            // 如果未找到 4.x，则查找 3.x
            if (versionPrefix == null)
            {
                // Reached whenever the 4.x search set no version, which includes a 4.x key whose
                // install folder has no "4.*" subfolder.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Tencent\WeChat"))
                {
                    if (key != null)
                    {
                        string installPath = key.GetValue("InstallPath") as string;
                        if (!string.IsNullOrEmpty(installPath))
                        {
                            // Brackets are not wildcards in .NET search patterns, so this matches
                            // folder names that begin with the literal characters "[3.".
                            var versionDirs = Directory.GetDirectories(installPath, "[3.*");
                            if (versionDirs.Length > 0)
                            {
                                installDir = versionDirs[0];
                                versionPrefix = "3.x";
                            }
                        }
                    }
                }

                // 检查微信 3.x 的 OCR 路径
                if (versionPrefix == "3.x")
                {
                    string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    string ocrDir = Path.Combine(userProfile, @"AppData\Roaming\Tencent\WeChat\XPlugin\Plugins\WeChatOCR");

                    if (Directory.Exists(ocrDir))
                    {
                        var subDirs = Directory.GetDirectories(ocrDir);
                        foreach (var dir in subDirs)
                        {
                            string extractedDir = Path.Combine(dir, "extracted");
                            if (Directory.Exists(extractedDir))
                            {
                                // For 3.x the OCR component is a standalone WeChatOCR.exe instead
                                // of a DLL.
                                string wechatOcrPath = Path.Combine(extractedDir, "WeChatOCR.exe");
                                if (File.Exists(wechatOcrPath))
                                {
                                    ocrExePath = wechatOcrPath;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // 如果还没有找到路径，尝试常见路径
            if (string.IsNullOrEmpty(installDir) && versionPrefix == "4.x")
            {
                // 微信 4.x 路径
                string[] commonPaths = {
                    @"C:\Program Files\Tencent\Weixin",
                    @"C:\Program Files (x86)\Tencent\Weixin",
                    @"D:\Program Files\Weixin"
                };

                foreach (var path in commonPaths)
                {
                    if (Directory.Exists(path))
                    {
                        var versionDirs = Directory.GetDirectories(path, "4.*");
                        if (versionDirs.Length > 0)
                        {
                            installDir = versionDirs[0];
                            break;
                        }
                    }
                }
            }
            else if (string.IsNullOrEmpty(installDir) && versionPrefix == "3.x")
            {
                // 微信 3.x 路径
                string[] commonPaths = {
                    @"C:\Program Files\Tencent\WeChat",
                    @"C:\Program Files (x86)\Tencent\WeChat",
                    @"E:\Program Files\WeChat"
                };

                foreach (var path in commonPaths)
                {
                    if (Directory.Exists(path))
                    {
                        var versionDirs = Directory.GetDirectories(path, "[3.*");
                        if (versionDirs.Length > 0)
                        {
                            installDir = versionDirs[0];
                            break;
                        }
                    }
                }
            }

            // A search that found nothing just leaves its parts of the tuple null here; it does
            // not throw.
            return (ocrExePath, installDir, versionPrefix);
        }
        catch (Exception ex)
        {
            // Errors such as a registry install path that no longer exists (GetDirectories throws
            // DirectoryNotFoundException) or denied access end up here, and any partial result
            // found earlier is discarded.
            Console.WriteLine($"Error resolving WeChat paths: {ex.Message}");
            return (null, null, null);
        }
    }
}
