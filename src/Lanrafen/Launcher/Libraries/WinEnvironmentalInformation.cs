/*
 * Reads facts about the current machine from the Windows registry and WMI. Each method first
 * checks that the process runs on Windows; otherwise it returns an empty string or 0 without
 * touching the registry or WMI. On Windows, exceptions from the registry or WMI are rethrown
 * unchanged, so callers must handle them. The WMI readers take the first instance returned for
 * their class, except the graphics reader, which joins the names of all video controllers.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Management;

namespace Lanrafen.Launcher.Libraries
{
    /// <summary>
    /// 環境情報集
    /// </summary>
    public static class WinEnvironmentalInformation
    {
        /// <summary>
        /// WindowsのデフォルトブラウザのProgIDを返す
        /// </summary>
        /// <returns>OSがWindowsならProgID,Windows意外なら空の文字列</returns>
        public static string GetDefaultBrowser()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    // This key holds the per-user choice for the http URL scheme, and its ProgId
                    // value names the chosen browser's program id. When the key is absent the
                    // result is an empty string; when the key exists without a ProgId value,
                    // GetValue returns null and null is returned.
                    string subKey = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\HTTP\UserChoice";
                    string keyName = "ProgId";
                    var key = Registry.CurrentUser.OpenSubKey(subKey);
                    var browser = "";
                    if (key != null)
                        browser = (string)key.GetValue(keyName);
                    key?.Close();
                    return browser;
                }
                catch (Exception)
                {
                    // The catch only rethrows, so errors propagate as if there were no try block;
                    // every method here uses the same pattern.
                    throw;
                }
            }
            else
            {
                return "";
            }
        }

        public static string GetOSName()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    string result = "";
                    // Reads Caption from the first Win32_OperatingSystem instance and stops; when
                    // there is no instance, the result stays an empty string.
                    using (ManagementClass os = new ManagementClass("Win32_OperatingSystem"))
                    {
                        using (ManagementObjectCollection instancesOS = os.GetInstances())
                        {
                            foreach (var instOS in instancesOS)
                            {
                                result = (string)instOS["Caption"];
                                instOS.Dispose();
                                break;
                            }
                        }
                    }
                    return result;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                return "";
            }
        }

        public static int GetMemoryGB()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {

                    var result = 0;
                    using (ManagementClass os = new ManagementClass("Win32_OperatingSystem"))
                    {
                        using (ManagementObjectCollection instancesOS = os.GetInstances())
                        {
                            foreach (var instOS in instancesOS)
                            {
                                // TotalVisibleMemorySize is in kilobytes. Dividing by 1024 twice
                                // gives gigabytes, and Math.Ceiling rounds up, so 16,676,000 KB
                                // becomes about 15.9 and is returned as 16, while any nonzero
                                // amount below 1 GB returns 1.
                                double kbToGb = (UInt64)instOS["TotalVisibleMemorySize"];
                                kbToGb = Math.Ceiling(kbToGb / 1024 / 1024);
                                result = (int)kbToGb;
                                instOS.Dispose();
                                break;
                            }
                        }
                    }
                    return result;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                return 0;
            }
        }

        public static string GetProcessorName()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {

                    string result = "";
                    using (ManagementClass os = new ManagementClass("Win32_Processor"))
                    {
                        using (ManagementObjectCollection instancesOS = os.GetInstances())
                        {
                            foreach (var instOS in instancesOS)
                            {
                                // Only the first processor instance is read, so on a machine with
                                // several processor sockets only the first name is returned.
                                result = (string)instOS["Name"];
                                instOS.Dispose();
                                break;
                            }
                        }
                    }
                    return result;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                return "";
            }
        }

        public static string GetGraphicBoardName()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {

                    string result = "";
                    bool firstCount = true;
                    using (ManagementClass os = new ManagementClass("Win32_VideoController"))
                    {
                        using (ManagementObjectCollection instancesOS = os.GetInstances())
                        {
                            foreach (var instOS in instancesOS)
                            {
                                // A tab goes before every name except the first, so controllers A
                                // and B give A, a tab, then B; with no controllers the result is
                                // an empty string.
                                result += (firstCount) ? (string)instOS["Name"] : $"\t{(string)instOS["Name"]}";
                                instOS.Dispose();
                                firstCount = false;
                            }
                        }
                    }
                    return result;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                return "";
            }
        }
    }
}
