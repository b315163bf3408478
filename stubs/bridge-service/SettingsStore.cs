// Stand-in for the bridge service (the Windows service GarneNexService): not the real service.
// Keeps the settings files the real service owns (hosts.md §1.6) as files in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.NamedPipe.Models;

namespace Lanrafen.BridgeService
{
    /// <summary>
    /// Files of the data folder: global.json (GlobalSettingModel), settings/&lt;targetFile&gt;.json (the
    /// launcher's userData exactly as written), service.json (contents and kept settings), and the
    /// folders games/, cache/ and shortcuts/. Callers hold the service's lock.
    /// </summary>
    public class SettingsStore
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        /// <summary>
        /// The data folder.
        /// </summary>
        public string DataDir { get; }

        /// <summary>
        /// Global settings; DeviceId is made once and kept.
        /// </summary>
        public GlobalSettingModel Global { get; private set; }

        public SettingsStore(string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            Directory.CreateDirectory(SettingsDir);
            Directory.CreateDirectory(GamesDir);
            Directory.CreateDirectory(CacheDir);
            Directory.CreateDirectory(ShortcutsDir);
            LoadGlobal();
        }

        /// <summary>Folder of the user settings files.</summary>
        public string SettingsDir => Path.Combine(DataDir, "settings");

        /// <summary>Install root used when an install names no folder.</summary>
        public string GamesDir => Path.Combine(DataDir, "games");

        /// <summary>Download cache that DeleteCache (1024) removes.</summary>
        public string CacheDir => Path.Combine(DataDir, "cache");

        /// <summary>Where CreateShortcuts (1013) writes its files.</summary>
        public string ShortcutsDir => Path.Combine(DataDir, "shortcuts");

        private string GlobalPath => Path.Combine(DataDir, "global.json");

        private string ServicePath => Path.Combine(DataDir, "service.json");

        private void LoadGlobal()
        {
            GlobalSettingModel global = null;
            if (File.Exists(GlobalPath))
            {
                try
                {
                    global = File.ReadAllText(GlobalPath, Utf8).ToObj<GlobalSettingModel>();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[bridge] global.json unreadable, made anew: " + e.Message);
                }
            }
            global ??= new GlobalSettingModel();
            var changed = false;
            if (string.IsNullOrEmpty(global.DeviceId))
            {
                global.DeviceId = Guid.NewGuid().ToString("N");
                changed = true;
            }
            if (global.windows_user_settings == null)
            {
                global.windows_user_settings = new List<WindowsUserSetting>();
                changed = true;
            }
            Global = global;
            if (changed || !File.Exists(GlobalPath))
            {
                SaveGlobal();
            }
        }

        /// <summary>
        /// Writes global.json.
        /// </summary>
        public void SaveGlobal()
        {
            WriteFile(GlobalPath, JsonUtility.SerializeToString(Global));
        }

        /// <summary>
        /// True for a targetFile that names a file directly in the settings folder.
        /// </summary>
        public static bool IsValidTargetFile(string targetFile)
        {
            return !string.IsNullOrWhiteSpace(targetFile)
                && targetFile.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && targetFile.IndexOfAny(new[] { '/', '\\', ':' }) < 0
                && targetFile != "." && targetFile != "..";
        }

        private string UserPath(string targetFile) => Path.Combine(SettingsDir, targetFile + ".json");

        /// <summary>
        /// The userData last written for targetFile, or null for a file never written.
        /// </summary>
        public string ReadUser(string targetFile)
        {
            var path = UserPath(targetFile);
            return File.Exists(path) ? File.ReadAllText(path, Utf8) : null;
        }

        /// <summary>
        /// Stores userData exactly as written.
        /// </summary>
        public void WriteUser(string targetFile, string userData)
        {
            WriteFile(UserPath(targetFile), userData);
        }

        /// <summary>
        /// The totalSetting string: TotalSettingModel's JSON with Global and, as an object, the stored
        /// userData (the JSON null for a file never written).
        /// </summary>
        public string TotalSetting(string targetFile)
        {
            var user = ReadUser(targetFile);
            return "{\"Global\":" + JsonUtility.SerializeToString(Global)
                + ",\"User\":" + (string.IsNullOrWhiteSpace(user) ? "null" : user.Trim()) + "}";
        }

        /// <summary>
        /// Names of the stored user settings files.
        /// </summary>
        public List<string> UserFiles()
        {
            return Directory.GetFiles(SettingsDir, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
        }

        /// <summary>
        /// Sets Global.windows_user_settings[userName].CacheClearDate.
        /// </summary>
        public void SetCacheClearDate(string userName, string date)
        {
            var entry = Global.windows_user_settings.FirstOrDefault(x => x.UserName == userName);
            if (entry == null)
            {
                entry = new WindowsUserSetting { UserName = userName };
                Global.windows_user_settings.Add(entry);
            }
            entry.CacheClearDate = date;
            SaveGlobal();
        }

        /// <summary>
        /// Reads service.json, or null when there is none.
        /// </summary>
        public SavedService LoadService()
        {
            if (!File.Exists(ServicePath))
            {
                return null;
            }
            try
            {
                return File.ReadAllText(ServicePath, Utf8).ToObj<SavedService>();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[bridge] service.json unreadable, ignored: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes service.json.
        /// </summary>
        public void SaveService(SavedService saved)
        {
            WriteFile(ServicePath, JsonUtility.SerializeToString(saved));
        }

        /// <summary>
        /// Writes through a temporary file, so a killed run never leaves half a file.
        /// </summary>
        private static void WriteFile(string path, string text)
        {
            var temp = path + ".tmp";
            File.WriteAllText(temp, text, Utf8);
            File.Move(temp, path, true);
        }
    }
}
