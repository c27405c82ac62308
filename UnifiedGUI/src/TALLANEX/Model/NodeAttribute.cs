using System;
using System.Linq;
using System.ComponentModel;
using UnifiedGUI.Framework;

namespace UnifiedGUI.TALLANEX.Model
{
    /// <summary>
    /// Contains information about a node attribute.
    /// 
    /// This information can be stored or obtained from a TALLANEX document.
    /// </summary>
    public class NodeAttribute : PropertyNotifyBase, IDataErrorInfo
    {
        private readonly AttributeType _dataType;
        private string _name;
        private string _value;
        private char _delimiter;


        /// <summary>
        /// Initializes a new instance of the NodeAttribute class
        /// of the specified data type.
        /// </summary>
        /// <param name="type">The attribute data type</param>
        public NodeAttribute(AttributeType type)
        {
            _dataType = type;
            _name = "New " + type.ToString();
            // Defaults are chosen to pass Validate: "?" for character and string types, "0" for
            // numeric ones.
            _value = type == AttributeType.Char ||
                     type == AttributeType.Chars ||
                     type == AttributeType.String ||
                     type == AttributeType.Strings
                        ? "?"
                        : "0";
            _delimiter = ',';
            IsInstance = true;
            IsValueReadOnly = false;
            IsValueArray = type == AttributeType.Chars ||
                           type == AttributeType.Doubles ||
                           type == AttributeType.Floats ||
                           type == AttributeType.Ints ||
                           type == AttributeType.Shorts ||
                           type == AttributeType.Strings;
            // BaseAttribute is still null here, so a new attribute always starts as modified.
            UpdateState();
        }

        /// <summary>
        /// Initializes a new instance of the NodeAttribute class
        /// from a base object.
        /// </summary>
        /// <param name="baseAttr">The base object to copy</param>
        public NodeAttribute(PSOAttribute baseAttr, bool isInstance = true)
            : this(baseAttr.DataType)
        {
            BaseAttribute = baseAttr;
            IsInstance = isInstance;
            _name = baseAttr.Name;
            // Name, value and delimiter are copied from the base, so IsModified is false until one
            // of them changes.
            _value = baseAttr.Value;
            _delimiter = baseAttr.Delimiter;
            // The name is locked for object attributes and for any attribute with a non-blank ID;
            // the value for object attributes and read-only base attributes.
            IsNameReadOnly = !isInstance || !string.IsNullOrWhiteSpace(baseAttr.ID);
            IsValueReadOnly = !isInstance || baseAttr.IsReadOnly;
            UpdateState();
        }


        /// <summary>
        /// Gets the base attribute that defines this attribute.
        /// </summary>
        public PSOAttribute BaseAttribute { get; private set; }

        /// <summary>
        /// Gets a value indicating if this attribute is in an instance or an object.
        /// </summary>
        public bool IsInstance { get; private set; }

        /// <summary>
        /// Gets a value indicating if this attribute is in an instance or an object.
        /// </summary>
        public bool IsObject
        {
            get { return !IsInstance; }
        }

        public bool IsNameReadOnly { get; private set; }

        public bool IsValueReadOnly { get; private set; }

        public bool IsValueArray { get; private set; }

        /// <summary>
        /// Gets or sets the node name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                UpdateState();
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the node value.
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                UpdateState();
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Gets or sets the node delimiter.
        /// </summary>
        public char Delimiter
        {
            get
            {
                return _delimiter;
            }
            set
            {
                _delimiter = value;
                UpdateState();
                OnPropertyChanged("Delimiter");
            }
        }

        /// <summary>
        /// Gets the node data type.
        /// </summary>
        public AttributeType DataType
        {
            get { return _dataType; }
        }

        public bool IsModified { get; private set; }


        #region IDataErrorInfo Implementation

        /// <summary>
        /// Gets the error message that is displayed in the property grid when the
        /// attribute data has been modified.
        /// </summary>
        /// <returns>The error message.</returns>
        public string Error
        {
            // Concatenates both messages; empty means the attribute is valid.
            get { return this["Name"] + this["Value"]; }
        }

        /// <summary>
        /// Gets the error message that is displayed in the property grid when a
        /// specific attribute cannot be validated.
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>The error message, or empty if there is no error.</returns>
        public string this[string propertyName]
        {
            get
            {
                string result = string.Empty;

                if (propertyName == "Name")
                {
                    if (string.IsNullOrWhiteSpace(Name))
                    {
                        result = "The Name cannot be empty.";
                    }
                }
                else if (propertyName == "Value")
                {
                    // An empty Value is rejected, but whitespace-only passes this check and goes
                    // on to Validate.
                    if (string.IsNullOrEmpty(Value))
                    {
                        result = "The Value cannot be empty.";
                    }
                    else
                    {
                        if (!IsValueArray)
                        {
                            result = Validate(_value);
                        }
                        else
                        {
                            // Each delimited item is validated and the first failure is reported;
                            // with "1,,2" the empty item fails to parse.
                            foreach (string item in _value.Split(Delimiter))
                            {
                                result = Validate(item);

                                if (result != string.Empty)
                                    break;
                            }
                        }
                    }
                }

                return result;
            }
        }

        private string Validate(string value)
        {
            try
            {
                // String types have no case and always pass. Parsing uses the current culture.
                switch (DataType)
                {
                    case AttributeType.Short:
                    case AttributeType.Shorts:
                        short.Parse(value);
                        break;
                    case AttributeType.Int:
                    case AttributeType.Ints:
                        int.Parse(value);
                        break;
                    case AttributeType.Float:
                    case AttributeType.Floats:
                        float.Parse(value);
                        break;
                    case AttributeType.Double:
                    case AttributeType.Doubles:
                        double.Parse(value);
                        break;
                    case AttributeType.Char:
                    case AttributeType.Chars:
                        char.Parse(value);
                        break;
                }
            }
            catch (Exception x)
            {
                return string.Format("The Value is not valid ({0}).", x.Message);
            }

            return string.Empty;
        }

        private void UpdateState()
        {
            // Compares against the base values, not the previous ones, so editing back to the base
            // value clears the flag.
            IsModified = (BaseAttribute == null) ||
                         (BaseAttribute.Value != _value) ||
                         (BaseAttribute.Name != _name) ||
                         (BaseAttribute.Delimiter != _delimiter);
        }

        #endregion // IDataErrorInfo Implementation
    }
}
