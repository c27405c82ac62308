using System;

namespace UnifiedGUI.TALLANEX.Model
{
    /// <summary>
    /// Contains information about a TALLANEX attribute.
    /// </summary>
    public class PSOAttribute
    {
        public PSOAttribute(string dataType,
                            string name,
                            string value,
                            string attrID = null,
                            string readOnly = null,
                            string delimiter = null)
        {
            // Enum.Parse accepts numeric strings too, so IsDefined then rejects numbers that name
            // no member.
            DataType = (AttributeType)Enum.Parse(typeof(AttributeType), dataType);

            if (!Enum.IsDefined(typeof(AttributeType), DataType))
            {
                throw new ArgumentException(string.Format("Invalid Data Type ({0}) for attribute {1}.", dataType, name));
            }

            Name = name;
            Value = value;
            ID = attrID;
            // A blank value means not read-only; anything other than "true" or "false", ignoring
            // case, makes bool.Parse throw.
            IsReadOnly = !string.IsNullOrWhiteSpace(readOnly) && bool.Parse(readOnly);
            // A missing or multi-character delimiter falls back to a comma.
            Delimiter = string.IsNullOrEmpty(delimiter) || delimiter.Length != 1 ? ',' : delimiter[0];
        }


        /// <summary>
        /// Gets the attribute data type.
        /// </summary>
        public AttributeType DataType { get; private set; }

        /// <summary>
        /// Gets or sets the attribute name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the attribute value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets the attribute ID.
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// Ges a value indicating whether this attribute is read-only.
        /// </summary>
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Gets the attribute delimiter.
        /// </summary>
        public char Delimiter { get; private set; }
    }
}
