/*
 * Holds one element of an array-typed attribute as text, with validation exposed through
 * IDataErrorInfo. The constructor accepts only array types and seeds a default that already passes
 * validation. The indexer then checks Value by parsing it as the element type that DataType
 * implies.
 */
using System;
using System.ComponentModel;

namespace UnifiedGUI.TALLANEX.Model
{
	class ArrayValue : IDataErrorInfo
	{
		#region Constructors
		public ArrayValue(AttributeType type)
		{
			// Only the six scalar types are rejected here, so any other AttributeType value gets
			// through, including the array types.
			switch(type)
			{
				case AttributeType.Short:
				case AttributeType.Int:
				case AttributeType.Float:
				case AttributeType.Double:
				case AttributeType.Char:
				case AttributeType.String:
				throw new ArgumentException("The data type supplied is not an array type: " + type.ToString());

				default:
				break;
			}

			this.DataType = type;

			// "?" is a valid single character and "0" parses as every numeric type, so a new value
			// starts out with no error.
			if(type == AttributeType.Chars || type == AttributeType.Strings)
			{
				this.Value = "?";
			}
			else
			{
				this.Value = "0";
			}
		}
		#endregion

		//////////////////////	Public Methods		//////////////////////////////////////////////////

		#region IDataErrorInfo implementation
		public string Error { get { return this["Value"]; } }

		public string this[string propertyName]
		{
			get
			{
				string result = string.Empty;

				if (propertyName == "Value")
				{
					if(string.IsNullOrEmpty(this.Value))
					{
						result = "The Value cannot be empty.";
					}
					else
					{
						// The parsed number is discarded, because only whether the parse throws
						// matters. The exception message becomes part of the error text. Strings
						// falls through the switch and is never checked.
						try
						{
							switch (this.DataType)
							{
								case AttributeType.Shorts:
								short.Parse(this.Value);
								break;

								case AttributeType.Ints:
								int.Parse(this.Value);
								break;

								case AttributeType.Floats:
								float.Parse(this.Value);
								break;

								case AttributeType.Doubles:
								double.Parse(this.Value);
								break;

								case AttributeType.Chars:
								// char.Parse needs exactly one character, so "ab" or "x " reports
								// an error.
								char.Parse(this.Value);
								break;

								// Pretty much anything goes for string, so no validation needed
							}
						}
						catch(Exception e)
						{
							result = string.Format("The Value is not valid ({0}).", e.Message);
						}
					}
				}

				return result;
			}
		}
		#endregion

		#region Properties
		public AttributeType DataType { get; private set; }

		public string Value { get; set; }
		#endregion
	}
}
