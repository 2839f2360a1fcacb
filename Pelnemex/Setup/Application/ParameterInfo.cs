/*
 * Holds an application's setup parameters as properties that raise change notifications, and moves
 * them to and from a binary record whose length depends on an element count. The first 27 values
 * are always present as 32-bit ints. Each later value sits in a numbered slot and is present only
 * when the count is greater than that slot number. Setters of the later values raise elementCount
 * to cover their own slot, and Writer lowers it again while the trailing fields still hold their
 * default values, so a record grows only as far as the last field in use. Reader and Writer must
 * list the fields in the same order, with the same inverted booleans, or every later value is
 * taken from the wrong bytes.
 */
namespace Pelnemex.Setup.Application {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;

    /// <exclude/>
    [Serializable]
    [DataContract]
    public class ParameterInfo :PelnemexObject {
        /// <summary>
        /// A new instance starts at 33, so Writer emits the fixed values plus slots 27 through 32
        /// and stops before authenticationType. Slots 27 through 32 hold the two character sets,
        /// default access rights, adaplTextFile, applicationId and applicationHelpFile. Writer's
        /// trimming keeps 33 for an untouched instance, because the default tabsInScreenColor of 0
        /// is not below zero, and the cascade ends there if not sooner.
        /// </summary>
        public ParameterInfo() {
            elementCount = 33;
        }
        #region file access
        /// <summary>
        /// Starts at the first fixed value and reads no header or count. The stream must already be
        /// past the two 16-bit values Writer puts first, and elementCount must already hold the
        /// stored count. Fields are assigned directly, so loading raises no ObjectChanged and skips
        /// the setters' count raising. A slot at or above the count is not read, and that field
        /// keeps whatever value it already had, which on a fresh instance is its initializer.
        /// </summary>
        public override void Reader(BinaryReader binaryReader, Pelnemex.Constants.CharacterSet characterSet) {
            // For this field a stored 0 means true, the reverse of most booleans here, and any
            // nonzero value means false. Writer stores it inverted in the same way.
            listScreenOptional = binaryReader.ReadInt32() == 0;
            // Any nonzero int reads as true, not only 1.
            useBigButtons = binaryReader.ReadInt32() != 0;
            combineSearchDisplay = binaryReader.ReadInt32() != 0;
            sortDatabaseList = binaryReader.ReadInt32() != 0;
            alwaysShowDetailDisplayPageOne = binaryReader.ReadInt32() != 0;
            allowEmptyKeySearch = binaryReader.ReadInt32() != 0;
            useExpertHelp = binaryReader.ReadInt32() != 0;
            defaultFreeTextTruncation = binaryReader.ReadInt32() != 0;
            enableHelpKey = binaryReader.ReadInt32() != 0;
            // The int is cast to the enum without a range check, so an unknown stored number is
            // kept as an undefined enum value rather than rejected.
            startUpLanguage = (Pelnemex.Constants.LanguageType)binaryReader.ReadInt32();
            // maxKeys, maxRecords and mileStone are taken as raw ints with no bounds check.
            maxKeys = binaryReader.ReadInt32();
            maxRecords = binaryReader.ReadInt32();
            mileStone = binaryReader.ReadInt32();
            // Inverted like listScreenOptional: a stored 0 gives true.
            allowAllKeysSearch = binaryReader.ReadInt32() == 0;
            // Also inverted: 0 gives true.
            allowBooleanCombination = binaryReader.ReadInt32() == 0;
            enableHelpAndReturn = binaryReader.ReadInt32() != 0;
            // Inverted: 0 gives true, so the default of true is stored as 0.
            enableMenuBar = binaryReader.ReadInt32() == 0;
            allowPrintToFile = binaryReader.ReadInt32() != 0;
            allowPrintToScreen = binaryReader.ReadInt32() != 0;
            allowPrintToPrinter = binaryReader.ReadInt32() != 0;
            printDestinations = binaryReader.ReadInt32();
            enableQuit = binaryReader.ReadInt32() != 0;
            startWithAnyKey = binaryReader.ReadInt32() != 0;
            timeOut = binaryReader.ReadInt32();
            // Inverted: 0 gives true.
            allowMarking = binaryReader.ReadInt32() == 0;
            maxPrintRecords = binaryReader.ReadInt32();
            allowUserPrinterSelection = binaryReader.ReadInt32() != 0;
            // From here on the guard number is the slot: slot k is read only when elementCount is
            // greater than k. With a stored count of 27 none of these values are read. With 30,
            // the two character sets and the default access rights are read, and adaplTextFile
            // keeps its current value.
            if (elementCount > 27) {
                applicationCharacterSet = (Pelnemex.Constants.CharacterSet)binaryReader.ReadInt32();
            }
            if (elementCount > 28) {
                helpTextCharacterSet = (Pelnemex.Constants.CharacterSet)binaryReader.ReadInt32();
            }
            if (elementCount > 29) {
                defaultAccessRights = (Pelnemex.Constants.AccessType)binaryReader.ReadInt32();
            }
            if (elementCount > 30) {
                // Strings are decoded with the characterSet argument passed to Reader, not with
                // the applicationCharacterSet just read from the record.
                adaplTextFile = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 31) {
                applicationId = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 32) {
                applicationHelpFile = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 33) {
                // Slot 33 is the first one beyond a fresh instance's count of 33, so a record
                // written from untouched values stops just before this field.
                authenticationType = (Pelnemex.Constants.AuthenticationType)binaryReader.ReadInt32();
            }
            if (elementCount > 34) {
                authenticationSource = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 35) {
                authenticationUserIdField = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 36) {
                authenticationPasswordField = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 37) {
                // The background color is held as one 32-bit ARGB int.
                applicationBackground = PelnemexColor.FromArgb(binaryReader.ReadInt32());
            }
            if (elementCount > 38) {
                authenticationFormatString = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            // No guard tests slot 39, so a count of 39 and a count of 40 read the same fields: the
            // format string is present and tabsInScreenColor is not.
            if (elementCount > 40) {
                // This value is a 16-bit int, unlike the 32-bit ints around it, so it takes 2
                // bytes in the record.
                tabsInScreenColor = binaryReader.ReadInt16();
            }
            if (elementCount > 41) {
                obsolete = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 42) {
                authenticationRoleField = PelnemexFileIO.StringReader(binaryReader, characterSet); ;
            }
            if (elementCount > 43) {
                authenticationApplicationIdField = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 44) {
                authenticationEmailField = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 45) {
                authenticationPhoneNumberField = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 46) {
                twoFactorAuthenticationProvider = (Pelnemex.Constants.TwoFactorMethod)binaryReader.ReadInt32();
            }
            if (elementCount > 47) {
                smtpServer = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
            if (elementCount > 48) {
                smptServerPort = binaryReader.ReadInt32();
            }
            if (elementCount > 49) {
                // Slot 49 is the highest slot this Reader handles.
                authenticationServerUrl = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
        }

        /// <summary>
        /// Writes a fixed 16-bit 32, then the element count as 16 bits, then the fields in Reader's
        /// order, and finally each data language through its own Writer. Before the count is
        /// written it is trimmed down past trailing fields that hold their defaults. The lowered
        /// value stays in the object after the call, and only a setter raises it again.
        /// </summary>
        public override void Writer(BinaryWriter binaryWriter, Pelnemex.Constants.CharacterSet characterSet) {
            binaryWriter.Write((short)32);
            // Each level of this cascade lowers the count by one slot only when that field is
            // unset, and goes deeper only if it is, so trimming stops at the highest field in use.
            // Math.Min means the count can only drop here, never rise. Example: a fresh instance
            // (33) given an SmtpServer name has count 48. The empty URL and the port of 0 keep it
            // at 48, the non-empty server stops the cascade, and slots through smtpServer are
            // written but not the port.
            if (string.IsNullOrWhiteSpace(authenticationServerUrl)) {
                elementCount = Math.Min(elementCount, 49);
                if (smptServerPort == 0) {
                    elementCount = Math.Min(elementCount, 48);
                    if (string.IsNullOrWhiteSpace(smtpServer)) {
                        elementCount = Math.Min(elementCount, 47);
                        if (twoFactorAuthenticationProvider == Pelnemex.Constants.TwoFactorMethod.None) {
                            elementCount = Math.Min(elementCount, 46);
                            // The URL, server, phone and email checks use IsNullOrWhiteSpace, so a
                            // value of only spaces counts as unset and is dropped when nothing
                            // later is set. The application id field, role and obsolete checks
                            // below use IsNullOrEmpty and keep such a value.
                            if (string.IsNullOrWhiteSpace(authenticationPhoneNumberField)) {
                                elementCount = Math.Min(elementCount, 45);
                                if (string.IsNullOrWhiteSpace(authenticationEmailField)) {
                                    elementCount = Math.Min(elementCount, 44);
                                    if (String.IsNullOrEmpty(authenticationApplicationIdField)) {
                                        elementCount = Math.Min(elementCount, 43);
                                        if (String.IsNullOrEmpty(authenticationRoleField)) {
                                            elementCount = Math.Min(elementCount, 42);
                                            if (String.IsNullOrEmpty(obsolete)) {
                                                elementCount = Math.Min(elementCount, 41);
                                                // Only a negative tabsInScreenColor counts as unset.
                                                // With the default of 0 the cascade ends here, and a
                                                // count of 41 or more stays at least 41.
                                                if (tabsInScreenColor < 0) {
                                                    elementCount = Math.Min(elementCount, 40);
                                                    if (authenticationFormatString.Length == 0) {
                                                        // This step goes from 40 straight to 38 because no
                                                        // field uses slot 39. It reads Length, so the format
                                                        // string must not be null at this point, and the
                                                        // same holds for the other Length checks below.
                                                        elementCount = Math.Min(elementCount, 38);
                                                        // The background counts as unset when
                                                        // PelnemexColors.SameColor matches it to
                                                        // PelnemexColor.Black, the field's initial value.
                                                        if (PelnemexColors.SameColor(applicationBackground, PelnemexColor.Black)) {
                                                            elementCount = Math.Min(elementCount, 37);
                                                            if (authenticationPasswordField.Length == 0) {
                                                                elementCount = Math.Min(elementCount, 36);
                                                                if (authenticationUserIdField.Length == 0) {
                                                                    elementCount = Math.Min(elementCount, 35);
                                                                    if (authenticationSource.Length == 0) {
                                                                        elementCount = Math.Min(elementCount, 34);
                                                                        if (authenticationType == Pelnemex.Constants.AuthenticationType.None) {
                                                                            elementCount = Math.Min(elementCount, 33);
                                                                            if (applicationHelpFile.Length == 0) {
                                                                                elementCount = Math.Min(elementCount, 32);
                                                                                if (applicationId.Length == 0) {
                                                                                    elementCount = Math.Min(elementCount, 31);
                                                                                    if (adaplTextFile.Length == 0) {
                                                                                        elementCount = Math.Min(elementCount, 30);
                                                                                        if (defaultAccessRights == Pelnemex.Constants.AccessType.None) {
                                                                                            elementCount = Math.Min(elementCount, 29);
                                                                                            // These two steps compare with Ansi, while both
                                                                                            // character-set fields start as Utf8, so an instance
                                                                                            // left at its initial character sets keeps slots 27
                                                                                            // and 28.
                                                                                            if (helpTextCharacterSet == Pelnemex.Constants.CharacterSet.Ansi) {
                                                                                                elementCount = Math.Min(elementCount, 28);
                                                                                                if (applicationCharacterSet == Pelnemex.Constants.CharacterSet.Ansi) {
                                                                                                    // At 27 only the fixed values are written; this is
                                                                                                    // the shortest record this Writer produces.
                                                                                                    elementCount = Math.Min(elementCount, 27);
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The count goes out as a 16-bit value right after the fixed 32, and every guard below
            // tests this same number.
            binaryWriter.Write((short)elementCount);
            // Inverted to match Reader: true is written as 0, so the default of true writes 0.
            binaryWriter.Write(listScreenOptional ? 0 : 1);
            binaryWriter.Write(useBigButtons ? 1 : 0);
            binaryWriter.Write(combineSearchDisplay ? 1 : 0);
            binaryWriter.Write(sortDatabaseList ? 1 : 0);
            binaryWriter.Write(alwaysShowDetailDisplayPageOne ? 1 : 0);
            binaryWriter.Write(allowEmptyKeySearch ? 1 : 0);
            binaryWriter.Write(useExpertHelp ? 1 : 0);
            binaryWriter.Write(defaultFreeTextTruncation ? 1 : 0);
            binaryWriter.Write(enableHelpKey ? 1 : 0);
            binaryWriter.Write((int)startUpLanguage);
            binaryWriter.Write(maxKeys);
            binaryWriter.Write(maxRecords);
            binaryWriter.Write(mileStone);
            // This value and the next are written inverted, as are enableMenuBar and allowMarking
            // below. allowAllKeysSearch starts false, so a fresh instance writes 1 here.
            binaryWriter.Write(allowAllKeysSearch ? 0 : 1);
            binaryWriter.Write(allowBooleanCombination ? 0 : 1);
            binaryWriter.Write(enableHelpAndReturn ? 1 : 0);
            binaryWriter.Write(enableMenuBar ? 0 : 1);
            binaryWriter.Write(allowPrintToFile ? 1 : 0);
            binaryWriter.Write(allowPrintToScreen ? 1 : 0);
            binaryWriter.Write(allowPrintToPrinter ? 1 : 0);
            binaryWriter.Write(printDestinations);
            binaryWriter.Write(enableQuit ? 1 : 0);
            binaryWriter.Write(startWithAnyKey ? 1 : 0);
            binaryWriter.Write(timeOut);
            binaryWriter.Write(allowMarking ? 0 : 1);
            binaryWriter.Write(maxPrintRecords);
            binaryWriter.Write(allowUserPrinterSelection ? 1 : 0);
            // Each guard here must match the guard for the same slot in Reader. A slot written
            // here but not read there, or the reverse, shifts every later value.
            if (elementCount > 27) {
                binaryWriter.Write((int)applicationCharacterSet);
            }
            if (elementCount > 28) {
                binaryWriter.Write((int)helpTextCharacterSet);
            }
            if (elementCount > 29) {
                binaryWriter.Write((int)defaultAccessRights);
            }
            if (elementCount > 30) {
                // Strings are encoded with the characterSet argument, mirroring Reader.
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, adaplTextFile);
            }
            if (elementCount > 31) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, applicationId);
            }
            if (elementCount > 32) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, applicationHelpFile);
            }
            if (elementCount > 33) {
                binaryWriter.Write((int)authenticationType);
            }
            if (elementCount > 34) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, authenticationSource);
            }
            if (elementCount > 35) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, authenticationUserIdField);
            }
            if (elementCount > 36) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, authenticationPasswordField);
            }
            if (elementCount > 37) {
                binaryWriter.Write(applicationBackground.ToArgb());
            }
            if (elementCount > 38) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, authenticationFormatString);
            }
            // tabsInScreenColor is a short, so the 16-bit overload of Write is chosen, matching
            // Reader's ReadInt16.
            if (elementCount > 40) {
                binaryWriter.Write(tabsInScreenColor);
            }
            if (elementCount > 41) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, obsolete);
            }
            if (elementCount > 42) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, authenticationRoleField);
            }
            if (elementCount > 43) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, authenticationApplicationIdField);
            }
            if (elementCount > 44) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, authenticationEmailField);
            }
            if (elementCount > 45) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, authenticationPhoneNumberField);
            }
            if (elementCount > 46) {
                binaryWriter.Write((int)twoFactorAuthenticationProvider);
            }
            if (elementCount > 47) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, smtpServer);
            }
            if (elementCount > 48) {
                binaryWriter.Write(smptServerPort);
            }
            if (elementCount > 49) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, authenticationServerUrl);
            }
            // Data languages follow the last slot and are not covered by elementCount. Reader
            // reads none of these entries back.
            foreach (DataLanguageInfo language in dataLanguages) {
                language.Writer(binaryWriter, characterSet);
            }
        }
        #endregion
        #region properties
        /// <summary>
        /// Each setter in this region assigns the value and raises ObjectChanged only when the
        /// value actually differs, so setting the current value again causes no notification. This
        /// one is stored inverted in the binary record.
        /// </summary>
        [DataMember]
        public bool ListScreenOptional {
            get => listScreenOptional;
            set {
                if (listScreenOptional != value) {
                    listScreenOptional = value;
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Invokes ObjectChanged with this instance. The null-conditional call does nothing when no
        /// handler is attached. Setters call it after assigning, so handlers see the new value.
        /// </summary>
        private void OnObjectChanged() {
            ObjectChanged?.Invoke(this);
        }
        /// <summary>
        /// Defaults to true, which the record stores as 0.
        /// </summary>
        private bool listScreenOptional = true;
        [DataMember]
        public bool UseBigButtons {
            get => useBigButtons;
            set {
                if (value != useBigButtons) {
                    useBigButtons = value;
                    OnObjectChanged();
                }
            }
        }

        private bool useBigButtons;
        [DataMember]
        public bool CombineSearchDisplay {
            get => combineSearchDisplay;
            set {
                if (combineSearchDisplay != value) {
                    combineSearchDisplay = value;
                    OnObjectChanged();
                }
            }
        }

        private bool combineSearchDisplay;
        [DataMember]
        public bool SortDatabaseList {
            get => sortDatabaseList;
            set {
                if (sortDatabaseList != value) {
                    sortDatabaseList = value;
                    OnObjectChanged();
                }
            }
        }

        private bool sortDatabaseList;
        [DataMember]
        public bool AlwaysShowDetailDisplayPageOne {
            get => alwaysShowDetailDisplayPageOne;
            set {
                if (alwaysShowDetailDisplayPageOne != value) {
                    alwaysShowDetailDisplayPageOne = value;
                    OnObjectChanged();
                }
            }
        }

        private bool alwaysShowDetailDisplayPageOne;
        [DataMember]
        public bool UseExpertHelp {
            get => useExpertHelp;
            set {
                if (useExpertHelp != value) {
                    useExpertHelp = value;
                    OnObjectChanged();
                }
            }
        }

        private bool useExpertHelp;
        [DataMember]
        public bool EnableHelpKey {
            get => enableHelpKey;
            set {
                if (enableHelpKey != value) {
                    enableHelpKey = value;
                    OnObjectChanged();
                }
            }
        }

        private bool enableHelpKey;
        [DataMember]
        public bool EnableHelpAndReturn {
            get => enableHelpAndReturn;
            set {
                if (enableHelpAndReturn != value) {
                    enableHelpAndReturn = value;
                    OnObjectChanged();
                }
            }
        }

        private bool enableHelpAndReturn = true;
        /// <summary>
        /// Stored inverted in the record, like ListScreenOptional; the default of true is written
        /// as 0.
        /// </summary>
        [DataMember]
        public bool EnableMenuBar {
            get => enableMenuBar;
            set {
                if (enableMenuBar != value) {
                    enableMenuBar = value;
                    OnObjectChanged();
                }
            }
        }

        private bool enableMenuBar = true;
        [DataMember]
        public bool EnableQuit {
            get => enableQuit;
            set {
                if (enableQuit != value) {
                    enableQuit = value;
                    OnObjectChanged();
                }
            }
        }

        private bool enableQuit = true;
        [DataMember]
        public bool StartWithAnyKey {
            get => startWithAnyKey;
            set {
                if (startWithAnyKey != value) {
                    startWithAnyKey = value;
                    OnObjectChanged();
                }
            }
        }

        private bool startWithAnyKey;
        [DataMember]
        public int TimeOut {
            get => timeOut;
            set {
                if (timeOut != value) {
                    timeOut = value;
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Initial values of the fixed fields, such as this one, matter only until a Reader call,
        /// because all 27 fixed values are read from every record.
        /// </summary>
        private int timeOut = 5;
        [DataMember]
        public Pelnemex.Constants.LanguageType StartUpLanguage {
            get => startUpLanguage;
            set {
                if (startUpLanguage != value) {
                    startUpLanguage = value;
                    OnObjectChanged();
                }
            }
        }

        private Pelnemex.Constants.LanguageType startUpLanguage;
        /// <summary>
        /// Unlike the setters for later slots, this one does not raise elementCount. A change is
        /// therefore written only if the count is already above 27. The same holds for
        /// HelpTextCharacterSet (slot 28) and DefaultAccessRights (slot 29).
        /// </summary>
        [DataMember]
        public Pelnemex.Constants.CharacterSet ApplicationCharacterSet {
            get => applicationCharacterSet;
            set {
                if (applicationCharacterSet != value) {
                    applicationCharacterSet = value;
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Utf8 by default, while Writer trims this slot only when it holds Ansi.
        /// </summary>
        private Pelnemex.Constants.CharacterSet applicationCharacterSet = Pelnemex.Constants.CharacterSet.Utf8;
        [DataMember]
        public Pelnemex.Constants.CharacterSet HelpTextCharacterSet {
            get => helpTextCharacterSet;
            set {
                if (helpTextCharacterSet != value) {
                    helpTextCharacterSet = value;
                    OnObjectChanged();
                }
            }
        }

        private Pelnemex.Constants.CharacterSet helpTextCharacterSet = Pelnemex.Constants.CharacterSet.Utf8;
        [DataMember]
        public bool AllowEmptyKeySearch {
            get => allowEmptyKeySearch;
            set {
                if (allowEmptyKeySearch != value) {
                    allowEmptyKeySearch = value;
                    OnObjectChanged();
                }
            }
        }

        private bool allowEmptyKeySearch;
        [DataMember]
        public bool DefaultFreeTextTruncation {
            get => defaultFreeTextTruncation;
            set {
                if (defaultFreeTextTruncation != value) {
                    defaultFreeTextTruncation = value;
                    OnObjectChanged();
                }
            }
        }

        private bool defaultFreeTextTruncation;
        [DataMember]
        public int MaxKeys {
            get => maxKeys;
            set {
                if (maxKeys != value) {
                    maxKeys = value;
                    OnObjectChanged();
                }
            }
        }

        private int maxKeys = 5000;
        [DataMember]
        public int MaxRecords {
            get => maxRecords;
            set {
                if (maxRecords != value) {
                    maxRecords = value;
                    OnObjectChanged();
                }
            }
        }

        private int maxRecords = 5000;
        [DataMember]
        public int MileStone {
            get => mileStone;
            set {
                if (mileStone != value) {
                    mileStone = value;
                    OnObjectChanged();
                }
            }
        }

        private int mileStone = 100;
        /// <summary>
        /// Stored inverted in the record; the default of false is written as 1.
        /// </summary>
        [DataMember]
        public bool AllowAllKeysSearch {
            get => allowAllKeysSearch;
            set {
                if (allowAllKeysSearch != value) {
                    allowAllKeysSearch = value;
                    OnObjectChanged();
                }
            }
        }

        private bool allowAllKeysSearch;
        [DataMember]
        public bool AllowBooleanCombination {
            get => allowBooleanCombination;
            set {
                if (allowBooleanCombination != value) {
                    allowBooleanCombination = value;
                    OnObjectChanged();
                }
            }
        }

        private bool allowBooleanCombination;
        [DataMember]
        public bool AllowPrintToFile {
            get => allowPrintToFile;
            set {
                if (allowPrintToFile != value) {
                    allowPrintToFile = value;
                    OnObjectChanged();
                }
            }
        }

        private bool allowPrintToFile = true;
        [DataMember]
        public bool AllowPrintToScreen {
            get => allowPrintToScreen;
            set {
                if (allowPrintToScreen != value) {
                    allowPrintToScreen = value;
                    OnObjectChanged();
                }
            }
        }

        private bool allowPrintToScreen = true;
        [DataMember]
        public bool AllowPrintToPrinter {
            get => allowPrintToPrinter;
            set {
                if (allowPrintToPrinter != value) {
                    allowPrintToPrinter = value;
                    OnObjectChanged();
                }
            }
        }

        private bool allowPrintToPrinter = true;
        [DataMember]
        public bool AllowUserPrinterSelection {
            get => allowUserPrinterSelection;
            set {
                if (allowUserPrinterSelection != value) {
                    allowUserPrinterSelection = value;
                    OnObjectChanged();
                }
            }
        }

        private bool allowUserPrinterSelection = true;
        [DataMember]
        public int MaxPrintRecords {
            get => maxPrintRecords;
            set {
                if (maxPrintRecords != value) {
                    maxPrintRecords = value;
                    OnObjectChanged();
                }
            }
        }

        private int maxPrintRecords;
        [DataMember]
        public int PrintDestinations { get => printDestinations; set { if (printDestinations != value) { printDestinations = value; OnObjectChanged(); } } }

        private int printDestinations = 3;
        /// <summary>
        /// Stored inverted in the record; the default of true is written as 0.
        /// </summary>
        [DataMember]
        public bool AllowMarking { get => allowMarking; set { if (allowMarking != value) { allowMarking = value; OnObjectChanged(); } } }

        private bool allowMarking = true;
        [DataMember]
        public Pelnemex.Constants.AccessType DefaultAccessRights {
            get => defaultAccessRights;
            set {
                if (defaultAccessRights != value) {
                    defaultAccessRights = value;
                    OnObjectChanged();
                }
            }
        }

        private Pelnemex.Constants.AccessType defaultAccessRights = Pelnemex.Constants.AccessType.Full;
        /// <summary>
        /// From here on each setter uses Math.Max to raise elementCount to one past its own slot,
        /// here 31, so the field is written. A setter never lowers the count. Strings are compared
        /// by value, so assigning equal text changes nothing.
        /// </summary>
        [DataMember]
        public string AdaplTextFile {
            get => adaplTextFile;
            set {
                if (adaplTextFile != value) {
                    adaplTextFile = value;
                    elementCount = Math.Max(elementCount, 31);
                    OnObjectChanged();
                }
            }
        }

        private string adaplTextFile = string.Empty;
        /// <summary>
        /// Raises the count to 33, which the constructor already sets, so on a fresh instance the
        /// count does not change.
        /// </summary>
        [DataMember]
        public string ApplicationHelpFile {
            get => applicationHelpFile;
            set {
                if (applicationHelpFile != value) {
                    applicationHelpFile = value;
                    elementCount = Math.Max(elementCount, 33);
                    OnObjectChanged();
                }
            }
        }

        private string applicationHelpFile = string.Empty;
        [DataMember]
        public Pelnemex.Constants.AuthenticationType AuthenticationType {
            get => authenticationType;
            set {
                if (authenticationType != value) {
                    authenticationType = value;
                    elementCount = Math.Max(elementCount, 34);
                    OnObjectChanged();
                }
            }
        }

        private Pelnemex.Constants.AuthenticationType authenticationType;
        [DataMember]
        public string AuthenticationSource {
            get => authenticationSource;
            set {
                if (authenticationSource != value) {
                    authenticationSource = value;
                    elementCount = Math.Max(elementCount, 35);
                    OnObjectChanged();
                }
            }
        }

        private string authenticationSource = string.Empty;
        [DataMember]
        public string AuthenticationUserIdField {
            get => authenticationUserIdField;
            set {
                if (authenticationUserIdField != value) {
                    authenticationUserIdField = value;
                    elementCount = Math.Max(elementCount, 36);
                    OnObjectChanged();
                }
            }
        }

        private string authenticationUserIdField = string.Empty;
        [DataMember]
        public string AuthenticationPasswordField {
            get => authenticationPasswordField;
            set {
                if (authenticationPasswordField != value) {
                    authenticationPasswordField = value;
                    elementCount = Math.Max(elementCount, 37);
                    OnObjectChanged();
                }
            }
        }

        private string authenticationPasswordField = string.Empty;
        /// <summary>
        /// Raises the count to 38 so the color in slot 37 is written. Writer lowers it again if the
        /// color matches black and no later slot is set.
        /// </summary>
        [DataMember]
        public PelnemexColor ApplicationBackground {
            get => applicationBackground;
            set {
                if (applicationBackground != value) {
                    applicationBackground = value;
                    elementCount = Math.Max(elementCount, 38);
                    OnObjectChanged();
                }
            }
        }

        private PelnemexColor applicationBackground = PelnemexColor.Black;
        /// <summary>
        /// Raises the count to 39, which covers the format string in slot 38. Slot 39 is unused, so
        /// TabsInScreenColor jumps to 41.
        /// </summary>
        [DataMember]
        public string AuthenticationFormatString {
            get => authenticationFormatString;
            set {
                if (authenticationFormatString != value) {
                    authenticationFormatString = value;
                    elementCount = Math.Max(elementCount, 39);
                    OnObjectChanged();
                }
            }
        }
        /// <summary>
        /// The setter replaces the list without raising ObjectChanged or touching elementCount,
        /// unlike the other setters. The list is written after all slots.
        /// </summary>
        [DataMember]
        public List<DataLanguageInfo> DataLanguages { get => dataLanguages; set => dataLanguages = value; }

        /// <summary>
        /// Starts empty, so Writer appends nothing until a language is added.
        /// </summary>
        private List<DataLanguageInfo> dataLanguages = new List<DataLanguageInfo>();

        private string authenticationFormatString = string.Empty;
        /// <summary>
        /// Raises the count to 41 for slot 40. Writer trims that slot only when the value is
        /// negative, so setting it back to 0 keeps it in the record.
        /// </summary>
        [DataMember]
        public short TabsInScreenColor {
            get => tabsInScreenColor;
            set {
                if (tabsInScreenColor != value) {
                    tabsInScreenColor = value;
                    elementCount = Math.Max(elementCount, 41);
                    OnObjectChanged();
                }
            }
        }

        private short tabsInScreenColor;
        [DataMember]
        public string Obsolete {
            get => obsolete;
            set {
                if (obsolete != value) {
                    obsolete = value;
                    elementCount = Math.Max(elementCount, 42);
                    OnObjectChanged();
                }
            }
        }

        private string obsolete = string.Empty;
        [DataMember]
        public string AuthenticationRoleField {
            get => authenticationRoleField;
            set {
                if (authenticationRoleField != value) {
                    authenticationRoleField = value;
                    elementCount = Math.Max(elementCount, 43);
                    OnObjectChanged();
                }
            }
        }

        private string authenticationRoleField = string.Empty;
        [DataMember]
        public string AuthenticationApplicationIdField {
            get => authenticationApplicationIdField;
            set {
                if (value != authenticationApplicationIdField) {
                    authenticationApplicationIdField = value;
                    elementCount = Math.Max(elementCount, 44);
                    OnObjectChanged();
                }
            }
        }

        private string authenticationApplicationIdField = string.Empty;
        [DataMember]
        public string AuthenticationEmailField {
            get => authenticationEmailField;
            set {
                if (value != authenticationEmailField) {
                    authenticationEmailField = value;
                    elementCount = Math.Max(elementCount, 45);
                    OnObjectChanged();
                }
            }
        }

        private string authenticationEmailField = string.Empty;
        [DataMember]
        public string AuthenticationPhoneNumberField {
            get => authenticationPhoneNumberField;
            set {
                if (authenticationPhoneNumberField != value) {
                    authenticationPhoneNumberField = value;
                    elementCount = Math.Max(elementCount, 46);
                    OnObjectChanged();
                }
            }
        }

        private string authenticationPhoneNumberField = string.Empty;
        [DataMember]
        public Pelnemex.Constants.TwoFactorMethod TwoFactorAuthenticationProvider {
            get => twoFactorAuthenticationProvider;
            set {
                if (twoFactorAuthenticationProvider != value) {
                    twoFactorAuthenticationProvider = value;
                    elementCount = Math.Max(elementCount, 47);
                    OnObjectChanged();
                }
            }
        }

        private Pelnemex.Constants.TwoFactorMethod twoFactorAuthenticationProvider;
        /// <summary>
        /// No initializer, so this starts as null. Writer tests it with IsNullOrWhiteSpace, which
        /// treats null and blank text alike.
        /// </summary>
        [DataMember]
        public string SmtpServer {
            get => smtpServer;
            set {
                if (value != smtpServer) {
                    smtpServer = value;
                    elementCount = Math.Max(elementCount, 48);
                    OnObjectChanged();
                }
            }
        }

        private string smtpServer;
        /// <summary>
        /// Raises the count to 49 for slot 48. A port of 0 is the value Writer treats as unset.
        /// </summary>
        [DataMember]
        public int SmptServerPort {
            get => smptServerPort;
            set {
                if (value != smptServerPort) {
                    smptServerPort = value;
                    elementCount = Math.Max(elementCount, 49);
                    OnObjectChanged();
                }
            }
        }

        private int smptServerPort;
        /// <summary>
        /// Raises the count to 50, the highest count any setter here produces, covering slot 49.
        /// </summary>
        [DataMember]
        public string AuthenticationServerUrl {
            get => authenticationServerUrl;
            set {
                if (value != authenticationServerUrl) {
                    authenticationServerUrl = value;
                    elementCount = Math.Max(elementCount, 50);
                    OnObjectChanged();
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds a language only when no entry already has the same LocaleID, so repeated calls with
        /// one ID leave a single entry and raise ObjectChanged once. The search is a linear scan of
        /// the list.
        /// </summary>
        public void AddDataLanguage( int localeID) {
            foreach(DataLanguageInfo language in dataLanguages) {
                if (language.LocaleID == localeID) {
                    return;
                }
            }
            dataLanguages.Add( new DataLanguageInfo( localeID));
            OnObjectChanged();
        }

        /// <summary>
        /// Removes the first entry with the given LocaleID and returns at once. Returning right
        /// after Remove matters, because continuing a foreach over a List after changing it throws
        /// InvalidOperationException. When nothing matches, the list and listeners are left
        /// untouched.
        /// </summary>
        public void RemoveDataLanguage(int localeID) {
            foreach (DataLanguageInfo language in dataLanguages) {
                if (language.LocaleID == localeID) {
                    dataLanguages.Remove(language);
                    OnObjectChanged();
                    return;
                }
            }
        }

        /// <summary>
        /// No initializer, so this starts as null. Writer's IsNullOrWhiteSpace check treats that
        /// like an empty URL.
        /// </summary>
        private string authenticationServerUrl;

        private string applicationId = string.Empty;
        /// <summary>
        /// Raises the count to 32 so slot 31 is written.
        /// </summary>
        [DataMember]
        public string ApplicationId {
            get => applicationId;
            set {
                if (value != applicationId) {
                    applicationId = value;
                    elementCount = Math.Max(elementCount, 32);
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Value fields, including elementCount, are copied
        /// as they stand, but the copy shares the same dataLanguages list. Adding or removing a
        /// language through one instance therefore shows in the other.
        /// </summary>
        public object Clone() {
            return (ParameterInfo)MemberwiseClone();
        }
        /// <summary>
        /// Performs no checks, so any combination of values passes.
        /// </summary>
        public override void Validate() {
        }
    }
}
