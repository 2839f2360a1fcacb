using System;
using System.IO;
using Pelnemex.Interfaces;
using Pelnemex.Constants;
using System.Runtime.Serialization;

namespace Pelnemex.Setup.Application
{
    /// <summary>
    /// Manages the values for a user.
    /// </summary>
    [DataContract]
    [Serializable]
    public class UserInfo : PelnemexObject, IComparable
    {
        /// <summary>
        /// NonSerialized on the event's backing field keeps subscribers out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler Renamed;
        /// <summary>
        /// Initializes a new instance of  UserInfo using default parameters.
        /// </summary>
        public UserInfo() :
            base()
        {
            // The default count of 2 covers name and role; the password is added only once it is
            // set.
            elementCount = 2;
        }

        /// <summary>
        /// Initializes a new instance of  UserInfo using the specified parameters.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="role">The role the user belongs to.</param>
        public UserInfo(string userName, string role)
        {
            elementCount = 2;
            this.userName = userName;
            this.role = role;
        }

        string userName = String.Empty;
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        [DataMember]
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                if (userName != value)
                {
                    userName = value;
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Rename raises only Renamed, not ObjectChanged, so it is not reported as a property edit.
        /// </summary>
        public void Rename(string userName)
        {
            if (userName != this.userName)
            {
                this.userName = userName;
                Renamed?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Called when [object changed].
        /// </summary>
        private void OnObjectChanged()
        {
            ObjectChanged?.Invoke(this);
        }

        string role = String.Empty;
        /// <summary>
        /// Gets or sets the role the user belongs to.
        /// </summary>
        [DataMember]
        public string Role
        {
            get
            {
                return role;
            }
            set
            {
                if (role != value)
                {
                    role = value;
                    OnObjectChanged();
                }
            }
        }

        string password = String.Empty;
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        [DataMember]
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (password != value)
                {
                    password = value;
                    // A password pushes the count to at least 3 so Writer includes it; Math.Max
                    // never lowers a larger count.
                    elementCount = Math.Max(elementCount, 3);
                    OnObjectChanged();
                }
            }
        }

        #region ICloneable Members
        /// <summary>
        /// Gets a shallow (MemberwiseClone) copy of the UserInfo.
        /// </summary>
        /// <returns>A shallow copy of the UserInfo.</returns> 
        public object Clone()
        {
            // MemberwiseClone also copies the Renamed delegate, so the copy notifies the same
            // subscribers.
            return (UserInfo)MemberwiseClone();
        }
        #endregion
        #region IPelnemexFileIO
        /// <summary>
        /// Reads the parameter file.
        /// </summary>
        /// <param name="binaryReader">The stream to read.</param>
        /// <param name="characterSet">The character set to read.</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // With a count of 2, the password is not read and keeps its current value.
            if (elementCount > 0) userName = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 1) role = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 2) password = PelnemexFileIO.StringReader(binaryReader, characterSet);
        }

        /// <summary>
        /// Writes the parameter file.
        /// </summary>
        /// <param name="binaryWriter">The stream to write.</param>
        /// <param name="characterSet">The character set to write.</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // Write out custom proerties: userName, role, password.
            binaryWriter.Write((Int16)ObjectType.User);

            // An empty password caps the count at 2, so a count of 3 with "" writes only name and
            // role and no password field.
            if (password.Length == 0)
            {
                elementCount = Math.Min(elementCount, 2);
            }
            // The count precedes the strings. Reader takes them in the same order (name, role,
            // password), gated by elementCount the same way.
            binaryWriter.Write((Int16)elementCount); // Count of userName, role and password.
            if (elementCount > 0) PelnemexFileIO.StringWriter(binaryWriter, characterSet, userName);
            if (elementCount > 1) PelnemexFileIO.StringWriter(binaryWriter, characterSet, role);
            if (elementCount > 2) PelnemexFileIO.StringWriter(binaryWriter, characterSet, password);
        }
        #endregion
        #region IComparable Members
        /// <summary>
        /// Compares the user name with the specified object.
        /// </summary>
        /// <param name="o">The object to compare with.</param>
        /// <returns></returns>
        public int CompareTo(object o)
        {
            UserInfo userInfo = o as UserInfo;
            // Ordering is by user name, then role, then password.
            if (userInfo.UserName == userName)
            {
                if (userInfo.Role == role)
                {
                    return password.CompareTo(userInfo.Password);
                }
                else
                {
                    return role.CompareTo(userInfo.Role);
                }
            }
            else
            {
                return userName.CompareTo(userInfo.UserName);
            }
        }
        #endregion

        /// <summary>
        /// Convert this UserInfo object to a string.
        /// </summary>
        public override string ToString()
        {
            return $"Name: {userName}, Role: {role}";
        }
        /// <summary>
        /// Validates this instance.
        /// </summary>
        public override void Validate()
        {
        }
    }
}
