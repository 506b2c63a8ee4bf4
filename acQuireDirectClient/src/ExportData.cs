/*
 * Writes a fetched collar and its intervals as a readable text dump. SaveAcquireData writes the
 * collar, then every assay page, and in drillhole mode the geology pages and surveys as well.
 * Assays, geology intervals and surveys all go through SaveInterval, which writes the depths, both
 * end coordinates and the details. Null numbers become empty text, and other values are written
 * with their own ToString.
 */
using System.Collections.Generic;
using System.IO;
using Acquire.Direct.Data;

namespace acQuireDirectClient
{
    internal static class ExportData
    {
        /// <summary>
        /// Blank lines separate the sections; the geology and survey sections are written only when
        /// isDrillholeMode is true.
        /// </summary>
        internal static void SaveAcquireData(StreamWriter stream, IAcquireDataEx data, bool isDrillholeMode)
        {
            SaveCollarData(stream, data);
            stream.WriteLine();
            SaveAssayData(stream, data);
            if (isDrillholeMode)
            {
                stream.WriteLine();
                SaveGeologyData(stream, data);
                stream.WriteLine();
                SaveSurveyData(stream, data);
            }
        }

        /// <summary>
        /// Writes "X: e, Y: n, Z: rl" on one line and leaves a null part empty; e.g. East 500.5,
        /// North null and RL 20 give "X: 500.5, Y: , Z: 20".
        /// </summary>
        internal static void SaveCoordinate(StreamWriter stream, ICoordinate coordinate)
        {
            stream.Write("X: ");
            stream.Write(NullableDoubleValue(coordinate.East));
            stream.Write(", Y: ");
            stream.Write(NullableDoubleValue(coordinate.North));
            stream.Write(", Z: ");
            stream.WriteLine(NullableDoubleValue(coordinate.RL));
        }

        /// <summary>
        /// A null name or project code adds nothing, since string concatenation treats null as
        /// empty. SaveCoordinate ends its own line, so the extra WriteLine leaves a blank line
        /// before the details.
        /// </summary>
        private static void SaveCollarData(StreamWriter stream, IAcquireData data)
        {
            stream.WriteLine("Collar data");
            stream.WriteLine("ID " + data.Collar.ID.Name + " Project " + data.Collar.ID.ProjectCode);
            stream.WriteLine("Depth " + data.Collar.Depth.ToString());
            stream.Write("Location ");
            SaveCoordinate(stream, data.Collar.Location);
            stream.WriteLine();
            SaveDetails(stream, data.Collar.Details);
        }

        private static void SaveAssayData(StreamWriter stream, IAcquireDataEx data)
        {
            // Assays are structured in pages
            foreach (IAssayArray page in data.AssayData)
            {
                stream.WriteLine();
                stream.WriteLine("Assay data");
                // Each sample is headed by its ID and then written through SaveInterval like any
                // other interval.
                foreach (ISampleData sample in page.Samples)
                {
                    stream.WriteLine();
                    stream.WriteLine("Sample " + sample.SampleID);
                    SaveInterval(stream, sample);
                }
            }
        }

        private static void SaveGeologyData(StreamWriter stream, IAcquireData data)
        {
            stream.WriteLine("Geology data");
            // Geologys are structured in pages
            foreach (IGeologyIntervalArray page in data.Geologies)
            {
                stream.WriteLine("Geology page");
                foreach (IGeologyInterval interval in page.Intervals)
                {
                    SaveGeologyInterval(stream, interval);
                }
            }
        }

        /// <summary>
        /// Each survey writes azimuth, depth and dip on one line, then its interval data.
        /// </summary>
        private static void SaveSurveyData(StreamWriter stream, IAcquireData data)
        {
            stream.WriteLine("Survey data");
            foreach (ISurveyData interval in data.Surveys)
            {
                stream.WriteLine();
                stream.WriteLine("Azimuth: " + NullableDoubleValue(interval.Azimuth) + " Depth: " + NullableDoubleValue(interval.Depth)
                                 + " Dip: " + NullableDoubleValue(interval.Dip));
                SaveInterval(stream, interval);
            }
        }

        private static void SaveGeologyInterval(StreamWriter stream, IGeologyInterval interval)
        {
            stream.WriteLine();
            stream.WriteLine("Priority: " + interval.Priority.ToString());
            SaveInterval(stream, interval);
        }

        /// <summary>
        /// Shared by samples, geology intervals and surveys, which all arrive as IIntervalData.
        /// </summary>
        private static void SaveInterval(StreamWriter stream, IIntervalData interval)
        {
            stream.WriteLine("From: " + NullableDoubleValue(interval.From) + " To: " + NullableDoubleValue(interval.To));
            stream.WriteLine("From coordinate");
            SaveCoordinate(stream, interval.FromCoordinate);
            stream.WriteLine("To Coordinate");
            SaveCoordinate(stream, interval.ToCoordinate);
            SaveDetails(stream, interval.Details);
        }

        /// <summary>
        /// Writes one "Name: Value" line per detail, in the order given; an empty collection writes
        /// nothing.
        /// </summary>
        private static void SaveDetails(StreamWriter stream, IEnumerable<IDetail> details)
        {
            foreach (IDetail detail in details)
            {
                stream.WriteLine(detail.Name + ": " + detail.Value);
            }
        }

        /// <summary>
        /// Returns empty text for null. Otherwise the number is formatted with the current culture,
        /// so the decimal separator follows the machine's settings, unlike the invariant formatting
        /// used in AcquireHelper.
        /// </summary>
        private static string NullableDoubleValue(double? value)
        {
            if (value.HasValue)
            {
                return value.ToString();
            }

            return string.Empty;
        }
    }
}
