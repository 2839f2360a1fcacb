using Pelnemex.Constants;
using Pelnemex.Interfaces;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Pelnemex.Setup
{
    /// <summary>
    /// A role paired with its access rights, stored as an object type and an element count followed
    /// by the role and then the rights.
    /// </summary>
    [Serializable, DataContract]
    public class AccessInfo : PelnemexBaseObject, IAccessInfo
    {
        private ObjectType objectType;
        private string role;
        private AccessType rights;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AccessInfo()
        {
            role = string.Empty;
            rights = AccessType.None;
            // Both elements are counted from the start, so Writer always includes the rights.
            elementCount = 2;
        }

        /// <summary>
        /// Return the role:rights description.
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public override string GetDescription(LanguageType language)
        {
            return this.ToString();
        }

        /// <summary>
        /// Format role:rights
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return role + ":" + rights.ToString();
        }

        /// <summary>
        /// Alternative constructor, just setting values.
        /// </summary>
        /// <param name="role"></param>
        /// <param name="access"></param>
        public AccessInfo(string role, AccessType access)
        {
            this.role = role;
            rights = access;
            elementCount = 2;
        }

        #region Properties

        /// <summary>
        /// Get/set the object type.
        /// </summary>
        [DataMember]
        public ObjectType ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        /// <summary>
        /// Get/set the role.
        /// </summary>
        [DataMember]
        public string Role
        {
            get { return role; }
            set
            {
                if (role != value)
                {
                    role = value;
                    // Raising the count to at least 1 makes sure a role that has been set is
                    // counted.
                    elementCount = Math.Max(elementCount, 1);
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Get/set the rights.
        /// </summary>
        [DataMember]
        public AccessType Rights
        {
            get { return rights; }
            set
            {
                if (rights != value)
                { 
                    rights = value;
                    // Raising the count to 2 makes Writer include the rights it has been given.
                    elementCount = Math.Max(elementCount, 2);
                    OnObjectChanged(this);
                }
            }
        }

        #endregion

        /// <summary>
        /// Read object from file.
        /// </summary>
        /// <param name="binaryReader">Input stream</param>
        /// <param name="characterSet">Character set specification</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // Reads only the elements the count covers; a missing Rights keeps its current value.
            // The header (type and count) is read before this is called, while Writer writes it
            // itself.
            if (elementCount > 0)
            {
                role = StringReader(binaryReader, characterSet);
            }
            if (elementCount > 1)
            {
                rights = (AccessType)binaryReader.ReadInt16();
            }
        }

        /// <summary>
        /// Write object to file.
        /// </summary>
        /// <param name="binaryWriter">Output stream</param>
        /// <param name="characterSet">Character set specification</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            binaryWriter.Write((Int16)objectType);
            binaryWriter.Write((Int16)elementCount);
            // The role is written whatever the count is; the rights only when the count is above
            // 1.
            StringWriter(binaryWriter, characterSet, role);
            if (elementCount > 1)
            {
                binaryWriter.Write((Int16)rights);
            }
        }

        /// <summary>
        /// Make a shallow copy of the class.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // All fields here are enums or strings, so giving the copy a new Role or Rights leaves
            // this object unchanged.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Compare of two IAccessInfo objects.
        /// </summary>
        /// <param name="accessInfo">Other IAccessInfo to compare.</param>
        /// <returns>-, 0 or + as per standard IComparable.CompareTo</returns>
        public int CompareTo(IAccessInfo accessInfo)
        {
            // Orders by role, then by the rights' underlying value. Equality uses ==, but ordering
            // of different roles uses String.CompareTo, which is culture-sensitive.
            if (this.Role == accessInfo.Role)
            {
                return this.Rights.CompareTo(accessInfo.Rights);
            }
            return this.Role.CompareTo(accessInfo.Role);
        }
    }
}
