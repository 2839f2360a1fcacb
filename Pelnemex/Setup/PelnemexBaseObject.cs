using Pelnemex.Constants;
using Pelnemex.Interfaces;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Pelnemex.Setup
{
    /// <summary>
    /// Abstract Pelnemex object, inherits from PelnemexFileIO.
    /// </summary>
    [Serializable, DataContract]
    public abstract class PelnemexBaseObject : PelnemexFileIO, IPelnemexBaseObject
    {
        /// <summary>
        /// Nostandard object - by default these return "ToString()"
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public abstract string GetDescription(LanguageType language);
        /// <summary>
        /// Abstract, must be overridden in derived class to actually perform the read.
        /// </summary>
        /// <param name="binaryReader">Stream to use</param>
        /// <param name="characterSet">Character set specification</param>
        public abstract void Reader(BinaryReader binaryReader, CharacterSet characterSet);

        /// <summary>
        /// Abstract, must be overridden in derived class to actually perform the write.
        /// </summary>
        /// <param name="binaryWriter">Stream to use</param>
        /// <param name="characterSet">Character set specification</param>
        public abstract void Writer(BinaryWriter binaryWriter, CharacterSet characterSet);

        /// <summary>
        /// Get/set the object element count - useful for owner objects to shorten the object value.
        /// </summary>
        internal int ElementCount
        {
            get { return elementCount; }
            set { elementCount = value; }
        }

        /// <summary>
        /// Write a string with length.
        /// </summary>
        /// <param name="binaryWriter">Byte stream.</param>
        /// <param name="encoding">character encoding.</param>
        /// <param name="text">String to write.</param>
        internal static void StringWrite(BinaryWriter binaryWriter, Encoding encoding, String text)
        {
            // Null and empty text both write only the zero terminator.
            if (text != null)
            {
                binaryWriter.Write(encoding.GetBytes(text));
            }
            binaryWriter.Write((byte)0);
        }

        /// <summary>
        /// Write a fixed length string.
        /// </summary>
        /// <param name="binaryWriter">Byte stream.</param>
        /// <param name="characterSet">character set.</param>
        /// <param name="text">String to write.</param>
        /// <param name="size">length to write.</param>
        internal void StringWrite(BinaryWriter binaryWriter, CharacterSet characterSet, String text, int size)
        {
            Encoding encoding = Encoding.GetEncoding(GetCodePageName(CharacterSetToCodePage(characterSet)));
            // Pads with '\0' or cuts to size characters before encoding, so "ab" with size 4 is
            // written as "ab\0\0". In a multi-byte encoding the bytes written can exceed size.
            binaryWriter.Write(encoding.GetBytes(text.PadRight(size, '\0').Substring(0, size)));
        }

        /// <summary>
        /// Default contructor.
        /// </summary>
        protected PelnemexBaseObject()
        {
        }

        /// <summary>
        /// Read a decimal string.
        /// </summary>
        /// <param name="binaryReader">Byte stream.</param>
        protected int DecimalRead(BinaryReader binaryReader)
        {
            int value = 0;
            // The byte cast wraps bytes below '0' to large values, so only digit <= 9 decides. The
            // first non-digit ends the number and is consumed, so "12/" yields 12 with the
            // separator gone; no digits yields 0.
            var digit = (Byte)(binaryReader.ReadByte() - (byte)'0');
            while (digit >= 0 && digit <= 9)
            {
                value = value * 10 + digit;
                digit = (Byte)(binaryReader.ReadByte() - (byte)'0');
            }
            return value;
        }

        /// <summary>
        /// Read a date string.
        /// </summary>
        /// <param name="binaryReader">Byte stream.</param>
        protected DateTime DateRead(BinaryReader binaryReader)
        {
            // A first number below 100 is a day, read as day/month/year with two-digit years moved
            // into the 1900s ("05/03/98" gives year 1998); otherwise the order is year/month/day.
            // Invalid parts make the DateTime constructor throw.
            int t = DecimalRead(binaryReader);
            int day, month, year;
            if (t < 100)
            {
                // Day, month, year.
                day = t;
                month = DecimalRead(binaryReader);
                year = DecimalRead(binaryReader);
                if (year < 100)
                    year += 1900;
            }
            else
            {
                year = t;
                month = DecimalRead(binaryReader);
                day = DecimalRead(binaryReader);
            }
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// Write a date string.
        /// </summary>
        /// <param name="binaryWriter">Byte stream.</param>
        /// <param name="characterSet">Character set to use.</param>
        /// <param name="date">Date to write.</param>
        protected void DateWrite(BinaryWriter binaryWriter, CharacterSet characterSet, DateTime date)
        {
            // Always writes day/month/year with a four-digit year, zero-terminated; DateRead takes
            // it back through the day-first branch, since a day is below 100.
            StringWriter(binaryWriter, characterSet, date.Day.ToString("D2") + "/" + date.Month.ToString("D2") + "/" + date.Year.ToString("D4"));
        }

        /// <summary>
        /// Keep track of object size.
        /// </summary>
        protected int elementCount = 1;
    }
}
