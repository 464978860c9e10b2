using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace PritaVio
{
    static class Program
    {
        public static ConcurrentQueue<string> BlockedItemsQueue = new ConcurrentQueue<string>();
        public static ConcurrentDictionary<string, bool> IgnoredItems = new ConcurrentDictionary<string, bool>();
        // Every item the service sent since the tray started, ignored ones too; fmBlockedList lists them.
        public static ConcurrentStack<string> BlockedItems = new ConcurrentStack<string>();
        public static string LastUsedEmailAddress = "";
        public static string ApplicationPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The folder the service shares with the tray: it writes settings.json and the lock files
        /// there and reads rapidcheckin.txt.
        /// </summary>
        public static string ProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\EvroRia\";
        public static string ComputerId = ConfigurationManager.AppSettings["ComputerId"];
        public static string ComputerAuthKey = ConfigurationManager.AppSettings["ComputerAuthKey"];

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new fmMain());
        }

        /// <summary>
        /// The service's current settings JSON, read again at each access.
        /// </summary>
        public static string ComputerSettings
        {
            get { return File.ReadAllText(ProgramDataPath + "settings.json"); }
        }

        public static string BrandName
        {
            get
            {
                if (string.IsNullOrEmpty(fmMain.ComputerSettings?.BrandName))
                    return "EvroRia";
                return fmMain.ComputerSettings.BrandName;
            }
        }

        public static string GetApiUrl()
        {
            return ConfigurationManager.AppSettings["ApiUrl"];
        }

        public static string GetPortalUrl()
        {
            return ConfigurationManager.AppSettings["PortalUrl"];
        }

        public static string ComputeSha256Hash(string rawData)
        {
            using (var sha256 = SHA256.Create())
                return ToHex(sha256.ComputeHash(Encoding.UTF8.GetBytes(rawData)));
        }

        /// <summary>
        /// Returns "" when the file can't be read.
        /// </summary>
        public static string GetSha256Checksum(string path)
        {
            try
            {
                using (var sha256 = SHA256.Create())
                using (var stream = File.OpenRead(path))
                    return ToHex(sha256.ComputeHash(stream));
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLower();
        }

        public static void SaveIgnoredBlocks()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\EvroRia";
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + @"\IgnoredBlocks.json", Newtonsoft.Json.JsonConvert.SerializeObject(IgnoredItems));
        }

        /// <summary>
        /// Asks the service for an immediate check-in: it watches for this file in ProgramDataPath.
        /// </summary>
        public static void StartRapidCheckin()
        {
            File.WriteAllText(ProgramDataPath + "rapidcheckin.txt", DateTime.UtcNow.ToString("o"));
        }
    }
}
