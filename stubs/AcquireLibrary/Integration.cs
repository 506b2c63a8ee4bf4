// Replacement for the data-management library's hub integration. The hub is a web service that
// cannot be had here: its stand-in serves the hub's sections from the local JSON file named by the
// app setting ReflexHubFile, {"key": "...", "sections": [{"id": 1, "type": "Survey", "name": "...", "data": "..."}]},
// accepts only the key the file holds, and remembers (in the database) which sections were
// marked processed.
using System.Configuration;
using Acquire.Library.Database;
using Acquire.Library.Integration;
using Acquire.Library.Settings;
using Newtonsoft.Json.Linq;

namespace Acquire.Library.Integration
{
    public class ImportSource
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Acquire.Reflex.ReflexIntegrationSectionTypes Type { get; set; }
        public string Data { get; set; }
    }

    public class ImportDefinition
    {
        public string Name { get; set; }
        public List<ImportSource> Sources { get; } = new List<ImportSource>();
    }
}

namespace Acquire.Reflex
{
    public enum ReflexIntegrationSectionTypes { Other, Survey, Structure, Geology, Assay }

    public class ReflexIntegration
    {
        public const string IntegrationType = "Reflex";

        internal static List<ImportSource> ReadHub(out string key)
        {
            string file = ConfigurationManager.AppSettings["ReflexHubFile"];
            if (string.IsNullOrEmpty(file))
                throw new InvalidOperationException("No hub is configured (app setting ReflexHubFile)");
            var hub = JObject.Parse(File.ReadAllText(file));
            key = (string)hub["key"];
            return hub["sections"].Select(s => new ImportSource
            {
                Id = (int)s["id"],
                Name = (string)s["name"],
                Type = Enum.TryParse((string)s["type"], true, out ReflexIntegrationSectionTypes type) ? type : ReflexIntegrationSectionTypes.Other,
                Data = s["data"]?.ToString()
            }).ToList();
        }

        /// <summary>
        /// Downloads the hub's sections with the database's integration key and keeps them;
        /// sections already marked processed stay so. Throws when the hub cannot be read or refuses
        /// the key.
        /// </summary>
        public void SaveLatestData(DatabaseAccess database, Action<string> progress = null)
        {
            progress?.Invoke("Connecting to the hub");
            var sections = ReadHub(out string hubKey);
            new DatabaseSettings(database, false, true).TryGetSetting(new Setting(IntegrationType, "IntegrationKey", SettingScope.Database, SettingScope.System), out object key);
            if (string.IsNullOrEmpty(hubKey) || (key as string) != hubKey)
                throw new UnauthorizedAccessException("The hub refused the integration key");
            database.Use(s =>
            {
                foreach (var section in sections)
                    s.HubSections[section.Id] = (section, s.HubSections.TryGetValue(section.Id, out var old) && old.Processed);
            });
            progress?.Invoke($"Saved {sections.Count} sections from the hub");
        }

        /// <summary>
        /// The sections not yet processed.
        /// </summary>
        public ImportDefinition GetIntegrationImportDefinition(DatabaseAccess database)
        {
            var definition = new ImportDefinition { Name = IntegrationType };
            database.Use(s => definition.Sources.AddRange(s.HubSections.Values.Where(v => !v.Processed).Select(v => v.Section).OrderBy(v => v.Id)));
            return definition;
        }

        public void SetSectionsAsProcessed(DatabaseAccess database, ICollection<int> sections) => database.Use(s =>
        {
            foreach (int id in sections.Where(s.HubSections.ContainsKey))
                s.HubSections[id] = (s.HubSections[id].Section, true);
        });
    }

    /// <summary>
    /// An import laid out from the hub's sections: each section's id and type.
    /// </summary>
    public class ReflexJsonImportSource
    {
        public ReflexJsonImportSource(string name, Dictionary<int, ReflexIntegrationSectionTypes> sections)
        {
            Name = name;
            Sections = sections;
        }

        public string Name { get; }
        public Dictionary<int, ReflexIntegrationSectionTypes> Sections { get; }

        public void AutoConfigure()
        {
            foreach (var section in ReflexIntegration.ReadHub(out _))
                Sections[section.Id] = section.Type;
        }
    }
}
