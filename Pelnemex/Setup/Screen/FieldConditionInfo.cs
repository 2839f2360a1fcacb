/*
 * Holds one field condition of a screen: an operator, a field, a value to compare and a boolean
 * connector, with a binary form and a text form. Each property setter raises elementCount to its
 * value's position, so the count records how many leading values are in use. Writer stores that
 * count and then the values in that order, and Reader reads back as many values as elementCount
 * holds. ToString renders the condition for FieldConditionList to join.
 */
using System;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Constants;
using Pelnemex.Setup.Constants;
using System.IO;

namespace Pelnemex.Setup.Screen
{
    [Serializable]
    public class FieldConditionInfo : PelnemexObject
    {
        #region Constructors

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Raises ObjectChanged with this object as sender; setters call it only after a value
        /// really changes, and nothing happens when no handler is attached.
        /// </summary>
        private void OnObjectChanged()
        {
            if (ObjectChanged != null) ObjectChanged(this);
        }

        /// <summary>
        /// Reads the object from the binary stream
        /// </summary>
        /// <param name="binaryReader">Binary stream</param>
        /// <param name="characterSet">The encoding of any strings</param>
        public override void Reader(System.IO.BinaryReader binaryReader, CharacterSet characterSet)
        {
            // Reads no count itself, so elementCount must already hold the count that Writer put
            // ahead of the values; values past that count keep their defaults. The order must
            // match Writer exactly, or later values are read from the wrong bytes.
            if (elementCount > 0)
            {
                compareOperator = (ConditionType)binaryReader.ReadInt16();
            }
            if (elementCount > 1)
            {
                field = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 2)
            {
                compareValue = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 3)
            {
                boolean = (ConditionBoolean)binaryReader.ReadInt16();
            }
        }


        /// <summary>
        /// Writes the object to a binary wrtier
        /// </summary>
        /// <param name="binaryWriter">Binary stream</param>
        /// <param name="characterSet">The encoding of any strings</param>
        public override void Writer(System.IO.BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // With elementCount 0 nothing is written, not even the count.
            if (elementCount > 0)
            {
                // The count goes first so a reader knows how many values follow; after only Field
                // is set, starting from a count of 0, the stream holds the count 2, the operator
                // and the field.
                binaryWriter.Write((Int16)elementCount);
                binaryWriter.Write((Int16)compareOperator);
            }
            if (elementCount > 1)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, field);
            }
            if (elementCount > 2)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, compareValue);
            }
            if (elementCount > 3)
            {
                binaryWriter.Write((Int16)boolean);
            }
        }


        /// <summary>
        /// Validates the object
        /// </summary>
        public override void Validate()
        {
        }


        /// <summary>
        /// Any operator other than these three gives an empty string, which leaves two spaces in
        /// ToString.
        /// </summary>
        private string CompareOperatorString(ConditionType conditionType)
        {
            switch (conditionType)
            {
                case ConditionType.Equal:
                    return "=";
                case ConditionType.RegularExpression:
                    return "~";
                case ConditionType.Unequal:
                    return "!=";
                default:
                    return string.Empty;
            }
        }


        private bool IsNumeric(string text)
        {
            Double result;

            if (Double.TryParse(text, out result))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Regular expressions are always quoted; other values are quoted unless Double.TryParse
        /// accepts them under the current culture, so "42" stays 42 and "Smith" becomes 'Smith'.
        /// </summary>
        private string CompareValueString(ConditionType conditionType, string compareValue)
        {
            if (conditionType == ConditionType.RegularExpression)
            {
                return "'" + compareValue + "'";
            }
            if (!IsNumeric(compareValue))
            {
                return "'" + compareValue + "'";
            }

            return compareValue;
        }


        public override string ToString()
        {
            // For field Age, operator Equal and value 42 the text is "Age = 42 " followed by the
            // Boolean's enum name; the connector is always appended, and FieldConditionList trims
            // it from the last condition.
            return field + " " + CompareOperatorString(compareOperator) + " " + CompareValueString(compareOperator, compareValue) + " " + boolean.ToString();
        }


        #endregion // Methods

        #region Properties

        /// <summary>
        /// Defines the condition operator
        /// </summary>
        public ConditionType CompareOperator
        {
            get
            {
                return compareOperator;
            }
            set
            {
                if (value != compareOperator)
                {
                    compareOperator = value;
                    // Setters only raise the count, so setting Boolean alone makes it 4, and
                    // Writer then stores all four values, unset ones with their defaults.
                    elementCount = Math.Max(elementCount, 1);
                    OnObjectChanged();
                }
            }
        }


        /// <summary>
        /// The field to compare
        /// </summary>
        public string Field
        {
            get
            {
                return field;
            }
            set
            {
                if (value != field)
                {
                    field = value;
                    elementCount = Math.Max(elementCount, 2);
                    OnObjectChanged();
                }
            }
        }


        /// <summary>
        /// The value to compare
        /// </summary>
        public string CompareValue
        {
            get
            {
                return compareValue;
            }
            set
            {
                if (value != compareValue)
                {
                    compareValue = value;
                    elementCount = Math.Max(elementCount, 3);
                    OnObjectChanged();
                }
            }
        }


        /// <summary>
        /// Defines the boolean operator
        /// </summary>
        public ConditionBoolean Boolean
        {
            get
            {
                return boolean;
            }
            set
            {
                if (boolean != value)
                {
                    boolean = value;
                    elementCount = Math.Max(elementCount, 4);
                    OnObjectChanged();
                }
            }
        }
        #endregion // Properties

        #region Fields

        private ConditionType compareOperator;
        private string field = string.Empty;
        private string compareValue = string.Empty;
        private ConditionBoolean boolean;


        #endregion // Fields
        /// <summary>
        /// Returns a shallow copy; the strings are immutable, so setting a property on the copy
        /// leaves the original unchanged.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }

    }
}
