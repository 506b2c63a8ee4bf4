/*
 * Holds the two messages sent by the linked application and turns them into the same data set the
 * base type describes. The caller assigns data_message and attr_message, then calls Load_Data,
 * which returns false until both are set. Once both are there, Load_Data resets the base state and
 * fills the lookup lists from the attribute message. It then fills the columns and special columns
 * from the data message and builds the table row by row, pairing each data row with the attribute
 * row at the same position. Spatial reference and legend steps from the base type run last and
 * read the fields set by these loaders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Utilities;

namespace GasCommon
{
    /// <summary>
    /// Builds a data set from a data message and an attribute message from the linked application.
    /// Both must have arrived before Load_Data can succeed.
    /// </summary>
    public class GasData_Link : GasData_Base
    {
        /// <summary>
        /// Both messages are public and set from outside; this class only reads them, and
        /// initialise clears them.
        /// </summary>
        public GLMSendData data_message = null;
        public GLMSendAttributes attr_message = null;
        public string ClientType;
        public bool NullMessage = true;

        /// <summary>
        /// ClientType is only used to strip a "ClientType: " prefix from the data message's name.
        /// </summary>
        public GasData_Link(string _ClientType) : base()
        {
            ClientType = _ClientType;
            initialise();
        }

        /// <summary>
        /// Only the two messages are cleared here; columns, lookup lists and the table from an
        /// earlier load stay until Load_Data calls Reset.
        /// </summary>
        public void initialise()
        {
            data_message = null;
            attr_message = null;
        }

        public bool Load_Data(int msgID)
        {
            Logging.LogInfo(this, $"[msg:{msgID}] Load_Data()");
            // Cleared on every call, so text from an earlier failed load does not build up.
            ValidationMessage = "";

            // Returns false until both messages are present, so this method can be called again on
            // each arrival.
            if ((data_message == null) || (attr_message == null))
            {
                Logging.LogInfo(this, "Waiting for both data and atts");
                return false;
            }

            // Reset comes before every loader below because they only ever add to Columns,
            // AllColumns, Filters, Colours, Shapes, Sizes and SymbologyControlFields, and never
            // clear them themselves.
            Reset();

            // For example, with ClientType "X" the name "X: survey.gas" becomes "survey".
            Name = data_message.name.Replace(ClientType + ": ", "").Replace(".gas", "");
            Load_AttributeLookupTables();
            // Every message column goes into Columns as well as AllColumns, in message order, so
            // all columns are selected and each csvIndex equals its position.
            Load_AllColumns(msgID);
            // Adds a synthetic row-id column after the real ones, with index AllColumns.Count. The
            // row data has no field at that index; the value is filled from the row counter.
            AllColumns["ioGAS_RowID__"] = ("ioGAS_RowID__", "Text", AllColumns.Count);
            // With 3 message columns the row id gets csvIndex 3 and table column 3, just before
            // the four fixed attribute columns. Its type "Text" makes it a string column.
            Columns.Add(AllColumns["ioGAS_RowID__"]);
            // The special column names are not appended to Columns or checked against AllColumns
            // here; they only set the SpecialCol fields.
            Load_SpecialColumns(msgID);
            // Only east and north are required; an empty id, elevation or projection is allowed.
            if (string.IsNullOrEmpty(SpecialCol_East_FieldName) || string.IsNullOrEmpty(SpecialCol_North_FieldName))
            {
                ValidationMessage += "Missing coordinate column";
                return false;
            }

            RawDataCsv = LoadDataAndAtts(msgID);
            // This uses SpecialCol_map_proj and SpecialCol_map_epsg from Load_SpecialColumns. When
            // it leaves no EPSG code, RawDataCsv has already been replaced by the new table before
            // false is returned.
            ResolveSpatialRefCode(msgID);
            if (!SpecialCol_map_epsg.HasValue)
            {
                ValidationMessage += "Gas File has no use-able spatial reference and is not marked as Non-Earth";
                return false;
            }

            // These run only after the table and all symbology lists are filled.
            PopulateCompositeLegendControlField(msgID);
            ExtractUniqueLegendCombinations(msgID);            

            Logging.LogInfo(this, $"[msg:{msgID}] Completed");

            return true;
        }

        DataTable LoadDataAndAtts(int msgID)
        {
            Logging.LogInfo(this, $"[msg:{msgID}] LoadDataAndAtts() #drs:{data_message.DRs.Length}");

            DataTable dtRtn = new DataTable();
            List<Type> listOfColTypes = new List<Type>();

            try
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    DataColumn col = new DataColumn(Columns[i].aliasName);
                    // The type is looked up by alias in AllColumns. For an alias listed twice,
                    // both columns take the type of the later entry. Any type other than
                    // "Numeric", including the row id's "Text", gives a string column capped at
                    // MAX_STRING_LENGTH.
                    if (AllColumns[Columns[i].aliasName].type == "Numeric")
                    {
                        listOfColTypes.Add(Type.GetType("System.Double"));
                        col.DataType = listOfColTypes[i];
                        col.AllowDBNull = true;
                    }
                    else
                    {
                        listOfColTypes.Add(Type.GetType("System.String"));
                        col.MaxLength = MAX_STRING_LENGTH;
                        col.DataType = listOfColTypes[i];
                        col.AllowDBNull = true;
                    }
                    dtRtn.Columns.Add(col);

                }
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

            try
            {
                int rowNum = 0;
                // Row n in the data message is paired with attribute row n, so both messages must
                // list rows in the same order. Fewer attribute rows than data rows throws.
                foreach (xDR thisDR in data_message.DRs)
                {
                    DataRow drToAdd = dtRtn.NewRow();
                    
                    string[] thisLine = thisDR.Value.Split(',');
                    // The loop follows the number of fields in the line, not Columns.Count. A line
                    // with more fields than Columns throws, and with fewer fields the remaining
                    // cells stay null.
                    for (int i = 0; i < thisLine.Length; i++)
                    {
                        try
                        {
                            // Since csvIndex equals i for message columns, field i of the line
                            // goes into table column i.
                            drToAdd[i] = SetObjectType(Utils.UnEscape(thisLine[Columns[i].csvIndex]), listOfColTypes[i]);
                        }
                        catch (Exception ex)
                        {
                            // The line reported here is the zero-based position of the row in the
                            // message, not a file line.
                            throw new Exception(string.Format("Type conversion error at Line:{0}, Field:{1} [Could not convert value:{2} to type:{3}]", rowNum, Columns[i].aliasName, thisLine[i].ToString(), listOfColTypes[i].ToString()), ex);
                        }
                    }

                    // The id is the row's position in the message and is counted for every row,
                    // including rows that are later dropped as invisible.
                    drToAdd["ioGAS_RowID__"] = rowNum.ToString();
                    // The attribute codes are set before IsRowVisible is called, so the visibility
                    // check can read them.
                    drToAdd[FIXEDColumn_EXTRA] = attr_message.rows[rowNum].filter.ToString();
                    drToAdd[FIXEDColumn_COLOUR] = attr_message.rows[rowNum].colour.ToString();
                    drToAdd[FIXEDColumn_SHAPE] = attr_message.rows[rowNum].shape.ToString();
                    drToAdd[FIXEDColumn_SIZE] = attr_message.rows[rowNum].size.ToString();
                    
                    if (IsRowVisible(drToAdd))
                        dtRtn.Rows.Add(drToAdd);

                    // The counter also advances for rows that are dropped, which keeps data row n
                    // paired with attribute row n.
                    rowNum++;
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(this, "Exception :" + ex.Message + "\r\n" + (ex.StackTrace == null ? "" : ex.StackTrace));
                throw;
            }

            return dtRtn;
        }

        /// <summary>
        /// The order is filters, colour, shape, size, so SymbologyTitle lists the titles in that
        /// order. ColourFieldName, ShapeFieldName and SizeFieldName are not set here; the titles
        /// only feed SymbologyTitle.
        /// </summary>
        void Load_AttributeLookupTables()
        {
            foreach (xFilterAttribute filter in attr_message.filterAttributes.filterAttribute)
            {
                Filters.Add((filter.name, filter.visible));
            }

            // An attribute with one class or none does not drive symbology and adds nothing to the
            // title, but its classes are still added to the lookup list.
            if(attr_message.colourAttributes.colourAttribute.Length>1)
            {
                SymbologyControlFields.Add(FIXEDColumn_COLOUR);
                SymbologyTitle += Utils.DelimiterIfRequired(SymbologyTitle, ", ") + attr_message.colourAttributes.title.Trim();
            }
            foreach (xColourAttribute colour in attr_message.colourAttributes.colourAttribute)
            {
                // The same ARGB byte split is used as for file colours, so a=bytes[3] and
                // b=bytes[0].
                byte[] bytes = BitConverter.GetBytes(int.Parse(colour.colour.ToString()));
                int a = bytes[3];
                int r = bytes[2];
                int g = bytes[1];
                int b = bytes[0];
                Colours.Add((colour.name, a, r, g, b, colour.visible));
            }

            if(attr_message.shapeAttributes.shapeAttribute.Length>1)
            {
                SymbologyControlFields.Add(FIXEDColumn_SHAPE);
                SymbologyTitle += Utils.DelimiterIfRequired(SymbologyTitle, ", ") + attr_message.shapeAttributes.title.Trim();
            }
            foreach (xShapeAttribute shape in attr_message.shapeAttributes.shapeAttribute)
            {
                Shapes.Add((shape.name, shape.shape, shape.visible));
            }

            if(attr_message.sizeAttributes.sizeAttribute.Length>1)
            {
                SymbologyControlFields.Add(FIXEDColumn_SIZE);
                SymbologyTitle += Utils.DelimiterIfRequired(SymbologyTitle, ", ") + attr_message.sizeAttributes.title.Trim();
            }
            foreach (xSizeAttribute size in attr_message.sizeAttributes.sizeAttribute)
            {
                Sizes.Add((size.name, size.size, size.visible));
            }
        }

        /// <summary>
        /// Spaces become underscores before UnEscape, the same treatment the special column names
        /// get, so those names can match these keys. A repeated alias appears twice in Columns but
        /// once in AllColumns, which keeps the later index.
        /// </summary>
        void Load_AllColumns(int msgID)
        {
            Logging.LogInfo(this, $"[msg:{msgID}] Load_AllColumns");

            int colID = 0;
            foreach (xColumn col in data_message.columns)
            {
                string clname = Utils.UnEscape(col.aliasName.Replace(" ", "_"));
                Columns.Add((clname, 
                            col.type, 
                            colID));
                AllColumns[clname] = (clname, col.type, colID);
                colID++;
            }
        }
        
        void Load_SpecialColumns(int msgID)
        {
            Logging.LogInfo(this, $"[msg:{msgID}] Load_SpecialColumns");

            xSpecialColumns specialCols = data_message.specialColumns;

            // An empty or null name gives "", which Load_Data treats as missing for east and
            // north. map_proj is unescaped but keeps its spaces.
            SpecialCol_ID_FieldName = string.IsNullOrEmpty(specialCols.id) ?"" : Utils.UnEscape(specialCols.id.Replace(" ","_"));
            SpecialCol_East_FieldName = string.IsNullOrEmpty(specialCols.map_east) ? "" : Utils.UnEscape(specialCols.map_east.Replace(" ","_"));
            SpecialCol_North_FieldName = string.IsNullOrEmpty(specialCols.map_north) ? "" : Utils.UnEscape(specialCols.map_north.Replace(" ","_"));
            SpecialCol_Elevation_FieldName = string.IsNullOrEmpty(specialCols.map_elevation) ? "" : Utils.UnEscape(specialCols.map_elevation.Replace(" ","_"));
            SpecialCol_map_proj = string.IsNullOrEmpty(specialCols.map_proj) ? "" : Utils.UnEscape(specialCols.map_proj);
            // A map_epsg value that is not numeric throws a FormatException here.
            SpecialCol_map_epsg = string.IsNullOrEmpty(specialCols.map_epsg) ? (int?)null: int.Parse(Utils.UnEscape(specialCols.map_epsg));
        }
    }
}
