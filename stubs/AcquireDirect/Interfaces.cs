// Replacement for the data-capture library's types: only the members the client calls.
namespace Acquire.Direct
{
    using Acquire.Direct.Settings;

    public interface IAcquireDirect
    {
        IAcquireDirectConnection CreateConnection(OperationMode mode, string odbc);
        IAcquireDirectConnection CreateConnection(string selectionFile);
    }

    public interface IParamData
    {
        ICollection<byte> Data { get; }
    }

    public class AcquireDirectException : InvalidOperationException
    {
        public AcquireDirectException(string message) : base(message)
        {
        }
    }
}

namespace Acquire.Direct.Definitions
{
    public interface IField
    {
        string Name { get; }
        string Alias { get; }
        Type Type { get; }
        int Length { get; }
        int Precision { get; }
    }

    public interface IAssayField : IField
    {
        bool IsCode { get; }
        string Element { get; }
        string Units { get; }
    }
}

namespace Acquire.Direct.Settings
{
    using Acquire.Direct.Data;
    using Acquire.Direct.Definitions;

    public enum OperationMode { Server, Point, Drillhole }

    public interface IFormSettings
    {
        string Name { get; }
        string FormCategory { get; }
        string FormDefinitionName { get; }
        IEnumerable<IField> Fields { get; }
    }

    public interface IAssaySettings : IFormSettings
    {
    }

    public interface IGeologySettings : IFormSettings
    {
        bool CombineIntervals { get; set; }
    }

    public interface ISurveySettings : IFormSettings
    {
        bool SplitSampleIntervals { get; set; }
        bool SplitGeologyIntervals { get; set; }
        double SampleSplitInterval { get; set; }
    }

    public interface ICombineOptions
    {
        bool IsEnabled { get; set; }
        bool UseCommonIntervalsMethod { get; set; }
        bool PreserveZeroLength { get; set; }
        bool FillGaps { get; set; }
        bool CombineAllGeologyCodesToAssayIntervals { get; set; }
        bool AddSurveyCodesToAssayIntervals { get; set; }
        List<string> PagesToCombine { get; }
    }

    public interface IConnectionSettings
    {
        string Odbc { get; }
    }

    public interface ISelectionOptions
    {
        ICombineOptions CombineOptions { get; }
        IEnumerable<IGeologySettings> Geology { get; }
        ISurveySettings Survey { get; }
    }

    public interface ISelectionOptionsEx : ISelectionOptions
    {
        IConnectionSettings Connection { get; }
        IFormSettings Collar { get; }
        IAssaySettings Assay { get; }
        IEnumerable<IAssaySettings> AssaySettings { get; }
    }

    public interface IGridDefinition
    {
        int EPSGCode { get; }
    }

    public interface IAcquireDirectConnection
    {
        OperationMode Mode { get; }
        bool ShowConnectionPage { get; set; }
        bool IsSilent { get; set; }
        bool IsMutlipleAssaySelectionEnabled { get; set; }
        bool IsGeophysicsEnabled { get; set; }
        ISelectionOptions Options { get; }
        ISelectionOptionsEx OptionsEx { get; }
        IGridDefinition DestinationGridDefinition { get; }
        IParamData FullParametersData { get; set; }
        int CountAvailable { get; }
        DialogResult ShowSelectionDialog();
        bool SaveParams(IParamData data, string path);
        bool GetDataFromAcquire();
        IEnumerable<string> GetErrors();
        IAcquireDataEx GetDataEx(int index);
    }
}

namespace Acquire.Direct.Data
{
    public interface ICoordinate
    {
        double? East { get; }
        double? North { get; }
        double? RL { get; }
    }

    public interface IDetail
    {
        string Name { get; }
        string Value { get; }
    }

    public interface IHoleID
    {
        string Name { get; }
        string ProjectCode { get; }
    }

    public interface ICollarData
    {
        IHoleID ID { get; }
        double? Depth { get; }
        ICoordinate Location { get; }
        IEnumerable<IDetail> Details { get; }
    }

    public interface IIntervalData
    {
        double? From { get; }
        double? To { get; }
        ICoordinate FromCoordinate { get; }
        ICoordinate ToCoordinate { get; }
        IEnumerable<IDetail> Details { get; }
    }

    public interface ISampleData : IIntervalData
    {
        string SampleID { get; }
    }

    public interface IGeologyInterval : IIntervalData
    {
        int Priority { get; }
    }

    public interface ISurveyData : IIntervalData
    {
        double? Azimuth { get; }
        double? Depth { get; }
        double? Dip { get; }
    }

    public interface IAssayArray
    {
        IEnumerable<ISampleData> Samples { get; }
    }

    public interface IGeologyIntervalArray
    {
        IEnumerable<IGeologyInterval> Intervals { get; }
    }

    public interface IAcquireData
    {
        ICollarData Collar { get; }
        IEnumerable<IGeologyIntervalArray> Geologies { get; }
        IEnumerable<ISurveyData> Surveys { get; }
    }

    public interface IAcquireDataEx : IAcquireData
    {
        IEnumerable<ISampleData> Samples { get; }
        IEnumerable<IAssayArray> AssayData { get; }
    }
}

namespace Acquire.Direct.AggregateData
{
    using Acquire.Direct.Data;
    using Acquire.Direct.Definitions;

    public interface IValueBase
    {
    }

    public interface IPolygon
    {
        IEnumerable<ICoordinate> Points { get; }
    }

    public interface IGroup
    {
        string Key { get; }
        ICoordinate Minimum { get; }
        ICoordinate Maximum { get; }
        IEnumerable<IValueBase> AggregateValues { get; }
        IEnumerable<IPolygon> Polygons { get; }
    }

    public interface IAggregates
    {
        IEnumerable<IField> Fields { get; }
        IEnumerable<string> FunctionNames { get; }
        IEnumerable<IField> GroupFields { get; }
        IEnumerable<IGroup> Groups { get; }
    }
}
