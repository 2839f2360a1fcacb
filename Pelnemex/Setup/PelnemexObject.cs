/*
 * Forms the abstract base for setup objects that carry a description per language and a role-based
 * access list. Descriptions live in TextList, one LanguageText per LanguageType, indexed by the
 * enum's integer value. AddText fills slots in order, while SetDescription and the access-list
 * methods raise DescriptionChanged or AccessListChanged and the general change notification.
 * Access checks look first at the user's own entry, then the groups, then the $REST entry, and
 * give null when the object has no access entries at all. Static helpers map language codes to
 * numbers and test whether an object survives binary serialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Pelnemex.Interfaces;
using Pelnemex.Constants;
using Pelnemex.Setup.Delegates;

namespace Pelnemex.Setup
{
    /// <summary>
    /// KnownType lets a data-contract serializer resolve the concrete AccessInfoList and
    /// LanguageTextCollection behind the interface-typed AccessList and TextList members.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(AccessInfoList))]
    [KnownType(typeof(LanguageTextCollection))]
    public abstract class PelnemexObject : PelnemexBaseObject, IPelnemexObject, IPelnemexFileIO
    {
        /// <summary>
        /// Computed once; AddText stops writing when textIndex reaches this count.
        /// </summary>
        private static readonly int languageCount = Enum.GetValues(typeof(LanguageType)).Length;
        /// <summary>
        /// Next slot AddText writes to. It starts at 1, so AddText never touches slot 0, which is
        /// the text ToString returns.
        /// </summary>
        private int                 textIndex     = 1;

        // Special user/group
        public static string        Rest         = "$REST";
        public static string        Admin        = "$ADMIN";

        // Specialised event signatures
        [NonSerialized]
        [IgnoreDataMember]
        public  DescriptionChangedDelegate  DescriptionChanged;
        /// <summary>
        /// Both delegates are kept out of binary and data-contract serialization, so subscribers
        /// are never written out and a deserialized object starts with none.
        /// </summary>
        [NonSerialized]
        [IgnoreDataMember]
        public  AccessListChangedDelegate   AccessListChanged;

        /// <summary>
        /// Starts empty and is filled by the constructor. The TextList setter can replace it, and a
        /// null collection makes ToString report "(null)".
        /// </summary>
        protected ILanguageTextCollection   pelnemexObjectTextList = new LanguageTextCollection();

        internal bool                   EndObject;
       
        /// <summary>
        /// Constructor for PelnemexObject
        /// </summary>
        public  PelnemexObject()
        {
            // A new object gets an empty access list, which makes IsProtected false and
            // CheckAccess return null. It also gets one empty text per LanguageType, so indexing
            // by a language's integer value finds an entry.
            AccessList = new AccessInfoList();
            foreach (LanguageType lang in Enum.GetValues(typeof(LanguageType)))
                TextList.Add(new LanguageText(lang, string.Empty));
        }

        public virtual string               Id                  { get; set; }
        public virtual string               Notes               { get; set; }
        [DataMember]
        public int                          TextIndex
        { 
            get { return textIndex;  }
            set { textIndex = value; }
        }     

        /// <summary>
        /// Add text
        /// </summary>
        /// <param name="text">Add a new text line</param>
        public void AddText(string text)
        {
            // Writes to the current slot and then advances. Calls made after textIndex has reached
            // the language count, or while it is negative, are ignored. Example: with four
            // languages, three calls fill slots 1, 2 and 3, and a fourth call does nothing.
            if (textIndex >= 0 && textIndex < languageCount)
                pelnemexObjectTextList[textIndex++].Text = text;
        }

        ///<summary>
        ///Returns the current text
        ///</summary>
        public override string              ToString()
        {
            if (pelnemexObjectTextList != null)
            {
                if (pelnemexObjectTextList.Count > 0)
                    return pelnemexObjectTextList[0].Text;
                else
                    return "No text";
            }
            else
                return "(null)";
        }

        public abstract void                Validate();

        /// <summary>
        /// Raises the DescriptionChanged event
        /// </summary>
        public void                         DescriptionChange()
        {
            DescriptionChanged?.Invoke();

            Changed();
        }

        [IgnoreDataMember]
        public string                       NeutralDescription  { get { return GetDescription(LanguageType.English); } }

        public void                         SetDescription(LanguageType language, string text)
        {
            bool descriptionChanged = false;

            // A language past the end of the list grows it. Gaps are padded with empty texts, each
            // tagged with the requested language rather than its own position, and the new text is
            // appended at index (int)language. Example: with 3 entries and language value 5, empty
            // entries go at 3 and 4 and the text goes at 5.
            if (pelnemexObjectTextList.Count <= (int) language)
            {
                while (pelnemexObjectTextList.Count < (int) language)
                    pelnemexObjectTextList.Add(new LanguageText(language, string.Empty));

                pelnemexObjectTextList.Add(new LanguageText(language, text));

                descriptionChanged = true;
            }
            else
                if (pelnemexObjectTextList[(int) language].Text != text)
            {
                // The entry is replaced rather than edited, and only when the text differs, so
                // setting the same text again raises no events.
                pelnemexObjectTextList[(int) language] = new LanguageText(language, text);
                descriptionChanged                  = true;
            }

            if (descriptionChanged)
            {
               // The object is passed to OnObjectChanged only when it is a TopPelnemexObject; for
               // any other object null is passed.
               OnObjectChanged(
                           this is TopPelnemexObject
                            ? (TopPelnemexObject) this
                            : null);

               DescriptionChanged?.Invoke();
            }
        }

        public void                         SetDescription(LanguageType language, string text, bool skipEmpty)
        {
            // With skipEmpty true, a null or empty text leaves the description as it is; with
            // false, such a text is set like any other.
            if (!skipEmpty || !string.IsNullOrEmpty(text))
                SetDescription(language, text);
        }

        public override string              GetDescription(LanguageType language)
        {
            // A language index at or beyond the list's count returns the slot-0 text through
            // ToString instead of throwing.
            if ((int) language < pelnemexObjectTextList.Count)
                return pelnemexObjectTextList[(int) language].Text;
            else
                return ToString();
        }

        public string                       GetDescription(CultureInfo cultureInfo)
        {
            // English is the default; otherwise the language comes from PelnemexLanguage's mapping
            // of the culture.
            LanguageType language = LanguageType.English;
            PelnemexLanguage pelnemexLanguage   = new PelnemexLanguage(cultureInfo);

            if (pelnemexLanguage != null)
                language   = pelnemexLanguage.Language;

            return this.GetDescription(language);
        }

        [DataMember]
        public ILanguageTextCollection      TextList
        {
            get { return pelnemexObjectTextList;  }
            set { pelnemexObjectTextList = value; }
        }

        [DataMember]
        public IAccessInfoList              AccessList { get; set; }
        /// <summary>
        /// An object counts as protected as soon as its access list has any entry, whatever rights
        /// that entry grants.
        /// </summary>
        public bool                         IsProtected { get { return AccessList.Count > 0; } }

        public void                             ClearAccessList()
        {
            if (AccessList.Count > 0)
            {
                AccessList.Clear();
                OnRightsChanged();
            }
        }

        public void                         SetAccessList(AccessInfoList accessList)
        {
            // A null argument leaves the list unchanged. Otherwise the current entries are
            // replaced by copies made through each item's ICloneable.Clone, so every item must
            // implement ICloneable. Events are raised even when the passed list is empty.
            if (accessList != null)
            {
                AccessList.Clear();
                foreach (IAccessInfo ai in accessList)
                    AccessList.Add(((ICloneable) ai).Clone() as IAccessInfo);

                OnRightsChanged();
            }
        }

        public void                         SetAccessRights(string role, AccessType access)
        {
            // Only the first entry with the role is updated, and if none exists a new entry is
            // appended. Events are raised only when rights actually change or an entry is added.
            foreach (IAccessInfo accessInfo in AccessList)
            {
                if (accessInfo.Role == role)
                {
                    if (accessInfo.Rights != access)
                    {
                        accessInfo.Rights   = access;
                        OnRightsChanged();
                    }
                    return;
                }
            }
            AccessList.Add(new AccessInfo(role, access));

            OnRightsChanged();
        }

        public void                         DeleteRole(string role)
        {
            // Matches are collected first and removed afterwards, so AccessList is not modified
            // while it is being enumerated. Every entry with the role is removed, not just the
            // first.
            AccessInfoList remove = new AccessInfoList();

            foreach (IAccessInfo accessInfo in AccessList)
                if (accessInfo.Role == role)
                    remove.Add(accessInfo);

            if (remove.Count > 0)
            {
                foreach (IAccessInfo accessInfo in remove)
                    AccessList.Remove(accessInfo);

                OnRightsChanged();
            }
        }

        public AccessType                   GetAccessRights(Role role)
        {
            // Returns the first matching entry's rights, or Undefined when the role has no entry.
            // This overload compares by role.Name, so it behaves like the string overload below.
            foreach (IAccessInfo accessInfo in AccessList)
                if (accessInfo.Role == role.Name)
                    return accessInfo.Rights;

            return AccessType.Undefined;
        }

        public AccessType                   GetAccessRights(string roleName)
        {
            foreach (IAccessInfo accessInfo in AccessList)
                if (accessInfo.Role == roleName)
                    return accessInfo.Rights;

            return AccessType.Undefined;
        }

        public bool?                        NoAccess(string user, IEnumerable<string> groups)
        {
            return CheckAccess(user, groups,NoAccess);
        }

        public bool?                        ReadAccess(string user, IEnumerable<string> groups)
        {
            return CheckAccess(user, groups, ReadAccess);
        }

        public virtual bool?                WriteAccess(string user, IEnumerable<string> groups)
        {
            return CheckAccess(user, groups, WriteAccess);
        }

        public bool?                        FullAccess(string user, IEnumerable<string> groups)
        {
            return CheckAccess(user, groups, FullAccess);
        }

        /// <summary>
        /// Any access type other than the four listed, such as Undefined, yields true without
        /// consulting the list.
        /// </summary>
        public bool?                        Access(string user, IEnumerable<string> groups, AccessType accessType)
        {
            switch (accessType)
            {
                case AccessType.None:  return NoAccess(user, groups);
                case AccessType.Read: return ReadAccess(user, groups);
                case AccessType.Write:    return WriteAccess(user, groups);
                case AccessType.Full:      return FullAccess(user, groups);
                default:                   return true;
            }
        }

        private bool                        NoAccess(AccessInfo accessInfo)
        {
            return accessInfo.Rights == AccessType.None;
        }

        /// <summary>
        /// These predicates use the enum's order, so any rights at or above Read pass a read check.
        /// NoAccess and FullAccess need an exact match.
        /// </summary>
        private bool                        ReadAccess(AccessInfo accessInfo)
        {
            return accessInfo.Rights >= AccessType.Read;
        }

        private bool                        WriteAccess(AccessInfo accessInfo)
        {
            return accessInfo.Rights >= AccessType.Write;
        }

        private bool                        FullAccess(AccessInfo accessInfo)
        {
            return accessInfo.Rights == AccessType.Full;
        }

        /// <summary>
        /// Returns null when there are no entries. Otherwise the user's own entry decides if it
        /// exists. Without one, any group entry that passes makes the result true, and groups whose
        /// entries all fail give false. If no group has an entry, the $REST entry decides, and the
        /// result is null when that is missing too. Example for a read check: a user with no entry,
        /// in groups A (Read) and B (None), gets true because A passes.
        /// </summary>
        private bool?                       CheckAccess(string user, IEnumerable<string> groups, AccessRights accessRights)
        {
            const bool NEGATION = true;
            bool? result        = null;

            if (AccessList.Count == 0)
                return null;

            result              = HasRights(user, accessRights);

            bool? foundNegation = null;

            if (result == true || result == null)
            {
                if (groups != null)
                {
                    foreach (string group in groups)
                    {
                        bool? groupResult = HasRights(group, accessRights);

                        if (groupResult.HasValue)
                        {
                            if (groupResult.Value)
                            {
                                // NEGATION is true, so a passing group sets foundNegation to true
                                // even after a failing group set it to false, and a later failing
                                // group cannot reset it.
                                if (groupResult.Value == NEGATION)
                                    foundNegation   = true;
                            }
                            else
                                if (!foundNegation.HasValue)
                                    foundNegation   = false;
                        }
                    }
                }
            }

            if (result != null)
                return result;

            if (!foundNegation.HasValue)
            {
                return HasRights(Rest, accessRights);
            }
            else
            {
                return foundNegation.Value;
            }
        }

        private bool?                       HasRights(string userOrGroup, AccessRights accessRights)
        {
            // A null or empty name never matches. Otherwise the first entry with exactly that role
            // name is tested, and null means no entry was found.
            if (!String.IsNullOrEmpty(userOrGroup))
            {
                foreach (AccessInfo accessInfo in AccessList)
                    if (accessInfo.Role == userOrGroup)
                        return accessRights(accessInfo);
            }

            return null;
        }

        protected string                    AddExtension(string filename, string extension)
        {
            // The suffix check ignores case, so "SETUP.INF" with extension ".inf" is returned
            // unchanged.
            return !filename.EndsWith(extension, StringComparison.OrdinalIgnoreCase) 
                 ? filename + extension 
                 : filename;
        }

        public void                         Changed()
        {
            ObjectChanged?.Invoke(this);
        }

        public void                         OnRightsChanged()
        {
            AccessListChanged?.Invoke(this);

            Changed();
        }

        public static int                   LanguageNo(string isoLanguage)
        {
            // null gives -1, and 1 to 3 come from their digit strings or the listed full culture
            // names. Other inputs are matched on the part before the first hyphen, and anything
            // unmatched gives 0. Example: "pt-BR" gives 7, but "fr-CA" gives 0 because only
            // "fr-FR" is listed.
            switch (isoLanguage)
            {
                case null:      return -1;
                case "1":
                case "nl-NL":
                case "nl-BE":   return  1;      // Dutch
                case "2":
                case "fr-FR":   return  2;      // French
                case "3":
                case "de-DE":   return  3;      // German
            }

            string[] parts = isoLanguage.Split('-');

            if (parts.Length <= 0)
                return 0;

            switch (parts[0])
            {
                case "ar":      return  4;
                /* english */
                case "it":      return  5;
                /* french  */
                case "el":      return  6;
                case "pt":      return  7;
                case "ru":      return  8;
                case "sv":      return  9;
                case "he":      return 10;  // or also called "iw"
                case "da":      return 11;
                case "no":      return 12;
                case "fi":      return 13;
                case "zh":      return 14;
            }

            return 0;
        }

        public static bool                  IsSerializable(object obj)
        {
            // Serializes the whole object into memory with BinaryFormatter, discards the bytes,
            // and treats any exception as meaning the object is not serializable.
            MemoryStream          stream    = new MemoryStream();
            BinaryFormatter       binaryFmt = new BinaryFormatter();

            try
            {
                binaryFmt.Serialize(stream, obj);
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
