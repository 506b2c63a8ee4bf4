/*
 * Writes an aggregate result as a readable text report: the selected fields, the available
 * function names and the grouping fields, then, for each group, its key, its minimum and maximum
 * coordinates, its aggregate values and its polygon points. ExportSelection writes the field
 * lists, and ExportData writes the coordinates.
 */
using System.IO;
using Acquire.Direct.AggregateData;

namespace acQuireDirectClient
{
    internal static class ExportAggregates
    {
        internal static void SaveAggregates(StreamWriter stream, IAggregates aggregateData)
        {
            stream.WriteLine("Selected fields");
            stream.WriteLine();
            ExportSelection.SaveFields(stream, aggregateData.Fields);

            stream.WriteLine();
            stream.Write("Available functions: ");
            // Each name is followed by a comma, including the last one, and the list stays on one
            // line until the next WriteLine.
            foreach (string functionName in aggregateData.FunctionNames)
            {
                stream.Write(functionName + ",");
            }

            stream.WriteLine();
            stream.WriteLine();
            stream.WriteLine("The aggregates are grouped by: ");
            ExportSelection.SaveFields(stream, aggregateData.GroupFields);
            stream.WriteLine();

            stream.WriteLine("Groups data");
            stream.WriteLine();
            foreach (IGroup group in aggregateData.Groups)
            {
                SaveAggregateGroup(stream, group);
            }
        }

        /// <summary>
        /// Writes one group. The points of all its polygons are listed one coordinate per line,
        /// with nothing between polygons, so the output does not mark where one polygon ends and
        /// the next begins.
        /// </summary>
        private static void SaveAggregateGroup(StreamWriter stream, IGroup group)
        {
            stream.WriteLine("Group: " + group.Key);

            stream.WriteLine("Group minimum");
            ExportData.SaveCoordinate(stream, group.Minimum);
            stream.WriteLine("Group maximum");
            ExportData.SaveCoordinate(stream, group.Maximum);

            stream.WriteLine("Group values");
            foreach (IValueBase value in group.AggregateValues)
            {
                SaveValue(stream, value);
            }

            stream.WriteLine();
            stream.WriteLine("Group polygons");
            foreach (IPolygon polygon in group.Polygons)
            {
                foreach (Acquire.Direct.Data.ICoordinate coordinate in polygon.Points)
                {
                    ExportData.SaveCoordinate(stream, coordinate);
                }
            }

            stream.WriteLine();
        }

        /// <summary>
        /// Each value is written as its own ToString text, one per line.
        /// </summary>
        private static void SaveValue(StreamWriter stream, IValueBase value)
        {
            stream.WriteLine(value.ToString());
        }
    }
}
