using System;
using System.IO;
using System.Collections.Generic;
using Pelnemex.Interfaces;
using Pelnemex.Constants;

namespace Pelnemex.Setup.Application
{
    /// <summary>
    /// Persisted as one record of positional string fields (base URL, then style sheet), followed
    /// by one record per text and then the access entries.
    /// </summary>
    [Serializable]
    public class PrivateCloudInfo : PelnemexObject
    {
        #region delegates
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of PrivateCloudInfo using default parameters.
        /// </summary>
        public PrivateCloudInfo() : 
                base() 
        {
            TextIndex = (int)PrivateCloudPropertyChapter.BaseURL;
            // elementCount is how many leading string fields the record holds. Both fields start
            // as present, and Writer trims trailing empty ones.
            elementCount = 2;
        }
        #endregion
        #region Parameters
        private string baseUrl;
        /// <summary>
        /// Gets or sets the base URL.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                return baseUrl;
            }
            set
            {
                if (value != baseUrl)
                {
                    baseUrl = value;
                    // The count is only ever raised here, so a style sheet already counted stays
                    // in the record.
                    elementCount = Math.Max(elementCount, 1);
                    OnObjectChanged();
                }
            }
        }

        private string styleSheet;
        /// <summary>
        /// Gets or sets the style sheet.
        /// </summary>
        public string StyleSheet
        {
            get
            {
                return styleSheet;
            }
            set
            {
                if (value != styleSheet)
                {
                    styleSheet = value;
                    // The fields are positional, so writing the style sheet (field 2) also means
                    // writing the base URL before it.
                    elementCount = Math.Max(elementCount, 2);
                    OnObjectChanged();

                }
            }
        }
        #endregion
        #region Methods
        private void OnObjectChanged()
        {
            ObjectChanged?.Invoke(this);
        }

        #region Implementation of ICloneable
        /// <summary>
        /// Gets a shallow (MemberwiseClone) copy of the PrivateCloudInfo.
        /// </summary>
        /// <returns>A shallow copy of the PrivateCloudInfo.</returns> 
        public object Clone()
        {
            // Lists and access entries are shared with the original, so changing them through the
            // copy changes both.
            return (PrivateCloudInfo)MemberwiseClone();
        }
        #endregion

        #region Implementation of IPelnemexFileIO
        /// <summary> 
        /// Validates the parameter file. 
        /// </summary> 
        public override void Validate()
        {

        }

        /// <summary>
        /// Reads the parameter file.
        /// </summary>
        /// <param name="binaryReader">The stream to read.</param>
        /// <param name="characterSet">The character set to read.</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // The count decides how many strings follow. A count of 1 reads only the base URL and
            // leaves the style sheet as it was.
            if (elementCount > 0) baseUrl = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 1) styleSheet = PelnemexFileIO.StringReader(binaryReader, characterSet);
        }

        /// <summary>
        /// Writes the parameter file.
        /// </summary>
        /// <param name="binaryWriter">The stream to write.</param>
        /// <param name="characterSet">The character set to write.</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // delete style sheet if not used
            if (String.IsNullOrEmpty(styleSheet))
            {
                // Trailing empty fields are left out of the count. An empty style sheet with a
                // base URL gives 1, and both empty gives 0. A non-empty style sheet keeps the
                // count at 2, so an empty base URL is still written in front of it.
                elementCount = Math.Min(elementCount, 1);
                if (String.IsNullOrEmpty(baseUrl))
                {
                    elementCount = Math.Min(elementCount, 0);
                }
            }

            // Write out custom proerties.
            binaryWriter.Write((Int16)ObjectType.PrivateCloudInfo);
            // Written before the strings so a reader knows how many follow.
            binaryWriter.Write((Int16)elementCount);
            if (elementCount > 0) PelnemexFileIO.StringWriter(binaryWriter, characterSet, baseUrl);
            if (elementCount > 1) PelnemexFileIO.StringWriter(binaryWriter, characterSet, styleSheet);

            // Write out all the language text elements
            for (int i = 0; i < pelnemexObjectTextList.Count; i++)
            {
                // Each text is a record of its own: its type, an element count of 1 and one
                // string.
                binaryWriter.Write((Int16)ObjectType.PrivateCloudText);
                binaryWriter.Write((Int16)1);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[i].ToString());
            }

            // Write out all the AccessInfo element
            foreach (AccessInfo accessInfo1 in AccessList)
            {
                // This retags the shared AccessInfo objects in AccessList itself, not copies of
                // them.
                accessInfo1.ObjectType = ObjectType.PrivateCloudRoleInfo;
                accessInfo1.Writer(binaryWriter, characterSet);
            }
        }
        #endregion
        #endregion
    }

    [Serializable]
    public class PrivateCloudInfoList : List<PrivateCloudInfo>
    {
    }
}
