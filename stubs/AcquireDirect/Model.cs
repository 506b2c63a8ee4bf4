// Replacement for the data-capture library's settings and data objects (see Connection.cs).
using Acquire.Direct.Data;
using Acquire.Direct.Definitions;
using Acquire.Direct.Settings;

namespace Acquire.Direct
{
    class Field : IAssayField
    {
        public Field(string name, bool numeric)
        {
            Name = name;
            Type = numeric ? typeof(double) : typeof(string);
        }

        public string Name { get; }
        public string Alias => Name;
        public Type Type { get; }
        public int Length => Type == typeof(string) ? 255 : 8;
        public int Precision => 0;
        public bool IsCode => false;
        public string Element => "";
        public string Units => "";
    }

    /// <summary>
    /// One page of the selection: the fields chosen from one CSV file, read from the given
    /// column on.
    /// </summary>
    class FormSettings : IAssaySettings, IGeologySettings, ISurveySettings
    {
        readonly (string file, int from)[] sources;

        public FormSettings(string name, params (string file, int from)[] sources)
        {
            Name = name;
            this.sources = sources;
        }

        public string Name { get; }
        public string FormCategory => "CSV";
        public string FormDefinitionName => string.Join("/", sources.Select(s => s.file + ".csv"));
        public IEnumerable<IField> Fields { get; set; } = new List<IField>();
        public bool CombineIntervals { get; set; }
        public bool SplitSampleIntervals { get; set; }
        public bool SplitGeologyIntervals { get; set; }
        public double SampleSplitInterval { get; set; }

        public List<IField> FieldsOf(Dictionary<string, Table> files) =>
            sources.Where(s => files.ContainsKey(s.file)).SelectMany(s => files[s.file].Fields(s.from)).ToList();
    }

    class CombineOptions : ICombineOptions
    {
        public bool IsEnabled { get; set; }
        public bool UseCommonIntervalsMethod { get; set; }
        public bool PreserveZeroLength { get; set; }
        public bool FillGaps { get; set; }
        public bool CombineAllGeologyCodesToAssayIntervals { get; set; }
        public bool AddSurveyCodesToAssayIntervals { get; set; }
        public List<string> PagesToCombine { get; } = new List<string>();
    }

    class SelectionOptions : ISelectionOptionsEx, IConnectionSettings
    {
        public string Folder = "";
        public readonly FormSettings CollarPage = new FormSettings("Collar", ("collars", 6));
        public readonly FormSettings AssayPage = new FormSettings("Assays", ("samples", 5), ("assays", 4));
        public readonly FormSettings GeologyPage = new FormSettings("Geology", ("geology", 3));
        public readonly FormSettings SurveyPage = new FormSettings("Survey", ("surveys", 2));

        public FormSettings[] Pages => new[] { CollarPage, AssayPage, GeologyPage, SurveyPage };
        public ICombineOptions CombineOptions { get; } = new CombineOptions();
        public IEnumerable<IGeologySettings> Geology => new[] { GeologyPage };
        public ISurveySettings Survey => SurveyPage;
        public IConnectionSettings Connection => this;
        public string Odbc => Folder;
        public IFormSettings Collar => CollarPage;
        public IAssaySettings Assay => AssayPage;
        public IEnumerable<IAssaySettings> AssaySettings => new[] { AssayPage };
    }
}

namespace Acquire.Direct.Data
{
    class Coordinate : ICoordinate
    {
        public Coordinate(double? east, double? north, double? rl)
        {
            East = east;
            North = north;
            RL = rl;
        }

        public double? East { get; }
        public double? North { get; }
        public double? RL { get; }

        /// <summary>
        /// The point at a depth down a straight hole from here, with azimuth clockwise from north
        /// and dip negative downwards, both in degrees.
        /// </summary>
        public Coordinate Along(double depth, double azimuth, double dip)
        {
            double az = azimuth * Math.PI / 180, dp = dip * Math.PI / 180;
            double across = depth * Math.Cos(dp);
            return new Coordinate(East + across * Math.Sin(az), North + across * Math.Cos(az), RL + depth * Math.Sin(dp));
        }
    }

    class Detail : IDetail
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    class HoleID : IHoleID
    {
        public string Name { get; set; }
        public string ProjectCode { get; set; }
    }

    class CollarData : ICollarData
    {
        public IHoleID ID { get; set; }
        public double? Depth { get; set; }
        public ICoordinate Location { get; set; } = new Coordinate(null, null, null);
        public IEnumerable<IDetail> Details { get; set; } = new List<IDetail>();
    }

    class Interval : ISampleData, IGeologyInterval, ISurveyData
    {
        public string SampleID { get; set; }
        public double? From { get; set; }
        public double? To { get; set; }
        public ICoordinate FromCoordinate { get; set; }
        public ICoordinate ToCoordinate { get; set; }
        public IEnumerable<IDetail> Details { get; set; }
        public int Priority => 0;
        public double? Azimuth { get; set; }
        public double? Depth { get; set; }
        public double? Dip { get; set; }
    }

    class GeologyPage : IGeologyIntervalArray
    {
        public IEnumerable<IGeologyInterval> Intervals { get; set; }
    }

    class AssayPage : IAssayArray
    {
        public IEnumerable<ISampleData> Samples { get; set; }
    }

    class AcquireData : IAcquireDataEx
    {
        public ICollarData Collar { get; set; }
        public IEnumerable<ISampleData> Samples { get; set; } = new List<ISampleData>();
        public IEnumerable<IAssayArray> AssayData => new[] { new AssayPage { Samples = Samples } };
        public IEnumerable<IGeologyIntervalArray> Geologies { get; set; } = new List<IGeologyIntervalArray>();
        public IEnumerable<ISurveyData> Surveys { get; set; } = new List<ISurveyData>();
    }
}
