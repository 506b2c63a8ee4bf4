/*
 * Reads a gas file, which is a zip archive holding data.csv, version.txt and either metadata.xml
 * or metadata.1.xml, into the state kept by GasData_Base. The constructor only checks the path.
 * Load_Data opens the archive, loads the metadata into an XmlDocument and checks the format
 * version. It then fills the attribute lookup tables, the full column map AllColumns and the
 * selected Columns list, and finally parses the CSV rows against Columns into a DataTable. The
 * order matters: the special columns and the selection history look names up in AllColumns, and
 * the CSV parse reads both Columns and AllColumns. Load_Data returns false, with the reason
 * appended to ValidationMessage, for an unsupported version or a missing spatial reference, and
 * throws when a required archive entry is missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Xml;
using TcpCom;
using Utilities;

namespace GasCommon
{
    /// <summary>
    /// Colours, Shapes, Sizes, Filters and SymbologyTitle are only ever appended to, so Load_Data
    /// is meant to run once per instance.
    /// </summary>
    public class GasData_File : GasData_Base
    {
        /// <summary>
        /// Created empty by the constructor and filled in Load_Data from the chosen metadata entry;
        /// every metadata reader queries it, so none of them may run before that load.
        /// </summary>
        XmlDocument metaDataDoc;
        /// <summary>
        /// Set only when the version text parses as a decimal; otherwise it stays 0.0.
        /// </summary>
        decimal gasMajorVer = 0.0m;

        string versionText = "";
        string gasFilePath = "";

        public GasData_File(string _gasFilePath)
        {
            // Only existence is checked here; the archive is not opened until Load_Data.
            if(!File.Exists(_gasFilePath))
            {
                throw new Exception("Gas File Could Not Be Opened");
            }
            gasFilePath = _gasFilePath;
            metaDataDoc = new XmlDocument();
        }

        public bool Load_Data()
        {
            bool rtn = true;

            // The CSV entry is copied into memory, while the other entries stay as open entry
            // streams and are read before the archive is disposed.
            MemoryStream msCSVData = null;
            Stream metaData = null;
            Stream metaData_1 = null;
            Stream gasVer = null;

            using (FileStream fs = new FileStream(gasFilePath, FileMode.Open, FileAccess.Read))
            {
                using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Read))
                {
                    foreach(ZipArchiveEntry entry in zip.Entries)
                    {
                        // Names are compared whole after lowercasing, so an entry inside a folder
                        // does not match; if two entries match the same name, the later one is
                        // kept.
                        if (entry.FullName.ToLower() == "data.csv")
                        {
                            msCSVData = new MemoryStream();
                            entry.Open().CopyTo(msCSVData);
                        }
                        if (entry.FullName.ToLower() == "metadata.xml")
                        {
                            metaData = entry.Open();
                        }
                        if (entry.FullName.ToLower() == "metadata.1.xml")
                        {
                            metaData_1 = entry.Open();
                        }
                        if (entry.FullName.ToLower() == "version.txt")
                        {
                            gasVer = entry.Open();
                        }
                    }

                    // Either metadata file will do; data.csv and version.txt must both be there.
                    if ((metaData == null && metaData_1 == null) || gasVer == null || msCSVData == null)
                    {
                        throw new Exception("Gas File Could Not Be Opened");
                    }

                    // metadata.1.xml takes precedence when both metadata entries are present.
                    if (metaData_1 != null)
                        metaData = metaData_1;

                    using (StreamReader sr = new StreamReader(metaData))
                    {
                        using (Stream stream = Utils.GenerateStreamFromString(sr.ReadToEnd()))
                        {
                            metaDataDoc.Load(stream);
                        }
                    }

                    using (StreamReader sr = new StreamReader(gasVer))
                    {
                        versionText = sr.ReadToEnd();
                    }

                    // A false result here leaves Name, the columns and the data unset; the reason
                    // is already in ValidationMessage.
                    if (!GetFormatVersion(versionText))
                        return false;

                    // Requires the first shapeAttribute to carry the shapeCode child that
                    // ReadShapes later parses.
                    if (!CheckPreRequisites())
                        return false;

                    //Load File Name
                    Name = Path.GetFileNameWithoutExtension(gasFilePath).Trim().Replace(' ','_').Replace('-','_').Replace('.','_');

                    //Load Values from Metadata
                    Load_AttributeLookupTables();
                    Load_AllColumns();
                    GetSpecialColumns();
                    Load_SelectedColumns();                  

                    //Load into table from csv with atts and values indicies.
                    RawDataCsv = Load_DataAndAtts(msCSVData);

                }
            }

            // The EPSG check is made only after this call, not straight after GetSpecialColumns
            // reads map_epsg.
            ResolveSpatialRefCode();

            if (!SpecialCol_map_epsg.HasValue)
            {
                ValidationMessage += "gas File has no use-able spatial reference and is not marked as Non-Earth";
                return false;
            }
            // These run only when every earlier step succeeded and RawDataCsv is filled.
            PopulateCompositeLegendControlField();
            ExtractUniqueLegendCombinations();

            return rtn;
        }

        /// <summary>
        /// Keeps the first column with a given alias and returns false for any later one; the
        /// callers ignore the result.
        /// </summary>
        bool SafeColumnAppend((string aliasName, string type, int csvIndex) col)
        {
            if (Columns.Any(p => p.aliasName == col.aliasName))
            {
                return false;
            }

            Columns.Add((col.aliasName, col.type, col.csvIndex));
            return true;
        }
        
        /// <summary>
        /// Text whose major.minor part does not parse as a decimal is accepted as it stands. Only
        /// a parsed major.minor value below 5.1 is rejected.
        /// </summary>
        bool GetFormatVersion(string versionText)
        {           
            try
            {
                decimal versionNum;
                // This keeps only the first two dot-separated parts, so "5.1" and "5.1.2" give 5.1;
                // a version with no dot, such as "6", gives 6.0.
                string[] versionParts = (versionText.Trim() + ".0").Split('.');
                // Example: "4.9" gives 4.9, which is below 5.1, so the load stops; "10.2" gives
                // 10.2 and passes; "5.10" equals 5.1 and passes.
                if(!decimal.TryParse(versionParts[0] + "." + versionParts[1], out versionNum))
                {
                    return true;
                }

                gasMajorVer = versionNum;
                if (gasMajorVer < 5.1M)
                {
                    ValidationMessage += "This gas file is from an unsupported version - it cannot be loaded.";
                    Logging.LogError(this, ValidationMessage);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ValidationMessage += "This gas file is from an unsupported version (" + versionText + ") - it cannot be loaded.";
                Logging.LogError(this, ValidationMessage);
                return false;
            }
        }
        
        /// <summary>
        /// The path starting with // searches the whole document, and only the first shapeAttribute
        /// found is tested.
        /// </summary>
        bool CheckPreRequisites()
        {
            bool rtn = true;

            //Min Support Version 5.1 - shapeCode previously known as shape.
            if (metaDataDoc.DocumentElement.SelectSingleNode("/GASMetaData/shapeAttributes").SelectNodes("//shapeAttribute")[0].SelectSingleNode("shapeCode") == null)
            {
                ValidationMessage += "This gas file is from an unsupported version - it cannot be loaded.";
                Logging.LogError(this, "Unsupported Gas File version : File does not support <shapeCode> tag : aborting");
                return false;
            }

            return rtn;
        }

        public void Load_AllColumns()
        {
            // The //column path counts every column element in the document, not only those under
            // columns.
            XmlNode columnsNode = metaDataDoc.DocumentElement.SelectSingleNode("/GASMetaData/columns");

            // colID is the element's position and becomes csvIndex, the field used in each CSV
            // line; an alias seen twice keeps the later position.
            int colID = 0;
            foreach (XmlNode col in columnsNode.SelectNodes("//column"))
            {
                // Any name later used to look up AllColumns must be rewritten the same way, with
                // spaces turned into underscores and unescaped, or the lookup misses.
                string aliasName = Utils.UnEscape(col.SelectSingleNode("aliasName").InnerText.Replace(" ", "_"));
                string type = col.SelectSingleNode("type").InnerText.Replace(" ", "_");

                AllColumns[aliasName] = (aliasName, type, colID);
                colID++;
            }
        }

        public void Load_SelectedColumns()
        {
            try
            {
                // Only the last child of the history is read; when it has no variable children,
                // Columns holds just the special columns.
                XmlNode variableHistory = metaDataDoc.DocumentElement.SelectSingleNode("/GASMetaData/variableSelectionHistory").LastChild;
                if (variableHistory == null) return;

                foreach (XmlNode node in variableHistory.SelectNodes("variable"))
                {
                    string nameToCheck = Utils.UnEscape(node.SelectSingleNode("variableName").InnerText.Replace(" ", "_"));

                    // Names already added as special columns are skipped by SafeColumnAppend, so
                    // they keep their earlier place.
                    SafeColumnAppend((AllColumns[nameToCheck]));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void GetSpecialColumns()
        {
            XmlNode specialColumnsNode = metaDataDoc.DocumentElement.SelectSingleNode("/GASMetaData/specialColumns");
            XmlNode specialColumnNode = specialColumnsNode.SelectSingleNode("id");
            // An absent or blank id gives an empty field name and adds no column.
            if (specialColumnNode != null && !string.IsNullOrEmpty(specialColumnNode.InnerText.Trim()))
            {
                SpecialCol_ID_FieldName = Utils.UnEscape(specialColumnNode.InnerText.Replace(" ", "_"));
                SafeColumnAppend((AllColumns[SpecialCol_ID_FieldName]));
            }
            else
            SpecialCol_ID_FieldName = "";

            // map_east and map_north are read without a presence check, so both tags are required.
            SpecialCol_East_FieldName = Utils.UnEscape(specialColumnsNode.SelectSingleNode("map_east").InnerText.Replace(" ", "_"));
            SafeColumnAppend((AllColumns[SpecialCol_East_FieldName]));

            SpecialCol_North_FieldName = Utils.UnEscape(specialColumnsNode.SelectSingleNode("map_north").InnerText.Replace(" ", "_"));
            SafeColumnAppend((AllColumns[SpecialCol_North_FieldName]));

            // The WGS84 and dateTime columns are added to Columns, but no field name is stored for
            // them.
            specialColumnNode = specialColumnsNode.SelectSingleNode("wgs84longitude");
            if (specialColumnNode != null && !string.IsNullOrEmpty(specialColumnNode.InnerText.Trim()))
            {
                SafeColumnAppend((AllColumns[Utils.UnEscape(specialColumnNode.InnerText.Trim()).Replace(" ", "_")]));
            }

            specialColumnNode = specialColumnsNode.SelectSingleNode("wgs84latitude");

            if (specialColumnNode != null && !string.IsNullOrEmpty(specialColumnNode.InnerText.Trim()))
            {
                SafeColumnAppend((AllColumns[Utils.UnEscape(specialColumnNode.InnerText.Trim()).Replace(" ", "_")]));
            }

            specialColumnNode = specialColumnsNode.SelectSingleNode("dateTime");
            if (specialColumnNode != null && !string.IsNullOrEmpty(specialColumnNode.InnerText.Trim()))
            {
                SafeColumnAppend((AllColumns[Utils.UnEscape(specialColumnNode.InnerText.Trim()).Replace(" ", "_")]));
            }

            specialColumnNode = specialColumnsNode.SelectSingleNode("map_elevation");
            if (specialColumnNode != null && !string.IsNullOrEmpty(specialColumnNode.InnerText.Trim()))
            {
                SpecialCol_Elevation_FieldName = Utils.UnEscape(specialColumnNode.InnerText.Trim()).Replace(" ", "_");
                SafeColumnAppend((AllColumns[SpecialCol_Elevation_FieldName]));
            }

            // The projection is kept as text only and adds no column.
            specialColumnNode = specialColumnsNode.SelectSingleNode("map_proj");
            if (specialColumnNode != null && !string.IsNullOrEmpty(specialColumnNode.InnerText.Trim()))
            {
                SpecialCol_map_proj = specialColumnNode.InnerText.Trim();
            }

            // Stays null when the tag is absent or blank, and Load_Data refuses the file if it is
            // still null after ResolveSpatialRefCode.
            specialColumnNode = specialColumnsNode.SelectSingleNode("map_epsg");
            if (specialColumnNode != null && !string.IsNullOrEmpty(specialColumnNode.InnerText.Trim()))
                SpecialCol_map_epsg = int.Parse(specialColumnNode.InnerText);
            else SpecialCol_map_epsg = null;

            return;
        }
        
        public void Load_AttributeLookupTables()
        {
            ReadColours();
            ReadShapes();
            ReadSizes();
            ReadFilters();
        }

        public void ReadColours()
        {
            XmlNode colourAttributesNode = metaDataDoc.DocumentElement.SelectSingleNode("/GASMetaData/colourAttributes");
            ColourFieldName = Utils.UnEscape(colourAttributesNode.SelectSingleNode("title").InnerText.Trim());

            XmlNodeList colournodes = colourAttributesNode.SelectNodes("//colourAttribute");
            // Only an attribute with more than one value becomes a symbology control field and
            // joins SymbologyTitle; shapes and sizes follow the same rule, so the title is built
            // in colour, shape, size order.
            if(colournodes.Count>1)
            {
                SymbologyControlFields.Add(FIXEDColumn_COLOUR);
                SymbologyTitle += Utils.DelimiterIfRequired(SymbologyTitle, ", ") + ColourFieldName;
            }

            foreach (XmlNode node in colournodes)
            {
                string name = Utils.UnEscape(node.SelectSingleNode("name").InnerText);
                // On a little-endian machine bytes[0] is the lowest byte; for example -16776961
                // (0xFF0000FF) gives a=255, r=0, g=0, b=255.
                byte[] bytes = BitConverter.GetBytes(int.Parse(node.SelectSingleNode("colour").InnerText));
                int a = bytes[3];
                int r = bytes[2];
                int g = bytes[1];
                int b = bytes[0];

                // The tuple holds the name, then alpha, red, green, blue, then the visible flag.
                Colours.Add((name, a, r, g, b, bool.Parse(node.SelectSingleNode("visible").InnerText)));
            }
        }

        public void ReadShapes()
        {
            XmlNode shapeAttributesNode = metaDataDoc.DocumentElement.SelectSingleNode("/GASMetaData/shapeAttributes");
            ShapeFieldName = Utils.UnEscape(shapeAttributesNode.SelectSingleNode("title").InnerText.Trim());

            // As with colours, the // path gathers shapeAttribute elements from the whole
            // document.
            XmlNodeList shapenodes = shapeAttributesNode.SelectNodes("//shapeAttribute");
            if(shapenodes.Count>1)
            {
                SymbologyControlFields.Add(FIXEDColumn_SHAPE);
                SymbologyTitle += Utils.DelimiterIfRequired(SymbologyTitle, ", ") + ShapeFieldName;
            }

            foreach (XmlNode node in shapenodes)
            {
                string name = Utils.UnEscape(node.SelectSingleNode("name").InnerText);
                
                Shapes.Add((name, 
                            int.Parse(node.SelectSingleNode("shapeCode").InnerText), 
                            bool.Parse(node.SelectSingleNode("visible").InnerText)));
            }
        }

        public void ReadSizes()
        {
            XmlNode sizeAttributesNode = metaDataDoc.DocumentElement.SelectSingleNode("/GASMetaData/sizeAttributes");
            SizeFieldName = Utils.UnEscape(sizeAttributesNode.SelectSingleNode("title").InnerText.Trim());

            // As with colours, the // path gathers sizeAttribute elements from the whole document.
            XmlNodeList sizenodes = sizeAttributesNode.SelectNodes("//sizeAttribute");
            if(sizenodes.Count>1)
            {
                SymbologyControlFields.Add(FIXEDColumn_SIZE);
                SymbologyTitle += Utils.DelimiterIfRequired(SymbologyTitle, ", ") + SizeFieldName;

            }

            foreach (XmlNode node in sizenodes)
            {
                string name = Utils.UnEscape(node.SelectSingleNode("name").InnerText);

                Sizes.Add((name, 
                            int.Parse(node.SelectSingleNode("size").InnerText), 
                            bool.Parse(node.SelectSingleNode("visible").InnerText)));
            }
        }

        public void ReadFilters()
        {
            // extraAttributes2 is optional and adds no filters when absent; its child path is
            // relative, so only direct extraAttribute children are read.
            XmlNode filterAttributesNode = metaDataDoc.DocumentElement.SelectSingleNode("/GASMetaData/extraAttributes2");
            if (filterAttributesNode == null) return;

            foreach (XmlNode node in filterAttributesNode.SelectNodes("extraAttribute"))
            {
                string name = Utils.UnEscape(node.SelectSingleNode("name").InnerText);

                Filters.Add((name, 
                            bool.Parse(node.SelectSingleNode("visible").InnerText)
                            ));
            }
        }

        public DataTable Load_DataAndAtts(MemoryStream msCSVData)
        {
            StreamReader dataReader = new StreamReader(msCSVData);
            // CopyTo left the memory stream at its end, so it is rewound and the reader's buffer
            // dropped before reading; the first line is the header and is skipped.
            dataReader.BaseStream.Position = 0;
            dataReader.DiscardBufferedData();
            var colLine = dataReader.ReadLine();


            DataTable dtRtn = new DataTable();
            List<Type> listOfColTypes = new List<Type>();

            try
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    DataColumn col = new DataColumn(Columns[i].aliasName);
                    // Only the exact type text "Numeric" maps to double; any other type becomes a
                    // string column limited to MAX_STRING_LENGTH.
                    if (Columns[i].type == "Numeric") 
                    { 
                        listOfColTypes.Add(Type.GetType("System.Double"));
                        col.DataType = listOfColTypes[i]; 
                    }
                    else 
                    { 
                        listOfColTypes.Add(Type.GetType("System.String"));
                        col.MaxLength = MAX_STRING_LENGTH;
                        col.DataType = listOfColTypes[i]; 
                    }
                    dtRtn.Columns.Add(col);
                }

                // The four attribute code columns come after the data columns, so the data columns
                // keep positions that match Columns.
                dtRtn.Columns.Add(FIXEDColumn_EXTRA, Type.GetType("System.String"));
                dtRtn.Columns.Add(FIXEDColumn_COLOUR, Type.GetType("System.String"));
                dtRtn.Columns.Add(FIXEDColumn_SHAPE, Type.GetType("System.String"));
                dtRtn.Columns.Add(FIXEDColumn_SIZE, Type.GetType("System.String"));
            }
            catch (Exception ex)
            {
                Logging.LogError(this, "Exception :" + ex.Message + "\r\n" + (ex.StackTrace == null ? "" : ex.StackTrace));
                throw;
            }

            long rowNum = 0;
            // The last column listed always keeps its own index, so this counts the data fields.
            int fieldCount = AllColumns.Values.Max(c => c.csvIndex) + 1;
            try
            {
                while (!dataReader.EndOfStream)
                {
                    // Quotes are stripped before the split, so each field is the text between two
                    // commas.
                    string[] thisLine = dataReader.ReadLine().Replace("\"","").Split(',');

                    DataRow drToAdd = dtRtn.NewRow();

                    for(int i=0; i<Columns.Count; i++)
                    {
                        try
                        {
                            // Each selected column takes its value from its own csvIndex, so CSV
                            // fields that were not selected are skipped.
                            drToAdd[i] = SetObjectType(Utils.UnEscape(thisLine[Columns[i].csvIndex]), listOfColTypes[i]);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(string.Format("Type conversion error at Line:{0}, Field:{1} [Could not convert value:{2} to type:{3}]", rowNum + 2, Columns[i].aliasName, thisLine[Columns[i].csvIndex].ToString(), listOfColTypes[i].ToString()), ex);
                        }
                    }


                    // The four attribute codes follow the data fields in each CSV line. With 10
                    // columns they are fields 10 to 13; an alias listed twice still has its field.
                    drToAdd[FIXEDColumn_EXTRA] = SetObjectType(thisLine[fieldCount], typeof(string));
                    drToAdd[FIXEDColumn_COLOUR] = SetObjectType(thisLine[fieldCount + 1], typeof(string));
                    drToAdd[FIXEDColumn_SHAPE] = SetObjectType(thisLine[fieldCount + 2], typeof(string));
                    drToAdd[FIXEDColumn_SIZE] = SetObjectType(thisLine[fieldCount + 3], typeof(string));                  
                    
                    // Rows failing IsRowVisible are not added, but rowNum still counts them, so
                    // reported line numbers match the file.
                    if(IsRowVisible(drToAdd))
                        dtRtn.Rows.Add(drToAdd);                    

                    rowNum++;
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(this, "Exception :" + ex.Message + "\r\n" + (ex.StackTrace == null ? "" : ex.StackTrace));
                // Any failure in a row stops the whole load, and the message carries that row's
                // line number.
                throw new Exception(string.Format("Could not add Line {0}\r\n{1}", rowNum + 2, ex.Message), ex);
            }

            return dtRtn;
        }        
    }
}
