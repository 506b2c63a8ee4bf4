/*
 * Turns data fetched through an Acquire Direct connection into a GLM data message made of column
 * headers, comma-joined rows and special-column mappings. GetData first applies ConfigureSettings
 * to the connection, then picks a helper by the connection's Mode: AcquireDrillholeHelper for
 * Drillhole, AcquirePointSampleHelper for any other mode. Each helper's ExtractData fetches the
 * data, builds header lists, writes one row per sample in the same cell order as those headers,
 * and fills the special columns. GetData then adds the map projection from the destination grid's
 * EPSG code. Both helpers share the static CreateColumn overloads and Sub.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Acquire.Direct;
using Acquire.Direct.Settings;
using Acquire.Direct.Data;
using Acquire.Direct.Definitions;
using GasCommon.GLM;
using Utilities;
using Logging = Utilities.Logging;

namespace acQuireDirectClient
{
    public class AcquireHelper
    {
        /// <summary>
        /// Set by GetData before extraction, and read again by GetData afterwards for the
        /// destination grid's EPSG code.
        /// </summary>
        public IAcquireDirectConnection acquireConnection;

        /// <summary>
        /// Prepares the connection before any fetch. In every mode it turns on interval combining
        /// with the common-intervals method. In drillhole mode it also enables multiple assay
        /// selection, gap filling and zero-length preservation, and lists every assay and geology
        /// page for combining. In any other mode it only switches multiple assay selection off.
        /// </summary>
        static public void ConfigureSettings(IAcquireDirectConnection acquireConnection)
        {

            acquireConnection.ShowConnectionPage = true;
            acquireConnection.IsSilent = true;

            acquireConnection.Options.CombineOptions.IsEnabled = true;
            acquireConnection.Options.CombineOptions.UseCommonIntervalsMethod = true;

            if (acquireConnection.Mode == OperationMode.Drillhole)
            {
                acquireConnection.IsMutlipleAssaySelectionEnabled = true;
                acquireConnection.IsGeophysicsEnabled = false;
                acquireConnection.Options.CombineOptions.PreserveZeroLength = true;
                acquireConnection.Options.CombineOptions.FillGaps = true;
                acquireConnection.Options.CombineOptions.CombineAllGeologyCodesToAssayIntervals = true;
                acquireConnection.Options.CombineOptions.AddSurveyCodesToAssayIntervals = true;

                // Adds each assay page name to PagesToCombine once, skipping a name that is
                // already present, so repeated calls on the same connection add no duplicates.
                foreach (IAssaySettings settings in acquireConnection.OptionsEx.AssaySettings)
                {
                    if (!acquireConnection.Options.CombineOptions.PagesToCombine.Contains(settings.Name))
                        acquireConnection.Options.CombineOptions.PagesToCombine.Add(settings.Name);
                }
                // A geology page gets CombineIntervals = true only when its name is newly added; a
                // page that is already listed keeps its current CombineIntervals value.
                foreach (IGeologySettings settings in acquireConnection.Options.Geology)
                {
                    if (!acquireConnection.Options.CombineOptions.PagesToCombine.Contains(settings.Name))
                    {
                        settings.CombineIntervals = true;
                        acquireConnection.Options.CombineOptions.PagesToCombine.Add(settings.Name);
                    }
                }

                // Only sample intervals are split against the survey, with SampleSplitInterval set
                // to 0; geology intervals stay unsplit.
                acquireConnection.Options.Survey.SplitSampleIntervals = true;
                acquireConnection.Options.Survey.SplitGeologyIntervals = false;
                acquireConnection.Options.Survey.SampleSplitInterval = 0;
            }
            else
            {
                acquireConnection.IsMutlipleAssaySelectionEnabled = false;
            }

        }

 

        /// <summary>
        /// Point-sample mode builds a flat table: five fixed columns (SampleID, ProjectCode, East,
        /// North, Elevation), then one column per assay field, with one row per sample across all
        /// collars.
        /// </summary>
        public class AcquirePointSampleHelper
        {
            public IAcquireDirectConnection acquireConnection;

            public AcquirePointSampleHelper(IAcquireDirectConnection _acquireConnection)
			{
                acquireConnection = _acquireConnection;
			}

            /// <summary>
            /// Unlike drillhole mode, a failed fetch only logs its errors and carries on, so
            /// headers, rows and special columns are still built from whatever CountAvailable
            /// reports. Fixed and detail headers go into separate lists so GetDataRows loops over
            /// the detail columns only; the two lists are then joined fixed-first to match the cell
            /// order of each row.
            /// </summary>
            public void ExtractData(GLMGetDataDone msg)
            {
                // Get the data, logging any errors reported by GetDataFromAcquire()

                Logging.LogInfo(this,"Starting GetDataFromAcquire() (Point Sample Mode)");

                if (acquireConnection.GetDataFromAcquire() == false)
                {
                    foreach (String err in acquireConnection.GetErrors())
                    {
                        Logging.LogError(this,err);
                    }
                }

                Logging.LogInfo(this, " GetDataFromAcquire() (Point Sample Mode) completed");


                List<xColumn> colsSample = new List<xColumn>();
                List<xColumn> colsDetail = new List<xColumn>();

                GetFixedColumnHeaders(colsSample);
                GetNormalisedColumnHeaders(colsDetail);

                Logging.LogInfo(this, "Getting rows");

                GetDataRows(msg, colsSample, colsDetail);


                var allCols = new List<xColumn>();
                allCols.AddRange(colsSample);
                allCols.AddRange(colsDetail);

                msg.columns = allCols.ToArray();

                Logging.LogInfo(this, "Getting special columns");

                GetSpecialColumns(msg);

            }

            /// <summary>
            /// Adds one column per field of the assay options, with the field type string mapped to
            /// a GLM type. No position is passed, so each alias equals the field name.
            /// </summary>
            public void GetNormalisedColumnHeaders(List<xColumn> colsDetail)
            {

                foreach (IField field in acquireConnection.OptionsEx.Assay.Fields)
                {
                    CreateColumn(field.Name, GasCommon.GLM.Utility.ToGLMType(field.Type.ToString()), colsDetail);
                }
            }


            /// <summary>
            /// Appended in this exact order because GetDataRows writes the first five cells of each
            /// row in the same order. No position is passed, so the two-type overload reuses each
            /// name as its alias.
            /// </summary>
            public void GetFixedColumnHeaders(List<xColumn> colsSample)
            {

                CreateColumn("SampleID", "Text", colsSample);
                CreateColumn("ProjectCode", "Text", colsSample);
                CreateColumn("East", "East", "Numeric", colsSample);
                CreateColumn("North", "North", "Numeric", colsSample);
                CreateColumn("Elevation", "Elevation", "Numeric", colsSample);

            }

            /// <summary>
            /// Each row is one comma-joined string: the sample ID and the collar's project code
            /// passed through Sub, then the sample's from-coordinate, then one cell per detail
            /// column. For example, sample "S1" in project "P,2" at East 500.5, North 200 and RL
            /// null, with one detail column Cu = "0.3", gives "S1,P;2,500.5,200,0,0.3".
            /// </summary>
            public void GetDataRows(GLMGetDataDone msg, List<xColumn> colsSample, List<xColumn> colsDetail)
            {
                List<xDR> rows = new List<xDR>();

                var row = new StringBuilder("");

                for (int collarPos = 0; collarPos < acquireConnection.CountAvailable; collarPos++)
                {
                    IAcquireDataEx acquireData = acquireConnection.GetDataEx(collarPos);

                    // A missing project code becomes an empty cell instead of reaching Sub as
                    // null.
                    string projectCode = acquireData.Collar.ID.ProjectCode ?? "";

                    // Output the samples
                    foreach (ISampleData sample in acquireData.Samples)
                    {

                        row = new StringBuilder("");
                        row.Append(Sub(sample.SampleID ?? String.Empty));
                        row.Append("," + Sub(projectCode));
                        // Invariant culture keeps '.' as the decimal point, so a value such as
                        // 500.5 never adds an extra ',' to the row; a null coordinate is written
                        // as 0.
                        row.Append("," + sample.FromCoordinate.East.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
                        row.Append("," + sample.FromCoordinate.North.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
                        row.Append("," + sample.FromCoordinate.RL.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));

                   

                        foreach (xColumn fld in colsDetail)
                        {
                            // Matches the detail by field name. If several details share the name,
                            // the first one wins; if none matches, the cell is left empty, so
                            // every row has as many cells as there are headers.
                            var aDetail = (from x in sample.Details where x.Name == fld.origonalName select x).FirstOrDefault();
                            row.Append("," + Sub(aDetail != null ? aDetail.Value : String.Empty));
                        }

                        var dr = (xDR)ObjectFactory.Get(GLMObjectType.xDR);
                        dr.Value = row.ToString();

                        rows.Add(dr);

                    }
                }

                // Replaces any rows already on msg; a connection with no collars or no samples
                // yields an empty array.
                msg.DRs = rows.ToArray();
            }

            /// <summary>
            /// Maps the special roles to the fixed column names written by GetFixedColumnHeaders;
            /// GetData sets map_proj later.
            /// </summary>
            private void GetSpecialColumns(GLMGetDataDone msg)
            {

                xSpecialColumns spc = (xSpecialColumns)ObjectFactory.Get(GLMObjectType.xSpecialColumns);
                spc.id = "SampleID";
                spc.map_east = "East";
                spc.map_north = "North";
                spc.map_elevation = "Elevation";

                msg.specialColumns = spc;

            }

        }

        /// <summary>
        /// Drillhole mode writes one row per sample, each starting with its collar's cells. A hole
        /// with three samples repeats the same collar cells on three rows, and a hole with no
        /// samples produces no row.
        /// </summary>
        public class AcquireDrillholeHelper
        {

            public IAcquireDirectConnection acquireConnection;

            public AcquireDrillholeHelper(IAcquireDirectConnection _acquireConnection)
			{
                acquireConnection = _acquireConnection;
			}


            /// <summary>
            /// A failed fetch logs each error and returns without setting columns, rows or special
            /// columns on msg.
            /// </summary>
            public void ExtractData(GLMGetDataDone msg)
            {
                // Get the data OR return if GetData() is not successful

                Logging.LogInfo(this,"Starting GetDataFromAcquire()");

                if (acquireConnection.GetDataFromAcquire() == false)
                {
                    foreach (String err in acquireConnection.GetErrors())
                    {
                        Logging.LogError(this, err);
                    }
                    return;
                }
               

                Logging.LogInfo(this, "GetDataFromAcquire() Completed");

                List<xColumn> colsCollar = new List<xColumn>();
                List<xColumn> colsInterval = new List<xColumn>();

                GetNormalisedColumnHeaders(colsCollar, colsInterval);


                Logging.LogInfo(this, "Loading rows");

                GetDataRows(msg, colsCollar, colsInterval);

                // Runs after GetDataRows on purpose. If the fixed columns were already in the
                // lists, the row loops would look up details named HoleID, DepthFrom and so on and
                // append extra cells, shifting every row against the headers.
                GetFixedColumnHeaders(colsCollar, colsInterval);

                var allCols = new List<xColumn>();
                allCols.AddRange(colsCollar);
                allCols.AddRange(colsInterval);

                msg.columns = allCols.ToArray();

                GetSpecialColumns(msg);

            }

            /// <summary>
            /// Collar fields go to the collar list. The interval list gets the fields of every
            /// assay page, then of every geology page, then the survey fields, in that order, and
            /// GetDataRows follows the same order cell by cell. The same field name in two pages
            /// gives two columns.
            /// </summary>
            public void GetNormalisedColumnHeaders(List<xColumn> colsCollar, List<xColumn> colsInterval)
            {
                 var ex =  acquireConnection.OptionsEx;

                foreach (IField field in ex.Collar.Fields)
                {              
                    CreateColumn(field.Name, GasCommon.GLM.Utility.ToGLMType(field.Type.ToString()), colsCollar);
                }
                foreach (IAssaySettings settings in acquireConnection.OptionsEx.AssaySettings)
                {

                    foreach (IField field in settings.Fields)
                    {
                        CreateColumn(field.Name, GasCommon.GLM.Utility.ToGLMType(field.Type.ToString()), colsInterval);
                    }
                }
                foreach (IGeologySettings settings in ex.Geology)
                {
                    foreach (IField field in settings.Fields)
                    {
                        CreateColumn(field.Name, GasCommon.GLM.Utility.ToGLMType(field.Type.ToString()), colsInterval);
                    }
                }

                foreach (IField field in ex.Survey.Fields)
                {
                    CreateColumn(field.Name, GasCommon.GLM.Utility.ToGLMType(field.Type.ToString()), colsInterval);
                }

            }


            /// <summary>
            /// Positions must count up from 0 in the same order as the cells GetDataRows writes
            /// first, since each insert shifts the later entries by one. Because a position is
            /// passed, the two-type overload takes its alias from GenerateAliasName.
            /// </summary>
            public void GetFixedColumnHeaders(List<xColumn> colsCollar, List<xColumn> colsInterval)
            {

                // The fixed columns are inserted at the front, ahead of the detail columns.
                CreateColumn("HoleID", "Text", colsCollar,0);
                CreateColumn("ProjectCode", "Text", colsCollar,1);

                CreateColumn("SampleID", "Text", colsInterval,0);
                CreateColumn("DepthFrom", "Numeric", colsInterval,1);
                CreateColumn("DepthTo", "Numeric", colsInterval,2);
                CreateColumn("East", "East", "Numeric", colsInterval, 3);
                CreateColumn("North", "North", "Numeric", colsInterval, 4);
                CreateColumn("Elevation", "Elevation", "Numeric", colsInterval, 5);
 
            }


            private void GetSpecialColumns(GLMGetDataDone msg)
            {

                xSpecialColumns spc = (xSpecialColumns)ObjectFactory.Get(GLMObjectType.xSpecialColumns);
                spc.id = "SampleID";
                spc.dh_group = "HoleID";
                // These names must equal the "DepthFrom" and "DepthTo" column aliases, because the
                // analysis tool looks columns up by these strings.
                spc.dh_depth_from = "DepthFrom";
                spc.dh_depth_to = "DepthTo";
                spc.map_east = "East";
                spc.map_north = "North";
                spc.map_elevation = "Elevation";

                msg.specialColumns = spc;

            }

            /// <summary>
            /// Builds the collar part of a row once per hole and copies it as the prefix of every
            /// sample row from that hole. The prefix is HoleID, ProjectCode and one cell per collar
            /// field; each sample then adds SampleID, DepthFrom, DepthTo, the interval's midpoint
            /// East, North and RL, and one cell per interval field.
            /// </summary>
            public void GetDataRows(GLMGetDataDone msg,  List<xColumn> colsCollar, List<xColumn> colsInterval)
            {
                List<xDR> rows = new List<xDR>();

                var rowForCollar = new StringBuilder("");
                var row = new StringBuilder("");

                // Population Collar


                for (int i = 0; i < acquireConnection.CountAvailable; i++)
                {
                    IAcquireDataEx data = acquireConnection.GetDataEx(i);

                    rowForCollar = new StringBuilder("");
                    // A null hole name or project code becomes an empty cell, because Sub cannot
                    // take null.
                    rowForCollar.Append(Sub(data.Collar.ID.Name ?? String.Empty));
                    rowForCollar.Append("," + Sub(data.Collar.ID.ProjectCode ?? String.Empty));


                    foreach (xColumn fld in colsCollar)
                    {
                        var aDetail = (from x in data.Collar.Details where x.Name == fld.origonalName select x).FirstOrDefault();
                        rowForCollar.Append("," + Sub(aDetail != null ? aDetail.Value : String.Empty));
                    }

                    // Output the assays
                    foreach (ISampleData sample in data.Samples)
                    {
                        // Starts from a fresh copy of the collar prefix so that cells appended for
                        // one sample never carry over into the next.
                        row = new StringBuilder(rowForCollar.ToString());
                        row.Append("," + Sub(sample.SampleID ?? String.Empty));
                        // A null depth is written as 0, and invariant culture keeps '.' as the
                        // decimal point so depth values never add a ','.
                        row.Append("," + sample.From.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
                        row.Append("," + sample.To.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
                        // Each coordinate cell is the midpoint of the interval's from and to
                        // coordinates; if either end is null, the cell is 0.
                        row.Append("," + MidPoint(sample.FromCoordinate.East, sample.ToCoordinate.East).GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
                        row.Append("," + MidPoint(sample.FromCoordinate.North, sample.ToCoordinate.North).GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
                        row.Append("," + MidPoint(sample.FromCoordinate.RL, sample.ToCoordinate.RL).GetValueOrDefault().ToString(CultureInfo.InvariantCulture));

                        foreach (xColumn fld in colsInterval)
                        {
                            // Looks up each interval column among the sample's details; a detail
                            // missing from this sample leaves an empty cell, keeping the row as
                            // wide as the headers.
                            var aDetail = (from x in sample.Details where x.Name == fld.origonalName select x).FirstOrDefault();
                            row.Append("," + Sub(aDetail != null ? aDetail.Value : String.Empty));
                        }

                        xDR dr = (xDR)ObjectFactory.Get(GLMObjectType.xDR);
                        dr.Value = row.ToString();

                        rows.Add(dr);

                    }
                }

                msg.DRs = rows.ToArray();



            }

            /// <summary>
            /// Returns the value halfway between the two ends, e.g. from 100 and to 110 gives 100 +
            /// (110 - 100) / 2 = 105; returns null when either end is null.
            /// </summary>
            private double? MidPoint(double? coordFrom, double? coordTo)
            {
                double? returnValue = null;

                if (coordFrom != null && coordTo != null)
                    returnValue = coordFrom + ((coordTo - coordFrom) / 2);

                return returnValue;
            }
        }

        /// <summary>
        /// Builds a message with no columns, no rows and a blank special-columns object, flagged
        /// with stateNull = true.
        /// </summary>
        public GLMGetDataDone GetEmptyData()
		{
            GLMGetDataDone msg = (GLMGetDataDone)(ObjectFactory.Get(GLMObjectType.GLMGetDataDone));

            msg.columns = new xColumn[] { };
            msg.DRs = new xDR[] { };
            xSpecialColumns spc = (xSpecialColumns)ObjectFactory.Get(GLMObjectType.xSpecialColumns);
            msg.specialColumns = spc;
            msg.stateNull = true;
            return msg;

        }

        /// <summary>
        /// Stores the connection, configures it, and fills msg through the helper for the
        /// connection's mode. Only AcquireDirectException is caught and logged, and after it msg
        /// keeps whatever the helper had already set. Once extraction returns or that exception is
        /// caught, the projection text is looked up from the destination grid's EPSG code and put
        /// on msg.specialColumns.
        /// </summary>
        public GLMGetDataDone GetData(IAcquireDirectConnection _acquireConnection)
        {

            GLMGetDataDone msg = (GLMGetDataDone)(ObjectFactory.Get(GLMObjectType.GLMGetDataDone));

            acquireConnection = _acquireConnection;
                
            Logging.LogInfo(this,"Configuring Acquire Connection Settings");

            // Must run before the helper's GetDataFromAcquire call, since these settings decide
            // which pages are combined and how intervals are split.
            ConfigureSettings(acquireConnection);

            try
            {
                Logging.LogInfo(this,"Extracting Data from Acquire in mode " +acquireConnection.Mode.ToString());
                // Made this weird to preserve the point sample functionality + the drillhole functionality
                if (acquireConnection.Mode == OperationMode.Drillhole)
                {
                    AcquireDrillholeHelper drillholeHelper = new AcquireDrillholeHelper(acquireConnection);
                    drillholeHelper.ExtractData(msg);
                }
                else
                {
                    AcquirePointSampleHelper pointSampleHelper = new AcquirePointSampleHelper(acquireConnection);
                    pointSampleHelper.ExtractData(msg);
                }
            }
            catch (AcquireDirectException ex)
            {
                Logging.LogError(this,ex.Message);
            }

            // The spatial reference system must be determined in code due to the variety of projections supported.
            msg.specialColumns.map_proj =
                    new CoordSystemResolver()._GetTextByEPSG(acquireConnection.DestinationGridDefinition.EPSGCode);

            return msg;
        }



        /// <summary>
        /// Creates a column from the factory and appends it, or inserts it at position when one is
        /// given; position -1 means append. List.Insert throws ArgumentOutOfRangeException for an
        /// index greater than the list's count.
        /// </summary>
        public static void CreateColumn(String origName, String aliasName, String colType, List<xColumn> cols, int position = -1)
        {
            xColumn fld = (xColumn)ObjectFactory.Get(GLMObjectType.xColumn);

            fld.aliasName = aliasName;
            fld.origonalName = origName;
            fld.type = colType;

            if (position != -1)
            {
                cols.Insert(position, fld);
                return;
            }
            cols.Add(fld);
        }

        /// <summary>
        /// With a position, the alias comes from GenerateAliasName(origName); without one, the
        /// alias is origName itself. The same name can therefore get different aliases depending on
        /// whether a position is passed.
        /// </summary>
        public static void CreateColumn(String origName, String colType, List<xColumn> cols, int position = -1)
        {
            if (position != -1)
            {
                CreateColumn(origName, GasCommon.GLM.Utility.GenerateAliasName(origName), colType, cols, position);
                return;
            }

            CreateColumn(origName, origName, colType, cols);
        }

        /// <summary>
        /// Replaces every ',' with ';' so that a value cannot split into two cells; for example,
        /// "Fe, Si" becomes "Fe; Si". The input must not be null, which is why callers substitute
        /// String.Empty first.
        /// </summary>
        public static String Sub(String _in)
        {
            // Substitute in any character we don't want - mainly a ',' because we are tabulating by ','
            return _in.Replace(",", ";");
        }
    }



}
