// Replacement for the data-management library's settings: database settings are records of the
// in-memory database; system settings live in the config file they are given.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Acquire.Library.Database;

namespace Acquire.Library.Settings
{
    public enum SettingScope { System, Database, User }

    public class Setting
    {
        public Setting(string section, string name, SettingScope storedIn, SettingScope appliesTo)
        {
            Section = section;
            Name = name;
        }

        public string Section { get; }
        public string Name { get; }
        internal string Key => Section + "/" + Name;
    }

    /// <summary>
    /// The database's settings; changes take effect on Save.
    /// </summary>
    public class DatabaseSettings
    {
        readonly DatabaseAccess database;
        readonly Dictionary<string, object> changes = new Dictionary<string, object>();

        public DatabaseSettings(DatabaseAccess database, bool userSettings, bool systemSettings)
        {
            this.database = database;
        }

        public void SetSetting(Setting setting, object value) => changes[setting.Key] = value;

        public bool TryGetSetting(Setting setting, out object value)
        {
            object found = null;
            bool ok = changes.TryGetValue(setting.Key, out found) || database.Use(s => s.Settings.TryGetValue(setting.Key, out found));
            value = found;
            return ok;
        }

        public void Save()
        {
            database.Use(s =>
            {
                foreach (var change in changes)
                    s.Settings[change.Key] = change.Value;
            });
            changes.Clear();
        }
    }

    /// <summary>
    /// Settings kept in a config file's appSettings.
    /// </summary>
    public class SystemConfigSettings
    {
        public const string ConfigurationConnectionSetting = "ConfigurationConnection";
        readonly string path;
        readonly XDocument document;

        public SystemConfigSettings(string configFilePath)
        {
            path = configFilePath;
            document = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("configuration"));
        }

        XElement AppSettings
        {
            get
            {
                var settings = document.Root.Element("appSettings");
                if (settings == null)
                    document.Root.Add(settings = new XElement("appSettings"));
                return settings;
            }
        }

        XElement Find(string name) => AppSettings.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == name);

        public bool TryGetSetting(string name, out string value)
        {
            value = (string)Find(name)?.Attribute("value");
            return value != null;
        }

        public void SetSetting(string name, string value)
        {
            var entry = Find(name);
            if (entry == null)
                AppSettings.Add(entry = new XElement("add", new XAttribute("key", name)));
            entry.SetAttributeValue("value", value);
        }

        public void Save() => document.Save(path);

        /// <summary>
        /// AES with a key derived from the library's pass phrase; the text is the base64 of a
        /// random salt, IV and the cipher text.
        /// </summary>
        public static class StringCipher
        {
            const string PassPhrase = "Acquire.Library.Settings.StringCipher";

            public static string Encrypt(string plainText)
            {
                byte[] salt = new byte[16];
                using (var random = RandomNumberGenerator.Create())
                    random.GetBytes(salt);
                using (var aes = CreateAes(salt))
                {
                    aes.GenerateIV();
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    using (var encryptor = aes.CreateEncryptor())
                    {
                        byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                        return Convert.ToBase64String(salt.Concat(aes.IV).Concat(cipher).ToArray());
                    }
                }
            }

            /// <summary>
            /// Throws when the text is not something Encrypt made.
            /// </summary>
            public static string Decrypt(string cipherText)
            {
                byte[] all = Convert.FromBase64String(cipherText);
                if (all.Length < 48)
                    throw new CryptographicException("Not an encrypted text");
                using (var aes = CreateAes(all.Take(16).ToArray()))
                {
                    aes.IV = all.Skip(16).Take(16).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(all, 32, all.Length - 32));
                }
            }

            static Aes CreateAes(byte[] salt)
            {
                var aes = Aes.Create();
                using (var derive = new Rfc2898DeriveBytes(PassPhrase, salt, 10000))
                    aes.Key = derive.GetBytes(32);
                return aes;
            }
        }
    }
}
