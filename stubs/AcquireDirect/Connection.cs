// Replacement for the data-capture library Acquire.Direct. The real library reads a geoscience
// database through an ODBC source; this one reads a folder of CSV files:
//   point-sample mode: samples.csv  (sample id, project, east, north, RL, then one column per assay field)
//   drillhole mode:    collars.csv  (hole id, project, east, north, RL, depth, then collar fields)
//                      assays.csv   (hole id, sample id, from, to, then assay fields)
//                      geology.csv  (hole id, from, to, then geology fields)
//                      surveys.csv  (hole id, depth, azimuth, dip)
// A selection is the mode, the folder, the destination grid's EPSG code and the chosen fields.
using System.Globalization;
using System.Text;
using Acquire.Direct.Data;
using Acquire.Direct.Definitions;
using Acquire.Direct.Settings;

namespace Acquire.Direct
{
    public static class AcquireDirectFactory
    {
        public static IAcquireDirect CreateAcquireDirect() => new AcquireDirect();

        public static IParamData CreateParamData() => new ParamData();
    }

    class AcquireDirect : IAcquireDirect
    {
        public IAcquireDirectConnection CreateConnection(OperationMode mode, string odbc) => new Connection(mode, odbc);

        /// <summary>
        /// Reads back a selection written by SaveParams.
        /// </summary>
        public IAcquireDirectConnection CreateConnection(string selectionFile)
        {
            var connection = new Connection(OperationMode.Point, "");
            try
            {
                var data = new ParamData();
                data.Data.AddRange(File.ReadAllBytes(selectionFile));
                connection.FullParametersData = data;
            }
            catch (Exception ex) when (!(ex is AcquireDirectException))
            {
                throw new AcquireDirectException($"Cannot read the selection file {selectionFile}: {ex.Message}");
            }
            return connection;
        }
    }

    class ParamData : IParamData
    {
        public List<byte> Data { get; } = new List<byte>();
        ICollection<byte> IParamData.Data => Data;
    }

    class Connection : IAcquireDirectConnection, IGridDefinition
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly SelectionOptions options = new SelectionOptions();
        readonly List<string> errors = new List<string>();
        List<AcquireData> data = new List<AcquireData>();

        public Connection(OperationMode mode, string folder)
        {
            Mode = mode;
            options.Folder = folder;
        }

        public OperationMode Mode { get; private set; }
        public bool ShowConnectionPage { get; set; }
        public bool IsSilent { get; set; }
        public bool IsMutlipleAssaySelectionEnabled { get; set; }
        public bool IsGeophysicsEnabled { get; set; }
        public ISelectionOptions Options => options;
        public ISelectionOptionsEx OptionsEx => options;
        public IGridDefinition DestinationGridDefinition => this;
        public int EPSGCode { get; private set; }
        public int CountAvailable => data.Count;
        public IAcquireDataEx GetDataEx(int index) => data[index];
        public IEnumerable<string> GetErrors() => errors;

        /// <summary>
        /// The selection as text lines: mode, folder, EPSG code, then one "page=field" line per
        /// chosen field.
        /// </summary>
        public IParamData FullParametersData
        {
            get
            {
                var lines = new List<string> { "mode=" + Mode, "folder=" + options.Folder, "epsg=" + EPSGCode };
                foreach (var page in options.Pages)
                    lines.AddRange(page.Fields.Select(f => $"{page.Name}={f.Name}|{(f.Type == typeof(double) ? "Numeric" : "Text")}"));
                var data = new ParamData();
                data.Data.AddRange(Encoding.UTF8.GetBytes(string.Join("\n", lines)));
                return data;
            }
            set
            {
                var lines = Encoding.UTF8.GetString(value.Data.ToArray()).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(new[] { '=' }, 2)).ToList();
                if (lines.Count < 3 || lines[0][0] != "mode" || lines.Any(l => l.Length != 2))
                    throw new AcquireDirectException("Not a selection");
                Mode = (OperationMode)Enum.Parse(typeof(OperationMode), lines[0][1]);
                options.Folder = lines[1][1];
                EPSGCode = int.Parse(lines[2][1], Inv);
                foreach (var page in options.Pages)
                    page.Fields = lines.Skip(3).Where(l => l[0] == page.Name).Select(l => l[1].Split('|'))
                        .Select(f => (IField)new Field(f[0], f[1] == "Numeric")).ToList();
            }
        }

        public bool SaveParams(IParamData data, string path)
        {
            try
            {
                File.WriteAllBytes(path, data.Data.ToArray());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks for the data folder and the destination grid's EPSG code; OK selects every field
        /// the folder's files hold. A code that is not a whole number or a folder that cannot be
        /// read is shown while the dialog stays open, to be corrected or cancelled.
        /// </summary>
        public DialogResult ShowSelectionDialog()
        {
            using (var dialog = new SelectionDialog(Mode, options.Folder, EPSGCode))
            {
                int epsg = 0;
                Dictionary<string, Table> files = null;
                dialog.FormClosing += (sender, e) =>
                {
                    if (dialog.DialogResult != DialogResult.OK)
                        return;
                    string error = null;
                    if (!int.TryParse(dialog.Epsg, NumberStyles.Integer, Inv, out epsg))
                        error = "The EPSG code must be a whole number";
                    else
                        try { files = ReadFiles(dialog.Folder); }
                        catch (IOException ex) { error = ex.Message; }
                    if (error != null)
                    {
                        MessageBox.Show(dialog, error);
                        e.Cancel = true;
                    }
                };
                var result = dialog.ShowDialog();
                if (result != DialogResult.OK)
                    return result;
                options.Folder = dialog.Folder;
                EPSGCode = epsg;
                foreach (var page in options.Pages)
                    page.Fields = page.FieldsOf(files);
                return result;
            }
        }

        Dictionary<string, Table> ReadFiles(string folder)
        {
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException($"The data folder {folder} does not exist");
            var names = Mode == OperationMode.Drillhole ? new[] { "collars", "assays", "geology", "surveys" } : new[] { "samples" };
            return names.ToDictionary(n => n, n => new Table(Path.Combine(folder, n + ".csv")));
        }

        /// <summary>
        /// Reads the selection's files into collars with their samples; false with the reason in
        /// GetErrors when the folder or a file cannot be read.
        /// </summary>
        public bool GetDataFromAcquire()
        {
            errors.Clear();
            data = new List<AcquireData>();
            try
            {
                var files = ReadFiles(options.Folder);
                data = Mode == OperationMode.Drillhole ? ReadDrillholes(files) : ReadPoints(files["samples"]);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is FormatException || ex is UnauthorizedAccessException)
            {
                errors.Add(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Point samples are grouped into one collar per project.
        /// </summary>
        List<AcquireData> ReadPoints(Table samples)
        {
            var fields = options.AssayPage.Fields.Select(f => f.Name).ToList();
            return samples.Rows.GroupBy(r => r[1]).Select(g => new AcquireData
            {
                Collar = new CollarData { ID = new HoleID { Name = g.Key, ProjectCode = g.Key } },
                Samples = g.Select(r =>
                {
                    var at = new Coordinate(Number(r[2]), Number(r[3]), Number(r[4]));
                    return new Interval { SampleID = r[0], FromCoordinate = at, ToCoordinate = at, Details = samples.Details(r, fields, 5) };
                }).ToList()
            }).ToList();
        }

        List<AcquireData> ReadDrillholes(Dictionary<string, Table> files)
        {
            var combine = options.CombineOptions;
            var collarFields = options.Collar.Fields.Select(f => f.Name).ToList();
            var assayFields = options.AssayPage.Fields.Select(f => f.Name).ToList();
            var geologyFields = options.GeologyPage.Fields.Select(f => f.Name).ToList();
            var surveyFields = options.Survey.Fields.Select(f => f.Name).ToList();
            var result = new List<AcquireData>();
            foreach (var c in files["collars"].Rows)
            {
                string hole = c[0];
                var collar = new Coordinate(Number(c[2]), Number(c[3]), Number(c[4]));
                var surveys = files["surveys"].Rows.Where(s => s[0] == hole).OrderBy(s => Number(s[1])).Select(s => new Interval
                {
                    Depth = Number(s[1]), Azimuth = Number(s[2]), Dip = Number(s[3]), From = Number(s[1]), To = Number(s[1]),
                    Details = files["surveys"].Details(s, surveyFields, 2)
                }).ToList();
                // A straight hole from the collar along its first survey; vertical without one.
                double azimuth = surveys.Count > 0 ? surveys[0].Azimuth ?? 0 : 0;
                double dip = surveys.Count > 0 ? surveys[0].Dip ?? -90 : -90;
                Interval Span(double? from, double? to, IEnumerable<IDetail> details) => new Interval
                {
                    From = from, To = to, Details = details,
                    FromCoordinate = collar.Along(from ?? 0, azimuth, dip), ToCoordinate = collar.Along(to ?? 0, azimuth, dip)
                };
                var geology = files["geology"].Rows.Where(g => g[0] == hole)
                    .Select(g => Span(Number(g[1]), Number(g[2]), files["geology"].Details(g, geologyFields, 3))).ToList();
                var samples = files["assays"].Rows.Where(a => a[0] == hole).Select(a =>
                {
                    var sample = Span(Number(a[2]), Number(a[3]), files["assays"].Details(a, assayFields, 4));
                    sample.SampleID = a[1];
                    double mid = ((sample.From ?? 0) + (sample.To ?? 0)) / 2;
                    var details = sample.Details.ToList();
                    if (combine.IsEnabled && combine.CombineAllGeologyCodesToAssayIntervals)
                        details.AddRange(geology.FirstOrDefault(g => g.From <= mid && mid <= g.To)?.Details ?? Enumerable.Empty<IDetail>());
                    if (combine.IsEnabled && combine.AddSurveyCodesToAssayIntervals)
                        details.AddRange((surveys.LastOrDefault(s => s.Depth <= mid) ?? surveys.FirstOrDefault())?.Details ?? Enumerable.Empty<IDetail>());
                    sample.Details = details;
                    return sample;
                }).ToList();
                result.Add(new AcquireData
                {
                    Collar = new CollarData
                    {
                        ID = new HoleID { Name = hole, ProjectCode = c[1] }, Location = collar, Depth = Number(c[5]),
                        Details = files["collars"].Details(c, collarFields, 6)
                    },
                    Samples = samples,
                    Geologies = new[] { new GeologyPage { Intervals = geology } },
                    Surveys = surveys
                });
            }
            return result;
        }

        internal static double? Number(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            return double.Parse(text, NumberStyles.Float, Inv);
        }
    }

    /// <summary>
    /// A CSV file: a header line, then one record a line, split on commas.
    /// </summary>
    class Table
    {
        public string[] Header;
        public List<string[]> Rows;

        public Table(string path)
        {
            var lines = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).ToList();
            if (lines.Count == 0)
                throw new IOException($"{path} has no header");
            Header = lines[0].Split(',').Select(h => h.Trim()).ToArray();
            Rows = lines.Skip(1).Select(l => l.Split(',').Select(v => v.Trim()).ToArray()).ToList();
            if (Rows.Any(r => r.Length != Header.Length))
                throw new IOException($"{path}: every line must have {Header.Length} fields");
        }

        /// <summary>
        /// The field columns from the given one on; a column whose every value is a number is
        /// Numeric.
        /// </summary>
        public List<IField> Fields(int from) => Header.Skip(from).Select((h, i) => (IField)new Field(h,
            Rows.All(r => r[from + i].Length == 0 || double.TryParse(r[from + i], NumberStyles.Float, CultureInfo.InvariantCulture, out _)))).ToList();

        public IEnumerable<IDetail> Details(string[] row, List<string> chosen, int from) =>
            Header.Select((h, i) => (h, i)).Where(c => c.i >= from && chosen.Contains(c.h)).Select(c => (IDetail)new Detail { Name = c.h, Value = row[c.i] }).ToList();
    }
}
