/*
 * Persists an acQuire selection in two ways: raw parameter bytes written to and read back from a
 * file stream, and a readable text listing of the selected forms and fields.
 */
using Acquire.Direct.Definitions;
using Acquire.Direct.Settings;
using System;
using System.Collections.Generic;
using System.IO;

namespace acQuireDirectClient
{
    internal static class ExportSelection
    {

        /// <summary>
        /// Copies the collection into an array and writes it at the stream's current position.
        /// </summary>
        internal static void SaveParams(FileStream stream, ICollection<byte> data)
        {
            var bytes = new Byte[data.Count];
            data.CopyTo(bytes, 0);

            stream.Write(bytes, 0, bytes.Length);
        }

        internal static ICollection<byte> ReadParams(FileStream stream)
        {
            // The buffer is sized to the whole stream length and returned as an ICollection<byte>,
            // as SaveParams expects.
            var data = new Byte[stream.Length];
            stream.Read(data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Writes the collar and assay sections always, and geology and survey only in drillhole
        /// mode, each section followed by two blank lines.
        /// </summary>
        internal static void SaveAcquireTypes(StreamWriter stream, Acquire.Direct.Settings.ISelectionOptionsEx options, bool isDrillholeMode)
        {
            stream.WriteLine($"Acquire Direct selected options for {options.Connection.Odbc}");
            stream.WriteLine($"Collar based on {options.Collar.FormCategory} / {options.Collar.FormDefinitionName}");
            stream.WriteLine("Collar fields");
            SaveFields(stream, options.Collar.Fields);
            stream.WriteLine();
            stream.WriteLine();
            stream.WriteLine("Assays");
            foreach (var assay in options.AssaySettings)
            {
                stream.WriteLine($"assay page {assay.Name} based on {assay.FormCategory} / {assay.FormDefinitionName}");
                SaveFields(stream, assay.Fields);
            }
            stream.WriteLine();
            stream.WriteLine();
            if (isDrillholeMode)
            {
                stream.WriteLine("Geology");
                foreach (var geology in options.Geology)
                {
                    stream.WriteLine($"geology page {geology.Name} based on {geology.FormCategory} / {geology.FormDefinitionName}");
                    SaveFields(stream, geology.Fields);
                }
                stream.WriteLine();
                stream.WriteLine();
                stream.WriteLine($"Survey based on {options.Survey.FormCategory} / {options.Survey.FormDefinitionName}");
                SaveFields(stream, options.Survey.Fields);
                stream.WriteLine();
                stream.WriteLine();
            }
        }

        /// <summary>
        /// Writes one line per field: name, alias, type, length and precision.
        /// </summary>
        internal static void SaveFields(StreamWriter stream, IEnumerable<IField> fields)
        {
            foreach (var field in fields)
            {
                stream.Write($"{field.Name}  {field.Alias}, {field.Type}, {field.Length}, {field.Precision}");
                // Only assay fields marked as codes get their element and units appended to the
                // same line.
                if (field is IAssayField assay && assay.IsCode)
                {
                    stream.Write($" Assay element {assay.Element} units {assay.Units}");
                }
                stream.WriteLine();
            }
        }
    }
}
