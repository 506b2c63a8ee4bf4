/*
 * Holds plain data describing form compounds and field definitions. NeoFieldDefinition copies a
 * subset of an IFieldDefinition's values into settable properties. ElementType is a bit-flag set
 * whose combined members are unions of single bits.
 */
using System;
using System.Windows.Forms;

using Acquire.Library;
using Acquire.Reflex;

namespace NeoConnection
{
    public class NeoAcquireFormCompound
    {
        public NeoAcquireFormCompound()
        {
        }

        /// <summary>
        /// Arguments come category first, then name, which differs from the property order.
        /// Swapping them stores the wrong values without any error.
        /// </summary>
        public NeoAcquireFormCompound(string category, string name, string propertyGlobalId)
        {
            Category = category;
            Name = name;
            PropertyObjectGlobalId = propertyGlobalId;
        }

        public String Name { get; set; }
        public String Category { get; set; }
        public String PropertyObjectGlobalId { get; set; }
    }

    public class NeoFieldDefinition
    {
        /// <summary>
        /// Name and Description stay null. Type None means that no kind bit is set.
        /// </summary>
        public NeoFieldDefinition()
        {
            Type = ElementType.None;
            Size = 0;
            IsNaturalKeyField = false;
            IsUniqueIdField = false;
            IsVirtual = false;
        }

        /// <summary>
        /// Takes a one-time copy of seven values, with MaxSize becoming Size. A null fd throws
        /// NullReferenceException.
        /// </summary>
        internal NeoFieldDefinition(IFieldDefinition fd)
        {
            Name = fd.Name;
            Type = fd.Type;
            Size = fd.MaxSize;
            Description = fd.Description;

            IsNaturalKeyField = fd.IsNaturalKeyField;
            IsUniqueIdField = fd.IsUniqueIdField;
            IsVirtual = fd.IsVirtual;
        }

        public String Name { get; set; }
        public ElementType Type { get; set; }
        public Int32 Size { get; set; }
        public String Description { get; set; }

        public Boolean IsNaturalKeyField { get; set; }
        public Boolean IsUniqueIdField { get; set; }
        public Boolean IsVirtual { get; set; }
    }

    /// <summary>
    /// Numeric is 268, which is Long 256 plus Double 8 plus Integer 4, so test it with (type &amp;
    /// ElementType.Numeric) != 0. All is 511, which covers every bit from Text through Long.
    /// </summary>
    [Flags]
    public enum ElementType
    {
        None = 0, Text = 1, Date = 2, Integer = 4, Double = 8, Boolean = 16, Mime = 32, Relationship = 64,
        XmlObject = 128, Long = 256, Numeric = 268, All = 511
    }

    public interface IFieldDefinition
    {
        string Name { get; }
        ElementType Type { get; }
        string Description { get; }
        Boolean IsUniqueIdField { get; }
        Boolean IsNecessary { get; }
        Boolean IsNaturalKeyField { get; }
        Boolean IsGenerated { get; }
        Boolean IsUnicode { get; }
        Boolean IsLocalized { get; }
        Boolean IsVirtual { get; }
        Boolean IsDerived { get; }
        Boolean IsRelationshipKey { get; }
        Int32 MaxSize { get; }
        string Pattern { get; }
    }
}
