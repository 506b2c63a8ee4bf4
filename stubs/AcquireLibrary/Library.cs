// Replacement for the data-management library's data stores, logging set-up and message window.
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.Reflection;
using Microsoft.Win32;

namespace Acquire.Library
{
    public interface IDataStore
    {
        string Name { get; }
        string Location { get; }
    }

    /// <summary>
    /// A form definition of the database's schema.
    /// </summary>
    public interface IFormDef
    {
    }

    public class DataStore : IDataStore
    {
        public string Name { get; set; }
        public string Location { get; set; }
        public string Scope { get; set; }

        /// <summary>
        /// The ODBC data sources listed under the key's Software\ODBC\ODBC.INI\ODBC Data Sources,
        /// each located at the Server value of its own ODBC.INI key.
        /// </summary>
        public static IEnumerable<IDataStore> CreateOdbcDataStores(RegistryKey root, string scope, bool is64BitProcess)
        {
            var stores = new List<IDataStore>();
            using (var sources = root.OpenSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources"))
            {
                foreach (string name in sources?.GetValueNames() ?? new string[0])
                {
                    using (var dsn = root.OpenSubKey(@"Software\ODBC\ODBC.INI\" + name))
                        stores.Add(new DataStore { Name = name, Location = dsn?.GetValue("Server") as string, Scope = scope });
                }
            }
            return stores;
        }
    }

    /// <summary>
    /// A small window showing one line of text.
    /// </summary>
    public class MessageForm : System.Windows.Forms.Form
    {
        readonly System.Windows.Forms.Label label = new System.Windows.Forms.Label { Dock = System.Windows.Forms.DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };

        public MessageForm()
        {
            ClientSize = new System.Drawing.Size(420, 80);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Controls.Add(label);
        }

        public string DisplayText
        {
            get => label.Text;
            set
            {
                label.Text = value;
                label.Refresh();
            }
        }
    }
}

namespace Acquire.Library.Logging
{
    public static class Log
    {
        public static string ProductName { get; private set; }

        /// <summary>
        /// The library's callers set app settings in memory for it to read, as .NET Framework
        /// allows; Mono hands out a new read-only copy on every read, so here the process's
        /// appSettings become one writable collection.
        /// </summary>
        public static void Initialise(string productName, bool verbose)
        {
            ProductName = productName;
            var change = typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static);
            if (change != null && ConfigurationManager.AppSettings.GetType().Name != nameof(NameValueCollection))
            {
                var writable = new WritableAppSettings();
                writable.Inner = (IInternalConfigSystem)change.Invoke(null, new object[] { writable });
            }
        }

        class WritableAppSettings : IInternalConfigSystem
        {
            public IInternalConfigSystem Inner;
            NameValueCollection appSettings;

            public object GetSection(string configKey)
            {
                if (configKey != "appSettings")
                    return Inner.GetSection(configKey);
                lock (this)
                    return appSettings ?? (appSettings = new NameValueCollection((NameValueCollection)Inner.GetSection(configKey)));
            }

            public void RefreshConfig(string sectionName) => Inner.RefreshConfig(sectionName);

            public bool SupportsUserConfig => Inner.SupportsUserConfig;
        }
    }
}
