/*
 * Tests loading in GasCommon from two sources. GasData_File reads a zip holding data.csv, a
 * metadata XML and version.txt. GasData_Link builds the same kind of table from pushed GLMSendData
 * and GLMSendAttributes messages. In both cases only visible rows are kept, and legend and spatial
 * fields are filled in. The last class checks two rule helpers: EPSG codes mapped to names, and a
 * stateful event filter.
 */
using System.IO.Compression;
using System.Text;
using GasCommon;
using GasCommon.GLM;
using Xunit;

namespace Tests
{
    public class GasDataFileTests
    {
        /// <summary>
        /// The alias "Cu%2C ppm" comes out as the column "Cu,_ppm": the escaped comma is restored
        /// and the space becomes an underscore.
        /// </summary>
        const string Meta = @"<GASMetaData>
<columns>
<column><aliasName>Sample</aliasName><type>Text</type></column>
<column><aliasName>East</aliasName><type>Numeric</type></column>
<column><aliasName>North</aliasName><type>Numeric</type></column>
<column><aliasName>Cu%2C ppm</aliasName><type>Numeric</type></column>
</columns>
<variableSelectionHistory><selection><variable><variableName>Cu%2C ppm</variableName></variable></selection></variableSelectionHistory>
<specialColumns><id>Sample</id><map_east>East</map_east><map_north>North</map_north><map_proj>WGS 84 S UTM Zone 55</map_proj></specialColumns>
<colourAttributes><title>Colour</title>
<colourAttribute><name>Red</name><colour>-65536</colour><visible>true</visible></colourAttribute>
<colourAttribute><name>Blue</name><colour>-16776961</colour><visible>false</visible></colourAttribute></colourAttributes>
<shapeAttributes><title>Shape</title><shapeAttribute><name>Circle</name><shapeCode>0</shapeCode><visible>true</visible></shapeAttribute></shapeAttributes>
<sizeAttributes><title>Size</title><sizeAttribute><name>Small</name><size>1</size><visible>true</visible></sizeAttribute></sizeAttributes>
<extraAttributes2><extraAttribute><name>All</name><visible>true</visible></extraAttribute></extraAttributes2>
</GASMetaData>";

        /// <summary>
        /// Each call writes a new zip whose name contains a space. Both data rows carry four values
        /// more than the header names, and the rows differ only in those trailing values. The
        /// loading test expects only S1 to remain.
        /// </summary>
        static string WriteGasFile(string version, string metaName = "metadata.xml", string meta = Meta)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + " test-file.gas");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                void Add(string name, string text)
                {
                    using (var w = new StreamWriter(zip.CreateEntry(name).Open(), Encoding.UTF8))
                        w.Write(text);
                }
                // S1 is quoted in the data file and reads back without quotes.
                Add("data.csv", "Sample,East,North,Cu\n\"S1\",500000,6000000,12.5,0,0,0,0\nS2,500100,6000100,7,0,1,0,0\n");
                Add(metaName, meta);
                Add("version.txt", version);
            }
            return path;
        }

        [Fact]
        public void LoadsVisibleRowsWithLegendAndSpatialReference()
        {
            var gas = new GasData_File(WriteGasFile("5.2"));
            Assert.True(gas.Load_Data(), gas.ValidationMessage);

            Assert.Equal(new[] { "Sample", "East", "North", "Cu,_ppm" }, gas.Columns.Select(c => c.aliasName));
            var row = Assert.Single(gas.RawDataCsv.Rows.Cast<System.Data.DataRow>());
            Assert.Equal("S1", row["Sample"]);
            Assert.Equal(12.5, row["Cu,_ppm"]);
            Assert.Equal("Red,Circle,Small", row[GasData_Base.FIXEDColumn_LegendLabel]);
            Assert.Equal("0, 0, 0", row[GasData_Base.FIXEDColumn_LegendControl]);
            // The EPSG code is worked out from the map_proj text "WGS 84 S UTM Zone 55", the same
            // name the resolver test gives for 32755.
            Assert.Equal(32755, gas.SpecialCol_map_epsg);
            Assert.Equal("Colour", gas.SymbologyTitle);
            Assert.Equal((0, 0, 0), Assert.Single(gas.uniqueAttCombinations));
        }

        [Fact]
        public void LoadsNumberedMetadataAndADateColumnWithASpaceFromAFileOpenForReading()
        {
            // Uses a numbered metadata entry name and adds a dateTime column whose name contains
            // the escaped comma and a space. The file is held open with read sharing, so the load
            // succeeds only if the loader opens it for reading alone.
            string path = WriteGasFile("5.2", "metadata.1.xml", Meta.Replace("</map_proj>", "</map_proj><dateTime>Cu%2C ppm</dateTime>"));
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var gas = new GasData_File(path);
                Assert.True(gas.Load_Data(), gas.ValidationMessage);
                Assert.Equal(12.5, Assert.Single(gas.RawDataCsv.Rows.Cast<System.Data.DataRow>())["Cu,_ppm"]);
            }
        }

        [Fact]
        public void RefusesVersionsOlderThanFiveOne()
        {
            var gas = new GasData_File(WriteGasFile("5.0"));
            Assert.False(gas.Load_Data());
            Assert.Equal("This gas file is from an unsupported version - it cannot be loaded.", gas.ValidationMessage);
        }
    }

    public class GasDataLinkTests
    {
        /// <summary>
        /// Passing null for east leaves the message without an east coordinate column. The name
        /// "Acquire: survey.gas" loads as "survey", and "Au ppm" becomes "Au_ppm".
        /// </summary>
        internal static GLMSendData Data(string east) => new GLMSendData
        {
            name = "Acquire: survey.gas",
            columns = new[]
            {
                new xColumn { aliasName = "ID", type = "Text" },
                new xColumn { aliasName = "East", type = "Numeric" },
                new xColumn { aliasName = "North", type = "Numeric" },
                new xColumn { aliasName = "Au ppm", type = "Numeric" },
            },
            DRs = new[] { new xDR { Value = "A,1,2,0.5" }, new xDR { Value = "B,3,4,0.7" } },
            specialColumns = new xSpecialColumns { id = "ID", map_east = east, map_north = "North", map_epsg = "4326" },
        };

        /// <summary>
        /// Each row's colour indexes the colour list. Row B picks Blue, which is not visible, so
        /// only row A reaches the table.
        /// </summary>
        internal static GLMSendAttributes Attributes() => new GLMSendAttributes
        {
            filterAttributes = new xFilterAttributes { filterAttribute = new[] { new xFilterAttribute { name = "All", visible = true } } },
            colourAttributes = new xColourAttributes
            {
                title = "Colour",
                colourAttribute = new[] { new xColourAttribute { name = "Red", visible = true }, new xColourAttribute { name = "Blue", visible = false } }
            },
            shapeAttributes = new xShapeAttributes { title = "Shape", shapeAttribute = new[] { new xShapeAttribute { name = "Circle", visible = true } } },
            sizeAttributes = new xSizeAttributes { title = "Size", sizeAttribute = new[] { new xSizeAttribute { name = "Small", visible = true } } },
            rows = new[] { new xRow { colour = 0 }, new xRow { colour = 1 } },
        };

        [Fact]
        public void BuildsTableFromPushedDataAndAttributes()
        {
            var link = new GasData_Link("Acquire") { data_message = Data("East") };
            // Loading fails while only the data message is present and succeeds once attributes
            // are added.
            Assert.False(link.Load_Data(1));
            link.attr_message = Attributes();
            Assert.True(link.Load_Data(2), link.ValidationMessage);

            Assert.Equal("survey", link.Name);
            var row = Assert.Single(link.RawDataCsv.Rows.Cast<System.Data.DataRow>());
            Assert.Equal("A", row["ID"]);
            Assert.Equal(0.5, row["Au_ppm"]);
            Assert.Equal("0", row["ioGAS_RowID__"]);
            Assert.Equal("Red,Circle,Small", row[GasData_Base.FIXEDColumn_LegendLabel]);
            Assert.Equal(4326, link.SpecialCol_map_epsg);
        }

        [Fact]
        public void RefusesDataWithoutCoordinateColumns()
        {
            // Both messages are present, but with no east column the load fails with this exact
            // message.
            var link = new GasData_Link("Acquire") { data_message = Data(null), attr_message = Attributes() };
            Assert.False(link.Load_Data(1));
            Assert.Equal("Missing coordinate column", link.ValidationMessage);
        }
    }

    public class GlmRulesTests
    {
        [Fact]
        public void CoordinateSystemNamesByCode()
        {
            var resolver = new CoordSystemResolver();
            Assert.Equal("WGS 84 S UTM Zone 55", resolver._GetTextByEPSG(32755));
            Assert.Equal("Long/Lat decimal degrees (WGS 84)", resolver._GetTextByEPSG(4326));
            Assert.Equal("Sweden RT90 2.5 gon V", resolver._GetTextByEPSG(3021));
            // A code the resolver does not know gives an empty string.
            Assert.Equal("", resolver._GetTextByEPSG(99999));
        }

        [Fact]
        public void EventFilterDropsTheRepeatedDataAndAttributesOnly()
        {
            // The filter keeps state between calls, so the result for a message depends on what
            // came before it. Here the stateNull data and the first data and attributes pass, the
            // next data and attributes are dropped, and the third pair passes again. A new filter
            // passes a GLMConnect.
            var filter = new EventFilter_State();
            var seq = new object[]
            {
                new GLMSendData { stateNull = true }, new GLMSendData(), new GLMSendAttributes(),
                new GLMSendData(), new GLMSendAttributes(), new GLMSendData(), new GLMSendAttributes(),
            };
            Assert.Equal(new[] { true, true, true, false, false, true, true }, seq.Select(filter.Pass));
            Assert.True(new EventFilter_State().Pass(new GLMConnect()));
        }
    }
}
