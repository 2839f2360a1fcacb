/*
 * Holds one screen condition: an operator, a value to compare, a boolean connector and a screen
 * name, with the same counted binary format as FieldConditionInfo. Each setter raises elementCount
 * to its value's position, Writer stores that count followed by the values in use, and Reader
 * reads back as many values as elementCount already holds. The order differs from
 * FieldConditionInfo, with the boolean third and the screen name fourth, so the two records cannot
 * be read as each other.
 */
using System;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Constants;
using Pelnemex.Setup.Constants;

namespace Pelnemex.Setup.Screen
{
    [Serializable]
    public class ScreenConditionInfo : PelnemexObject
    {
        #region Constructor

        #endregion // Constructor
        #region Methods

        /// <summary>
        /// Reads the object from the binary stream
        /// </summary>
        /// <param name="binaryReader">Binary stream</param>
        /// <param name="characterSet">The encoding of any strings</param>
        public override void Reader(System.IO.BinaryReader binaryReader, CharacterSet characterSet)
        {
            // elementCount must hold the stored count before this runs; values past it keep their
            // defaults, and the order must match Writer.
            if (elementCount > 0)
            {
                compareOperator = (ConditionType)binaryReader.ReadInt16();
            }
            if (elementCount > 1)
            {
                compareValue = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 2)
            {
                boolean = (ConditionBoolean)binaryReader.ReadInt16();
            }
            if (elementCount > 3)
            {
                screenName = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
        }


        /// <summary>
        /// Writes the object to a binary wrtier
        /// </summary>
        /// <param name="binaryWriter">Binary stream</param>
        /// <param name="characterSet">The encoding of any strings</param>
        public override void Writer(System.IO.BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            if (elementCount > 0)
            {
                // The count is written first and only when above 0; a condition with only
                // CompareValue set, starting from a count of 0, writes the count 2, the operator
                // and the value.
                binaryWriter.Write((Int16)elementCount);
                binaryWriter.Write((Int16)compareOperator);
            }
            if (elementCount > 1)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, compareValue);
            }
            if (elementCount > 2)
            {
                binaryWriter.Write((Int16)boolean);
            }
            if (elementCount > 3)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, screenName);
            }
        }


        /// <summary>
        /// Validates the object
        /// </summary>
        public override void Validate()
        {
        }

        /// <summary>
        /// Called by setters only when a value changes; does nothing without a handler.
        /// </summary>
        private void OnObjectChanged()
        {
            if (ObjectChanged != null) ObjectChanged(this);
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
                    // Counts only grow: setting CompareOperator after ScreenName leaves
                    // elementCount at 4.
                    elementCount = Math.Max(elementCount, 1);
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
                    elementCount = Math.Max(elementCount, 2);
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
                    elementCount = Math.Max(elementCount, 3);
                    OnObjectChanged();
                }
            }
        }


        /// <summary>
        /// The screen to compare
        /// </summary>
        public string ScreenName
        {
            get
            {
                return screenName;
            }
            set
            {
                if (screenName != value)
                {
                    screenName = value;
                    // Setting ScreenName makes the count 4, so Writer also stores the operator,
                    // value and boolean even if they were never set.
                    elementCount = Math.Max(elementCount, 4);
                    OnObjectChanged();
                }
            }
        }

        #endregion // Properties

        #region Fields

        private ConditionType compareOperator;
        private string compareValue = string.Empty;
        private ConditionBoolean boolean;
        private string screenName = string.Empty;

        #endregion // Fields


    }
}
