/*
 * Maps numeric EPSG codes to display labels for coordinate systems, using three fixed tables:
 * geographic Long/Lat systems, UTM-style grids, and other projected grids. GetListByType hands
 * back one whole table for a category string, for example to fill a picker. _GetTextByEPSG goes
 * the other way, searching all three tables for one code and returning its label. Both methods
 * only read the tables, which each instance builds when it is constructed, so no call order is
 * needed and instances share no state.
 */
using System;
using System.Collections.Generic;
using Utilities;


namespace GasCommon.GLM
{
    /// <summary>
    /// Holds no state beyond the three label tables and a logger; a caller may create an instance
    /// wherever one is needed, since each builds its own tables.
    /// </summary>
    public class CoordSystemResolver
    {
        /// <summary>
        /// Returns the table for a category name; the match is exact and case-sensitive, so "utm"
        /// or "Long/Lat " with a trailing space falls through to the empty default rather than a
        /// table.
        /// </summary>
        public Dictionary<int, string> GetListByType(string _type) 
        {
            // The three accepted strings match the category names used in the tables' labels; any
            // other value, including null, reaches the default branch without throwing.
            switch (_type)
            { 
                case "Long/Lat":
                    return _ProjectionsDictionary_LL;
                case "UTM":
                    return _ProjectionsDictionary_UTM;
                // Returns the live field, not a copy, so a caller that adds or removes entries
                // changes what later calls to both methods on this instance see.
                case "Other":
                    return _ProjectionsDictionary_Other;                
                default:
                    // A fresh empty dictionary is returned for unknown categories, so callers can
                    // iterate the result without a null check, and changes to it affect nothing
                    // else.
                    return new Dictionary<int, string>();
            }
        }
        /// <summary>
        /// Resolves one EPSG code to its label by checking the tables in turn, returning an empty
        /// string when the code is absent from all of them or an exception occurs, so callers test
        /// for "" rather than null.
        /// </summary>
        public string _GetTextByEPSG(int _epsg)
        {
            // Starts as empty so every path, including the catch, leaves a defined result.
            string _ret = "";
            try
            {
                // Searched UTM first, then Long/Lat, then Other, and the first hit wins; with the
                // shown data no code appears in two tables, but a code added to two would resolve
                // to the UTM label. For example, 32755 is found here as "WGS 84 S UTM Zone 55",
                // 4326 misses UTM and is found in Long/Lat as "Long/Lat decimal degrees (WGS 84)",
                // and 99999 matches nothing and returns "".
                if (_ProjectionsDictionary_UTM.ContainsKey(_epsg)) { _ret = _ProjectionsDictionary_UTM[_epsg]; }
                else if (_ProjectionsDictionary_LL.ContainsKey(_epsg)) { _ret = _ProjectionsDictionary_LL[_epsg]; }
                else if (_ProjectionsDictionary_Other.ContainsKey(_epsg)) { _ret = _ProjectionsDictionary_Other[_epsg]; }
                else { _ret = ""; }
            }
            catch (Exception)
            {
                // The failure is logged through the shared Logging helper, passing this instance
                // as the source, before the empty result is returned.
                Logging.LogError(this, "Error converting from EPSG code :{_epsg}");
                // Resets the result so a failure reports the same as an unknown code.
                _ret = "";
            }
            // Single exit point: the label found, or "" for a miss or an error.
            return _ret;
        }
        /// <summary>
        /// Geographic coordinate systems, keyed by EPSG code, with labels in the form "Long/Lat
        /// decimal degrees (datum)"; returned for the "Long/Lat" category. Because the collection
        /// initializer calls Add, putting the same code in twice makes construction of the resolver
        /// throw.
        /// </summary>
        private Dictionary<int, string>
            _ProjectionsDictionary_LL = new Dictionary<int, string>() {
        { 4326, "Long/Lat decimal degrees (WGS 84)"},
    { 4322, "Long/Lat decimal degrees (WGS 72)"},
    { 4324, "Long/Lat decimal degrees (WGS 72BE)"},
    { 4283, "Long/Lat decimal degrees (GDA94)"},
    { 4203, "Long/Lat decimal degrees (AGD84)"},
    { 4202, "Long/Lat decimal degrees (AGD66)"},
    { 4269, "Long/Lat decimal degrees (NAD83)"},
    { 4267, "Long/Lat decimal degrees (NAD27)"},
    { 4248, "Long/Lat decimal degrees (PSAD56)"},
    { 4291, "Long/Lat decimal degrees (SAD69)"},
    { 4278, "Long/Lat decimal degrees (OSGB70)"},
    { 4240, "Long/Lat decimal degrees (Indian 75)"},
    { 4201, "Long/Lat decimal degrees (Adindan)"},
    { 4225, "Long/Lat decimal degrees (Corrego Alegre)"},
        };
        /// <summary>
        /// Projected UTM-style grids, returned for the "UTM" category. WGS 84 covers all sixty
        /// zones in each hemisphere, 32601 to 32660 for north and 32701 to 32760 for south, so zone
        /// n north is 32600 plus n. The regional datums that follow cover only the zone ranges
        /// listed, for example MGA (GDA 94) zones 48 to 58 and NAD 83 zones 3 to 23, so a code for
        /// any other zone of those datums resolves to "". A duplicate code here also makes
        /// construction throw.
        /// </summary>
        private Dictionary<int, string>
            _ProjectionsDictionary_UTM = new Dictionary<int, string>() { {32601, "WGS 84 N UTM Zone 1"},
    { 32602, "WGS 84 N UTM Zone 2"},
    { 32603, "WGS 84 N UTM Zone 3"},
    { 32604, "WGS 84 N UTM Zone 4"},
    { 32605, "WGS 84 N UTM Zone 5"},
    { 32606, "WGS 84 N UTM Zone 6"},
    { 32607, "WGS 84 N UTM Zone 7"},
    { 32608, "WGS 84 N UTM Zone 8"},
    { 32609, "WGS 84 N UTM Zone 9"},
    { 32610, "WGS 84 N UTM Zone 10"},
    { 32611, "WGS 84 N UTM Zone 11"},
    { 32612, "WGS 84 N UTM Zone 12"},
    { 32613, "WGS 84 N UTM Zone 13"},
    { 32614, "WGS 84 N UTM Zone 14"},
    { 32615, "WGS 84 N UTM Zone 15"},
    { 32616, "WGS 84 N UTM Zone 16"},
    { 32617, "WGS 84 N UTM Zone 17"},
    { 32618, "WGS 84 N UTM Zone 18"},
    { 32619, "WGS 84 N UTM Zone 19"},
    { 32620, "WGS 84 N UTM Zone 20"},
    { 32621, "WGS 84 N UTM Zone 21"},
    { 32622, "WGS 84 N UTM Zone 22"},
    { 32623, "WGS 84 N UTM Zone 23"},
    { 32624, "WGS 84 N UTM Zone 24"},
    { 32625, "WGS 84 N UTM Zone 25"},
    { 32626, "WGS 84 N UTM Zone 26"},
    { 32627, "WGS 84 N UTM Zone 27"},
    { 32628, "WGS 84 N UTM Zone 28"},
    { 32629, "WGS 84 N UTM Zone 29"},
    { 32630, "WGS 84 N UTM Zone 30"},
    { 32631, "WGS 84 N UTM Zone 31"},
    { 32632, "WGS 84 N UTM Zone 32"},
    { 32633, "WGS 84 N UTM Zone 33"},
    { 32634, "WGS 84 N UTM Zone 34"},
    { 32635, "WGS 84 N UTM Zone 35"},
    { 32636, "WGS 84 N UTM Zone 36"},
    { 32637, "WGS 84 N UTM Zone 37"},
    { 32638, "WGS 84 N UTM Zone 38"},
    { 32639, "WGS 84 N UTM Zone 39"},
    { 32640, "WGS 84 N UTM Zone 40"},
    { 32641, "WGS 84 N UTM Zone 41"},
    { 32642, "WGS 84 N UTM Zone 42"},
    { 32643, "WGS 84 N UTM Zone 43"},
    { 32644, "WGS 84 N UTM Zone 44"},
    { 32645, "WGS 84 N UTM Zone 45"},
    { 32646, "WGS 84 N UTM Zone 46"},
    { 32647, "WGS 84 N UTM Zone 47"},
    { 32648, "WGS 84 N UTM Zone 48"},
    { 32649, "WGS 84 N UTM Zone 49"},
    { 32650, "WGS 84 N UTM Zone 50"},
    { 32651, "WGS 84 N UTM Zone 51"},
    { 32652, "WGS 84 N UTM Zone 52"},
    { 32653, "WGS 84 N UTM Zone 53"},
    { 32654, "WGS 84 N UTM Zone 54"},
    { 32655, "WGS 84 N UTM Zone 55"},
    { 32656, "WGS 84 N UTM Zone 56"},
    { 32657, "WGS 84 N UTM Zone 57"},
    { 32658, "WGS 84 N UTM Zone 58"},
    { 32659, "WGS 84 N UTM Zone 59"},
    { 32660, "WGS 84 N UTM Zone 60"},
    { 32701, "WGS 84 S UTM Zone 1"},
    { 32702, "WGS 84 S UTM Zone 2"},
    { 32703, "WGS 84 S UTM Zone 3"},
    { 32704, "WGS 84 S UTM Zone 4"},
    { 32705, "WGS 84 S UTM Zone 5"},
    { 32706, "WGS 84 S UTM Zone 6"},
    { 32707, "WGS 84 S UTM Zone 7"},
    { 32708, "WGS 84 S UTM Zone 8"},
    { 32709, "WGS 84 S UTM Zone 9"},
    { 32710, "WGS 84 S UTM Zone 10"},
    { 32711, "WGS 84 S UTM Zone 11"},
    { 32712, "WGS 84 S UTM Zone 12"},
    { 32713, "WGS 84 S UTM Zone 13"},
    { 32714, "WGS 84 S UTM Zone 14"},
    { 32715, "WGS 84 S UTM Zone 15"},
    { 32716, "WGS 84 S UTM Zone 16"},
    { 32717, "WGS 84 S UTM Zone 17"},
    { 32718, "WGS 84 S UTM Zone 18"},
    { 32719, "WGS 84 S UTM Zone 19"},
    { 32720, "WGS 84 S UTM Zone 20"},
    { 32721, "WGS 84 S UTM Zone 21"},
    { 32722, "WGS 84 S UTM Zone 22"},
    { 32723, "WGS 84 S UTM Zone 23"},
    { 32724, "WGS 84 S UTM Zone 24"},
    { 32725, "WGS 84 S UTM Zone 25"},
    { 32726, "WGS 84 S UTM Zone 26"},
    { 32727, "WGS 84 S UTM Zone 27"},
    { 32728, "WGS 84 S UTM Zone 28"},
    { 32729, "WGS 84 S UTM Zone 29"},
    { 32730, "WGS 84 S UTM Zone 30"},
    { 32731, "WGS 84 S UTM Zone 31"},
    { 32732, "WGS 84 S UTM Zone 32"},
    { 32733, "WGS 84 S UTM Zone 33"},
    { 32734, "WGS 84 S UTM Zone 34"},
    { 32735, "WGS 84 S UTM Zone 35"},
    { 32736, "WGS 84 S UTM Zone 36"},
    { 32737, "WGS 84 S UTM Zone 37"},
    { 32738, "WGS 84 S UTM Zone 38"},
    { 32739, "WGS 84 S UTM Zone 39"},
    { 32740, "WGS 84 S UTM Zone 40"},
    { 32741, "WGS 84 S UTM Zone 41"},
    { 32742, "WGS 84 S UTM Zone 42"},
    { 32743, "WGS 84 S UTM Zone 43"},
    { 32744, "WGS 84 S UTM Zone 44"},
    { 32745, "WGS 84 S UTM Zone 45"},
    { 32746, "WGS 84 S UTM Zone 46"},
    { 32747, "WGS 84 S UTM Zone 47"},
    { 32748, "WGS 84 S UTM Zone 48"},
    { 32749, "WGS 84 S UTM Zone 49"},
    { 32750, "WGS 84 S UTM Zone 50"},
    { 32751, "WGS 84 S UTM Zone 51"},
    { 32752, "WGS 84 S UTM Zone 52"},
    { 32753, "WGS 84 S UTM Zone 53"},
    { 32754, "WGS 84 S UTM Zone 54"},
    { 32755, "WGS 84 S UTM Zone 55"},
    { 32756, "WGS 84 S UTM Zone 56"},
    { 32757, "WGS 84 S UTM Zone 57"},
    { 32758, "WGS 84 S UTM Zone 58"},
    { 32759, "WGS 84 S UTM Zone 59"},
    { 32760, "WGS 84 S UTM Zone 60"},
    { 28348, "MGA (GDA 94) UTM Zone 48"},
    { 28349, "MGA (GDA 94) UTM Zone 49"},
    { 28350, "MGA (GDA 94) UTM Zone 50"},
    { 28351, "MGA (GDA 94) UTM Zone 51"},
    { 28352, "MGA (GDA 94) UTM Zone 52"},
    { 28353, "MGA (GDA 94) UTM Zone 53"},
    { 28354, "MGA (GDA 94) UTM Zone 54"},
    { 28355, "MGA (GDA 94) UTM Zone 55"},
    { 28356, "MGA (GDA 94) UTM Zone 56"},
    { 28357, "MGA (GDA 94) UTM Zone 57"},
    { 28358, "MGA (GDA 94) UTM Zone 58"},
    { 20348, "AMG (AGD 84) UTM Zone 48"},
    { 20349, "AMG (AGD 84) UTM Zone 49"},
    { 20350, "AMG (AGD 84) UTM Zone 50"},
    { 20351, "AMG (AGD 84) UTM Zone 51"},
    { 20352, "AMG (AGD 84) UTM Zone 52"},
    { 20353, "AMG (AGD 84) UTM Zone 53"},
    { 20354, "AMG (AGD 84) UTM Zone 54"},
    { 20355, "AMG (AGD 84) UTM Zone 55"},
    { 20356, "AMG (AGD 84) UTM Zone 56"},
    { 20357, "AMG (AGD 84) UTM Zone 57"},
    { 20358, "AMG (AGD 84) UTM Zone 58"},
    { 20248, "AMG (AGD 66) UTM Zone 48"},
    { 20249, "AMG (AGD 66) UTM Zone 49"},
    { 20250, "AMG (AGD 66) UTM Zone 50"},
    { 20251, "AMG (AGD 66) UTM Zone 51"},
    { 20252, "AMG (AGD 66) UTM Zone 52"},
    { 20253, "AMG (AGD 66) UTM Zone 53"},
    { 20254, "AMG (AGD 66) UTM Zone 54"},
    { 20255, "AMG (AGD 66) UTM Zone 55"},
    { 20256, "AMG (AGD 66) UTM Zone 56"},
    { 20257, "AMG (AGD 66) UTM Zone 57"},
    { 20258, "AMG (AGD 66) UTM Zone 58"},
    { 26903, "NAD 83 UTM Zone 3"},
    { 26904, "NAD 83 UTM Zone 4"},
    { 26905, "NAD 83 UTM Zone 5"},
    { 26906, "NAD 83 UTM Zone 6"},
    { 26907, "NAD 83 UTM Zone 7"},
    { 26908, "NAD 83 UTM Zone 8"},
    { 26909, "NAD 83 UTM Zone 9"},
    { 26910, "NAD 83 UTM Zone 10"},
    { 26911, "NAD 83 UTM Zone 11"},
    { 26912, "NAD 83 UTM Zone 12"},
    { 26913, "NAD 83 UTM Zone 13"},
    { 26914, "NAD 83 UTM Zone 14"},
    { 26915, "NAD 83 UTM Zone 15"},
    { 26916, "NAD 83 UTM Zone 16"},
    { 26917, "NAD 83 UTM Zone 17"},
    { 26918, "NAD 83 UTM Zone 18"},
    { 26919, "NAD 83 UTM Zone 19"},
    { 26920, "NAD 83 UTM Zone 20"},
    { 26921, "NAD 83 UTM Zone 21"},
    { 26922, "NAD 83 UTM Zone 22"},
    { 26923, "NAD 83 UTM Zone 23"},
    { 26703, "NAD 27 UTM Zone 3"},
    { 26704, "NAD 27 UTM Zone 4"},
    { 26705, "NAD 27 UTM Zone 5"},
    { 26706, "NAD 27 UTM Zone 6"},
    { 26707, "NAD 27 UTM Zone 7"},
    { 26708, "NAD 27 UTM Zone 8"},
    { 26709, "NAD 27 UTM Zone 9"},
    { 26710, "NAD 27 UTM Zone 10"},
    { 26711, "NAD 27 UTM Zone 11"},
    { 26712, "NAD 27 UTM Zone 12"},
    { 26713, "NAD 27 UTM Zone 13"},
    { 26714, "NAD 27 UTM Zone 14"},
    { 26715, "NAD 27 UTM Zone 15"},
    { 26716, "NAD 27 UTM Zone 16"},
    { 26717, "NAD 27 UTM Zone 17"},
    { 26718, "NAD 27 UTM Zone 18"},
    { 26719, "NAD 27 UTM Zone 19"},
    { 26720, "NAD 27 UTM Zone 20"},
    { 26721, "NAD 27 UTM Zone 21"},
    { 26722, "NAD 27 UTM Zone 22"},
    { 24817, "PSAD56 N UTM Zone 17"},
    { 24818, "PSAD56 N UTM Zone 18"},
    { 24819, "PSAD56 N UTM Zone 19"},
    { 24820, "PSAD56 N UTM Zone 20"},
    { 24821, "PSAD56 N UTM Zone 21"},
    { 24877, "PSAD56 S UTM Zone 17"},
    { 24878, "PSAD56 S UTM Zone 18"},
    { 24879, "PSAD56 S UTM Zone 19"},
    { 24880, "PSAD56 S UTM Zone 20"},
    { 24881, "PSAD56 S UTM Zone 21"},
    { 24882, "PSAD56 S UTM Zone 22"},
    { 29118, "SAD69 N UTM Zone 18"},
    { 29119, "SAD69 N UTM Zone 19"},
    { 29120, "SAD69 N UTM Zone 20"},
    { 29121, "SAD69 N UTM Zone 21"},
    { 29122, "SAD69 N UTM Zone 22"},
    { 29177, "SAD69 S UTM Zone 17"},
    { 29178, "SAD69 S UTM Zone 18"},
    { 29179, "SAD69 S UTM Zone 19"},
    { 29180, "SAD69 S UTM Zone 20"},
    { 29181, "SAD69 S UTM Zone 21"},
    { 29182, "SAD69 S UTM Zone 22"},
    { 29183, "SAD69 S UTM Zone 23"},
    { 29184, "SAD69 S UTM Zone 24"},
    { 29185, "SAD69 S UTM Zone 25"},
    { 20135, "Adindan N UTM Zone 35"},
    { 20136, "Adindan N UTM Zone 36"},
    { 20137, "Adindan N UTM Zone 37"},
    { 20138, "Adindan N UTM Zone 38"},
    { 20934, "Arc 1950 S UTM Zone 34"},
    { 20935, "Arc 1950 S UTM Zone 35"},
    { 20936, "Arc 1950 S UTM Zone 36"},
    { 21035, "Arc 1960 S UTM Zone 35"},
    { 21036, "Arc 1960 S UTM Zone 36"},
    { 21037, "Arc 1960 S UTM Zone 37"},
    { 21095, "Arc 1960 N UTM Zone 35"},
    { 21096, "Arc 1960 N UTM Zone 36"},
    { 21097, "Arc 1960 N UTM Zone 37"},
    { 21817, "Bogota 1975 N UTM Zone 17"},
    { 21818, "Bogota 1975 N UTM Zone 18"},
    { 2315, "Campo Inchauspe S UTM Zone 19"},
    { 2316, "Campo Inchauspe S UTM Zone 20"},
    { 22521, "Corrego Alegre S UTM Zone 21"},
    { 22522, "Corrego Alegre S UTM Zone 22"},
    { 22523, "Corrego Alegre S UTM Zone 23"},
    { 22524, "Corrego Alegre S UTM Zone 24"},
    { 22525, "Corrego Alegre S UTM Zone 25"},
    { 23028, "ED50 N UTM Zone 28"},
    { 23029, "ED50 N UTM Zone 29"},
    { 23030, "ED50 N UTM Zone 30"},
    { 23031, "ED50 N UTM Zone 31"},
    { 23032, "ED50 N UTM Zone 32"},
    { 23033, "ED50 N UTM Zone 33"},
    { 23034, "ED50 N UTM Zone 34"},
    { 23035, "ED50 N UTM Zone 35"},
    { 23036, "ED50 N UTM Zone 36"},
    { 23037, "ED50 N UTM Zone 37"},
    { 23038, "ED50 N UTM Zone 38"},
    { 3148, "Indian 1960 N UTM Zone 48"},
    { 3149, "Indian 1960 N UTM Zone 49"},
    { 23946, "Indian 1954 N UTM Zone 46"},
    { 23947, "Indian 1954 N UTM Zone 47"},
    { 23948, "Indian 1954 N UTM Zone 48"},
    { 24047, "Indian 1975 N UTM Zone 47"},
    { 24048, "Indian 1975 N UTM Zone 48"},
        };
        /// <summary>
        /// Projected grids that are not labelled as UTM, such as Gauss-Kruger zones, national grids
        /// and Colombian zones, returned for the "Other" category. It is searched last by
        /// _GetTextByEPSG. Codes are not in numeric order, for example 3386 sits beside 2391;
        /// lookups are by key, so entry order does not affect results, only the order in which a
        /// caller iterating the table sees them. A duplicate code here also makes construction
        /// throw.
        /// </summary>
        private Dictionary<int, string> _ProjectionsDictionary_Other = new Dictionary<int, string>() { {21417, "Beijing 1954 GK 6-deg Zone 17"},
    { 21418, "Beijing 1954 GK 6-deg Zone 18"},
    { 21419, "Beijing 1954 GK 6-deg Zone 19"},
    { 3386, "KKJ Finland Zone 0"},
    { 2391, "KKJ Finland Zone 1"},
    { 2392, "KKJ Finland Zone 2"},
    { 2393, "KKJ Finland Zone 3"},
    { 2394, "KKJ Finland Zone 4"},
    { 3387, "KKJ Finland Zone 5"},
    { 25000, "Leigon/Ghana Metre Grid"},
    { 27700, "OSGB 1936/British National Grid"},
    { 3114, "MAGNA-SIRGAS/Colombia Far West Zone"},
    { 3115, "MAGNA-SIRGAS/Colombia West Zone"},
    { 3116, "MAGNA-SIRGAS/Colombia Bogota Zone"},
    { 3117, "MAGNA-SIRGAS/Colombia East Central Zone"},
    { 3118, "MAGNA-SIRGAS/Colombia East Zone"},
    { 28417, "Pulkovo 1942 GK Zone 17"},
    { 28418, "Pulkovo 1942 GK Zone 18"},
    { 28419, "Pulkovo 1942 GK Zone 19"},
    { 3021, "Sweden RT90 2.5 gon V"},
    { 2331, "Xian 1980 GK 6-deg Zone 17"},
    { 2332, "Xian 1980 GK 6-deg Zone 18"},
    { 2333, "Xian 1980 GK 6-deg Zone 19"},
        };
        /// <summary>
        /// A log4net logger named after the declaring type of the current method, which for this
        /// field initializer is CoordSystemResolver. It is static and readonly, so one logger is
        /// shared by all instances; the methods shown log through Logging rather than through this
        /// field.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
