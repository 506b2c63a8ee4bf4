/*
 * Keeps one loaded dataset: a DataTable of rows, its column map, the colour, shape, size and
 * filter category lists, the names of special fields and a projection name, plus helpers that
 * derive legend and visibility data from them. The constructor calls Reset, which gives every list
 * and the table a fresh empty instance and rebuilds the marker symbol table. Rows carry integer
 * codes in four fixed columns. The legend and visibility methods use those codes as positions into
 * Colours, Shapes, Sizes and Filters, so those lists must be filled before the methods run.
 * ResolveSpatialRefCode turns the projection name into an EPSG code through a fixed dictionary,
 * and SetObjectType converts text cells to column types.
 */
using System.Data;
using System.Globalization;
using System.Numerics;
using Utilities;

namespace GasCommon
{
    /// <summary>
    /// Members with internal setters can be written only from this assembly; callers elsewhere can
    /// only read them.
    /// </summary>
    public class GasData_Base
    {
        /// <summary>
        /// Upper bound used when truncating string cells in SetObjectType.
        /// </summary>
        public const int MAX_STRING_LENGTH = 255; // sometimes an extra field well exceed 255 (eg locations with "California" in their name)
        private const string ERR_EN = "East and North fields must be set in ioGAS";
        /// <summary>
        /// Name of the per-row key column built from the three raw codes;
        /// PopulateCompositeLegendControlField adds this column to RawDataCsv and fills it.
        /// </summary>
        public const string FIXEDColumn_LegendControl = "_ioa";
        /// <summary>
        /// Name of the per-row readable label column made from category names; it is added and
        /// filled together with the control column.
        /// </summary>
        public const string FIXEDColumn_LegendLabel = "_ioaLabel";

        /// <summary>
        /// Column in RawDataCsv whose integer code is a position in Filters; IsRowVisible checks it
        /// first.
        /// </summary>
        public const string FIXEDColumn_EXTRA = "ioGAS_Extra__";
        /// <summary>
        /// Colour code column; its value is a position in Colours, not the ID stored inside each
        /// entry. The shape and size columns below work the same way against Shapes and Sizes.
        /// </summary>
        public const string FIXEDColumn_COLOUR = "ioGAS_Color__";
        public const string FIXEDColumn_SHAPE = "ioGAS_Shape__";
        public const string FIXEDColumn_SIZE = "ioGAS_Size__";

        /// <summary>
        /// Starts empty and has an internal setter, so only code in this assembly can change it;
        /// Reset does not clear it.
        /// </summary>
        public string ValidationMessage { get; internal set; } = "";

        /// <summary>
        /// Keyed by string with the default comparer, so keys are case-sensitive and a duplicate
        /// Add throws; Reset swaps in a new empty dictionary.
        /// </summary>
        public Dictionary<string, (string aliasName, string type, int csvIndex)>? AllColumns { get; internal set; } = null;

        /// <summary>
        /// Reset replaces this with a new empty list, separately from the AllColumns dictionary.
        /// </summary>
        public List<(string aliasName, string type, int csvIndex)>? Columns { get; internal set; } = null;
        /// <summary>
        /// Each tuple carries an ID, but the methods here look entries up by list position, so a
        /// code of 2 in the colour column means Colours[2] whatever its ID is; Visible decides
        /// whether matching rows are shown.
        /// </summary>
        public List<(string Name, int ID, int Red, int Green, int Blue, bool Visible)>? Colours { get; internal set; } = null;
        public List<(string Name, int ID, bool Visible)>? Shapes { get; internal set; } = null;
        public List<(string Name, int ID, bool Visible)>? Sizes { get; internal set; } = null;
        /// <summary>
        /// Filter categories carry only a name and a Visible flag; the code in the extra column
        /// selects one of them by position.
        /// </summary>
        public List<(string Name, bool Visible)>? Filters { get; internal set; } = null;
        /// <summary>
        /// Reset gives a new table with no columns, so the four fixed code columns must be added
        /// and filled before any legend or visibility method reads it.
        /// </summary>
        public DataTable? RawDataCsv { get; internal set; } = null;
        /// <summary>
        /// Plain public field that Reset does not touch, so a reused object keeps its old name.
        /// </summary>
        public string Name = "";
        /// <summary>
        /// Reset leaves this and the other special field names, the colour, shape and size field
        /// names and both projection values as they were, so a reused object carries them over
        /// unless they are set again.
        /// </summary>
        public string SpecialCol_East_FieldName { get; internal set; } = "";
        public string SpecialCol_North_FieldName { get; internal set; } = "";
        public string SpecialCol_Elevation_FieldName { get; internal set; } = "";
        public string SpecialCol_ID_FieldName { get; internal set; } = "";
        /// <summary>
        /// Projection name read by ResolveSpatialRefCode; it must match a key of
        /// ProjectionsDictionary exactly to resolve.
        /// </summary>
        internal string SpecialCol_map_proj = "";
        /// <summary>
        /// Null means not resolved yet and 0 means the non-earth case with no conversion; any other
        /// value is the code found in the dictionary or a code set earlier.
        /// </summary>
        public int? SpecialCol_map_epsg { get; internal set; } = null;

        public string ColourFieldName { get; internal set; } = "";
        public string ShapeFieldName { get; internal set; } = "";
        public string SizeFieldName { get; internal set; } = "";
        /// <summary>
        /// Filled only by ExtractUniqueLegendCombinations, with one entry per distinct triple of
        /// colour, shape and size codes in the rows.
        /// </summary>
        public List<(int Colour, int Shape, int Size)>? uniqueAttCombinations { get; internal set; } = null;
        /// <summary>
        /// Has a private setter, so only this class replaces the list; Reset swaps in a new
        /// instance, and a reference taken before Reset still sees the old list.
        /// </summary>
        public List<string>? SymbologyControlFields { get; private set; } = new();
        /// <summary>
        /// Cleared to an empty string by Reset, unlike the field names above it.
        /// </summary>
        public string SymbologyTitle { get; internal set; } = "";

        /// <summary>
        /// en-GB gives a point for decimals and a comma for thousands when parsing numeric cells,
        /// whatever the machine's culture.
        /// </summary>
        private CultureInfo cultureInfo = CultureInfo.CreateSpecificCulture("en-GB");
        /// <summary>
        /// Any accepts leading and trailing white space, a leading or trailing sign, parentheses as
        /// a minus sign, a decimal point, thousands separators, an exponent and a currency symbol,
        /// e.g. "(2)" parses to -2.
        /// </summary>
        private NumberStyles numberStyles = NumberStyles.Any;


        /// <summary>
        /// Keys must match the projection names in the export exactly. Each entry resolves to its
        /// EPSG code, e.g. "WGS 84 S UTM Zone 55" gives 32755, and the WGS 84 UTM codes follow
        /// 326xx for north and 327xx for south with xx as the zone.
        /// </summary>
        private Dictionary<string, int>
            ProjectionsDictionary = new()
            {
                {"Non-Earth", 0}, // 0 means no conversion, force CSV to base CS, eg 3D(x-y-z) CSV file not converted to wgs84 CS
                {"Long/Lat decimal degrees (WGS 84)", 4326},
                {"Long/Lat decimal degrees (WGS 72)", 4322},
                {"Long/Lat decimal degrees (WGS 72BE)", 4324},
                {"Long/Lat decimal degrees (GDA94)", 4283},
                {"Long/Lat decimal degrees (AGD84)", 4203},
                {"Long/Lat decimal degrees (AGD66)", 4202},
                {"Long/Lat decimal degrees (NAD83)", 4269},
                {"Long/Lat decimal degrees (NAD27)", 4267},
                {"Long/Lat decimal degrees (PSAD56)", 4248},
                {"Long/Lat decimal degrees (SAD69)", 4291},
                {"Long/Lat decimal degrees (OSGB70)", 4278},
                {"Long/Lat decimal degrees (Indian 75)", 4240},
                {"Long/Lat decimal degrees (Adindan)", 4201},
                {"Long/Lat decimal degrees (Corrego Alegre)", 4225},
                {"WGS 84 N UTM Zone 1", 32601},
                {"WGS 84 N UTM Zone 2", 32602},
                {"WGS 84 N UTM Zone 3", 32603},
                {"WGS 84 N UTM Zone 4", 32604},
                {"WGS 84 N UTM Zone 5", 32605},
                {"WGS 84 N UTM Zone 6", 32606},
                {"WGS 84 N UTM Zone 7", 32607},
                {"WGS 84 N UTM Zone 8", 32608},
                {"WGS 84 N UTM Zone 9", 32609},
                {"WGS 84 N UTM Zone 10", 32610},
                {"WGS 84 N UTM Zone 11", 32611},
                {"WGS 84 N UTM Zone 12", 32612},
                {"WGS 84 N UTM Zone 13", 32613},
                {"WGS 84 N UTM Zone 14", 32614},
                {"WGS 84 N UTM Zone 15", 32615},
                {"WGS 84 N UTM Zone 16", 32616},
                {"WGS 84 N UTM Zone 17", 32617},
                {"WGS 84 N UTM Zone 18", 32618},
                {"WGS 84 N UTM Zone 19", 32619},
                {"WGS 84 N UTM Zone 20", 32620},
                {"WGS 84 N UTM Zone 21", 32621},
                {"WGS 84 N UTM Zone 22", 32622},
                {"WGS 84 N UTM Zone 23", 32623},
                {"WGS 84 N UTM Zone 24", 32624},
                {"WGS 84 N UTM Zone 25", 32625},
                {"WGS 84 N UTM Zone 26", 32626},
                {"WGS 84 N UTM Zone 27", 32627},
                {"WGS 84 N UTM Zone 28", 32628},
                {"WGS 84 N UTM Zone 29", 32629},
                {"WGS 84 N UTM Zone 30", 32630},
                {"WGS 84 N UTM Zone 31", 32631},
                {"WGS 84 N UTM Zone 32", 32632},
                {"WGS 84 N UTM Zone 33", 32633},
                {"WGS 84 N UTM Zone 34", 32634},
                {"WGS 84 N UTM Zone 35", 32635},
                {"WGS 84 N UTM Zone 36", 32636},
                {"WGS 84 N UTM Zone 37", 32637},
                {"WGS 84 N UTM Zone 38", 32638},
                {"WGS 84 N UTM Zone 39", 32639},
                {"WGS 84 N UTM Zone 40", 32640},
                {"WGS 84 N UTM Zone 41", 32641},
                {"WGS 84 N UTM Zone 42", 32642},
                {"WGS 84 N UTM Zone 43", 32643},
                {"WGS 84 N UTM Zone 44", 32644},
                {"WGS 84 N UTM Zone 45", 32645},
                {"WGS 84 N UTM Zone 46", 32646},
                {"WGS 84 N UTM Zone 47", 32647},
                {"WGS 84 N UTM Zone 48", 32648},
                {"WGS 84 N UTM Zone 49", 32649},
                {"WGS 84 N UTM Zone 50", 32650},
                {"WGS 84 N UTM Zone 51", 32651},
                {"WGS 84 N UTM Zone 52", 32652},
                {"WGS 84 N UTM Zone 53", 32653},
                {"WGS 84 N UTM Zone 54", 32654},
                {"WGS 84 N UTM Zone 55", 32655},
                {"WGS 84 N UTM Zone 56", 32656},
                {"WGS 84 N UTM Zone 57", 32657},
                {"WGS 84 N UTM Zone 58", 32658},
                {"WGS 84 N UTM Zone 59", 32659},
                {"WGS 84 N UTM Zone 60", 32660},
                {"WGS 84 S UTM Zone 1", 32701},
                {"WGS 84 S UTM Zone 2", 32702},
                {"WGS 84 S UTM Zone 3", 32703},
                {"WGS 84 S UTM Zone 4", 32704},
                {"WGS 84 S UTM Zone 5", 32705},
                {"WGS 84 S UTM Zone 6", 32706},
                {"WGS 84 S UTM Zone 7", 32707},
                {"WGS 84 S UTM Zone 8", 32708},
                {"WGS 84 S UTM Zone 9", 32709},
                {"WGS 84 S UTM Zone 10", 32710},
                {"WGS 84 S UTM Zone 11", 32711},
                {"WGS 84 S UTM Zone 12", 32712},
                {"WGS 84 S UTM Zone 13", 32713},
                {"WGS 84 S UTM Zone 14", 32714},
                {"WGS 84 S UTM Zone 15", 32715},
                {"WGS 84 S UTM Zone 16", 32716},
                {"WGS 84 S UTM Zone 17", 32717},
                {"WGS 84 S UTM Zone 18", 32718},
                {"WGS 84 S UTM Zone 19", 32719},
                {"WGS 84 S UTM Zone 20", 32720},
                {"WGS 84 S UTM Zone 21", 32721},
                {"WGS 84 S UTM Zone 22", 32722},
                {"WGS 84 S UTM Zone 23", 32723},
                {"WGS 84 S UTM Zone 24", 32724},
                {"WGS 84 S UTM Zone 25", 32725},
                {"WGS 84 S UTM Zone 26", 32726},
                {"WGS 84 S UTM Zone 27", 32727},
                {"WGS 84 S UTM Zone 28", 32728},
                {"WGS 84 S UTM Zone 29", 32729},
                {"WGS 84 S UTM Zone 30", 32730},
                {"WGS 84 S UTM Zone 31", 32731},
                {"WGS 84 S UTM Zone 32", 32732},
                {"WGS 84 S UTM Zone 33", 32733},
                {"WGS 84 S UTM Zone 34", 32734},
                {"WGS 84 S UTM Zone 35", 32735},
                {"WGS 84 S UTM Zone 36", 32736},
                {"WGS 84 S UTM Zone 37", 32737},
                {"WGS 84 S UTM Zone 38", 32738},
                {"WGS 84 S UTM Zone 39", 32739},
                {"WGS 84 S UTM Zone 40", 32740},
                {"WGS 84 S UTM Zone 41", 32741},
                {"WGS 84 S UTM Zone 42", 32742},
                {"WGS 84 S UTM Zone 43", 32743},
                {"WGS 84 S UTM Zone 44", 32744},
                {"WGS 84 S UTM Zone 45", 32745},
                {"WGS 84 S UTM Zone 46", 32746},
                {"WGS 84 S UTM Zone 47", 32747},
                {"WGS 84 S UTM Zone 48", 32748},
                {"WGS 84 S UTM Zone 49", 32749},
                {"WGS 84 S UTM Zone 50", 32750},
                {"WGS 84 S UTM Zone 51", 32751},
                {"WGS 84 S UTM Zone 52", 32752},
                {"WGS 84 S UTM Zone 53", 32753},
                {"WGS 84 S UTM Zone 54", 32754},
                {"WGS 84 S UTM Zone 55", 32755},
                {"WGS 84 S UTM Zone 56", 32756},
                {"WGS 84 S UTM Zone 57", 32757},
                {"WGS 84 S UTM Zone 58", 32758},
                {"WGS 84 S UTM Zone 59", 32759},
                {"WGS 84 S UTM Zone 60", 32760},
                {"MGA (GDA 94) UTM Zone 48", 28348},
                {"MGA (GDA 94) UTM Zone 49", 28349},
                {"MGA (GDA 94) UTM Zone 50", 28350},
                {"MGA (GDA 94) UTM Zone 51", 28351},
                {"MGA (GDA 94) UTM Zone 52", 28352},
                {"MGA (GDA 94) UTM Zone 53", 28353},
                {"MGA (GDA 94) UTM Zone 54", 28354},
                {"MGA (GDA 94) UTM Zone 55", 28355},
                {"MGA (GDA 94) UTM Zone 56", 28356},
                {"MGA (GDA 94) UTM Zone 57", 28357},
                {"MGA (GDA 94) UTM Zone 58", 28358},
                {"AMG (AGD 84) UTM Zone 48", 20348},
                {"AMG (AGD 84) UTM Zone 49", 20349},
                {"AMG (AGD 84) UTM Zone 50", 20350},
                {"AMG (AGD 84) UTM Zone 51", 20351},
                {"AMG (AGD 84) UTM Zone 52", 20352},
                {"AMG (AGD 84) UTM Zone 53", 20353},
                {"AMG (AGD 84) UTM Zone 54", 20354},
                {"AMG (AGD 84) UTM Zone 55", 20355},
                {"AMG (AGD 84) UTM Zone 56", 20356},
                {"AMG (AGD 84) UTM Zone 57", 20357},
                {"AMG (AGD 84) UTM Zone 58", 20358},
                {"AMG (AGD 66) UTM Zone 48", 20248},
                {"AMG (AGD 66) UTM Zone 49", 20249},
                {"AMG (AGD 66) UTM Zone 50", 20250},
                {"AMG (AGD 66) UTM Zone 51", 20251},
                {"AMG (AGD 66) UTM Zone 52", 20252},
                {"AMG (AGD 66) UTM Zone 53", 20253},
                {"AMG (AGD 66) UTM Zone 54", 20254},
                {"AMG (AGD 66) UTM Zone 55", 20255},
                {"AMG (AGD 66) UTM Zone 56", 20256},
                {"AMG (AGD 66) UTM Zone 57", 20257},
                {"AMG (AGD 66) UTM Zone 58", 20258},
                {"NAD 83 UTM Zone 3", 26903},
                {"NAD 83 UTM Zone 4", 26904},
                {"NAD 83 UTM Zone 5", 26905},
                {"NAD 83 UTM Zone 6", 26906},
                {"NAD 83 UTM Zone 7", 26907},
                {"NAD 83 UTM Zone 8", 26908},
                {"NAD 83 UTM Zone 9", 26909},
                {"NAD 83 UTM Zone 10", 26910},
                {"NAD 83 UTM Zone 11", 26911},
                {"NAD 83 UTM Zone 12", 26912},
                {"NAD 83 UTM Zone 13", 26913},
                {"NAD 83 UTM Zone 14", 26914},
                {"NAD 83 UTM Zone 15", 26915},
                {"NAD 83 UTM Zone 16", 26916},
                {"NAD 83 UTM Zone 17", 26917},
                {"NAD 83 UTM Zone 18", 26918},
                {"NAD 83 UTM Zone 19", 26919},
                {"NAD 83 UTM Zone 20", 26920},
                {"NAD 83 UTM Zone 21", 26921},
                {"NAD 83 UTM Zone 22", 26922},
                {"NAD 83 UTM Zone 23", 26923},
                {"NAD 27 UTM Zone 3", 26703},
                {"NAD 27 UTM Zone 4", 26704},
                {"NAD 27 UTM Zone 5", 26705},
                {"NAD 27 UTM Zone 6", 26706},
                {"NAD 27 UTM Zone 7", 26707},
                {"NAD 27 UTM Zone 8", 26708},
                {"NAD 27 UTM Zone 9", 26709},
                {"NAD 27 UTM Zone 10", 26710},
                {"NAD 27 UTM Zone 11", 26711},
                {"NAD 27 UTM Zone 12", 26712},
                {"NAD 27 UTM Zone 13", 26713},
                {"NAD 27 UTM Zone 14", 26714},
                {"NAD 27 UTM Zone 15", 26715},
                {"NAD 27 UTM Zone 16", 26716},
                {"NAD 27 UTM Zone 17", 26717},
                {"NAD 27 UTM Zone 18", 26718},
                {"NAD 27 UTM Zone 19", 26719},
                {"NAD 27 UTM Zone 20", 26720},
                {"NAD 27 UTM Zone 21", 26721},
                {"NAD 27 UTM Zone 22", 26722},
                {"PSAD56 N UTM Zone 17", 24817},
                {"PSAD56 N UTM Zone 18", 24818},
                {"PSAD56 N UTM Zone 19", 24819},
                {"PSAD56 N UTM Zone 20", 24820},
                {"PSAD56 N UTM Zone 21", 24821},
                {"PSAD56 S UTM Zone 17", 24877},
                {"PSAD56 S UTM Zone 18", 24878},
                {"PSAD56 S UTM Zone 19", 24879},
                {"PSAD56 S UTM Zone 20", 24880},
                {"PSAD56 S UTM Zone 21", 24881},
                {"PSAD56 S UTM Zone 22", 24882},
                {"SAD69 N UTM Zone 18", 29118},
                {"SAD69 N UTM Zone 19", 29119},
                {"SAD69 N UTM Zone 20", 29120},
                {"SAD69 N UTM Zone 21", 29121},
                {"SAD69 N UTM Zone 22", 29122},
                {"SAD69 S UTM Zone 17", 29177},
                {"SAD69 S UTM Zone 18", 29178},
                {"SAD69 S UTM Zone 19", 29179},
                {"SAD69 S UTM Zone 20", 29180},
                {"SAD69 S UTM Zone 21", 29181},
                {"SAD69 S UTM Zone 22", 29182},
                {"SAD69 S UTM Zone 23", 29183},
                {"SAD69 S UTM Zone 24", 29184},
                {"SAD69 S UTM Zone 25", 29185},
                {"Adindan N UTM Zone 35", 20135},
                {"Adindan N UTM Zone 36", 20136},
                {"Adindan N UTM Zone 37", 20137},
                {"Adindan N UTM Zone 38", 20138},
                {"Arc 1950 S UTM Zone 34", 20934},
                {"Arc 1950 S UTM Zone 35", 20935},
                {"Arc 1950 S UTM Zone 36", 20936},
                {"Arc 1960 S UTM Zone 35", 21035},
                {"Arc 1960 S UTM Zone 36", 21036},
                {"Arc 1960 S UTM Zone 37", 21037},
                {"Arc 1960 N UTM Zone 35", 21095},
                {"Arc 1960 N UTM Zone 36", 21096},
                {"Arc 1960 N UTM Zone 37", 21097},
                {"Bogota 1975 N UTM Zone 17", 21817},
                {"Bogota 1975 N UTM Zone 18", 21818},
                {"Campo Inchauspe S UTM Zone 19", 2315},
                {"Campo Inchauspe S UTM Zone 20", 2316},
                {"Corrego Alegre S UTM Zone 21", 22521},
                {"Corrego Alegre S UTM Zone 22", 22522},
                {"Corrego Alegre S UTM Zone 23", 22523},
                {"Corrego Alegre S UTM Zone 24", 22524},
                {"Corrego Alegre S UTM Zone 25", 22525},
                {"ED50 N UTM Zone 28", 23028},
                {"ED50 N UTM Zone 29", 23029},
                {"ED50 N UTM Zone 30", 23030},
                {"ED50 N UTM Zone 31", 23031},
                {"ED50 N UTM Zone 32", 23032},
                {"ED50 N UTM Zone 33", 23033},
                {"ED50 N UTM Zone 34", 23034},
                {"ED50 N UTM Zone 35", 23035},
                {"ED50 N UTM Zone 36", 23036},
                {"ED50 N UTM Zone 37", 23037},
                {"ED50 N UTM Zone 38", 23038},
                {"Indian 1960 N UTM Zone 48", 3148},
                {"Indian 1960 N UTM Zone 49", 3149},
                {"Indian 1954 N UTM Zone 46", 23946},
                {"Indian 1954 N UTM Zone 47", 23947},
                {"Indian 1954 N UTM Zone 48", 23948},
                {"Indian 1975 N UTM Zone 47", 24047},
                {"Indian 1975 N UTM Zone 48", 24048},
                {"Beijing 1954 GK 6-deg Zone 17", 21417},
                {"Beijing 1954 GK 6-deg Zone 18", 21418},
                {"Beijing 1954 GK 6-deg Zone 19", 21419},
                {"KKJ Finland Zone 0", 3386},
                {"KKJ Finland Zone 1", 2391},
                {"KKJ Finland Zone 2", 2392},
                {"KKJ Finland Zone 3", 2393},
                {"KKJ Finland Zone 4", 2394},
                {"KKJ Finland Zone 5", 3387},
                {"Leigon/Ghana Metre Grid", 25000},
                {"OSGB 1936/British National Grid", 27700},
                {"MAGNA-SIRGAS/Colombia Far West Zone", 3114},
                {"MAGNA-SIRGAS/Colombia West Zone", 3115},
                {"MAGNA-SIRGAS/Colombia Bogota Zone", 3116},
                {"MAGNA-SIRGAS/Colombia East Central Zone", 3117},
                {"MAGNA-SIRGAS/Colombia East Zone", 3118},
                {"Pulkovo 1942 GK Zone 17", 28417},
                {"Pulkovo 1942 GK Zone 18", 28418},
                {"Pulkovo 1942 GK Zone 19", 28419},
                {"Sweden RT90 2.5 gon V", 3021},
                {"Xian 1980 GK 6-deg Zone 17", 2331},
                {"Xian 1980 GK 6-deg Zone 18", 2332},
                {"Xian 1980 GK 6-deg Zone 19", 2333},
            };

        /// <summary>
        /// Set by Create_IOGasToEsriSymbolTable, which the constructor reaches through Reset, so
        /// the table holds entries as soon as the object exists.
        /// </summary>
        public List<IOGasToEsriSymbol> IOGasToEsriSymbolTable { get; private set; }

        /// <summary>
        /// One marker glyph: a font name, a character index within that font and a rotation in
        /// degrees; the label passed as the last argument stays private to the entry.
        /// </summary>
        public class IOGasToEsriSymbol
        {
            public string font;
            public int index, rotation;
            private string comment;

            /// <summary>
            /// Index and rotation arrive as text and go through int.Parse, so a non-numeric or
            /// empty value throws here while building the table.
            /// </summary>
            public IOGasToEsriSymbol(string _font, string _index, string _rotation, string _comment)
            {
                font = _font;
                // Negative text is accepted, e.g. "-90" becomes -90; rotations are stored as given
                // and are not folded into 0 to 359.
                index = int.Parse(_index);
                rotation = int.Parse(_rotation);
                comment = _comment;
            }
        }

        /// <summary>
        /// Calling Reset here means every collection and the symbol table are non-null from
        /// construction on.
        /// </summary>
        public GasData_Base()
        {
            Reset();
        }

        /// <summary>
        /// clears all stored values for this class enabling resue of old gas_data objects
        /// </summary>
        public void Reset()
        {
            // Only the table, the symbol table, the collections and SymbologyTitle are replaced.
            // The new table drops all rows and every column, including the two legend columns, so
            // PopulateCompositeLegendControlField can add them again afterwards.
            RawDataCsv = new DataTable();
            Create_IOGasToEsriSymbolTable();

            // Each collection gets a new instance instead of being cleared, so callers holding the
            // old list or dictionary keep seeing the old contents.
            Columns = new List<(string aliasName, string type, int csvIndex)>();
            AllColumns = new Dictionary<string, (string, string, int)>();
            Colours = new List<(string Name, int ID, int Red, int Green, int Blue, bool Visible)>();
            Shapes = new List<(string, int, bool)>();
            Sizes = new List<(string, int, bool)>();
            Filters = new List<(string, bool)>();
            // Emptied here so that ExtractUniqueLegendCombinations, which only appends, starts
            // from nothing after each Reset.
            uniqueAttCombinations = new List<(int Colour, int Shape, int Size)>();
            SymbologyTitle = string.Empty;
            SymbologyControlFields = new List<string>();
        }


        /// <summary>
        /// Needs RawDataCsv to hold the colour, shape and size code columns; a missing column makes
        /// the DataView sort or ToTable throw. msgID only tags the log line, and a null value logs
        /// an empty tag, e.g. "[msg:] ".
        /// </summary>
        internal void ExtractUniqueLegendCombinations(int? msgID = null)
        {
            Logging.LogInfo(this, $"[msg:{msgID}] ");

            // The joined names form a DataView sort expression: the three column names separated
            // by commas, each sorted ascending.
            var distinctValues = $"{FIXEDColumn_COLOUR},{FIXEDColumn_SHAPE},{FIXEDColumn_SIZE}";
            // Sorting by all three legend columns before ToTable(true, ...) yields each distinct
            // colour, shape and size triple once, in sorted order of their string values.
            var dv = new DataView(RawDataCsv, "", distinctValues, DataViewRowState.CurrentRows);
            // With distinct set to true, the output table keeps only these three columns and one
            // row per distinct triple, e.g. rows coded (1,0,0), (1,0,0) and (2,0,1) give two rows.
            var dt = dv.ToTable(true, FIXEDColumn_COLOUR, FIXEDColumn_SHAPE, FIXEDColumn_SIZE);

            // dt holds only distinct rows, so the number of entries added equals the number of
            // distinct triples.
            foreach (DataRow dr in dt.Rows)
            {
                // Values are appended without clearing, so calling this twice without Reset
                // duplicates every combination. Each cell must hold an integer string or Convert
                // throws.
                uniqueAttCombinations.Add((
                    Convert.ToInt32(dr[FIXEDColumn_COLOUR].ToString()),
                    Convert.ToInt32(dr[FIXEDColumn_SHAPE].ToString()),
                    Convert.ToInt32(dr[FIXEDColumn_SIZE].ToString())));
            }
        }


        /// <summary>
        /// Needs Colours, Shapes and Sizes filled and RawDataCsv holding the three code columns;
        /// msgID only tags the log line.
        /// </summary>
        internal void PopulateCompositeLegendControlField(int? msgID = null)
        {
            Logging.LogInfo(this, $"[msg:{msgID}]");

            // Both legend columns are added to RawDataCsv here, so calling this method a second
            // time on the same table throws because the column names already exist; Reset creates
            // a fresh table.
            var dc_com = new DataColumn(FIXEDColumn_LegendLabel);
            // Type.GetType("System.String") resolves to the string type, and MaxLength applies
            // only to string columns, so assigning a value longer than 100 characters throws.
            dc_com.DataType = System.Type.GetType("System.String");
            dc_com.MaxLength = 100;
            // Rows already in the table get DBNull in the new column until the loop below writes
            // them.
            RawDataCsv.Columns.Add(dc_com);

            var dc_path = new DataColumn(FIXEDColumn_LegendControl);
            dc_path.DataType = System.Type.GetType("System.String");
            dc_path.MaxLength = 100;
            RawDataCsv.Columns.Add(dc_path);

            // Every row is written, visible or not; a row with codes 2, 0 and 1 gets its label
            // from Colours[2], Shapes[0] and Sizes[1] and gets the key "2, 0, 1".
            foreach (DataRow dr in RawDataCsv.Rows)
            {
                // The three code columns are used as list indexes, so each value must be a valid
                // position in Colours, Shapes and Sizes or the lookup throws; a null cell throws
                // on parse. The label uses the category names, e.g. "Red,Circle,Small".
                dr[FIXEDColumn_LegendLabel] = $"{Colours[int.Parse(dr[FIXEDColumn_COLOUR].ToString()!)].Name},{Shapes[int.Parse(dr[FIXEDColumn_SHAPE].ToString()!)].Name},{Sizes[int.Parse(dr[FIXEDColumn_SIZE].ToString()!)].Name}";
                // Unlike the label, this key keeps the raw numeric codes joined by comma and
                // space, e.g. "2, 0, 1"; both columns are capped at 100 characters, so long
                // combined names fail on assignment.
                dr[FIXEDColumn_LegendControl] = $"{dr[FIXEDColumn_COLOUR]}, {dr[FIXEDColumn_SHAPE]}, {dr[FIXEDColumn_SIZE]}";
            }
        }


        /// <summary>
        /// Example: with codes 0, 3, 1 and 2 in the extra, colour, shape and size columns, the
        /// result is false as soon as Filters[0] or Colours[3] is hidden, and true only if
        /// Shapes[1] and Sizes[2] are visible as well. A DBNull cell becomes an empty string and
        /// int.Parse throws on it.
        /// </summary>
        internal bool IsRowVisible(DataRow row)
        {
            // A row is shown only when its filter, colour, shape and size categories are all
            // visible; the checks short-circuit left to right, so a hidden filter skips the later
            // lookups. Each code is a list index and must be within range.
            return Filters[int.Parse(row[FIXEDColumn_EXTRA].ToString()!)].Visible &&
                   Colours[int.Parse(row[FIXEDColumn_COLOUR].ToString()!)].Visible &&
                   Shapes[int.Parse(row[FIXEDColumn_SHAPE].ToString()!)].Visible &&
                   Sizes[int.Parse(row[FIXEDColumn_SIZE].ToString()!)].Visible;
        }


        /// <summary>
        /// Fills SpecialCol_map_epsg from SpecialCol_map_proj; with an empty name and no code, the
        /// code stays null. msgID only tags the log line.
        /// </summary>
        internal void ResolveSpatialRefCode(int? msgID = null)
        {
            Logging.LogInfo(this, $"[msg:{msgID}]");

            // "Non-Earth" maps to 0, meaning no conversion, and always overrides any EPSG code
            // already set; this must run before the null check below.
            if (SpecialCol_map_proj == "Non-Earth")
            {
                SpecialCol_map_epsg = 0;
                return;
            }

            // An EPSG code set earlier is kept; the name is looked up only when no code exists
            // yet. An unknown name leaves the code null.
            if (SpecialCol_map_epsg == null && !string.IsNullOrEmpty(SpecialCol_map_proj) == true)
            {
                // Example: "MGA (GDA 94) UTM Zone 55" gives 28355 and "WGS 84 N UTM Zone 10" gives
                // 32610.
                SpecialCol_map_epsg = MapProj_To_EPSG(SpecialCol_map_proj);
            }
        }


        /// <summary>
        /// Returns null for any name not in the table; the match is exact and case-sensitive, so
        /// spacing or case differences in the export name give null.
        /// </summary>
        private int? MapProj_To_EPSG(string MapProjText)
        {
            // The key check keeps a missing name from reaching the indexer, which would throw
            // KeyNotFoundException on its own.
            if (ProjectionsDictionary.ContainsKey(MapProjText))
                return ProjectionsDictionary[MapProjText];

            return null;
        }


        /// <summary>
        /// Rebuilt from scratch on every Reset, so entries added elsewhere are lost. Order may
        /// matter to callers that index the list by position.
        /// </summary>
        public void Create_IOGasToEsriSymbolTable()
        {
            // A new list is made on each call, so calling this twice leaves one copy of each
            // entry, not two.
            IOGasToEsriSymbolTable = new List<IOGasToEsriSymbol>();

            // Each entry pairs a font and character index with a rotation in degrees; one glyph
            // serves several shapes by rotation, e.g. index 35 at 180 for a downward triangle and
            // at 0 for an upward one.
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "33", "0", "CIRCLE_F"));
            // CIRCLE_F is at position 0 and this entry at 1. Positions follow the order of these
            // calls, so inserting or moving a line shifts every later position.
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "34", "0", "SQUARE_F"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "35", "180", "TRIANGLE_DOWN_F"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "35", "0", "TRIANGLE_UP_F"));
            // One glyph covers two shapes by rotation: index 34 at 0 gives the SQUARE_F entry and
            // at 45 the DIAMOND_F entry.
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "34", "45", "DIAMOND_F"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "164", "0", "LEFT_PIE_F"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "164", "180", "RIGHT_PIE_F"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "238", "90", "RECT_F"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "238", "0", "RECTY_F"));

            // Each label here without the _F ending has a counterpart ending in _F above with
            // another index, e.g. CIRCLE at 40 against CIRCLE_F at 33. The pie and rectangle pairs
            // also differ in font, and the pies in rotation too.
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "40", "0", "CIRCLE"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "41", "0", "SQUARE"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "42", "180", "TRIANGLE_DOWN"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "42", "0", "TRIANGLE_UP"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "41", "45", "DIAMOND"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Fire Incident NFPA", "207", "90", "LEFT_PIE"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Fire Incident NFPA", "207", "270", "RIGHT_PIE"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Public1", "202", "90", "RECT"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Public1", "202", "0", "RECTY"));

            // The cross and plus glyphs have no counterpart ending in _F in this table.
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "68", "0", "CROSS"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Default Marker", "69", "0", "PLUS"));

            // Letter glyphs are turned by the given rotation: index 76 serves both GAMMA at 270
            // and L at 0, and index 73 gives SLASH at -45 and BACKSLASH at 45.
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Arial", "67", "-90", "C"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Arial", "85", "0", "U"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Arial", "60", "0", "LT"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Arial", "86", "0", "V"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Arial", "76", "270", "GAMMA"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Arial", "76", "0", "L"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Arial", "90", "0", "Z"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Arial", "78", "0", "N"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Arial", "73", "-45", "SLASH"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Arial", "73", "45", "BACKSLASH"));

            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Wingdings", "224", "0", "RIGHTARROW"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Wingdings", "225", "0", "UPARROW"));
            // A rotation of 180 is also used outside the marker fonts, here on a letter glyph for
            // RAD.
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Arial", "89", "180", "RAD"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI AMFM Water", "113", "0", "STAR"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Climate & Precipitation", "235", "0", "INF"));
            // INF and EIGHT share index 235 and differ only by a 90 degree turn; the pair below
            // repeats the pattern with index 36 in another font.
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Climate & Precipitation", "235", "90", "EIGHT"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Webdings", "36", "0", "INF_F"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("Webdings", "36", "90", "EIGHT_F"));

            // Corner and side pieces reuse glyphs by rotation: index 46 at 90 and 180 gives TOPL
            // and BOTTOML, and index 162 at 90 and 180 gives their _F forms.
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "46", "90", "TOPL"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "46", "180", "BOTTOML"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "162", "90", "TOPL_F"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "162", "180", "BOTTOML_F"));
            // Labels LEFT_ and RIGHT_ each appear twice, once with index 66 and once with 36, so
            // only list position tells the two pairs apart.
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "66", "90", "LEFT_"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "66", "-90", "RIGHT_"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "36", "90", "LEFT_"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "36", "-90", "RIGHT_"));

            // Index 162 appears again for TOPR_F and BOTTOMR_F at 0 and -90, after TOPL_F and
            // BOTTOML_F used it at 90 and 180, so one glyph yields four entries.
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "175", "0", "TOPR"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "175", "-90", "BOTTOMR"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "162", "0", "TOPR_F"));
            IOGasToEsriSymbolTable.Add(new IOGasToEsriSymbol("ESRI Geometric Symbols", "162", "-90", "BOTTOMR_F"));
        }

        /// <summary>
        /// Converts one cell value to the type a DataTable column expects. Null or an empty string
        /// always gives DBNull, so blank cells stay empty rather than zero.
        /// </summary>
        internal object SetObjectType(object value, Type propertyType)
        {
            if (value == null) return System.DBNull.Value;
            // Non-string values go through their own ToString before any checks, so a boxed number
            // is turned into text and then parsed again by the branches below.
            var strInput = value.ToString();
            if (string.IsNullOrEmpty(strInput)) return System.DBNull.Value;

            // Dates use the current thread culture, not the en-GB culture used for numbers, and an
            // unparseable date throws instead of returning DBNull.
            if (propertyType == typeof(System.DateTime)) return System.DateTime.Parse(strInput);

            // In the numeric branches the parsed value is boxed as decimal, double, int or long to
            // match the column, or DBNull is returned when parsing fails.
            if (propertyType == typeof(decimal))
            {
                // Numbers are parsed with en-GB rules and NumberStyles.Any, so thousands
                // separators, currency symbols and exponents are accepted, e.g. "1,234.5" gives
                // 1234.5.
                if (false == decimal.TryParse(strInput, numberStyles, cultureInfo, out var d))
                    return System.DBNull.Value; return d;
            }

            // Example: "1e3" gives 1000 and "£2.50" gives 2.5 under en-GB, while "abc" gives
            // DBNull instead of throwing.
            if (propertyType == typeof(Double))
            {
                if (false == double.TryParse(strInput, numberStyles, cultureInfo, out var d))
                    return System.DBNull.Value; return d;
            }

            // NumberStyles.Any also allows a decimal point here, so "5.0" parses to 5, but "5.5"
            // fails and gives DBNull.
            if (propertyType == typeof(int))
            {
                // Values outside the int range also count as failures and give DBNull.
                if (false == int.TryParse(strInput, numberStyles, cultureInfo, out var d))
                    return System.DBNull.Value; return d;
            }

            // Example: "3,000,000,000" is beyond the int range but parses here to 3000000000, with
            // the thousands separators removed.
            if (propertyType == typeof(long))
            {
                if (false == long.TryParse(strInput, numberStyles, cultureInfo, out var d))
                    return System.DBNull.Value; return d;
            }

            // Text made only of white space passes the empty check above, so "  " is kept as a
            // string rather than becoming DBNull.
            if (propertyType == typeof(string))
            {
                // Strings longer than MAX_STRING_LENGTH are cut to 255 characters, e.g. a
                // 300-character location keeps only its first 255.
                return strInput.Substring(0, Math.Min(strInput.Length, MAX_STRING_LENGTH)); // for string datatype, check for maxlength. sometimes an extra field well exceed 255 (eg locations with "California" in their name)
            }

            // Any other type, including nullable ones, is converted with the invariant culture;
            // nullable types are converted to their underlying type, so int? becomes an int.
            Type? underlyingType = Nullable.GetUnderlyingType(propertyType);
            // ChangeType works on the original value, not the string copy, and a failed conversion
            // throws instead of giving DBNull; e.g. "yes" for a bool column throws
            // FormatException, while "true" gives true.
            if (underlyingType == null)
                return Convert.ChangeType(value, propertyType, System.Globalization.CultureInfo.InvariantCulture);
            else
                return Convert.ChangeType(value, underlyingType, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
