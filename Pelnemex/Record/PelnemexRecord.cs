/*
 * Keeps the fields of one record as a dictionary from tag to a 1-based list of occurrences, each
 * plain or multilingual, and moves them between storage XML, output XML and the database. Values
 * are loaded by FromXml or the copy constructor and read through GetField and the indexers, which
 * resolve linked and merged fields lazily through DatabaseEngine. They are set through
 * SetFieldInternal, which looks up the linked record, writes its priref into the linkref tag and
 * pads the other group members. Write and Delete wrap the engine's storage calls with locking,
 * storage adapl runs, numbering, sorting and defaults, and update reverse, internal and feedback
 * links in related records by comparing against the stored copy. ProcessingOptions steers most of
 * these paths and some methods widen it temporarily; the record also serves as its own enumerator
 * over field attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Pelnemex.AddOn;
using Pelnemex.Constants;
using Pelnemex.Dialog;
using Pelnemex.Eval;
using Pelnemex.Eval.Interfaces;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;

namespace Pelnemex.Record
{
  /// <summary>
  /// This class descibes the layout of an Pelnemex record.
  /// An Pelnemex record is an container for fields. A field can occur more than one in a record.
  /// The key of this dictionairy is the tag of the field, the value is a list of field occurrences.
  /// </summary>
  public partial class PelnemexRecord : IPelnemexRecord, IEnumerable<IPelnemexFieldAttribute>, IEnumerator<IPelnemexFieldAttribute>
  {
    /// <summary>
    /// A List of all fields with a tag that matches the tag part of the key.
    /// </summary>
    private readonly Dictionary<string, List<IPelnemexField>> tags = new Dictionary<string, List<IPelnemexField>>();

    /// <summary>
    /// Cursor of the built-in enumerator: the position of the current tag in tags, where -1 means
    /// before the first MoveNext. GetEnumerator returns the record itself, so every enumeration of
    /// one record shares this index and the two below.
    /// </summary>
    private int tagIndex = -1;

    /// <summary>
    /// 0-based position in the current tag's occurrence list; Current reports it as Occ + 1.
    /// </summary>
    private int occurrenceIndex = -1;

    /// <summary>
    /// 0-based position among the language entries of a multilingual occurrence; it stays 0 for
    /// plain occurrences.
    /// </summary>
    private int languageIndex = -1;

    /// <summary>
    /// Engine used for every storage action: resolving links, reading linked records, locks,
    /// counters, writing and deleting. When it is null, TryToResolve returns null instead of
    /// resolving, Delete(tag, occ) removes only the named occurrence, and Write and Delete(bool) do
    /// nothing and return false.
    /// </summary>
    public IDatabaseEngine DatabaseEngine;

    /// <summary>
    /// Default language.
    /// </summary>
    private readonly string defaultLanguage;

    /// <summary>
    /// Static, so one setting applies to every record: it is the culture passed to string.Compare
    /// in Match and in RepsortCompare for text sorting.
    /// </summary>
    private static CultureInfo textCultureInfo = CultureInfo.CurrentCulture;

    /// <summary>
    /// Static flag that InheritData sets while it runs. Init skips inheritance for any record built
    /// from XML while it is true, so records read during inheritance do not start inheritance of
    /// their own.
    /// </summary>
    private static bool inheritingData = false;

    /// <summary>
    /// Record constructor.
    /// </summary>
    /// <param name="databaseEngine">Database engine instance</param>
    /// <param name="databaseInfo">Database meta info instance</param>
    /// <param name="xml">Adlibxml</param>
    /// <param name="processingOptions">Options how to process the xml</param>
    public PelnemexRecord(IDatabaseEngine databaseEngine, IPelnemexDatabaseInfo databaseInfo = null, string xml = null, RecordProcessingOptions processingOptions = RecordProcessingOptions.None, string defaultLanguage = null, FieldIgnoredDelegate callback = null)
    {
      // Engine, options and default language are stored before Init, because FromXml reads them
      // through SetFieldInternal and ProccessField while the XML is loaded.
      DatabaseEngine = databaseEngine;
      ProcessingOptions = processingOptions;
      this.defaultLanguage = defaultLanguage;
      Init(databaseInfo, xml, callback);
    }

    /// <summary>
    /// Record constructor.
    /// </summary>
    /// <param name="databaseInfo">Database meta info instance</param>
    /// <param name="xml">Adlibxml</param>
    public PelnemexRecord(IPelnemexDatabaseInfo databaseInfo = null, string xml = null, FieldIgnoredDelegate callback = null)
    {
      // Leaves DatabaseEngine null and ProcessingOptions at None; Write, Delete(bool) and lazy
      // link resolution in GetField need an engine.
      Init(databaseInfo, xml, callback);
    }

    /// <summary>
    /// Record constructor.
    /// </summary>
    /// <param name="xml"></param>
    public PelnemexRecord(string xml, FieldIgnoredDelegate callback = null)
    {
      // Only the XML is read; DatabaseInfo stays null, so GetField returns no priref for "%0"
      // unless that tag is stored.
      Init(xml, callback);
    }

    /// <summary>
    /// Rebuilds a record from another record's field attributes rather than sharing its field
    /// objects. DatabaseInfo must be assigned before the loop, because each SetFieldInternal call
    /// validates the tag against it.
    /// </summary>
    public PelnemexRecord(IDatabaseEngine databaseEngine, IPelnemexRecord record, RecordProcessingOptions processingOptions = RecordProcessingOptions.None, string defaultLanguage = null)
    {
      DatabaseEngine = databaseEngine;
      ProcessingOptions = processingOptions;
      this.defaultLanguage = defaultLanguage;
      Priref = record.Priref;
      Modification = record.Modification;
      Creation = record.Creation;
      DatabaseInfo = record.DatabaseInfo;
      Selected = record.Selected;
      LinkResolveTime = record.LinkResolveTime;
      // Passed as the resolveLink argument, so copying values never triggers a linked-record
      // lookup or writes a linkref tag; values and linkrefs are taken over as the source holds
      // them.
      var normalize = false;

      // Enumerating the source yields one attribute per plain occurrence and one per language for
      // multilingual occurrences.
      foreach (var field in record)
      {
        IPelnemexField pelnemexField;
        if (!string.IsNullOrEmpty(field.Language))
        {
          // A language entry is invariant when the source marks it so, or when its culture's
          // two-letter name equals the invariant culture's; a culture name that is not found also
          // counts as invariant.
          var isInvariant = field.Invariant;
          if (!isInvariant)
          {
            try
            {
              isInvariant = CultureInfo.GetCultureInfo(field.Language).TwoLetterISOLanguageName ==
                            CultureInfo.InvariantCulture.TwoLetterISOLanguageName;
            }
            catch (CultureNotFoundException)
            {
              isInvariant = true;
            }
          }

          pelnemexField = SetFieldInternal(field.Tag, field.Occ, field.Language, field.Data, isInvariant, normalize);
        }
        else
        {
          // A plain value of a multilingual field is stored under the default language as
          // invariant data when ExitLanguages is set and a default language exists; otherwise it
          // is stored as plain data.
          var fieldInformation = Validate.Tag(field.Tag, DatabaseInfo, Priref, ProcessingOptions);
          if (fieldInformation != null && fieldInformation.IsMultiLingual &&
                           !string.IsNullOrWhiteSpace(defaultLanguage) &&
                           ProcessingOptions.HasFlag(RecordProcessingOptions.ExitLanguages))
          {
            pelnemexField = SetFieldInternal(field.Tag, field.Occ, defaultLanguage, field.Data, true, normalize);
          }
          else
          {
            pelnemexField = SetFieldInternal(field.Tag, field.Occ, field.Data, normalize);
          }
        }

        // The inheritance flag and the creation and modification stamps are copied onto the
        // occurrence that SetFieldInternal returned, after the value has been set.
        pelnemexField.IsInherited = field.Inherited;
        pelnemexField.Creation = field.Creation;
        pelnemexField.CreationUser = field.CreationUser;
        pelnemexField.Modification = field.Modification;
        pelnemexField.ModificationUser = field.ModificationUser;
      }
    }

    /// <summary>
    /// Reads the xml provided into the record.
    /// </summary>
    /// <param name="databaseInfo">Io element info.</param>
    /// <param name="xml">Database xml to read data from.</param>
    internal void Init(IPelnemexDatabaseInfo databaseInfo, string xml, FieldIgnoredDelegate callback = null)
    {
      // DatabaseInfo is set first because FromXml validates every tag against it.
      DatabaseInfo = databaseInfo;
      Init(xml, callback);
    }

    /// <summary>
    /// Reads the xml provided into the record.
    /// </summary>
    /// <param name="xml">Database xml to read data from.</param>
    private void Init(string xml, FieldIgnoredDelegate callback = null)
    {
      // A null xml means a new record: only the timestamps are set and no inheritance runs.
      if (xml != null)
      {
        // Dirty reports whether FromXml left linked fields out (see ProccessFields), not whether a
        // caller changed anything.
        Dirty = FromXml(xml, callback);
        // Inheritance is skipped for raw linked-record reads and while another record's
        // InheritData is running, which keeps link resolution fast and keeps inheritance from
        // re-entering itself.
        if (!ProcessingOptions.HasFlag(RecordProcessingOptions.ReadLinkedRecordRaw) &&
            !inheritingData)
        {
          InheritData();
        }
      }
      else
      {
        Modification = Creation = System.DateTime.Now;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the record contains changes.
    /// </summary>
    public bool Dirty { get; private set; }

    /// <summary>
    /// Record number; 0 for a record without one, as FromXml sets when the priref attribute is
    /// missing and as Clear and AdaplWrite set for a new record.
    /// </summary>
    public int Priref { get; set; }

    public DateTime Creation { get; set; }

    public DateTime Modification { get; set; }
    public bool Deleted { get; set; }
    public bool Selected { get; set; }
    /// <summary>
    /// Milliseconds spent in ResolveLink, summed over every resolve; the copy constructor takes
    /// over the source's total.
    /// </summary>
    public double LinkResolveTime { get; set; }

    /// <summary>
    /// Returns the live dictionary, so changes made through it bypass validation, link lookup and
    /// group initialization.
    /// </summary>
    public Dictionary<string, List<IPelnemexField>> Tags
    {
      get { return tags; }
    }

    public IPelnemexDatabaseInfo DatabaseInfo { get; set; }

    public string DefaultLanguage { get; private set; }

    public static CultureInfo TextCultureInfo
    {
      get { return textCultureInfo; }
      set { textCultureInfo = value; }
    }

    /// <summary>
    /// Counts the occurrences of a field.
    /// </summary>
    /// <param name="tag">Field to count.</param>
    public int RepCount(string tag)
    {
      // Counts every stored occurrence, empty ones included. When "%0" is not stored it still
      // reports one occurrence, matching GetField, which returns the priref for that tag.
      List<IPelnemexField> listOfFields;
      if (tags.TryGetValue(tag, out listOfFields))
      {
        return listOfFields.Count;
      }
      return tag == "%0" ? 1 : 0;
    }

    /// <summary>
    /// Counts the occurrences of a field but ignores empty occurrences.
    /// </summary>
    /// <param name="tag">Field tag</param>
    /// <returns></returns>
    public int RepCountIgnoreGroups(string tag)
    {
      // The priref pseudo-tag always counts as a single occurrence.
      var priref = tag == "%0";
      if (priref)
      {
        return 1;
      }

      List<IPelnemexField> listOfFields;
      if (tags.TryGetValue(tag, out listOfFields))
      {
        // Counts only occurrences with non-empty data, wherever they sit in the list. Example:
        // data "a", "", "b" starts at 3 and drops one, giving 2.
        var retval = listOfFields.Count;
        for (var i = retval - 1; i >= 0; i--)
        {
          if (string.IsNullOrEmpty(listOfFields[i].Data))
          {
            retval--;
          }
        }

        return retval;
      }
      return 0;
    }

    /// <summary>
    /// Returns the 1-based position of the last multilingual occurrence that has an entry for the
    /// language, so occurrences before it without that language are still included. Example:
    /// occurrences 1 and 3 hold "en" and occurrence 2 does not, giving 3. Plain occurrences never
    /// match.
    /// </summary>
    public int RepCount(string tag, string language)
    {
      int repCount = 0;
      int repCounter = 0;

      List<IPelnemexField> listOfFields;
      if (tags.TryGetValue(tag, out listOfFields))
      {
        foreach (var currentField in listOfFields)
        {
          repCounter++;
          if (currentField.IsMultiLingual)
          {
            if (currentField.MultiLingualData.ContainsKey(language))
            {
              repCount = repCounter;
            }
          }
        }
        return repCount;
      }
      return tag == "%0" ? 1 : 0;
    }

    /// <summary>
    /// Searches from occurrence 1 with option 0, an exact ordinal comparison.
    /// </summary>
    public int RepFind(string tag, object searchValue)
    {
      return RepFind(tag, 1, searchValue, 0);
    }

    /// <summary>
    /// Finds a value in occurrences of a field in the record.
    /// </summary>
    /// <param name="tag">Field to compare.</param>
    /// <param name="startOcc">Start occurrence to search from.</param>
    /// <param name="searchValue">Value to search for.</param>
    /// <param name="options">Options the convert the data.</param>
    public int RepFind(string tag, int startOcc, object searchValue, int options)
    {
      if (DatabaseInfo != null)
      {
        DatabaseInfo.FindFieldFromDictionary(tag);
      }

      List<IPelnemexField> listOfFields;
      if (tags.TryGetValue(tag, out listOfFields))
      {
        // counter is the 1-based occurrence number; occurrences before startOcc are passed over.
        // Each candidate is read through the indexer, so an unresolved linked occurrence may be
        // resolved during the search. Example: data "a", "b", "a" with startOcc 2 and value "a"
        // returns 3.
        var counter = 0;
        foreach (var field in listOfFields)
        {
          counter++;
          if (counter >= startOcc && Match(this[tag, counter], searchValue.ToString(), options))
          {
            return counter;
          }
        }
      }
      // 0 means no match or no occurrences; occurrence numbers start at 1.
      return 0;
    }

    /// <summary>
    /// Method compares the tested data with the search value.
    /// </summary>
    /// <param name="data">The data that must be tested.</param>
    /// <param name="searchValue">The search value.</param>
    /// <param name="options">The kind of comparison to perform.</param>
    /// <returns>Returns true if the tested data match the search value, otherwise false.</returns>
    private static bool Match(string data, string searchValue, int options)
    {
      // options picks the comparison: 0 ordinal, 1 numeric with the Cultures.Numbers format, 2
      // date and time parsed in the current culture, 256 ordinal ignoring case, 1024 ignoring
      // non-spacing marks, and 1280 (256 + 1024) both. Any other value throws. The numeric and
      // date options throw a FormatException when either side does not parse.
      switch (options)
      {
        case 0:
          return string.Compare(data, searchValue, TextCultureInfo, CompareOptions.Ordinal) == 0;
        case 1:
          return double.Parse(data, Cultures.Numbers) == double.Parse(searchValue, Cultures.Numbers);
        case 2:
          return DateTime.Parse(data) == DateTime.Parse(searchValue);
        case 256:
          return string.Compare(data, searchValue, TextCultureInfo, CompareOptions.OrdinalIgnoreCase) == 0;
        case 1024:
          return string.Compare(data, searchValue, TextCultureInfo, CompareOptions.IgnoreNonSpace) == 0;
        case 1280:
          return string.Compare(data, searchValue, TextCultureInfo, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0;
        default:
          throw new InvalidStringCompareOptionsException(options);
      }
    }

    /// <summary>
    /// Inserts a data in a the record at the desired position.
    /// </summary>
    /// <param name="tag">Field to insert in.</param>
    /// <param name="occ">Position to insert in.</param>
    /// <param name="data">Value to insert.</param>
    public void RepIns(string tag, int occ, string data)
    {
      Validate.Occurrence(tag, occ, DatabaseInfo, Priref, null);
      List<IPelnemexField> occurrences;
      // An existing list gets a blank occurrence inserted at occ, which pushes the old occurrence
      // occ and the later ones up by one. Example: with three occurrences and occ 2, a blank goes
      // to position 2 and the old 2 and 3 move to 3 and 4. When occ is past the end nothing is
      // inserted, and the indexer below pads the list instead.
      if (tags.TryGetValue(tag, out occurrences))
      {
        if (occ <= occurrences.Count)
        {
          occurrences.Insert(occ - 1, new PelnemexField());
        }
      }

      // The options are widened only for this write, so a value that finds no linked record or
      // several linked records does not throw; the original options are put back afterwards.
      var originalOptions = ProcessingOptions;
      ProcessingOptions |= RecordProcessingOptions.IgnoreTagNotFoundErrors | RecordProcessingOptions.UseFirstMatchingRecord;
      this[tag, occ] = data;
      ProcessingOptions = originalOptions;
    }

    /// <summary>
    /// Inserts a data in a the record at the desired position and regards fields in
    /// group
    /// </summary>
    /// <param name="tag">Field to insert in.</param>
    /// <param name="occ">Position to insert in.</param>
    /// <param name="data">Value to insert.</param>
    /// <returns>Occurrence</returns>
    public int RepInsGrouped(string tag, int occ, string data)
    {
      Validate.Occurrence(tag, occ, DatabaseInfo, Priref, null);
      // Grouped inserting needs DatabaseInfo to find the group; a field without a group name falls
      // back to a single RepIns.
      if (DatabaseInfo == null)
      {
        throw new DatabaseInfoIsNullException();
      }
      var fieldInformation = DatabaseInfo.FindFieldFromDictionary(tag);
      if (fieldInformation == null || string.IsNullOrWhiteSpace(fieldInformation.GroupName))
      {
        RepIns(tag, occ, data);
      }
      else
      {
        var originalOptions = ProcessingOptions;
        // NoGroupInitialization stops each RepIns from padding the other group members, since
        // every member is inserted explicitly below. The finally block restores the options even
        // when an insert throws.
        ProcessingOptions |= RecordProcessingOptions.NoGroupInitialization;
        try
        {
          var fields = DatabaseInfo.FieldInfoCollection.GetByGroup(fieldInformation.GroupName);
          foreach (var field in fields)
          {
            // Every group member gets an occurrence inserted at occ, holding the given data for
            // the requested tag and null for the others. The only member left out is the linkref
            // tag of a linked requested field when the data is non-blank, because writing that
            // data resolves the link and sets the linkref itself.
            if ((!fieldInformation.IsLinked || string.IsNullOrEmpty(fieldInformation.LinkRefTag)) ||
                field.Tag != fieldInformation.LinkRefTag || string.IsNullOrWhiteSpace(data))
            {
              RepIns(field.Tag, occ, field.Tag == tag ? data : null);
              // A linked member whose linkref tag lies outside the group also gets an empty
              // linkref occurrence inserted, keeping the linkref occurrences aligned with the
              // group.
              if (field.IsLinked && !string.IsNullOrEmpty(field.LinkRefTag) &&
                  fields.FirstOrDefault(f => f.Tag == field.LinkRefTag) == null)
              {
                RepIns(field.LinkRefTag, occ, string.Empty);
              }
            }
          }
        }
        finally
        {
          ProcessingOptions = originalOptions;
        }
      }
      // Returns occ unchanged, since the insert happens at the requested position.
      return occ;
    }

    /// <summary>
    /// Wrapper around the method that really sorts the data in the record.
    /// </summary>
    /// <param name="tag">Tag around which to sort.</param>
    /// <param name="mode">Mode to sort.</param>
    public void RepSort(string tag, int mode)
    {
      // mode packs the options: bits 0 to 2 give the sort type (0 text, 1 number, 2 date), the
      // value 8 means descending, and 256, 512 and 1024 are text flags. Example: mode 265 = 256 +
      // 8 + 1 gives a descending numeric sort with OrdinalIgnoreCase, which only text sorts use.
      var sortType = mode & 7;
      var sortDirection = ((mode & 8) != 0) ? -1 : +1;

      CompareOptions compareOptions = TextFlags(mode);

      // Determine if the tag has groups, if so we need to run a multi 
      // level algorithm to sort the values
      if (DatabaseInfo != null)
      {
        // A grouped tag is sorted by its own values, but whole groups move together, so each
        // occurrence of the other members stays with its key.
        var fieldInformation = DatabaseInfo.FindFieldFromDictionary(tag);
        if (fieldInformation == null || string.IsNullOrWhiteSpace(fieldInformation.GroupName))
        {
          SingleSort(tag, sortDirection, sortType, compareOptions);
        }
        else
        {
          GroupSort(fieldInformation, sortDirection, sortType, compareOptions);
        }
      }
      else
      {
        // Without DatabaseInfo no group is known, so only the tag itself is reordered.
        SingleSort(tag, sortDirection, sortType, compareOptions);
      }
    }

    /// <summary>
    /// Sorts a simple tag
    /// </summary>
    /// <param name="tag">Tag to sort</param>
    /// <param name="sortType">Sort type</param>
    /// <param name="sortDirection">Sort direction</param>
    /// <param name="compareOptions">Compare options</param>
    private void SingleSort(string tag, int sortDirection, int sortType, CompareOptions compareOptions)
    {
      // Bubble sort over 1-based occurrences: each pass swaps neighbours whose comparison is
      // positive, and passes repeat until one makes no swap. Equal values never swap, so their
      // order is kept. Example, numeric ascending 3, 1, 2: pass one gives 1, 3, 2 and then 1, 2,
      // 3; pass two swaps nothing and ends the loop.
      int numOccurences = RepCount(tag);
      if (numOccurences > 1)
      {
        bool swapped = true;
        while (swapped)
        {
          int j = 1;
          swapped = false;
          while (j <= (numOccurences - 1))
          {
            if (RepsortCompare(tag, j, j + 1, sortType, compareOptions, sortDirection) > 0)
            {
              SwapOccurrence(tag, j, j + 1);
              swapped = true;
            }
            j++;
          }
        }
      }
    }

    /// <summary>
    /// The same bubble sort as SingleSort; it compares only the key tag but swaps the occurrence of
    /// every field in the group through SwapOccurrenceGroup.
    /// </summary>
    private void GroupSort(IFieldInfo fieldInfo, int sortDirection, int sortType, CompareOptions compareOptions)
    {
      int numOccurences = RepCount(fieldInfo.Tag);
      if (numOccurences > 1)
      {
        bool swapped = true;
        while (swapped)
        {
          int j = 1;
          swapped = false;
          while (j <= (numOccurences - 1))
          {
            if (RepsortCompare(fieldInfo.Tag, j, j + 1, sortType, compareOptions, sortDirection) > 0)
            {
              SwapOccurrenceGroup(fieldInfo, j, j + 1);
              swapped = true;
            }
            j++;
          }
        }
      }
    }

    /// <summary>
    /// Method transforms the FD string sort options in a <see cref="CompareOptions"/> flag.
    /// </summary>
    /// <param name="mode">FD options, integer value.</param>
    /// <returns></returns>
    private CompareOptions TextFlags(int mode)
    {
      CompareOptions options = CompareOptions.None;

      // 256: ignore case, 512: remove diacritics, 1024: ignore signs of punctuation
      if ((mode & 256) != 0 ||
          (mode & 512) != 0 ||
          (mode & 1024) != 0)
      {
        // Mapping: 256 or 512 without 1024 gives OrdinalIgnoreCase; 256 or 512 with 1024 gives
        // IgnoreCase | IgnoreNonSpace; 1024 alone gives IgnoreNonSpace; none of the three gives
        // Ordinal. Example: 512 + 1024 gives IgnoreCase | IgnoreNonSpace.
        if ((mode & 256) != 0 ||
          (mode & 512) != 0)
        {
          if ((mode & 1024) == 0)
          {
            options = CompareOptions.OrdinalIgnoreCase;
          }
          else
          {
            options = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace;
          }
        }
        else
        {
          options = CompareOptions.IgnoreNonSpace;
        }
      }
      else
      {
        options = CompareOptions.Ordinal;
      }

      return options;
    }

    /// <summary>
    /// Compares 2 occurrences of a field with the given modes.
    /// </summary>
    /// <param name="tag">Field to compare.</param>
    /// <param name="occ1">Occurrence to compare with occ2.</param>
    /// <param name="occ2">Occurrence to compare with occ1.</param>
    /// <param name="type">Type of compare to perform (normal, number, time).</param>
    /// <param name="compareOptions"></param>
    /// <param name="direction">Direction in which to compare.</param>
    /// <returns>Returns -1 if occ1 is smaller than occ2, zero if they are the same and +1 if occ1 is greater than occ2.</returns>
    private int RepsortCompare(string tag, int occ1, int occ2, int type, CompareOptions compareOptions, int direction)
    {
      // Both values are read through the indexer, so unresolved linked occurrences may resolve
      // while sorting.
      int result = 0;
      var data1 = this[tag, occ1];
      var data2 = this[tag, occ2];

      switch (type)
      {
        case 0: // text
          result = string.Compare(data1, data2, TextCultureInfo, compareOptions);
          break;
        case 1: // number
          {
            // A blank value counts as 0, so an empty occurrence sorts like zero; any other text
            // that is not a number makes double.Parse throw.
            var numdata1 = string.IsNullOrWhiteSpace(data1) ? 0 : double.Parse(data1, Cultures.Numbers);
            var numdata2 = string.IsNullOrWhiteSpace(data2) ? 0 : double.Parse(data2, Cultures.Numbers);
            if (numdata1 > numdata2)
            {
              result = +1;
            }
            else if (numdata1 < numdata2)
            {
              result = -1;
            }
            break;
          }
        case 2: // date and time
          // Dates get no blank handling; the text goes straight to DateTime.Parse in the current
          // culture.
          var dateTime1 = DateTime.Parse(data1);
          var dateTime2 = DateTime.Parse(data2);
          if (dateTime1 > dateTime2)
          {
            result = +1;
          }
          else if (dateTime1 < dateTime2)
          {
            result = -1;
          }
          break;
      }

      // Multiplying by direction (-1 for descending) flips the sign. Types 3 to 7 leave result at
      // 0, so those sorts never swap anything.
      return result * direction;
    }

    /// <summary>
    /// Swaps a group in the record.
    /// </summary>
    /// <param name="fieldInfo"></param>
    /// <param name="occ1"></param>
    /// <param name="occ2"></param>
    private void SwapOccurrenceGroup(IFieldInfo fieldInfo, int occ1, int occ2)
    {
      // Swaps the same two positions in every member tag of the group, so the members stay
      // aligned.
      foreach (var field in DatabaseInfo.GroupList(fieldInfo.GroupName))
      {
        SwapOccurrence(field.Tag, occ1, occ2);
      }
    }

    /// <summary>
    /// Swaps 2 occurrences of a field in a record.
    /// </summary>
    /// <param name="tag">Field to swap.</param>
    /// <param name="occ1">Position to swap.</param>
    /// <param name="occ2">Position to swap with.</param>
    private void SwapOccurrence(string tag, int occ1, int occ2)
    {
      // occ1 and occ2 are 1-based. A tag with no occurrences is left alone, while a tag with fewer
      // occurrences than occ2 makes the list indexer throw ArgumentOutOfRangeException.
      List<IPelnemexField> occurrences;
      if (tags.TryGetValue(tag, out occurrences))
      {
        var tmp = occurrences[occ1 - 1];
        occurrences[occ1 - 1] = occurrences[occ2 - 1];
        occurrences[occ2 - 1] = tmp;
      }
    }

    /// <summary>
    /// Deletes all occurrences of a tag.
    /// </summary>
    /// <param name="tag">Tag to delete.</param>
    public void Delete(string tag)
    {
      // Removes all occurrences without touching linked, merged or grouped tags; a missing tag is
      // ignored.
      if (tags.ContainsKey(tag))
      {
        tags.Remove(tag);
      }
    }

    /// <summary>
    /// Deletes all occurrences of the given tags.
    /// </summary>
    /// <param name="tags">Tags to delete.</param>
    public void DeleteTags(IEnumerable<string> tags)
    {
      // Each tag goes through Delete(string), so tags that are absent are skipped.
      foreach (var tag in tags)
      {
        Delete(tag);
      }
    }

    /// <summary>
    /// Deletes this record from the database.
    /// </summary>
    public void Delete()
    {
      // Runs the storage adapl around the delete when one is configured.
      Delete(true);
    }

    /// <summary>
    /// Deletes this record from the database and breaks all links to it.
    /// </summary>
    /// <param name="executeAdapl">Run the storage adapl before and after deleting.</param>
    /// <returns>True if the record was deleted.</returns>
    public bool Delete(bool executeAdapl)
    {
      // Returns false when the engine or DatabaseInfo is missing or when the before-delete adapl
      // does not select the record; in both cases nothing is deleted.
      var result = false;
      if (DatabaseEngine != null && DatabaseInfo != null)
      {
        // The adapl flag is cleared when the database has no storage adapl, so the later steps
        // that take it (BreakInternalLinks and the after-delete adapl) see false.
        executeAdapl = executeAdapl && !string.IsNullOrWhiteSpace(DatabaseInfo.BeforeStorageAdapl);
        result = true;
        if (executeAdapl)
        {
          result = RunAdapl(DatabaseInfo.BeforeStorageAdapl, ReasonCodes.BeforeDelete);
        }

        if (result)
        {
          // Link cleanup works from the record as stored rather than this in-memory copy, so the
          // links broken are the ones present in storage.
          var oldRecord = DatabaseEngine.ReadRecord(DatabaseInfo, Priref, defaultLanguage, RecordProcessingOptions.None);
          try
          {
            // All link cleanup, the delete and the after-delete adapl run inside one external
            // transaction; any exception is rolled back through RollBackExternal and rethrown.
            DatabaseEngine.BeginExternalTransaction();
            // Order: reverse links first, then internal links, then feedback references, and the
            // record itself last.
            BreakReverseLinks(oldRecord);
            BreakInternalLinks(oldRecord, executeAdapl);
            BreakFeedBackLinks();
            DatabaseEngine.DeleteRecord(DatabaseInfo, Priref);
            if (executeAdapl)
            {
              RunAdapl(DatabaseInfo.BeforeStorageAdapl, ReasonCodes.AfterDelete);
            }

            WriteJournal();
            DatabaseEngine.CommitExternal();
          }
          catch
          {
            DatabaseEngine.RollBackExternal();
            throw;
          }
        }
      }

      return result;
    }

    private void WriteJournal()
    {
    }

    /// <summary>
    /// Removes the references to this record from records in feedback databases.
    /// </summary>
    private void BreakFeedBackLinks()
    {
      // For every feedback database, each linked field that points back to this database's file
      // has this priref removed from its linkref tag in every record holding it. Paths are
      // compared fully qualified and case-insensitively. Only indexed linkref tags of fields that
      // are not internal links qualify; the lambda reports whether a value was removed.
      foreach (var feedBackDatabase in DatabaseInfo.FeedBackLinkList)
      {
        var feedBackDatabaseInfo = feedBackDatabase.DatabaseInfo;
        foreach (var field in feedBackDatabaseInfo.FieldInfoCollection.Values)
        {
          if (field.IsLinked)
          {
            var linkedPath = Path.GetFullPath(field.LinkedDatabaseInfo.FileName);
            var path = Path.GetFullPath(DatabaseInfo.FileName);
            if (string.Compare(linkedPath, path, true) == 0 &&
                !string.IsNullOrWhiteSpace(field.LinkRefTag) &&
                !feedBackDatabaseInfo.InternalLinkList.ContainsField(field) &&
                feedBackDatabaseInfo.FindIndexByIndexTag(field.LinkRefTag) != null)
            {
              DatabaseEngine.ProcessRecords(feedBackDatabaseInfo, field.LinkRefTag, null, Priref,
                linkedRecord => linkedRecord.DeleteValue(field.LinkRefTag, Priref) > 0, defaultLanguage);
            }
          }
        }
      }
    }

    private void BreakInternalLinks(IPelnemexRecord oldRecord, bool executeAdapl)
    {
      // Each link type names the tag pair to clean in both directions; a hierarchical link, for
      // example, removes this priref from the broader-term field of its narrower terms and from
      // the narrower-term field of its broader terms. Related and equivalent links use the same
      // tag on both sides; other types, pseudonym links included, are skipped.
      foreach (var link in DatabaseInfo.InternalLinkList)
      {
        switch (link.LinkType)
        {
          case InternalLinkType.HierarchicalLink:
            BreakInternalLink(link.NarrowerTermTag, link.TermTag, link.BroaderTermTag, oldRecord, executeAdapl);
            BreakInternalLink(link.BroaderTermTag, link.TermTag, link.NarrowerTermTag, oldRecord, executeAdapl);
            break;
          case InternalLinkType.Related:
            BreakInternalLink(link.RelatedTermTag, link.TermTag, link.RelatedTermTag, oldRecord, executeAdapl);
            break;
          case InternalLinkType.Equivalent:
            BreakInternalLink(link.EquivalentTermTag, link.TermTag, link.EquivalentTermTag, oldRecord, executeAdapl);
            break;
          case InternalLinkType.EquivalenceActiveLink:
            BreakInternalLink(link.UsedForTag, link.TermTag, link.UseTermTag, oldRecord, executeAdapl);
            BreakInternalLink(link.UseTermTag, link.TermTag, link.UsedForTag, oldRecord, executeAdapl);
            break;
          case InternalLinkType.SemanticLink:
            BreakInternalLink(link.SemanticFactorForTag, link.TermTag, link.SemanticFactorTag, oldRecord, executeAdapl);
            BreakInternalLink(link.SemanticFactorTag, link.TermTag, link.SemanticFactorForTag, oldRecord, executeAdapl);
            break;
          default:
            break;
        }
      }
    }

    private void BreakInternalLink(string linkTag1, string termtag, string linkTag2, IPelnemexRecord oldRecord, bool executeAdapl)
    {
      // IsInternalLinkRefLink swaps both tags for their linkref tags when the first is a linked
      // field, so the values read are prirefs of the related records.
      var isInternalLink = IsInternalLinkRefLink(ref linkTag1, ref linkTag2);
      List<IPelnemexField> fieldList;
      if (oldRecord.Tags.TryGetValue(linkTag1, out fieldList))
      {
        foreach (var field in fieldList)
        {
          if (!string.IsNullOrWhiteSpace(field.Data))
          {
            // For each non-blank value, this priref is removed from linkTag2 in the record that
            // value names. Tags that are not linkref fields are accepted only when the link's term
            // tag is the priref pseudo-tag "%0"; otherwise the method throws.
            if (isInternalLink || termtag == "%0")
            {
              DatabaseEngine.DeleteValueFromRecord(DatabaseInfo, field.Data, linkTag2, Priref, executeAdapl);
            }
            else
            {
              throw new NotImplementedException("Internal links for non-linkref links is not supported");
            }
          }
        }
      }
    }

    private void BreakReverseLinks(IPelnemexRecord oldRecord)
    {
      // For every stored tag whose field has a reverse tag, each non-blank linkref value names a
      // record in the linked database, and this priref is removed from that record's reverse tag
      // with its adapl run.
      foreach (var tag in oldRecord.Tags)
      {
        var fieldInfo = DatabaseInfo.FindFieldFromDictionary(tag.Key);
        List<IPelnemexField> linkRefFields;
        if (fieldInfo != null && !string.IsNullOrWhiteSpace(fieldInfo.LinkReverseTag) &&
            oldRecord.Tags.TryGetValue(fieldInfo.LinkRefTag, out linkRefFields))
        {
          foreach (var field in linkRefFields)
          {
            if (!string.IsNullOrWhiteSpace(field.Data))
            {
              DatabaseEngine.DeleteValueFromRecord(fieldInfo.LinkedDatabaseInfo, field.Data, fieldInfo.LinkReverseTag, Priref, true);
            }
          }
        }
      }
    }

    /// <summary>
    /// Searches a record and deletes the first occurrence that matches.
    /// </summary>
    /// <param name="tag">Tag to search in</param>
    /// <param name="value">Value to delete from record</param>
    /// <returns>The occurrence deleted, or 0.</returns>
    public int DeleteValue(string tag, object value)
    {
      // Only the first exact ordinal match is deleted, and through Delete(tag, occ), so linked,
      // merged and grouped occurrences at the same position go with it when an engine is present.
      var occ = RepFind(tag, value);
      if (occ > 0)
      {
        Delete(tag, occ);
      }

      return occ;
    }

    /// <summary>
    /// This method only adds value to the record if the value is unique, otherwise it is ignored
    /// </summary>
    /// <param name="tag">The tag to write the data to</param>
    /// <param name="data">The data to write</param>
    /// <returns>Occurrence written consecutively or 0 if not written</returns>
    public int AddUniqueValue(string tag, object data)
    {
      // Example: with values "a" and "b", adding "c" finds nothing, writes occurrence 3 and
      // returns 3; adding "a" finds occurrence 1 and returns 0 without writing. The comparison is
      // exact and ordinal.
      var occ = RepFind(tag, data);
      if (occ == 0)
      {
        occ = RepCount(tag) + 1;
        this[tag, occ] = data.ToString();
      }
      else
      {
        occ = 0;
      }

      return occ;
    }

    /// <summary>
    /// This method appends value to the record
    /// </summary>
    /// <param name="tag">The tag to write the data to</param>
    /// <param name="data">The data to write</param>
    public void AppendValue(string tag, object data)
    {
      // Writes just past the last occurrence through the indexer, so link lookup and group padding
      // apply as for any set; empty occurrences still count toward the position.
      var occ = RepCount(tag) + 1;
      this[tag, occ] = data.ToString();
    }

    /// <summary>
    /// Deletes an occurrence from a record.
    /// </summary>
    /// <param name="tag">Field to delete.</param>
    /// <param name="occ">Occurrence to delete.</param>
    public void Delete(string tag, int occ)
    {
      // If a database engine is available we have a database in which we can find out
      // which other fields were valid with the field to be deleted. This is the case after
      // the database engine has constructed this record, so each time this record is used
      // autonomously (read from XML without a database intresting at all), the method 'Delete'
      // will not be able to delete depending fields. Hence you must first read this record
      // from the database if you want to let it do the cascade delete to other dependent fields.
      if (DatabaseEngine != null & DatabaseInfo != null)
      {
        // Collects every tag whose occurrence occ belongs with the requested one: the tag itself,
        // its linked field or linkref partner, that link's merge destinations and write-back
        // sources, and all members of its group.
        var tagsToDelete = new DeleteTags();
        var fieldInfo = Validate.Tag(tag, DatabaseInfo, Priref, RecordProcessingOptions.None);
        tagsToDelete.Add(tag);
        IFieldInfo linkFieldInfo = null;

        // For a linkref tag the owning linked field is found through GetByLinkRef; for a linked
        // field its own linkref tag is added. Either way linkFieldInfo ends up as the linked field
        // whose merge and write-back lists follow.
        if (fieldInfo.IsLinkRef)
        {
          linkFieldInfo = DatabaseInfo.FieldInfoCollection.GetByLinkRef(fieldInfo.Tag);
          tagsToDelete.Add(linkFieldInfo.Tag);
        }

        if (fieldInfo.IsLinked)
        {
          linkFieldInfo = fieldInfo;
          tagsToDelete.Add(fieldInfo.LinkRefTag);
        }

        if (linkFieldInfo != null)
        {
          foreach (var mergeField in linkFieldInfo.MergeTagList)
          {
            tagsToDelete.Add(mergeField.Destination);
          }
          foreach (var mergeField in linkFieldInfo.WriteBackTagList)
          {
            tagsToDelete.Add(mergeField.Source);
          }
        }

        var groupName = fieldInfo.GroupName;
        if (!string.IsNullOrWhiteSpace(groupName))
        {
          var fields = DatabaseInfo.FieldInfoCollection.GetByGroup(groupName);
          foreach (var field in fields)
          {
            tagsToDelete.Add(field.Tag);
          }
        }

        // Only tags holding at least occ occurrences are touched, after a write-access check where
        // field information exists. DeleteInternal then shifts their later occurrences down by
        // one, so group members stay aligned.
        foreach (var tagToDelete in tagsToDelete)
        {
          List<IPelnemexField> occurrences;
          if (tags.TryGetValue(tagToDelete, out occurrences) && occurrences.Count >= occ)
          {
            var fi = Validate.Tag(tagToDelete, DatabaseInfo, Priref, RecordProcessingOptions.None);
            if (fi != null)
            {
              Validate.Access(fi, AccessType.Write);
            }
            DeleteInternal(tagToDelete, occ);
          }
        }
      }
      else
      {
        // Here the delete is done autonomously, implying no database knowlegde available
        DeleteInternal(tag, occ);
      }
    }

    /// <summary>
    /// Deletes an occurrence from a record.
    /// </summary>
    /// <param name="tag">Field to delete.</param>
    /// <param name="occ">Occurrence to delete.</param>
    private void DeleteInternal(string tag, int occ)
    {
      Validate.Occurrence(tag, occ, DatabaseInfo, Priref, null);
      List<IPelnemexField> occurrences;
      if (tags.TryGetValue(tag, out occurrences))
      {
        // Throws when occ is past the end or the tag is absent. Removing the last occurrence also
        // removes the tag key, so this path leaves no empty list behind.
        if (occ > occurrences.Count)
        {
          throw new InvalidOccurrenceException(Priref, tag, occ, DatabaseInfo);
        }
        occurrences.RemoveAt(occ - 1);
        if (occurrences.Count == 0)
        {
          tags.Remove(tag);
        }
        return;
      }

      throw new TagNotFoundException(tag);
    }

    /// <summary>
    /// Calculates the sum of a field in a record.
    /// </summary>
    /// <param name="tag">Field used.</param>
    /// <returns>The sum.</returns>
    public double RepSum(string tag)
    {
      // Occurrences that do not parse as numbers (NumberStyles.Any with Cultures.Numbers) are
      // skipped, and a missing tag gives 0. Example: "2", "x", "3.5" sums to 5.5 when that culture
      // uses a dot as decimal separator.
      var result = 0.0;
      var numberStyle = NumberStyles.Any;
      List<IPelnemexField> occurences;
      if (tags.TryGetValue(tag, out occurences))
      {
        foreach (var field in occurences)
        {
          double dblout;
          if (double.TryParse(field.Data, numberStyle, Cultures.Numbers, out dblout))
          {
            result += dblout;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Calculates the smallest number in a record for a field.
    /// </summary>
    /// <param name="tag">Field to compare.</param>
    /// <returns>The smallest number.</returns>
    public double RepMin(string tag)
    {
      // NaN marks that nothing has parsed yet; the first number replaces it, and each smaller one
      // after that. The result stays NaN when no occurrence parses, while a missing tag throws
      // instead. Example: "7", "x", "3" gives 3.
      var result = double.NaN;
      var numberStyle = NumberStyles.Any;
      List<IPelnemexField> occurences;
      if (tags.TryGetValue(tag, out occurences))
      {
        foreach (var field in occurences)
        {
          double dblout;
          if (double.TryParse(field.Data, numberStyle, Cultures.Numbers, out dblout))
          {
            if (double.IsNaN(result) || dblout < result)
            {
              result = dblout;
            }
          }
        }
      }
      else
      {
        throw new TagNotFoundException(tag, DatabaseInfo, Priref);
      }
      return result;
    }

    /// <summary>
    /// Calculates the biggest number in a record for a field.
    /// </summary>
    /// <param name="tag">Field to compare.</param>
    /// <returns>The biggest number.</returns>
    public double RepMax(string tag)
    {
      // Mirror of RepMin that keeps the largest parsed value: NaN when nothing parses,
      // TagNotFoundException when the tag is missing.
      var result = double.NaN;
      var numberStyle = NumberStyles.Any;
      List<IPelnemexField> occurences;
      if (tags.TryGetValue(tag, out occurences))
      {
        foreach (var field in occurences)
        {
          double dblout;
          if (double.TryParse(field.Data, numberStyle, Cultures.Numbers, out dblout))
          {
            if (double.IsNaN(result) || dblout > result)
            {
              result = dblout;
            }
          }
        }
      }
      else
      {
        throw new TagNotFoundException(tag, DatabaseInfo, Priref);
      }
      return result;
    }

    /// <summary>
    /// Either deletes a whole tag or only 1 occurrence of a tag.
    /// </summary>
    /// <param name="tag">Tag to delete.</param>
    /// <param name="occ">Occurrence to delete.</param>
    public void Null(string tag, int occ)
    {
      // occ 0 clears the whole tag and any other value deletes one occurrence. In both cases a
      // linked field's linkref tag is cleared alongside.
      var fieldInfo = Validate.Tag(tag, DatabaseInfo, Priref, RecordProcessingOptions.None);
      if (occ == 0)
      {

        Delete(tag);
        if (fieldInfo.IsLinked && !string.IsNullOrWhiteSpace(fieldInfo.LinkRefTag))
        {
          Delete(fieldInfo.LinkRefTag);
        }
      }
      else
      {
        Delete(tag, occ);
        if (fieldInfo.IsLinked && !string.IsNullOrWhiteSpace(fieldInfo.LinkRefTag))
        {
          Delete(fieldInfo.LinkRefTag, occ);
        }
      }
    }

    /// <summary>
    /// Clears all occurrences from a record.
    /// </summary>
    public void Clear()
    {
      // Priref goes to 0 with fresh timestamps and no fields; DatabaseInfo, engine and options are
      // kept.
      Priref = 0;
      Creation = Modification = System.DateTime.Now;
      tags.Clear();
    }

    /// <summary>
    /// Creates a copy of this record with cloned fields.
    /// </summary>
    /// <returns>The copy.</returns>
    public IPelnemexRecord Copy()
    {
      // Passing null xml makes Init stamp the current time, which the initializer then overwrites
      // with this record's values. The copy starts with no processing options and no default
      // language.
      var copy = new PelnemexRecord(DatabaseEngine, DatabaseInfo, null, RecordProcessingOptions.None, null)
      {
        Priref = Priref,
        Creation = Creation,
        Modification = Modification
      };

      // Fields are cloned into new lists written straight into the copy's dictionary, bypassing
      // validation and link lookup.
      foreach (var pair in tags)
      {
        var fields = new List<IPelnemexField>();
        foreach (var field in pair.Value)
        {
          fields.Add(field.Clone());
        }
        copy.tags.Add(pair.Key, fields);
      }

      return copy;
    }

    /// <summary>
    /// Copies all occurrences of a field to a field in another record.
    /// </summary>
    /// <param name="sourceTag"></param>
    /// <param name="destination"></param>
    /// <param name="destinationTag"></param>
    public void CopyField(string sourceTag, IPelnemexRecord destination, string destinationTag)
    {
      // Copying a tag onto itself would let the Null call below clear the source first, hence the
      // exception.
      if (this == destination && sourceTag == destinationTag)
      {
        throw new CopyFieldException(sourceTag);
      }

      // Clearing first (linkref included) leaves the destination with exactly the source's
      // occurrences. Each value goes through the destination's indexers, so link lookup and group
      // initialization run there, and occurrence numbers are kept.
      destination.Null(destinationTag, 0);
      var occurrences = RepCount(sourceTag);
      var occuranceCounter = 0;
      for (var occ = 1; occ <= occurrences; occ++)
      {
        occuranceCounter++;
        var field = tags[sourceTag][occ - 1];
        if (field.IsMultiLingual)
        {
          foreach (var language in field.MultiLingualData.Keys)
          {
            destination[destinationTag, occuranceCounter, language] = this[sourceTag, occ, language];
          }
        }
        else
        {
          destination[destinationTag, occuranceCounter] = this[sourceTag, occ];
        }
      }
    }

    /// <summary>
    /// Shortcut to reading a field from a record.
    /// </summary>
    public string this[string tag]
    {
      // this[tag] reads and writes occurrence 1.
      get { return GetField(tag); }
      set { SetField(tag, value, false); }
    }

    /// <summary>
    /// Shortcut to reading a field from a record.
    /// </summary>
    public string this[string tag, int occ]
    {
      get { return GetField(tag, occ); }
      set { SetField(tag, occ, value, false); }
    }

    /// <summary>
    /// Shortcut to reading a field with language from a record.
    /// </summary>
    public string this[string tag, int occ, string lang]
    {
      get { return GetField(tag, occ, lang); }
      set { SetField(tag, occ, lang, value, false); }
    }

    /// <summary>
    /// Shortcut to reading a multilingual field with language.
    /// </summary>
    public string this[string tag, string lang]
    {
      // Language shortcut for occurrence 1.
      get { return GetField(tag, 1, lang); }
      set { SetField(tag, 1, lang, value, false); }
    }

    /// <summary>
    /// Gets a field from an Pelnemex record.
    /// </summary>
    /// <param name="tag">Field to read</param>
    /// <returns>Value of the first occurrence of this field (null if not found).</returns>
    public string GetField(string tag)
    {
      return GetField(tag, 1);
    }

    private void MergeFields(IFieldInfo fieldInfo, int occ, IPelnemexRecord linkedRecord = null)
    {
      // Does nothing with DoNotResolveLinks. Otherwise each merge destination other than the
      // linked field itself gets its value from the linked record, or, with no linked record, an
      // empty resolved value so later reads do not try to resolve it again.
      if (!ProcessingOptions.HasFlag(RecordProcessingOptions.DoNotResolveLinks))
      {
        foreach (var mergeField in fieldInfo.MergeTagList)
        {
          if (mergeField.Destination != fieldInfo.Tag)
          {
            if (linkedRecord == null)
            {
              var pelnemexField = Initialize(mergeField.Destination, occ);
              pelnemexField.Data = string.Empty;
              pelnemexField.Resolved = true;
            }
            else
            {
              MergeField(linkedRecord, mergeField.Source, mergeField.Destination, occ, fieldInfo.MultiOccurrenceLink);
            }
          }
        }

        // The context field is filled only when a linked record was found.
        if (linkedRecord != null)
        {
          InsertContextField(fieldInfo, null, occ);
        }
      }
    }

    private void MergeField(IPelnemexRecord linkedRecord, string source, string destination, int occ, bool multiOccurrenceMerge = false)
    {
      var fieldInfo = linkedRecord.DatabaseInfo.FindFieldByTagOrName(source);
      var first = linkedRecord[source, 1];
      List<IPelnemexField> sourceFieldList;
      if (linkedRecord.Tags.TryGetValue(source, out sourceFieldList))
      {
        // If TRUE we look to the N occurrence of the linked record and put it in the M occurrence of this record
        // where N=M and the amount of occurrences of the field in the linked record equals the amount of occurrences in this record (indicated by RepCount)
        // The field in the linked record must also be defined repeatable
        var destinationOcc = multiOccurrenceMerge ? Math.Max(1, RepCount(destination)) : occ;
        // Without multi-occurrence merging the destination is occurrence occ and the source is
        // occurrence 1, and the loop stops after one value. Example: occ 3 takes the linked
        // record's first source value into destination occurrence 3. With multi-occurrence merging
        // and a repeated source, copying starts at source occurrence occ and destination
        // occurrence max(1, current count), advancing both per value.
        var sourceOcc = fieldInfo.Repeated & multiOccurrenceMerge ? occ : 1;

        foreach (var pelnemexField in sourceFieldList)
        {
          var destinationField = Initialize(destination, destinationOcc);
          // Multilingual source values copy every language entry as a clone; plain values go
          // through SetFieldInternal, so link lookup and group initialization run for the
          // destination.
          if (pelnemexField.IsMultiLingual)
          {
            foreach (var currentField in pelnemexField.MultiLingualData)
            {
              if (destinationField.MultiLingualData == null)
              {
                destinationField.MultiLingualData = new Dictionary<string, IPelnemexField>();
              }
              destinationField.MultiLingualData[currentField.Key] = currentField.Value.Clone();
            }
          }
          else
          {
            SetFieldInternal(destination, destinationOcc, linkedRecord.GetField(source, sourceOcc++), true);
          }
          destinationField.Resolved = true;
          if (multiOccurrenceMerge)
          {
            destinationOcc++;
          }
          else
          {
            break;
          }
        }
      }
      else
      {
        // With no source values the destination occurrence is created empty and marked resolved,
        // so GetField returns the empty value instead of resolving again.
        var destinationOcc = multiOccurrenceMerge ? Math.Max(1, RepCount(destination)) : occ;
        var destinationField = Initialize(destination, destinationOcc);
        destinationField.Resolved = true;
      }
    }

    private void ResolveLink(IFieldInfo fieldInfo, int occ)
    {
      // With DoNotResolveLinks the occurrence becomes empty and resolved, so later reads stop
      // here.
      if (ProcessingOptions.HasFlag(RecordProcessingOptions.DoNotResolveLinks))
      {
        var pelnemexField = SetFieldInternal(fieldInfo.Tag, occ, string.Empty, true);
        pelnemexField.Resolved = true;
      }
      else
      {
        // Three link shapes follow: linked through a linkref tag that holds the linked record's
        // priref, linked without one so the stored value is looked up in the link index, and
        // merged fields, which resolve through their parent link.
        if (fieldInfo.IsLinked)
        {
          if (!string.IsNullOrWhiteSpace(fieldInfo.LinkRefTag))
          {
            // A blank linkref or one that parses to 0 means no link and goes to the else branch
            // below.
            var linkref = GetField(fieldInfo.LinkRefTag, occ);
            if (!string.IsNullOrWhiteSpace(linkref) && int.Parse(linkref) != 0)
            {
              // The linked record is read raw (without inheriting data), which makes
              // resolving links considerably faster.
              var currentTime = DateTime.Now;
              // Only ExitLanguages carries over; ReadLinkedRecordRaw makes the linked record skip
              // inheritance in its Init, and no other option of this record reaches it.
              RecordProcessingOptions processingOptions = (ProcessingOptions.HasFlag(RecordProcessingOptions.ExitLanguages) ? RecordProcessingOptions.ExitLanguages : RecordProcessingOptions.None) | RecordProcessingOptions.ReadLinkedRecordRaw;
              var linkedRecord = DatabaseEngine.ReadRecord(fieldInfo.LinkedDatabaseInfo, linkref, defaultLanguage, processingOptions);
              // A missing linked record throws UnresolvedLinkException unless
              // IgnoreTagNotFoundErrors is set, in which case the occurrence is stored empty and
              // marked resolved.
              if (linkedRecord == null)
              {
                if (!ProcessingOptions.HasFlag(RecordProcessingOptions.IgnoreTagNotFoundErrors))
                {
                  throw new UnresolvedLinkException(DatabaseInfo.BaseName, Priref, fieldInfo.LinkRefTag, occ, linkref);
                }
                var pelnemexField = SetFieldInternal(fieldInfo.Tag, occ, string.Empty, false);
                Tags[fieldInfo.Tag][occ - 1].Resolved = true;
              }
              else
              {

                // The displayed value comes from LinkIndexTag, unless a merge mapping targets the
                // linked field itself, in which case that mapping's source tag is used.
                var indexTag = fieldInfo.LinkIndexTag;

                foreach (var mergeField in fieldInfo.MergeTagList)
                {
                  if (mergeField.Destination == fieldInfo.Tag)
                  {
                    indexTag = mergeField.Source;
                    break;
                  }
                }

                var idxfi = fieldInfo.LinkedDatabaseInfo.FindFieldFromDictionary(indexTag);
                if (idxfi == null)
                {
                  throw new Exception(
                    $"FieldInfo not found for tag '{indexTag}' in database '{fieldInfo.LinkedDatabaseInfo.BaseName}' in ResolveLink for tag '{fieldInfo.Tag}'");
                }

                // A multilingual index value is copied with all its languages through CopyField; a
                // plain one is taken from the first occurrence of the index tag in the linked
                // record.
                if (idxfi.IsMultiLingual)
                {
                  var af = linkedRecord.GetPelnemexField(indexTag, 1);
                  CopyField(fieldInfo.Tag, occ, af);
                }
                else
                {
                  string data = linkedRecord.GetField(indexTag, 1);
                  SetFieldInternal(fieldInfo.Tag, occ, data, false);
                  Tags[fieldInfo.Tag][occ - 1].Resolved = true;
                }

                // Merge fields and the context field are filled from the same linked record read
                // above.
                MergeFields(fieldInfo, occ, linkedRecord);
              }

              // Sets the link time as a private field in the record.
              LinkResolveTime += (DateTime.Now - currentTime).TotalMilliseconds;

            }
            else
            {
              // No link: the linked field and its merge destinations get empty values.
              SetFieldInternal(fieldInfo.Tag, occ, string.Empty, true);
              MergeFields(fieldInfo, occ);
              // Marked resolved when the linkref is empty or exactly "0", so reading it again does
              // not repeat this step.
              if (string.IsNullOrEmpty(linkref) || linkref == "0")
              {
                Tags[fieldInfo.Tag][occ - 1].Resolved = true;
              }
            }
          }
          else
          {
            // Linked without a linkref tag: the stored value of occurrence occ is the search key
            // in the link index, and merge fields are filled from the record found, or emptied
            // when the value is blank or nothing matches.
            if (Tags.ContainsKey(fieldInfo.Tag))
            {
              var currentTime = DateTime.Now;
              List<IPelnemexField> field = Tags[fieldInfo.Tag];
              // An occurrence past the end is left untouched; only the elapsed time is added.
              if (occ <= field.Count)
              {
                IPelnemexField pelnemexField = field[occ - 1];
                string qualifier = pelnemexField.Data;
                IPelnemexRecord linkedRecord = string.IsNullOrWhiteSpace(qualifier)
                    ? null
                    : DatabaseEngine.FindRecord(fieldInfo.LinkedDatabaseInfo, fieldInfo.LinkIndexTag, (string)null, qualifier, defaultLanguage);
                MergeFields(fieldInfo, occ, linkedRecord);
                pelnemexField.Resolved = true;
              }

              // Sets the link time as a private field in the record.
              LinkResolveTime += (DateTime.Now - currentTime).TotalMilliseconds;
            }
            else
            {
              // With no stored value at all, the field gets an empty occurrence and empty merge
              // fields.
              var pelnemexField = SetFieldInternal(fieldInfo.Tag, occ, string.Empty, true);
              MergeFields(fieldInfo, occ);
            }
          }
        }
        else
        {
          // A merged field has no link of its own, so its parent linked field is resolved at the
          // same occurrence, which fills this field as one of its merge destinations.
          if (fieldInfo.IsMergedField)
          {
            var linkField = fieldInfo.LinkFieldInfo;
            ResolveLink(linkField, occ);
          }
          else
          {
            // Any other field has nothing to resolve and becomes an empty resolved occurrence.
            var pelnemexField = SetFieldInternal(fieldInfo.Tag, occ, string.Empty, true);
            pelnemexField.Resolved = true;
          }
        }
      }
    }

    /// <summary>
    /// Add cycle information to a record.
    /// </summary>
    /// <param name="fieldInfo"></param>
    /// <param name="occ"></param>
    /// <param name="domain"></param>
    public void AddDomain(IFieldInfo fieldInfo, int occ, string domain)
    {
      // Appends the domain to the domain tag of the linked index and writes this record at once,
      // running the storage adapl unless NoWriteJournalEntry is set.
      var linkRecordIndex = fieldInfo.LinkedDatabaseInfo.FindIndexByIndexTag(fieldInfo.LinkIndexTag);
      var domainField = linkRecordIndex.DomainNameTag;
      AppendValue(domainField, domain);

      Write(!ProcessingOptions.HasFlag(RecordProcessingOptions.NoWriteJournalEntry));
    }

    /// <summary>
    /// Backing field for ProcessingOptions; RepIns and RepInsGrouped widen it for one call and
    /// restore it, and ForceRecord copies it to the records it creates.
    /// </summary>
    private RecordProcessingOptions processingOptions;

    /// <summary>
    /// Gets or Sets the processing options; processing options represent an integer.
    /// Each bit stands for a special way how to read or write records.
    /// </summary>
    /// <seealso cref="RecordProcessingOptions"/>
    public RecordProcessingOptions ProcessingOptions
    {
      get { return processingOptions; }
      set { processingOptions = value; }
    }

    /// <summary>
    /// Gets a field from an Pelnemex record.
    /// </summary>
    /// <param name="tag">Field to read</param>
    /// <param name="occ">Occurrence of the field to read</param>
    /// <returns>The value of the field (null if not found).</returns>
    public string GetField(string tag, int occ)
    {
      // Validation runs with RecordProcessingOptions.None rather than the record's own options.
      var fieldInfo = Validate.Tag(tag, DatabaseInfo, Priref, RecordProcessingOptions.None);
      Validate.Occurrence(tag, occ, DatabaseInfo, Priref, fieldInfo);
      // An absent tag is either the priref pseudo-tag "%0", which returns Priref when DatabaseInfo
      // is set, or a candidate for lazy link resolution.
      if (!tags.ContainsKey(tag))
      {
        if (DatabaseInfo != null && tag == "%0")
        {
          return Priref.ToString();
        }

        return TryToResolve(fieldInfo, occ);
      }
      var listOfFields = tags[tag];
      if (occ <= listOfFields.Count)
      {
        var field = listOfFields[occ - 1];
        // A resolved occurrence returns its data; for a multilingual one, the first language entry
        // in the dictionary's order, or empty text when it has none.
        if (field.Resolved)
        {
          if (!field.IsMultiLingual)
          {
            return field.Data;
          }
          if (field.MultiLingualData.Count() > 0)
          {
            return field.MultiLingualData.ElementAt(0).Value.Data;
          }

          return string.Empty;
        }

        // An unresolved occurrence with non-blank data returns that data as stored; a blank one is
        // resolved, as is an occurrence number past the end.
        return string.IsNullOrWhiteSpace(field.Data) ? TryToResolve(fieldInfo, occ) : field.Data;
      }
      return TryToResolve(fieldInfo, occ);
    }

    public IPelnemexField GetPelnemexField(string tag, int occ)
    {
      // Returns the stored occurrence object itself when resolved; every other case goes to
      // TryToResolvePelnemexField.
      var fieldInfo = Validate.Tag(tag, DatabaseInfo, Priref, RecordProcessingOptions.None);
      Validate.Occurrence(tag, occ, DatabaseInfo, Priref, fieldInfo);
      if (tags.ContainsKey(tag))
      {
        List<IPelnemexField> fieldList = tags[tag];
        if (occ <= fieldList.Count)
        {
          IPelnemexField af = fieldList[occ - 1];
          return af.Resolved ? af : TryToResolvePelnemexField(fieldInfo, occ);

        }

        return TryToResolvePelnemexField(fieldInfo, occ);

      }
      return TryToResolvePelnemexField(fieldInfo, occ);

    }

    /// <summary>
    /// Gets the tags of which the data differs between two records.
    /// </summary>
    /// <param name="record1">First record to compare.</param>
    /// <param name="record2">Second record to compare.</param>
    /// <returns>The tags that differ.</returns>
    public static IEnumerable<string> GetChangedTags(IPelnemexRecord record1, IPelnemexRecord record2)
    {
      // Comparing in both directions catches tags and occurrences that exist in only one record;
      // the set holds each changed tag once.
      var tags = new HashSet<string>();
      CompareFields(record1, record2, tags);
      CompareFields(record2, record1, tags);
      return tags;
    }

    private static void CompareFields(IPelnemexRecord record1, IPelnemexRecord record2, HashSet<string> tags)
    {
      // Walks every occurrence of record1 and checks it against record2; for a multilingual
      // occurrence each language is checked, and for a plain one the language stays null.
      foreach (var field in record1.Tags)
      {
        var tag = field.Key;
        var occ = 0;

        foreach (var pelnemexField in field.Value)
        {
          occ++;
          string language = null;
          string data = null;
          if (!pelnemexField.IsMultiLingual)
          {
            data = pelnemexField.Data;
          }
          else
          {
            foreach (var currentField in pelnemexField.MultiLingualData)
            {
              language = currentField.Key;
              data = currentField.Value.Data;
              CompareData(record2, tag, occ, language, data, tags);
            }
          }

          CompareData(record2, tag, occ, language, data, tags);
        }
      }
    }

    private static void CompareData(IPelnemexRecord record, string tag, int occ, string language, string data,
        HashSet<string> tags)
    {
      // A tag already in the set is not checked again. Example: record2 has two occurrences of a
      // tag and record1 has three with data in the third; occurrence 3 is past record2's end with
      // non-null data, so the tag is reported. A null value against a missing occurrence counts as
      // unchanged.
      if (!tags.Contains(tag))
      {
        List<IPelnemexField> occurrences;
        if (record.Tags.TryGetValue(tag, out occurrences))
        {
          if (occ <= occurrences.Count)
          {
            IPelnemexField multiField;
            IPelnemexField field = occurrences[occ - 1];
            if (field.IsMultiLingual)
            {
              // A missing language key, with null taken as the empty key, or different text for
              // that language counts as a change.
              if (!field.MultiLingualData.TryGetValue(language ?? string.Empty, out multiField))
              {
                tags.Add(tag);
                return;
              }

              if (multiField.Data != data)
              {
                tags.Add(tag);
                return;
              }
            }
            else if (field.Data != data)
            {
              tags.Add(tag);
              return;
            }
          }
          else if (data != null)
          {
            tags.Add(tag);
            return;
          }
        }
        else if (data != null)
        {
          tags.Add(tag);
        }
      }
    }

    private IPelnemexField TryToResolvePelnemexField(IFieldInfo fieldInfo, int occ)
    {
      return null;
    }

    private string TryToResolve(IFieldInfo fieldInfo, int occ)
    {
      // Determine if the field to resolve is a link field
      if (fieldInfo != null && DatabaseEngine != null)
      {
        if (!fieldInfo.IsLinkRef || fieldInfo.IsMergedField)
        {
          ResolveLink(fieldInfo, occ);
          return GetField(fieldInfo.Tag, occ);
        }
      }
      return null;
    }

    /// <summary>
    /// This method updates the record with data from a record already present
    /// in the database. The method will not persist changes to the database, 
    /// that is done in a separate call.
    /// When no record is found and RecordProcessingOptions.UpdateFailWhenNoRecordIsFound
    /// is set the method returns returns with 'false' <para/>
    /// When no record is found and RecordProcessingOptions.UpdateFailWhenNoRecordIsFound
    /// is NOT set the method returns with 'true' and returns the data configured in the field
    /// </summary>
    /// <param name="updateTag">The tag/fieldname to use for looking up the row in the database</param>
    /// <returns>false or true for success</returns>
    public bool Update(string updateTag, bool executeAdapl = true)
    {
      var fieldInfo = DatabaseInfo.FindFieldFromDictionary(updateTag);

      // The lookup field must be indexed and not multilingual, since its single value is searched
      // through FindRecord.
      if (fieldInfo.PreferredIndex == null)
      {
        throw new Exception(string.Format("Cannot update: field '{0}' is not indexed in database '{1}'", updateTag, DatabaseInfo.BaseName));
      }

      if (fieldInfo.IsMultiLingual)
      {
        throw new Exception(string.Format("Cannot update: field '{0}' is multilingual in database '{1}'", updateTag, DatabaseInfo.BaseName));
      }

      // An existing record lends its priref, and every tag missing here is taken over from it as
      // the same list object, so this record is written as an update holding both its own values
      // and the stored ones.
      var rec = DatabaseEngine.FindRecord(DatabaseInfo, updateTag, null, this[updateTag], defaultLanguage);
      if (rec != null)
      {
        Priref = rec.Priref;
        foreach (var tag in rec.Tags)
        {
          if (!Tags.ContainsKey(tag.Key))
          {
            Tags[tag.Key] = tag.Value;
          }
        }
      }
      else if (ProcessingOptions.HasFlag(RecordProcessingOptions.UpdateFailWhenNoRecordIsFound))
      {
        // No match with UpdateFailWhenNoRecordIsFound returns false without writing; without that
        // flag the record is written with its current priref.
        return false;
      }

      return Write(executeAdapl);
    }

    public bool Write(bool executeAdapl = true)
    {
      // Returns false without any effect when DatabaseInfo or the engine is missing, and false
      // when the before-storage adapl does not select the record.
      var result = false;
      if (DatabaseInfo != null && DatabaseEngine != null)
      {
        // executeAdapl is forced off when no storage adapl is configured.
        executeAdapl = executeAdapl && !string.IsNullOrWhiteSpace(DatabaseInfo.BeforeStorageAdapl);

        // We only have to start a write-lock (and do not have to care about unlocking)
        // if we did not explicitly lock the record earlier on (by user request)
        var lockAdded = DatabaseEngine.WhoLockedRecord(DatabaseInfo.BaseName, Priref) != DatabaseEngine.User;
        // lockAdded is true when the current user did not already hold the lock, and then a lock
        // is taken for the write. The finally block removes the lock when it was added here and
        // also after a completed write.
        if (lockAdded)
        {
          DatabaseEngine.AddLock(DatabaseInfo.BaseName, Priref, DatabaseEngine.User);
        }

        var completed = false;
        try
        {
        // Numbering runs first, so the before-storage adapl already sees assigned numbers.
        AutomaticNumbering();
        result = true;
        if (executeAdapl)
        {
          result = RunAdapl(DatabaseInfo.BeforeStorageAdapl, ReasonCodes.BeforeWriteSuggestName);
        }

        if (result)
        {
          // Each field with a sort order on value is sorted before storage: integer and numeric
          // types by number, time and date types by date, others as text with CompareOptions.None,
          // a culture-sensitive comparison in TextCultureInfo. Grouped fields move with their
          // groups.
          foreach (var field in DatabaseInfo.FieldInfoCollection.Values.Where(f => f.SortOrder == SortOrderType.AscendOnValue || f.SortOrder == SortOrderType.DescendOnValue))
          {
            var sortDirection = field.SortOrder == SortOrderType.AscendOnValue ? 1 : -1;
            var sortType = 0;
            switch (field.Type)
            {
              case FieldTypeEnum.Integer:
              case FieldTypeEnum.Numeric:
                sortType = 1;
                break;
              case FieldTypeEnum.Time:
              case FieldTypeEnum.DateTime:
              case FieldTypeEnum.DateIso:
                sortType = 2;
                break;
              default:
                break;
            }

            if (!string.IsNullOrWhiteSpace(field.GroupName))
            {
              GroupSort(field, sortDirection, sortType, CompareOptions.None);
            }
            else
            {
              SingleSort(field.Tag, sortDirection, sortType, CompareOptions.None);
            }
          }

          // Defaults fill only fields that still have no occurrences after sorting and the adapl.
          SetDefaultValues();

          IPelnemexRecord oldRecord = null;
          // The stored copy is read before WriteRecord overwrites it, and each link step below
          // compares against it to find added and removed links. A priref of 0 or a missing record
          // leaves it null, which those steps treat as a new record.
          if (Priref > 0)
          {
            try
            {
              oldRecord = DatabaseEngine.ReadRecord(DatabaseInfo, Priref, defaultLanguage, RecordProcessingOptions.None);
            }
            catch (DatabaseRecordNotFoundException)
            {
            }
          }

          // Removal steps run before WriteRecord and addition steps (internal, reverse, feedback)
          // after it, so a newly assigned priref is available to them.
          RemoveDeletedReverseLinks(oldRecord);

          // Special case for deferred links: These must be deleted in the record when empty
          ProcessDeferredLinks();

          // Trailing empty occurrences are dropped just before storage, after the deferred-link
          // cleanup may have emptied some.
          RemoveTrailingWhiteSpaceFields();

          DatabaseEngine.WriteRecord(this, oldRecord);

          // With NoWriteJournalEntry the adapl is not run in the records that internal and reverse
          // link updates change.
          ProcessInternalLinks(oldRecord, ProcessingOptions.HasFlag(RecordProcessingOptions.NoWriteJournalEntry) ? false : executeAdapl);
          ProcessReverseLinks(ProcessingOptions.HasFlag(RecordProcessingOptions.NoWriteJournalEntry) ? false : executeAdapl);

          ProcessFeedBackLinks(oldRecord);
          if (executeAdapl)
          {
            // The second adapl run uses the just-before-write reason code.
            RunAdapl(DatabaseInfo.BeforeStorageAdapl, ReasonCodes.JustBeforeWriteSuggestName);
          }

          // The cache receives this record only after all link updates have run.
          RecordCache.UpdateRecord(DatabaseInfo, this);
        }
        completed = true;
        }
        finally
        {
          if (lockAdded || completed)
          {
            DatabaseEngine.DeleteLock(DatabaseInfo.BaseName, Priref);
          }
        }
      }

      return result;
    }

    private void ProcessFeedBackLinks(IPelnemexRecord oldRecord)
    {
      // Runs only for updates (oldRecord present) of a database that feedback databases link to,
      // and only for equivalence-active links held in linkref tags.
      if (oldRecord != null && DatabaseInfo.FeedBackLinkList.Count() > 0)
      {
        var internalLinkInfo = DatabaseInfo.InternalLinkList.Where(i => i.LinkType == InternalLinkType.EquivalenceActiveLink);
        foreach (var link in internalLinkInfo)
        {
          var tag1 = link.UseTermTag;
          var tag2 = link.UsedForTag;
          if (IsInternalLinkRefLink(ref tag1, ref tag2))
          {
            // With exactly one use term, references to this record in feedback databases are
            // redirected to that preferred term's priref; otherwise the references to each
            // used-for term are redirected to this record.
            if (!string.IsNullOrWhiteSpace(tag1) && (RepCount(tag1) == 1))
            {
              var oldValue = GetPelnemexField(tag1, 1).Data;
              var newValue = Priref.ToString();
              UpdateFeedbackReferences(newValue, oldValue);
            }
            else if (!string.IsNullOrWhiteSpace(tag2))
            {
              var usedFortimesCounted = RepCount(tag2);
              if (usedFortimesCounted > 0)
              {
                var newValue = Priref.ToString();
                for (var occ = 1; occ <= usedFortimesCounted; occ++)
                {
                  var oldValue = GetPelnemexField(tag2, occ).Data;
                  UpdateFeedbackReferences(oldValue, newValue);
                }
              }
            }
          }
        }
      }
    }

    private void UpdateFeedbackReferences(string oldRef, string newRef)
    {
      // Items will be ordered by lexigraphic ordering, given that priref is an integer we need to use ints
      var pendingUpdates = new SortedDictionary<string, SortedDictionary<int, IPelnemexRecord>>();

      // For each feedback database, and each of its linked fields that points at this database
      // through a linkref tag that is not a merged field, every record holding oldRef there gets
      // those occurrences replaced by newRef. A record locked by anyone throws before anything is
      // written.
      foreach (var feedBackDatabase in DatabaseInfo.FeedBackLinkList)
      {
        foreach (var fieldInHandle in feedBackDatabase.DatabaseInfo.FieldInfoCollection.Values)
        {
          if (fieldInHandle.IsLinked && !string.IsNullOrEmpty(fieldInHandle.LinkRefTag))
          {
            var remoteUpdateFieldTag = feedBackDatabase.DatabaseInfo.FindFieldByTagOrName(fieldInHandle.LinkRefTag);
            if (fieldInHandle.LinkedDatabaseInfo.BaseName == DatabaseInfo.BaseName && !remoteUpdateFieldTag.IsMergedField)
            {
              var linkRefTag = fieldInHandle.LinkRefTag;
              // Update all occurrences of the feedback reference
              foreach (var linkedRecord in DatabaseEngine.FindRecords(feedBackDatabase.DatabaseInfo, linkRefTag, null,
                  oldRef))
              {
                var whoLockedRecord = DatabaseEngine.WhoLockedRecord(feedBackDatabase.DatabaseInfo.BaseName, linkedRecord.Priref);
                if (whoLockedRecord != null)
                {
                  throw new FeedbackRecordIsLockedException(feedBackDatabase.DatabaseInfo.BaseName, linkedRecord.Priref,
                      whoLockedRecord);
                }

                SortedDictionary<int, IPelnemexRecord> databaseRecords;
                // Records are gathered per database name and then per priref, so a record hit
                // through several fields is changed in one object and written once; the integer
                // keys order prirefs numerically (9 before 10), which string keys would not.
                if (!pendingUpdates.TryGetValue(feedBackDatabase.DatabaseInfo.BaseName, out databaseRecords))
                {
                  databaseRecords = pendingUpdates[feedBackDatabase.DatabaseInfo.BaseName] =
                      new SortedDictionary<int, IPelnemexRecord>();
                }
                IPelnemexRecord update;
                if (!databaseRecords.TryGetValue(linkedRecord.Priref, out update))
                {
                  databaseRecords[linkedRecord.Priref] = update = linkedRecord;
                }
                UpdateFeedbackRecord(update, linkRefTag, oldRef, newRef);
              }
            }
          }
        }
      }

      // Writing waits until all records are collected, so a lock conflict found later throws
      // before any record is written.
      WritePendingUpdates(pendingUpdates);
    }

    private void WritePendingUpdates(SortedDictionary<string, SortedDictionary<int, IPelnemexRecord>> pendingUpdates)
    {
      // Writes in ascending order of database name and then priref, without running the storage
      // adapl.
      foreach (var baseName in pendingUpdates)
      {
        foreach (var priref in baseName.Value)
        {
          priref.Value.Write(false);
        }
      }
    }

    private void UpdateFeedbackRecord(IPelnemexRecord record, string tag, string oldData, string newData)
    {
      // Replaces every occurrence equal to oldData, compared as exact strings.
      for (int occ = 1, repCount = record.RepCount(tag); occ <= repCount; occ++)
      {
        if (record[tag, occ] == oldData)
        {
          record[tag, occ] = newData;
        }
      }
    }

    private void SetDefaultValues()
    {
      // Only fields without any occurrence get a default, chosen by the default type: the first
      // keyword in the list, the current date only for general date fields, the current time as
      // HH:mm:ss, or the engine's user name. An unknown type throws.
      foreach (var fieldInfo in DatabaseInfo.FieldsWithDefaultValues)
      {
        if (RepCount(fieldInfo.Tag) <= 0)
        {
          // default field does not exist, so look for default values
          switch (fieldInfo.DefaultType)
          {
            case DefaultType.KeyWord:
              if (fieldInfo.DefaultsList.Count > 0)
              {
                // Take the first one of the list, only supporting one entry now
                var txt = fieldInfo.DefaultsList[0].Text;
                this[fieldInfo.Tag] = txt;
              }
              break;
            case DefaultType.CurrentTime:
              switch (fieldInfo.Type)
              {
                case FieldTypeEnum.DateGeneral:
                  this[fieldInfo.Tag] = DateTime.Now.ToString("yyy-MM-dd");
                  break;
                default:
                  break;
              }
              break;
            case DefaultType.Hour:
              this[fieldInfo.Tag] = DateTime.Now.ToString("HH:mm:ss");
              break;
            case DefaultType.UserName:
              this[fieldInfo.Tag] = DatabaseEngine.User;
              break;
            default:
              throw new NotImplementedException(
                  String.Format("database={0}, field={1}, default type: {2}", DatabaseInfo.BaseName, fieldInfo.Tag, fieldInfo.DefaultType)
              );
          }
        }
      }
    }

    private void AutomaticNumbering()
    {
      if (DatabaseInfo != null && DatabaseEngine != null)
      {
        foreach (var fieldInfo in DatabaseInfo.FieldsWithAutomaticNumbering)
        {
          // Only fields numbered during input or before storage, and only when their first
          // occurrence is blank, get a number; an existing number is never replaced.
          if (fieldInfo.AutoNumberCalculateMoment == AutomaticNumberAssignmentMomentType.DuringInputOrEdit ||
              fieldInfo.AutoNumberCalculateMoment == AutomaticNumberAssignmentMomentType.BeforeStorage)
          {
            if (String.IsNullOrWhiteSpace(this[fieldInfo.Tag, 1]))
            {
              var seed = DatabaseEngine.ReadCounter(fieldInfo.DatabaseInfo.BaseName, fieldInfo.Tag);

              // A counter of 0 starts at the configured start value. Example: counter 0, start
              // value 100 and increment 1 write the value built from "100" and store 101 as the
              // next counter.
              if (seed == 0)
              {
                seed = fieldInfo.AutoNumberStartValue;
              }

              // A format string, when present, is applied through AdaplStr.StrS before
              // AutomaticNumber builds the final value.
              var numberStr = String.IsNullOrWhiteSpace(fieldInfo.AutoNumberFormatString) ? seed.ToString() : AdaplStr.StrS(fieldInfo.AutoNumberFormatString, seed);
              this[fieldInfo.Tag, 1] = fieldInfo.AutomaticNumber(numberStr);
              seed += fieldInfo.AutoNumberIncrement;

              DatabaseEngine.WriteCounter(fieldInfo.DatabaseInfo.BaseName, fieldInfo.Tag, seed);
            }
          }
        }
      }
    }

    /// <summary>
    /// Processes the internal links of the record; validates pseudonym relations first.
    /// </summary>
    /// <param name="oldRecord">The record as currently stored in the database.</param>
    /// <param name="executeAdapl">Run the storage adapl on changed records.</param>
    private void ProcessInternalLinks(IPelnemexRecord oldRecord, bool executeAdapl)
    {
      // The pseudonym link, if the database has one, is used to validate the tags of every other
      // link before they are processed.
      var pseudonymLinkInfo = DatabaseInfo.InternalLinkList.FirstOrDefault(il => il.LinkType == InternalLinkType.Pseudonym);
      // Each link type processes its tag pair in both directions, as in BreakInternalLinks;
      // equivalent, equivalence-active and semantic links also pass inheritDomain, so domain
      // values are taken over from the linked records.
      foreach (var link in DatabaseInfo.InternalLinkList)
      {
        switch (link.LinkType)
        {
          case InternalLinkType.HierarchicalLink:
            IsPseudonym(pseudonymLinkInfo, link.NarrowerTermTag);
            IsPseudonym(pseudonymLinkInfo, link.BroaderTermTag);
            ProcessInternalLink(link.NarrowerTermTag, link.TermTag, link.BroaderTermTag, oldRecord, executeAdapl);
            ProcessInternalLink(link.BroaderTermTag, link.TermTag, link.NarrowerTermTag, oldRecord, executeAdapl);
            break;
          case InternalLinkType.Related:
            IsPseudonym(pseudonymLinkInfo, link.RelatedTermTag);
            ProcessInternalLink(link.RelatedTermTag, link.TermTag, link.RelatedTermTag, oldRecord, executeAdapl);
            break;
          case InternalLinkType.Equivalent:
            IsPseudonym(pseudonymLinkInfo, link.EquivalentTermTag);
            ProcessInternalLink(link.EquivalentTermTag, link.TermTag, link.EquivalentTermTag, oldRecord, executeAdapl,
              true);
            break;
          case InternalLinkType.EquivalenceActiveLink:
            IsPseudonym(pseudonymLinkInfo, link.UsedForTag);
            IsPseudonym(pseudonymLinkInfo, link.UseTermTag);
            // CheckInternalLink throws before any linked record changes when the use and used-for
            // tags are filled in a combination the link does not allow.
            CheckInternalLink(this, link);
            ProcessInternalLink(link.UsedForTag, link.TermTag, link.UseTermTag, oldRecord, executeAdapl, true);
            ProcessInternalLink(link.UseTermTag, link.TermTag, link.UsedForTag, oldRecord, executeAdapl, true);
            break;
          case InternalLinkType.SemanticLink:
            IsPseudonym(pseudonymLinkInfo, link.SemanticFactorForTag);
            IsPseudonym(pseudonymLinkInfo, link.SemanticFactorTag);
            ProcessInternalLink(link.SemanticFactorForTag, link.TermTag, link.SemanticFactorTag, oldRecord, executeAdapl,
              true);
            ProcessInternalLink(link.SemanticFactorTag, link.TermTag, link.SemanticFactorForTag, oldRecord, executeAdapl, true);
            break;
          case InternalLinkType.Pseudonym:
            CheckHasPseudonyms(link);
            CheckInternalLink(this, link);
            ProcessInternalLink(link.UsedForTag, link.TermTag, link.UseTermTag, oldRecord, executeAdapl);
            ProcessInternalLink(link.UseTermTag, link.TermTag, link.UsedForTag, oldRecord, executeAdapl);
            break;
          default:
            break;
        }
      }
    }

    /// <summary>
    /// Retrieves whether a record has pseudonyms
    /// </summary>
    /// <param name="pseudonymLinkInfo">The pseudonym link information</param>
    private void CheckHasPseudonyms(IInternalLinkInfo pseudonymLinkInfo)
    {
      // Every record named as a use term must not have a use term of its own; the first that has
      // one throws.
      if (pseudonymLinkInfo != null)
      {
        var UsedForTag = pseudonymLinkInfo.UsedForTag;
        var UseTermTag = pseudonymLinkInfo.UseTermTag;
        // Both tags become linkref tags when the used-for field is linked, so the loop below reads
        // prirefs.
        IsInternalLinkRefLink(ref UsedForTag, ref UseTermTag);
        int times = RepCount(UseTermTag);
        for (var validateIndex = 1; validateIndex <= times; validateIndex++)
        {
          // Convert.ToInt32 needs each use-term value to be a number.
          int priref = System.Convert.ToInt32(this[UseTermTag, validateIndex]);
          var validateRecord = DatabaseEngine.ReadRecord(DatabaseInfo, priref);
          if (validateRecord != null && !String.IsNullOrWhiteSpace(validateRecord[UseTermTag]))
          {
            throw new InternalLinkRelationNotAllowedException(pseudonymLinkInfo.UseTermTag, pseudonymLinkInfo.UsedForTag, validateRecord.DatabaseInfo);
          }
        }
      }
    }

    /// <summary>
    /// Validates if a record can indeed contain a pseudonym
    /// </summary>
    /// <param name="pseudonymLinkInfo">The pseudonym link information</param>
    /// <param name="tag">The tag to check for internal references</param>
    private void IsPseudonym(IInternalLinkInfo pseudonymLinkInfo, string tag)
    {
      if (pseudonymLinkInfo != null)
      {
        var UsedForTag = pseudonymLinkInfo.UsedForTag;
        var UseTermTag = pseudonymLinkInfo.UseTermTag;
        IsInternalLinkRefLink(ref UsedForTag, ref UseTermTag);
        bool UsedForTagCountIsGreaterThanZero = RepCount(UsedForTag) > 0;
        bool UseTermTagCountIsGreaterThanZero = RepCount(UseTermTag) > 0;
        // The check below runs only when this record has neither used-for nor use-term values;
        // then every record named in tag must have no used-for values, or
        // InternalLinkRelationNotAllowedException is thrown.
        var hasNotsUsedForTagsNotQualifiedByUseTermTags = UsedForTagCountIsGreaterThanZero || UseTermTagCountIsGreaterThanZero;

        string nullOrEmptyUsedForValidator = null;
        // The tag is turned into its linkref tag here; a tag whose field is not linked is accepted
        // only when the pseudonym link's term tag is "%0".
        if (!IsInternalLinkRefLink(ref tag, ref nullOrEmptyUsedForValidator) && pseudonymLinkInfo.TermTag != "%0")
        {
          throw new NotImplementedException(String.Format("Internal links for non-linkref links are not supported in database '{0}')", DatabaseInfo.BaseName));
        }

        if (!hasNotsUsedForTagsNotQualifiedByUseTermTags && !String.IsNullOrWhiteSpace(tag))
        {
          int timesTagHasData = RepCount(tag);
          for (var validateIndex = 1; validateIndex <= timesTagHasData; validateIndex++)
          {
            int priref = System.Convert.ToInt32(this[tag, validateIndex]);
            var validateRecord = DatabaseEngine.ReadRecord(DatabaseInfo, priref);
            if (validateRecord != null && !String.IsNullOrWhiteSpace(validateRecord[UsedForTag]))
            {
              throw new InternalLinkRelationNotAllowedException(tag, pseudonymLinkInfo.UsedForTag, validateRecord.DatabaseInfo);
            }
          }
        }
      }
    }


    /// <summary>
    /// Validates error conditions relevant to internal links
    /// </summary>
    /// <param name="record">Record to validate</param>
    /// <param name="internalLink">The internal link</param>
    private void CheckInternalLink(IPelnemexRecord record, IInternalLinkInfo internalLink)
    {
      string tagA = internalLink.UsedForTag;
      string tagB = internalLink.UseTermTag;

      // Both tags become linkref tags when the used-for field is linked; otherwise the link must
      // be keyed on "%0" or NotImplementedException is thrown.
      if (!IsInternalLinkRefLink(ref tagA, ref tagB) && internalLink.TermTag != "%0")
      {
        throw new NotImplementedException(String.Format("Internal links for non-linkref links are not supported (internal link '{0}' in database '{1}')",
          internalLink, record.DatabaseInfo.BaseName));
      }

      var timesATagHasData = record.RepCount(tagA);
      var timesBTaghasData = record.RepCount(tagB);
      var aTagIsNullOrEmpty = false;
      string tagReportedIfError, nextTagReportedIfError;

      // Rules by type: an equivalence-active link may not have both use-term and used-for values,
      // and use-term values set the flag that forbids every other internal-link field below. A
      // pseudonym link with used-for values may not have use terms. Other types return early when
      // neither tag is filled.
      switch (internalLink.LinkType)
      {
        case InternalLinkType.EquivalenceActiveLink:
          if (timesBTaghasData != 0)
          {
            aTagIsNullOrEmpty = true;
            if (timesATagHasData != 0)
            {
              throw new InternalLinkRelationNotAllowedException(internalLink.UseTermTag, internalLink.UsedForTag, record.DatabaseInfo);
            }
          }
          break;
        case InternalLinkType.Pseudonym:
          if (timesATagHasData == 0)
          {
            return;
          }

          if (timesBTaghasData != 0)
          {
            throw new InternalLinkRelationNotAllowedException(internalLink.UseTermTag, internalLink.UsedForTag, record.DatabaseInfo);
          }
          break;
        default:
          if (timesATagHasData == 0 && timesBTaghasData == 0)
          {
            return;
          }
          break;
      }

      // The tag named in errors: the used-for tag when it has values, else the use-term tag.
      tagReportedIfError = timesATagHasData > 0 ? internalLink.UsedForTag : internalLink.UseTermTag;
      nextTagReportedIfError = null;


      // Every other internal link of the database is checked. Each throw needs aTagIsNullOrEmpty,
      // which only the equivalence-active case above sets, so a record with use terms may hold no
      // hierarchical, related, equivalent, equivalence or pseudonym links.
      foreach (var link in record.DatabaseInfo.InternalLinkList.Where(i => i != internalLink))
      {
        switch (link.LinkType)
        {
          case InternalLinkType.HierarchicalLink:
            tagA = link.BroaderTermTag;
            tagB = link.NarrowerTermTag;
            IsInternalLinkRefLink(ref tagA, ref tagB);
            if ((record.RepCount(tagA)) > 0 & aTagIsNullOrEmpty)
            {
              throw new InternalLinkRelationNotAllowedException(tagReportedIfError, link.BroaderTermTag, record.DatabaseInfo);
            }

            if ((record.RepCount(tagB)) > 0 & aTagIsNullOrEmpty)
            {
              throw new InternalLinkRelationNotAllowedException(tagReportedIfError, link.NarrowerTermTag, record.DatabaseInfo);
            }

            break;
          case InternalLinkType.Related:
            tagA = link.RelatedTermTag;
            IsInternalLinkRefLink(ref tagA, ref nextTagReportedIfError);
            if ((record.RepCount(tagA)) > 0 & aTagIsNullOrEmpty)
            {
              throw new InternalLinkRelationNotAllowedException(tagReportedIfError, link.RelatedTermTag, record.DatabaseInfo);
            }
            break;
          case InternalLinkType.Equivalent:
            tagA = link.EquivalentTermTag;
            IsInternalLinkRefLink(ref tagA, ref nextTagReportedIfError);
            if ((record.RepCount(tagA)) > 0 & aTagIsNullOrEmpty)
            {
              throw new InternalLinkRelationNotAllowedException(tagReportedIfError, link.EquivalentTermTag, record.DatabaseInfo);
            }
            break;
          case InternalLinkType.EquivalenceActiveLink:
            tagA = link.UseTermTag;
            tagB = link.UsedForTag;
            IsInternalLinkRefLink(ref tagA, ref tagB);
            if ((record.RepCount(tagA)) > 0 & aTagIsNullOrEmpty)
            {
              throw new InternalLinkRelationNotAllowedException(tagReportedIfError, link.UseTermTag, record.DatabaseInfo);
            }

            if ((record.RepCount(tagB)) > 0 & aTagIsNullOrEmpty)
            {
              throw new InternalLinkRelationNotAllowedException(tagReportedIfError, link.UsedForTag, record.DatabaseInfo);
            }
            break;
          case InternalLinkType.Pseudonym:
            tagA = link.UseTermTag;
            tagB = link.UsedForTag;
            IsInternalLinkRefLink(ref tagA, ref tagB);
            if ((record.RepCount(tagA)) > 0 & aTagIsNullOrEmpty)
            {
              throw new InternalLinkRelationNotAllowedException(tagReportedIfError, link.UseTermTag, record.DatabaseInfo);
            }

            if ((record.RepCount(tagB)) > 0 & aTagIsNullOrEmpty)
            {
              throw new InternalLinkRelationNotAllowedException(tagReportedIfError, link.UsedForTag, record.DatabaseInfo);
            }
            break;
          default:
            break;
        }
      }
    }

    /// <summary>
    /// Method determines if tags are link refs and not just conventional fields (used for internal links)
    /// </summary>
    /// <param name="linkTag1">The tag to check if it is an internal link</param>
    /// <param name="linkTag2">The second tag to check if it is an internal link</param>
    /// <returns>TRUE if the request tags are used in internal links fields, otherwise FALSE</returns>
    private bool IsInternalLinkRefLink(ref string linkTag1, ref string linkTag2)
    {
      // When the first tag's field is linked with a linkref tag, both tags are rewritten in place
      // to their linkref tags (the second only when non-blank) and true is returned; otherwise
      // both stay unchanged and false is returned. Example: tag A linked through linkref tag B
      // becomes B, so callers read prirefs instead of display terms.
      var isInternalLink = false;
      var fieldInfo1 = DatabaseInfo.FindFieldFromDictionary(linkTag1);
      if (fieldInfo1.IsLinked && !String.IsNullOrWhiteSpace(fieldInfo1.LinkRefTag))
      {
        linkTag1 = fieldInfo1.LinkRefTag;
        if (!String.IsNullOrWhiteSpace(linkTag2))
        {
          var fieldInfo2 = DatabaseInfo.FindFieldFromDictionary(linkTag2);
          linkTag2 = fieldInfo2.LinkRefTag;
        }
        isInternalLink = true;
      }
      return isInternalLink;
    }

    private void ProcessInternalLink(string linkTag1, string termtag, string linkTag2, IPelnemexRecord oldRecord, bool executeAdapl, bool inheritDomain = false)
    {
      // Link maintenance proceeds when the tags are linkref tags or the link is keyed on "%0";
      // otherwise any value reached below throws NotImplementedException.
      var areInternalLinks = IsInternalLinkRefLink(ref linkTag1, ref linkTag2) || termtag == "%0";

      List<IPelnemexField> fieldList;
      var domainTag = String.Empty;

      // New links
      if (Tags.TryGetValue(linkTag1, out fieldList))
      {
        var domainDictionary = new Dictionary<String, List<String>>();

        // When inheriting the domain tag, we need to obtain all the possible references from the reference tag in memory
        if (inheritDomain)
        {
          // With inheritDomain, the domain tag of the term field's preferred index is looked up,
          // and this record's values in that tag are collected to pass along with each new link.
          var fi = DatabaseInfo.FindFieldByTagOrName(termtag);
          if (fi != null && fi.PreferredIndex != null && !String.IsNullOrWhiteSpace(fi.PreferredIndex.DomainNameTag))
          {
            domainTag = fi.PreferredIndex.DomainNameTag;
            List<IPelnemexField> domainTagFields;
            if (Tags.TryGetValue(domainTag, out domainTagFields))
            {

              var domainData = new List<string>();
              domainTagFields.ForEach(a => domainData.Add(a.Data));
              domainDictionary.Add(domainTag, (domainData));
            }
          }
        }

        var outputRecordWasDirty = false;
        foreach (var field in fieldList)
        {
          var tag1Data = field.Data;
          if (areInternalLinks)
          {
            // A new link is a non-blank value not found in the stored record, or any value when
            // there is none. This priref is added to linkTag2 of the record the value names, and
            // that record's domain values are copied into this record without duplicates.
            if ((!string.IsNullOrWhiteSpace(tag1Data)) && (oldRecord == null || (oldRecord.RepFind(linkTag1, tag1Data)) == 0))
            {
              DatabaseEngine.AddValueToRecord(DatabaseInfo, tag1Data, linkTag2, Priref, executeAdapl, domainDictionary);
              if (inheritDomain && !String.IsNullOrWhiteSpace(domainTag))
              {
                var domainValues = DatabaseEngine.GetValuesFromRecord(DatabaseInfo, tag1Data, domainTag);
                if (domainValues != null)
                {
                  foreach (var value in domainValues)
                  {
                    AddUniqueValue(domainTag, value);
                    outputRecordWasDirty = true;
                  }
                }
              }
            }
          }
          else
          {
            throw new NotImplementedException();
          }
        }

        // When domain values were added, this record is written again so they are stored; the
        // second argument is the stored copy, or this record when it is new.
        if (outputRecordWasDirty)
        {
          // record with domain lookup returned value
          DatabaseEngine.WriteRecord(this, oldRecord ?? this);
        }
      }

      // Deletes pointers to deleted references
      if (oldRecord != null)
      {
        // Values present in the stored record but gone from this one mark removed links; this
        // priref is removed from linkTag2 of the record each of them names.
        List<IPelnemexField> oldFieldList;
        if (oldRecord.Tags.TryGetValue(linkTag1, out oldFieldList))
        {
          foreach (var field in oldFieldList)
          {
            var tag1Data = field.Data;
            if (areInternalLinks)
            {
              if ((!string.IsNullOrWhiteSpace(tag1Data)) && ((RepFind(linkTag1, field.Data)) == 0))
              {
                DatabaseEngine.DeleteValueFromRecord(DatabaseInfo, tag1Data, linkTag2, Priref, executeAdapl);
              }
            }
            else
            {
              throw new NotImplementedException();
            }
          }
        }
      }
    }

    /// <summary>
    /// This method processes reverse links (if any). It means the method
    /// looks for other records which have assigned this one as a related record.
    /// If it finds such a record it writes back this pirefs and (optional) data value.
    /// This procedure makes links bidirctional.
    /// </summary>
    /// <param name="executeAdapl"></param>
    private void ProcessReverseLinks(bool executeAdapl)
    {
      // For every linked field with a reverse tag, each non-blank linkref value names a record in
      // the linked database that gets this priref added to its reverse tag. The engine call is
      // made for every current link, not only for new ones.
      foreach (var fieldInfo in DatabaseInfo.FieldInfoCollection.Values)
      {
        if (fieldInfo.IsLinked && !string.IsNullOrEmpty(fieldInfo.LinkRefTag) &&
            !string.IsNullOrEmpty(fieldInfo.LinkReverseTag))
        {
          foreach (var f in Select(fieldInfo.LinkRefTag))
          {
            if (!string.IsNullOrWhiteSpace(f.Data))
            {
              DatabaseEngine.AddValueToRecord(fieldInfo.LinkedDatabaseInfo, f.Data, fieldInfo.LinkReverseTag, Priref,
                  executeAdapl);
            }
          }
        }
      }
    }

    /// <summary>
    /// This method removes deleted reverse links if any.
    /// </summary>
    /// <param name="oldRecord">The original record. This is in the database before this
    /// record is stored. It is used to see which links were deleted.</param>
    private void RemoveDeletedReverseLinks(IPelnemexRecord oldRecord)
    {
      // Without a stored copy there is nothing to compare, so a new record removes no reverse
      // links.
      if (oldRecord != null)
      {
        foreach (var fieldInfo in DatabaseInfo.FieldInfoCollection.Values)
        {
          if (fieldInfo.IsLinked && !string.IsNullOrEmpty(fieldInfo.LinkRefTag) &&
              !string.IsNullOrEmpty(fieldInfo.LinkReverseTag))
          {
            foreach (var field in oldRecord.Select(fieldInfo.LinkRefTag))
            {
              // A linkref value in the stored copy that this record no longer holds marks a
              // removed link; the linked record loses this priref from its reverse tag.
              if (field.Data != null && RepFind(fieldInfo.LinkRefTag, field.Data) < 1)
              {
                try
                {
                  RemoveDeletedReverseLink(fieldInfo, field.Data, Priref.ToString());
                }
                catch (DatabaseRecordNotFoundException ex)
                {
                  // The not-found error is enriched with the referring priref and the linked
                  // database name before it is rethrown.
                  ex.ReferredBy = oldRecord.Priref;
                  ex.ReferringDatabase = fieldInfo.LinkedDatabaseInfo.BaseName;
                  throw;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Method removes references from previously linked records (for reverse links) that reference
    /// data that has been deleted in this record.
    /// </summary>
    /// <param name="fieldInfo"></param>
    /// <param name="priref"></param>
    /// <param name="linkToRemove"></param>
    private void RemoveDeletedReverseLink(IFieldInfo fieldInfo, string priref, string linkToRemove)
    {
      // The priref text must be an integer; blank values and values of 0 or less are ignored.
      if (!string.IsNullOrWhiteSpace(priref))
      {
        var id = System.Convert.ToInt32(priref);
        if (id > 0)
        {
          DatabaseEngine.DeleteValueFromRecord(fieldInfo.LinkedDatabaseInfo, priref, fieldInfo.LinkReverseTag, linkToRemove, true);
        }
      }
    }

    /// <summary>
    /// Runs an adapl on a record.
    /// </summary>
    /// <param name="adaplName">Full path of the program to run.</param>
    /// <param name="reasonCode">Job reason code indicating in what circumstances the adapl is executed</param>
    /// <returns>Status of the return code. '_FALSE_' is false, everything else (almost)
    /// means true. This is the way FIND, SELECT and EXIT may halt the flow.</returns>
    public bool RunAdapl(string adaplName, ReasonCodes reasonCode)
    {
      try
      {
        // The adapl program is located relative to the directory of the database's physical path
        // and runs as the engine's user.
        var adapl = new Pelnemex.Eval.Adapl(Pelnemex.Setup.Eval.GetAdapl(Path.GetDirectoryName(DatabaseInfo.PhysicalPath), adaplName, DatabaseEngine.Storage))
        {
          DatabaseInfo = DatabaseInfo,
          UserName = DatabaseEngine.User
        };

        // The record is handed to the adapl under the name "pelnemex_lite", and the reserved tags
        // &1 and &0 carry the reason code and the priref.
        adapl.AddRecord("pelnemex_lite", this);
        adapl.SetReservedTag("&1", reasonCode);
        adapl.SetReservedTag("&0", (double)this.Priref);

        // The handlers route the adapl's file and record statements (open, read, write, delete,
        // lock, counters, value counts) to this record's engine, and pass error and debug messages
        // on to this record's events.
        adapl.Open += AdaplOpen;
        adapl.Read += AdaplRead;
        adapl.Write += AdaplWrite;
        adapl.WriteEmpty += AdaplWriteEmpty;
        adapl.Delete += AdaplDelete;
        adapl.GetCounter += AdaplGetCounter;
        adapl.Errorm += AdaplErrormStatement;
        adapl.DebugEvent += AdaplDebugEvent;
        adapl.Lock += AdaplLock;
        adapl.GetValueCount += GetValueCount;

        adapl.DataLanguageId = defaultLanguage;

        adapl.Run(true);

        adapl.Open -= AdaplOpen;
        adapl.Read -= AdaplRead;
        adapl.Write -= AdaplWrite;
        adapl.WriteEmpty -= AdaplWriteEmpty;
        adapl.Errorm -= AdaplErrormStatement;
        adapl.DebugEvent -= AdaplDebugEvent;
        adapl.Lock -= AdaplLock;
        adapl.GetValueCount -= GetValueCount;

        // Selected carries the adapl's outcome; Write and Delete stop when it comes back false.
        return adapl.Selected;
      }
      catch (AdaplException)
      {

        throw;
      }
    }

    private void AdaplDebugEvent(object sender, AdaplDebugEventArgs e)
    {
      // Forwards only when a handler is subscribed.
      AdaplDebugEventHandler?.Invoke(sender, e);
    }

    private void AdaplErrormStatement(object sender, StringEventArgs e)
    {
      AdaplErrorM?.Invoke(sender, e);
    }

    /// <summary>
    /// The ErrorM event.
    /// </summary>
    public event EventHandler<EventArgs> AdaplErrorM;

    public event EventHandler<EventArgs> AdaplDebugEventHandler;

    /// <summary>
    /// Adapl event handler AdaplGetCounter.
    /// </summary>
    /// <param name="sender">Who invoked this event</param>
    /// <param name="e">The attached(meta) data</param>
    private void AdaplGetCounter(object sender, FacsGetCounterEventArgs e)
    {
      if (sender is Pelnemex.Eval.Adapl)
      {
        // Gives the adapl the current counter value and then increments the stored counter, so the
        // next request gets the following number.
        e.Count = DatabaseEngine.ReadCounter(e.FdName, e.Tag, e.Identifier);
        DatabaseEngine.IncreaseCounter(e.FdName, e.Tag, e.Identifier);
      }
    }

    /// <summary>
    /// Adapl event handler AdaplOpen.
    /// </summary>
    /// <param name="sender">Who invoked this event</param>
    /// <param name="e">The attached(meta) data</param>
    private void AdaplOpen(object sender, FacsOpenEventArgs e)
    {
      var adapl = sender as Pelnemex.Eval.Adapl;
      if (adapl != null)
      {
        // The database name is built from the opened path: base name, "." and extension for a
        // plain database, or base name, ">" and the dataset when a dataset is given.
        var pelnemexPath = new Pelnemex.Setup.PelnemexPath(e.Path);
        var databaseName = pelnemexPath.BaseName;
        if (String.IsNullOrEmpty(pelnemexPath.CurrentDataset))
        {
          databaseName = databaseName + "." + pelnemexPath.Extension;
        }
        else
        {
          databaseName = databaseName + ">" + pelnemexPath.CurrentDataset;
        }

        try
        {
          // The path's directory is taken relative to this database file's directory, and an empty
          // record of the opened database is registered with the adapl under the file descriptor
          // name.
          var databaseFile = new FileInfo(DatabaseInfo.FileName);
          var directoryOfSpecifiedDatabase = new DirectoryInfo(Path.Combine(databaseFile.Directory.FullName,
                                                                            pelnemexPath.DirectoryPath)).FullName;
          var databaseInfo = Pelnemex.Setup.Database.DatabaseInfo.CreateDatabaseInfo(
                directoryOfSpecifiedDatabase + Path.DirectorySeparatorChar + databaseName, DatabaseEngine.Storage, true);

          adapl.AddRecord(e.FdName, new PelnemexRecord(DatabaseEngine, databaseInfo, null, RecordProcessingOptions.None, null));
        }
        catch
        {
          // Any failure is reported to the adapl as error code 55 instead of an exception.
          e.ErrorCode = 55;
        }
      }
    }

    /// <summary>
    /// Adapl event handler AdaplRead.
    /// </summary>
    /// <param name="sender">Who invoked this event</param>
    /// <param name="e">The attached(meta) data</param>
    private void AdaplRead(object sender, FacsReadEventArgs e)
    {
      if (sender is Pelnemex.Eval.Adapl)
      {
        try
        {
          var databaseInfo = e.FacsEntry.Record.DatabaseInfo;
          IPelnemexRecord record = null;
          var priref = 0;
          // Next reads the next hit of the earlier search; with neither Next nor First, a new
          // search on the tag and value replaces the hit list and its first hit is read. A priref
          // of 0 reads nothing.
          if (e.Options.HasFlag(FacsReadOptions.Next))
          {
            priref = e.FacsEntry.GetNext();
          }
          else if (!e.Options.HasFlag(FacsReadOptions.First))
          {
            var searchValue = e.UseValue.ToString();
            e.FacsEntry.HitList = DatabaseEngine.SearchRecords(databaseInfo, e.Tag, searchValue);
            priref = e.FacsEntry.GetFirst();
          }

          if (priref > 0)
          {
            record = DatabaseEngine.ReadRecord(databaseInfo, priref);
          }

          // The adapl always gets a record: the one read, or an empty record of the database with
          // error code 7 when none was found, and 0 otherwise.
          e.FacsEntry.Record = record ?? new PelnemexRecord(DatabaseEngine, databaseInfo, null, RecordProcessingOptions.None, null);
          e.ErrorCode = record == null ? 7 : 0;

        }
        catch (InvalidSearchValueException)
        {
          e.ErrorCode = 8;
        }
        catch (DatabaseRecordNotFoundException)
        {
          e.ErrorCode = 7;
        }
      }
    }

    /// <summary>
    /// Adapl event handler AdaplDelete.
    /// </summary>
    /// <param name="sender">Who invoked this event</param>
    /// <param name="e">The attached(meta) data</param>
    private void AdaplDelete(object sender, FacsEventArgs e)
    {
      // Deleting from an adapl requires that the current user holds the lock on that record; the
      // delete then runs with the storage adapl when one is configured.
      if (DatabaseEngine.WhoLockedRecord(e.FacsEntry.Record.DatabaseInfo.BaseName, e.FacsEntry.Record.Priref) != DatabaseEngine.User)
      {
        e.ErrorCode = ErrorCode.MustLockError;
      }
      else
      {
        try
        {
          e.FacsEntry.Record.Delete();
        }
        catch (Exception)
        {
          e.ErrorCode = ErrorCode.InternalError;
        }
      }
    }

    /// <summary>
    /// Adapl event handler AdaplWrite.
    /// </summary>
    /// <param name="sender">Who invoked this event</param>
    /// <param name="e">The attached(meta) data</param>
    private void AdaplWrite(object sender, FacsWriteEventArgs e)
    {
      // Options 0 to 2 are written, and option 1 first zeroes the priref so the record is stored
      // as new. These writes do not run the storage adapl, and failures become error codes instead
      // of exceptions; an AdaplException caused by a missing tag gets its own code.
      switch (e.Options)
      {
        case 0:
        case 1:
        case 2:
          if (e.Options == 1)
          {
            // A new record is written
            e.FacsEntry.Record.Priref = 0;
          }

          try
          {
            e.FacsEntry.Record.Write(false);
          }
          catch (RecordAlreadyLockedException)
          {
            e.ErrorCode = ErrorCode.AlreadyLockedError;
          }
          catch (AdaplException ex)
          {
            e.ErrorCode = ErrorCode.InternalError;
            if (ex.InnerException != null && ex.InnerException is TagNotFoundException)
            {
              e.ErrorCode = ErrorCode.TagNotFound;
            }
          }
          catch (Exception)
          {
            e.ErrorCode = ErrorCode.InternalError;
          }
          break;
        default:
          throw new Exception("options are not (yet) supported in this implementation of the Adapl WRITE statement");
      }
    }

    /// <summary>
    /// Adapl event handler AdaplWriteEmpty.
    /// </summary>
    /// <param name="sender">Who invoked this event</param>
    /// <param name="e">The attached(meta) data</param>
    private void AdaplWriteEmpty(object sender, FacsWriteEventArgs e)
    {
      try
      {
        // Writes an empty record of the same database to obtain a priref, then puts the original
        // record back carrying that priref.
        var record = e.FacsEntry.Record;
        e.FacsEntry.Record = new PelnemexRecord(DatabaseEngine, record.DatabaseInfo, null, RecordProcessingOptions.None, null);
        e.FacsEntry.Record.Write(false);
        record.Priref = e.FacsEntry.Record.Priref;
        e.FacsEntry.Record = record;
      }
      catch (Exception)
      {
        e.ErrorCode = ErrorCode.InternalError;
      }
    }

    /// <summary>
    /// Adapl event handler AdaplLock.
    /// </summary>
    /// <param name="sender">Who invoked this event</param>
    /// <param name="e">The attached(meta) data</param>
    private void AdaplLock(object sender, FacsLockEventArgs e)
    {
      try
      {
        // Lock failures become error codes: one for a record already locked, another for any other
        // failure.
        e.FacsEntry.Record.Lock();
      }
      catch (RecordAlreadyLockedException)
      {
        e.ErrorCode = ErrorCode.AlreadyLockedError;
      }
      catch (Exception)
      {
        e.ErrorCode = ErrorCode.LockWriteError;
      }
    }

    private void GetValueCount(object sender, ValueCountEventArgs e)
    {
      // Without an engine the count keeps whatever value the event arguments had.
      if (DatabaseEngine != null)
      {
        e.Count = DatabaseEngine.GetValueCount(DatabaseInfo, e.Database, e.Database, e.Tag, e.Value);
      }
    }

    /// <summary>
    /// Deferred links. when a link has been deleted, the still contains irrerelevant data. An example:
    /// Object.TopicFreeKeywords may hold 'xyz', but the link to thesaurus (107) was deleted so
    /// we find that the field TopicFreeKeywordsGroup has a stale title and a pref value of zero.
    /// </summary>
    private void ProcessDeferredLinks()
    {
      // these deletions cannot be done while iterating hence the next list
      var clearFields = new DeleteTags();

      // we must create a copy of the tags collection in memory because the actual
      // collection may be modified while iterating
      var tagsCopy = new Dictionary<string, List<IPelnemexField>>();
      // The loop runs over a shallow copy of the dictionary, because reading linkref values and
      // writing back linked records inside ProcessDeferredLink may change tags; the occurrence
      // lists themselves are shared.
      foreach (var pair in tags)
      {
        tagsCopy[pair.Key] = pair.Value;
      }

      foreach (var tag in tagsCopy)
      {
        var fieldInfo = DatabaseInfo.FindFieldFromDictionary(tag.Key);
        if (fieldInfo != null)
        {
          ProcessDeferredLink(tag, fieldInfo, clearFields);
        }
      }

      // Tags are deleted only after the loop, each as a whole.
      foreach (var fieldToClear in clearFields)
      {
        Delete(fieldToClear);
      }
    }

    private void ProcessDeferredLink(KeyValuePair<string, List<IPelnemexField>> tag, IFieldInfo fieldInfo, DeleteTags tagsToClear)
    {
      string linkRefTag = fieldInfo.LinkRefTag;
      // Only linked fields with a linkref tag are handled; each occurrence of the linked field is
      // paired with the linkref occurrence at the same position.
      if (fieldInfo.IsLinked)
      {
        if (string.IsNullOrWhiteSpace(linkRefTag)) return;
        var linkrefOccNumber = 1;
        foreach (var field in tag.Value)
        {
          var linkRefData = this[linkRefTag, linkrefOccNumber];
          if (!string.IsNullOrWhiteSpace(linkRefData))
          {
            // A positive linkref pushes this record's write-back values into the linked record.
            if (System.Convert.ToInt32(linkRefData) > 0) // linkref has a valid pref value.
            {
              if (fieldInfo.WriteBackTagList.Count > 0)
              {
                WriteBackFields(fieldInfo, linkrefOccNumber, linkRefData);
              }
            }
            else
            {
              // Deletes the merge and writeback tags.
              if (!string.IsNullOrWhiteSpace(field.Data))
              {
                // A zero or negative linkref with data in the linked field means the text did not
                // resolve to a record, which throws; with no data the linkref tag is queued for
                // removal.
                throw new UnresolvedLinkException(DatabaseInfo.BaseName, Priref, tag.Key, linkrefOccNumber, field.Data);
              }
              else
              {
                tagsToClear.Add(linkRefTag);
              }
            }
          }

          linkrefOccNumber++;
        }

        // After the loop the linked field, its merge destinations, write-back sources and
        // merge-list destinations are always queued for removal, so only the linkref values stay
        // in the record handed to WriteRecord.
        tagsToClear.Add(fieldInfo.Tag);
        foreach (var mergeField in fieldInfo.MergeTagList)
        {
          tagsToClear.Add(mergeField.Destination);
        }
        foreach (var writebackField in fieldInfo.WriteBackTagList)
        {
          tagsToClear.Add(writebackField.Source);
        }
        foreach (var mergeListField in fieldInfo.MergeListList)
        {
          tagsToClear.Add(mergeListField.Destination);
        }
      }
    }

    private bool CopyWriteBackFields(IFieldInfo fieldInfo, IPelnemexRecord linkedRecord, int occ)
    {
      // For each write-back mapping whose source tag exists here, the value at occ (null when occ
      // is out of range) is compared with occurrence 1 of the destination in the linked record and
      // copied when it differs. The result tells whether anything was copied, which decides
      // whether the linked record gets written.
      var hasChangedData = false;
      foreach (var fi in fieldInfo.WriteBackTagList)
      {
        List<IPelnemexField> fl;
        if (Tags.TryGetValue(fi.Source, out fl))
        {
          string valueInSourceField = null;
          if (occ > 0 && occ <= fl.Count)
          {
            valueInSourceField = fl[occ - 1].Data;
          }

          var linkedRecordData = linkedRecord[fi.Destination];
          if (valueInSourceField != linkedRecordData)
          {
            hasChangedData = true;
            linkedRecord[fi.Destination] = valueInSourceField;
          }
        }
      }

      return hasChangedData;
    }

    /// <summary>
    /// Writes the write-back fields of a link into the linked record, and stores that record
    /// when its data changed.
    /// </summary>
    /// <param name="fieldInfo"></param>
    /// <param name="occ"></param>
    /// <param name="linkRef"></param>
    private void WriteBackFields(IFieldInfo fieldInfo, int occ, string linkRef)
    {
      var linkedDatabaseInfo = fieldInfo.LinkedDatabaseInfo;
      // Nothing is written when the current user has no access to the linked record; a linked
      // record that cannot be read throws DatabaseRecordNotFoundException.
      if (DatabaseEngine.HasAccess(linkedDatabaseInfo, System.Convert.ToInt32(linkRef), DatabaseEngine.User))
      {
        var linkedRecord = DatabaseEngine.ReadRecord(linkedDatabaseInfo, linkRef, defaultLanguage);
        if (linkedRecord == null)
        {
          throw new DatabaseRecordNotFoundException(linkedDatabaseInfo.BaseName, System.Convert.ToInt32(linkRef));
        }

        if (CopyWriteBackFields(fieldInfo, linkedRecord, occ))
        {
          // The linked record is written only when a write-back value changed, with the storage
          // adapl unless NoWriteJournalEntry is set.
          linkedRecord.Write(!ProcessingOptions.HasFlag(RecordProcessingOptions.NoWriteJournalEntry));
        }
      }
    }

    /// <summary>
    /// Gets a field with language attached to it.
    /// </summary>
    /// <param name="tag">The field in the record.</param>
    /// <param name="occ">The occurrence of this field.</param>
    /// <param name="lang">The language attached to this field.</param>
    /// <returns>The field value or NULL</returns>
    public string GetField(string tag, int occ, string lang)
    {
      var fieldInfo = Validate.Tag(tag, DatabaseInfo, Priref, RecordProcessingOptions.None);
      Validate.Occurrence(tag, occ, DatabaseInfo, Priref, fieldInfo);
      // Unlike GetField(tag, occ), a missing tag or occurrence gives empty text, not null.
      if (!tags.ContainsKey(tag))
      {
        return string.Empty;
      }
      // For a linked field the plain GetField runs first for its side effect of resolving the
      // occurrence, whose language data is then read below.
      if (fieldInfo.IsLinked)
      {
        GetField(tag, occ);
      }

      var listOfFields = tags[tag];
      return occ > listOfFields.Count ? string.Empty : listOfFields[occ - 1].GetData(lang);
    }

    /// <summary>
    /// Sets the value of a field in the record.
    /// </summary>
    /// <param name="tag">Field to set.</param>
    /// <param name="data">Value to set.</param>
    /// <param name="isInherited"></param>
    public void SetField(string tag, string data, bool isInherited = false)
    {
      SetField(tag, 1, data, isInherited);
    }

    /// <summary>
    /// Sets the value of a field in the record.
    /// </summary>
    /// <param name="tag">Field to set.</param>
    /// <param name="occ">Occurrence</param>
    /// <param name="value">Value to set.</param>
    /// <param name="isInherited"></param>
    public void SetField(string tag, int occ, string value, bool isInherited = false)
    {
      // The inherited flag goes onto the occurrence that SetFieldInternal returns, after the value
      // is set.
      var field = SetFieldInternal(tag, occ, value);
      field.IsInherited = isInherited;
    }

    internal IPelnemexField CopyField(string tag, int occ, IPelnemexField source)
    {
      // Pads the target to occ, replaces its language entries or data with the source's, and marks
      // it resolved, without validation or link lookup. A null source still gives an empty
      // resolved occurrence.
      var field = Initialize(tag, occ);
      if (source != null)
      {
        if (source.IsMultiLingual)
        {
          if (field.MultiLingualData == null)
          {
            field.MultiLingualData = new Dictionary<string, IPelnemexField>();
          }
          else
          {
            field.MultiLingualData.Clear();
          }
          foreach (var item in source.MultiLingualData.Keys)
          {
            field.MultiLingualData[item] = source.MultiLingualData[item];
          }
        }
        else
        {
          field.Data = source.Data;
        }
      }

      field.Resolved = true;
      return field;
    }

    /// <summary>
    /// Sets the value of a field in the record addressing the actual fields.
    /// </summary>
    /// <param name="tag">Field to set.</param>
    /// <param name="occ">Occurrence</param>
    /// <param name="value">Value to set.</param>
    /// <param name="resolveLink">Turns on and off the actual link resolve action.</param>
    /// <returns>Returns the changed Adlibfield.</returns>
    internal IPelnemexField SetFieldInternal(string tag, int occ, object value, bool resolveLink = true)
    {
      // Validation uses the record's own options; when Validate.Tag returns no field information,
      // the link lookup and group setup below are skipped.
      var fieldInfo = Validate.Tag(tag, DatabaseInfo, Priref, ProcessingOptions);
      Validate.Occurrence(tag, occ, DatabaseInfo, Priref, fieldInfo);
      Validate.Access(fieldInfo);
      Validate.DataType(value, fieldInfo, Priref);
      // Initialize pads the tag to occ with empty occurrences and returns occurrence occ.
      var pelnemexField = Initialize(tag, occ);
      // If the value is '0' we don't want to clear the links, hence we set the data to null such that it appears as
      // if the qualifier was not applied
      if (fieldInfo != null && fieldInfo.IsLinkRef && value != null && value.ToString() == "0" && ProcessingOptions.HasFlag(RecordProcessingOptions.NoEmptyLinkRefResets))
      {
        value = null;
      }

      // Nothing happens when the value is null or equals the stored data, so an unchanged value
      // neither triggers a new link lookup nor resets merge fields.
      if (value != null && pelnemexField.Data != value.ToString())
      {
        try
        {
          pelnemexField.Data = value.ToString();
          pelnemexField.Resolved = true;
        }
        catch (LanguageIsRequiredException)
        {
          // Rethrown with the record, tag, occurrence and value, so the error names where a
          // language was required.
          throw new LanguageIsRequiredException(DatabaseInfo, Priref, tag, occ, value);
        }

        if (fieldInfo != null)
        {
          // Setting a linked field looks up its linked record and writes the priref into the
          // linkref tag; that nested SetFieldInternal on the linkref tag then clears the merge
          // fields through InitializeGroup.
          if ((fieldInfo.IsLinked && !string.IsNullOrWhiteSpace(fieldInfo.LinkRefTag)) & resolveLink)
          {
            SetFieldLinkRef(fieldInfo, occ, value, "");
          }
          InitializeGroup(fieldInfo, tag, occ);
        }
      }

      return pelnemexField;
    }

    /// <summary>
    /// Initializes the other fields in the group of a field at the given occurrence.
    /// </summary>
    /// <param name="fieldInfo"></param>
    /// <param name="tag"></param>
    /// <param name="occ"></param>
    private void InitializeGroup(IFieldInfo fieldInfo, string tag, int occ)
    {
      // A changed linkref empties the merge destinations of its linked field, so they resolve
      // again from the new link.
      if (fieldInfo.IsLinkRef)
      {
        ClearMergeFields(fieldInfo, occ);
      }

      // Every other member of the group is padded to at least occ occurrences, after occurrence
      // and access checks; NoGroupInitialization turns this off.
      if (!ProcessingOptions.HasFlag(RecordProcessingOptions.NoGroupInitialization))
      {
        var groupName = fieldInfo.GroupName;
        if (!string.IsNullOrWhiteSpace(groupName))
        {
          foreach (var field in DatabaseInfo.FieldInfoCollection.GetByGroup(groupName))
          {
            if (field.Tag != tag)
            {
              Validate.Occurrence(field.Tag, occ, DatabaseInfo, Priref, field);
              Validate.Access(field);
              Initialize(field.Tag, occ);
            }
          }
        }
      }
    }

    /// <summary>
    /// Makes sure the field has at least the given number of occurrences.
    /// </summary>
    /// <param name="tag"></param>
    /// <param name="occ"></param>
    /// <returns>The occurrence requested.</returns>
    private IPelnemexField Initialize(string tag, int occ)
    {
      // Example: a tag with one occurrence and occ 3 gets two new empty occurrences carrying the
      // default language, and the third is returned. An existing occurrence is returned unchanged.
      if (!tags.ContainsKey(tag))
      {
        tags[tag] = new List<IPelnemexField>();
      }

      var occurrences = tags[tag];
      while (occurrences.Count < occ)
      {
        occurrences.Add(new PelnemexField { DefaultLanguage = defaultLanguage });
      }

      return occurrences[occ - 1];
    }

    private void ClearMergeFields(IFieldInfo linkrefFieldInfo, int occ)
    {
      // Skipped with DoNotResolveLinks. Each merge destination of the linked field that owns this
      // linkref loses its language data, is set empty at occ, and is then marked unresolved, so
      // the next GetField resolves it from the new link.
      if (!ProcessingOptions.HasFlag(RecordProcessingOptions.DoNotResolveLinks))
      {
        foreach (var mergeField in DatabaseInfo.FieldInfoCollection.GetByLinkRef(linkrefFieldInfo.Tag).MergeTagList)
        {
          List<IPelnemexField> mergedOccurrences;
          if (Tags.TryGetValue(mergeField.Destination, out mergedOccurrences) && occ > 0 && occ <= mergedOccurrences.Count)
          {
            mergedOccurrences[occ - 1].MultiLingualData = null;
          }
          SetFieldInternal(mergeField.Destination, occ, string.Empty, true);
          ResetResolved(mergeField.Destination, occ);
        }
      }
    }

    private void ResetResolved(string tag, int occ)
    {
      List<IPelnemexField> occurrences;
      if (Tags.TryGetValue(tag, out occurrences) && occ > 0 && occ <= occurrences.Count)
      {
        occurrences[occ - 1].Resolved = false;
      }
    }

    /// <summary>
    /// Sets the value of a field with language in the record.
    /// </summary>
    public void SetField(string tag, int occ, string lang, string value, bool invariant = false, bool isInherited = false)
    {
      // Always passes resolveLink true; invariant marks the language value as
      // language-independent.
      var field = SetFieldInternal(tag, occ, lang, value, invariant, true);
      field.IsInherited = isInherited;
    }

    internal IPelnemexField SetFieldInternal(string tag, int occ, string lang, string value, bool invariant, bool resolveLink = true)
    {
      var fieldInfo = Validate.Tag(tag, DatabaseInfo, Priref, ProcessingOptions);
      Validate.Occurrence(tag, occ, DatabaseInfo, Priref, fieldInfo);
      // Also checks the language against the field. Unlike the plain overload, the value is
      // written even when unchanged, and link lookup and group setup run even for a null value;
      // SetFieldLinkRef ignores null or blank data.
      Validate.Language(lang, fieldInfo, ProcessingOptions);
      Validate.Access(fieldInfo);
      Validate.DataType(value, fieldInfo, Priref);
      var pelnemexField = Initialize(tag, occ);
      if (value != null)
      {
        pelnemexField.SetData(lang, invariant, value);
        pelnemexField.Resolved = true;
      }

      if (fieldInfo != null)
      {
        if ((fieldInfo.IsLinked && !string.IsNullOrWhiteSpace(fieldInfo.LinkRefTag)) & resolveLink)
        {
          SetFieldLinkRef(fieldInfo, occ, value, lang);
        }
        InitializeGroup(fieldInfo, tag, occ);
      }

      return pelnemexField;
    }

    /// <summary>
    /// This methods pairs a tag in this record with a record from another database
    /// through the refs (or pirefs). Alternatively when this tag needs to refer
    /// to a non-existing record this method may instruct the engine to create
    /// the record and set the reference accordingly.
    /// </summary>
    /// <param name="fieldInfo">The linked field.</param>
    /// <param name="occ">The occurrence of the field.</param>
    /// <param name="data">The data to find in the linked database.</param>
    /// <param name="lang">The language of the data.</param>
    private void SetFieldLinkRef(IFieldInfo fieldInfo, int occ, object data, string lang = "")
    {
      // Blank data leaves the linkref alone. The search language is lang, or the record's default
      // language when lang is blank.
      if (data != null && !string.IsNullOrWhiteSpace(data.ToString()))
      {
        var language = string.IsNullOrWhiteSpace(lang) ? defaultLanguage : lang;

        // Attempt to get a domain from this record first, static assignment taking prescedence.
        var domainname = fieldInfo.LinkDomainName;

        // This is only done if the domain name is not statically assigned
        if (String.IsNullOrWhiteSpace(domainname))
        {
          // Attempt to get a domain from the domain tag, if a statically assigned domain name is not found
          var linkDomainTag = fieldInfo.LinkDomainTag;
          // A static domain on the field takes precedence; otherwise the domain comes from the
          // domain tag at the same occurrence. Format.Parse is then applied to the chosen domain
          // with this record, the group name and occ.
          if (!String.IsNullOrWhiteSpace(linkDomainTag))
          {
            domainname = this[linkDomainTag, occ];
          }
        }

        domainname = Format.Parse(domainname, this, fieldInfo.GroupName, occ);

        // Searches the link index for the data within the domain; the number of hits picks the
        // action below.
        var records = DatabaseEngine.FindRecords(fieldInfo.LinkedDatabaseInfo, fieldInfo.LinkIndexTag, domainname, data, language);

        switch (records.Count())
        {
          case 0:
            // Zero hits with ForceLinksWhenDataIsProvided repeat the search without the domain.
            // Still no hit creates a record through ForceRecord, but only with
            // IgnoreTagNotFoundErrors; one hit gets the domain added and becomes the link; several
            // hits take the first with UseFirstMatchingRecord and throw otherwise. Without
            // forcing, zero hits throw unless IgnoreTagNotFoundErrors is set.
            if (ProcessingOptions.HasFlag(RecordProcessingOptions.ForceLinksWhenDataIsProvided))
            {
              records = DatabaseEngine.FindRecords(fieldInfo.LinkedDatabaseInfo, fieldInfo.LinkIndexTag, string.Empty, data, language);

              if (ProcessingOptions.HasFlag(RecordProcessingOptions.NoWriteJournalEntry))
              {
                foreach (var p in records)
                {
                  // Records found here inherit NoWriteJournalEntry, so AddDomain writes them
                  // without the storage adapl.
                  p.ProcessingOptions |= RecordProcessingOptions.NoWriteJournalEntry;
                }
              }

              switch (records.Count())
              {
                case 0:
                  if (ProcessingOptions.HasFlag(RecordProcessingOptions.IgnoreTagNotFoundErrors))
                  {
                    var newData = ForceRecord(fieldInfo, domainname, data, language, occ);
                    SetFieldInternal(fieldInfo.LinkRefTag, occ, newData);
                  }
                  break;
                case 1:
                  records[0].AddDomain(fieldInfo, occ, domainname);
                  SetFieldInternal(fieldInfo.LinkRefTag, occ, records[0].Priref.ToString());
                  break;
                default:
                  if (ProcessingOptions.HasFlag(RecordProcessingOptions.UseFirstMatchingRecord))
                  {
                    records[0].AddDomain(fieldInfo, occ, domainname);
                    SetFieldInternal(fieldInfo.LinkRefTag, occ, records[0].Priref.ToString());
                  }
                  else
                  {
                    throw new MultipleLinkedRecordsPossibleException(DatabaseInfo.BaseName, Priref, fieldInfo.Tag, occ, data.ToString(), domainname);
                  }
                  break;
              }
            }
            else if (!ProcessingOptions.HasFlag(RecordProcessingOptions.IgnoreTagNotFoundErrors))
            {
              throw new UnresolvedLinkException(DatabaseInfo.BaseName, Priref, fieldInfo.Tag, occ, data.ToString(), domainname);
            }

            break;
          case 1:
            // One hit: its priref becomes the linkref at occ.
            SetFieldInternal(fieldInfo.LinkRefTag, occ, records[0].Priref.ToString());
            break;
          default:
            // Several hits with UseFirstMatchingRecord keep an existing linkref that points at one
            // of them and otherwise take the first hit; without the flag the ambiguity throws.
            if (ProcessingOptions.HasFlag(RecordProcessingOptions.UseFirstMatchingRecord))
            {
              int lref = 0;
              int.TryParse(GetField(fieldInfo.LinkRefTag, occ), out lref);
              if (!records.Any(rec => rec.Priref == lref))
              {
                SetFieldInternal(fieldInfo.LinkRefTag, occ, records[0].Priref.ToString());
              }
            }
            else
            {
              throw new MultipleLinkedRecordsPossibleException(DatabaseInfo.BaseName, Priref, fieldInfo.Tag, occ, data.ToString(), domainname);
            }
            break;
        }
      }
    }

    /// <summary>
    /// Creates a new record and returns the priref
    /// </summary>
    /// <param name="fieldInfo"></param>
    /// <param name="domain"></param>
    /// <param name="data"></param>
    /// <param name="language"></param>
    /// <param name="occ"></param>
    /// <returns></returns>
    private string ForceRecord(IFieldInfo fieldInfo, string domain, object data, string language, int occ)
    {
      var databaseInfo = fieldInfo.LinkedDatabaseInfo;
      var indexName = fieldInfo.LinkIndexTag;
      // The search ignores the domain; PreferredRecords then narrows several hits, and more than
      // one remaining throws.
      var records = DatabaseEngine.FindRecords(databaseInfo, indexName, string.Empty, data, language);

      var domainTag = databaseInfo.FindIndexByIndexTag(indexName).DomainNameTag;

      if ((records != null) && (records.Count > 0))
      {
        records = DatabaseEngine.PreferredRecords(databaseInfo, indexName, records);
      }

      if (records.Count() > 1)
      {
        throw new Exception(string.Format("Forcing not possible: Multiple possible link records in '{0}' for tag '{1}' and data '{2}'", databaseInfo.BaseName,
            indexName, data));
      }

      IPelnemexRecord record;
      // One remaining hit gets the domain appended. Otherwise a new record is built with the data
      // in the index tag (under the language when the index field is multilingual), the domain in
      // the domain tag, and this record's processing options.
      if (records.Count() == 1)
      {
        record = records[0];
        record.AppendValue(domainTag, domain);
      }
      else
      {
        record = new PelnemexRecord(DatabaseEngine, databaseInfo, null, RecordProcessingOptions.None, language)
        { ProcessingOptions = ProcessingOptions };
        var fi = databaseInfo.FindFieldByTagOrName(indexName);
        if (fi.IsMultiLingual)
        {
          record[indexName, 1, language] = data.ToString();
        }
        else
        {
          record[indexName] = data.ToString();
        }

        if (!string.IsNullOrWhiteSpace(domain))
        {
          record[domainTag] = domain;
        }
      }

      // A database with a thesaurus term status tag that is still empty gets the value 3 there.
      if (!String.IsNullOrEmpty(databaseInfo.ThesaurusTermStatusTag) && String.IsNullOrEmpty(record[databaseInfo.ThesaurusTermStatusTag]))
      {
        record[databaseInfo.ThesaurusTermStatusTag, 1] = String.Format("{0}", 3);
      }

      // Write-back values go into the forced record before it is written, and its priref after
      // Write is returned as text.
      CopyWriteBackFields(fieldInfo, record, occ);
      record.Write(!ProcessingOptions.HasFlag(RecordProcessingOptions.NoWriteJournalEntry));
      return record.Priref.ToString();
    }

    private XElement CreateRecordElement()
    {
      // Root element shared by the XML forms, with the priref, ISO creation and modification dates
      // and the Selected flag as attributes.
      return new XElement(PelnemexXmlElement.Record,
        new XAttribute(PelnemexXmlElement.Priref, Priref),
        new XAttribute(PelnemexXmlElement.Creation, IsoDate.ToString(Creation)),
        new XAttribute(PelnemexXmlElement.Modification, IsoDate.ToString(Modification)),
        new XAttribute(PelnemexXmlElement.Selected, Selected.ToString()));
    }

    public XElement ToGroupedXml(IRequestedFieldList requestedFields, IEnumerable<string> fields)
    {
      return ToXml(requestedFields, fields, PelnemexXmlType.Grouped);
    }

    public string ToGroupedJSon(IRequestedFieldList requestedFields, IEnumerable<string> fields)
    {
      return ToJSon(requestedFields, fields, PelnemexXmlType.Grouped);
    }

    public XElement ToUnstructuredXml(IRequestedFieldList requestedFields, IEnumerable<string> fields)
    {
      // Without DatabaseInfo the tags themselves become element names.
      if (DatabaseInfo == null)
      {
        return ToXmlWithoutDatabaseInfo(fields);
      }

      return ToXml(requestedFields, fields, PelnemexXmlType.Unstructured);
    }

    public string ToUnstructuredJSon(IRequestedFieldList requestedFields, IEnumerable<string> fields)
    {
      if (DatabaseInfo == null)
      {
        return ToJSonWithoutDatabaseInfo(fields);
      }

      return ToJSon(requestedFields, fields, PelnemexXmlType.Unstructured);
    }

    private XElement ToXml(IRequestedFieldList requestedFields, IEnumerable<string> fields, PelnemexXmlType xmlType)
    {
      var recordElement = CreateRecordElement();
      // fields filters by field name; null means all fields, the priref element included.
      if (fields == null || fields.Contains(PelnemexXmlElement.Priref.ToString()))
      {
        InsertField(recordElement, new XElement(PelnemexXmlElement.Priref, Priref));
      }

      // Requested linked fields are resolved for every linkref occurrence first, so their values
      // and merge fields are in tags before the loop below.
      if (requestedFields != null)
      {
        foreach (var requestedField in requestedFields)
        {
          if (requestedField.FieldInformation.IsLinked && !string.IsNullOrWhiteSpace(requestedField.FieldInformation.LinkRefTag))
          {
            for (int count = RepCount(requestedField.FieldInformation.LinkRefTag), occ = 1; occ <= count; occ++)
            {
              ResolveLink(requestedField.FieldInformation, occ);
            }
          }
        }
      }

      // An index loop with ElementAt is used instead of foreach because reading values may resolve
      // links and InsertContextField writes context tags, both adding entries to the dictionary; a
      // foreach over a Dictionary throws when it changes.
      for (var index = 0; index < tags.Keys.Count; index++)
      {
        var tag = tags.Keys.ElementAt(index);
        var occurrences = tags[tag];
        var fieldInfo = DatabaseInfo.FindFieldFromDictionary(tag);
        // A tag is output only when it is defined in the database, allowed by requestedFields and
        // named in fields.
        if (fieldInfo != null &&
            (requestedFields == null || requestedFields.ReturnField(fieldInfo)) &&
            (fields == null || fields.Contains(fieldInfo.Name)))
        {
          var requestedField = requestedFields == null ? null : requestedFields.GetFieldByName(fieldInfo.Name);
          for (var occ = 1; occ <= occurrences.Count; occ++)
          {
            InsertFieldOccurrence(xmlType, recordElement, requestedField, fieldInfo, occurrences[occ - 1], occ);
            InsertContextField(fieldInfo, fields, occ);
          }
        }
      }

      return recordElement;
    }

    /// <summary>
    /// Fills the context field of a linked field with the path of broader terms of the linked record.
    /// </summary>
    private void InsertContextField(IFieldInfo fieldInfo, IEnumerable<string> fields, int occ)
    {
      // Only linked fields with a context tag and a linkref tag get a context, and only when the
      // context field is wanted.
      if (fieldInfo.IsLinked && !string.IsNullOrEmpty(fieldInfo.ContextTag) && !string.IsNullOrEmpty(fieldInfo.LinkRefTag))
      {
        var contextFieldInfo = DatabaseInfo.FindFieldFromDictionary(fieldInfo.ContextTag);
        if (contextFieldInfo != null && (fields == null || fields.Contains(contextFieldInfo.Name)))
        {
          // The hierarchy used is the linked database's first internal link that is hierarchical
          // on the link's index tag, or whose term tag is "%0".
          var broaderLink = fieldInfo.LinkedDatabaseInfo.InternalLinkList.FirstOrDefault(intlink =>
            (intlink.LinkType == InternalLinkType.HierarchicalLink && intlink.TermTag == fieldInfo.LinkIndexTag) || intlink.TermTag == "%0");
          int linkRef;
          // A numeric, non-zero linkref is needed. Example: a linked term Paris whose broader term
          // is France, with Europe above that, gives the context "Europe/France/Paris".
          if (broaderLink != null && int.TryParse(this[fieldInfo.LinkRefTag, occ], out linkRef) && linkRef != 0)
          {
            var linkedRecord = DatabaseEngine.ReadRecord(fieldInfo.LinkedDatabaseInfo, linkRef);
            var broaderFieldInfo = fieldInfo.LinkedDatabaseInfo.FindFieldByTagOrName(broaderLink.BroaderTermTag);
            var context = linkedRecord[broaderFieldInfo.LinkIndexTag, 1];
            var prirefs = new List<int> { linkedRecord.Priref };
            this[fieldInfo.ContextTag, occ] = TraverseContext(fieldInfo.LinkedDatabaseInfo, broaderFieldInfo, linkedRecord, occ, context, prirefs);
          }
        }
      }
    }

    private string TraverseContext(IPelnemexDatabaseInfo databaseInfo, IFieldInfo broaderFieldInfo, IPelnemexRecord remoteRecord, int occ, string context, List<int> prirefs)
    {
      // Each step reads the broader linkref, puts that record's term and a "/" (only when context
      // is not empty) in front of context, and recurses. Tracing the example: "Paris" becomes
      // "France/Paris" and then "Europe/France/Paris"; a record without a broader link ends the
      // recursion.
      var broaderLinkRef = remoteRecord[broaderFieldInfo.LinkRefTag, 1];
      if (!string.IsNullOrWhiteSpace(broaderLinkRef))
      {
        int broaderPriref = 0;
        if (int.TryParse(broaderLinkRef, out broaderPriref) && broaderPriref != 0)
        {
          // prirefs holds every record visited, so meeting one again throws
          // CircularReferenceException instead of looping without end.
          if (prirefs.Contains(broaderPriref))
          {
            throw new CircularReferenceException(databaseInfo.BaseName, broaderFieldInfo.LinkRefTag, broaderPriref);
          }

          prirefs.Add(broaderPriref);
          var broaderRecord = DatabaseEngine.ReadRecord(databaseInfo, broaderPriref);
          if (broaderRecord != null)
          {
            var newContext = broaderRecord[broaderFieldInfo.LinkIndexTag, 1];
            if (!string.IsNullOrWhiteSpace(context))
            {
              newContext += "/";
            }
            newContext += context;
            return TraverseContext(databaseInfo, broaderFieldInfo, broaderRecord, occ, newContext, prirefs);
          }
        }
      }

      return context;
    }

    private void InsertFieldOccurrence(PelnemexXmlType xmlType, XElement parentElement, IRequestedField requestedField, IFieldInfo fieldInfo, IPelnemexField pelnemexField, int occ)
    {
      // An occurrence is output only when the requested field has no search tree or its conditions
      // hold for this occurrence.
      if (requestedField == null || requestedField.SearchTree == null || MatchConditions(requestedField.SearchTree.Root, fieldInfo, occ))
      {
        XElement fieldElement = null;
        if (fieldInfo.IsMultiLingual)
        {
          InsertMultiLingualField(xmlType, parentElement, fieldInfo, pelnemexField, occ);
        }
        else
        {
          // Read through GetField, so the occurrence is resolved when needed.
          var data = GetField(fieldInfo.Tag, occ);
          // A linked field with requested sub fields becomes a nested element holding the index
          // value under the index field's name, followed by sub fields of the linked record found
          // by that value.
          if (fieldInfo.IsLinked && requestedField != null && requestedField.SubFields != null)
          {
            var indexFieldInfo = fieldInfo.LinkedDatabaseInfo.FindFieldByTagOrName(fieldInfo.LinkIndexTag);
            fieldElement = new XElement(fieldInfo.Name, new XElement(indexFieldInfo.Name, data));
            var linkedRecord = DatabaseEngine.FindRecord(fieldInfo.LinkedDatabaseInfo, fieldInfo.LinkIndexTag, null, pelnemexField.Data, defaultLanguage);
            if (linkedRecord != null)
            {
              AddSubFields(fieldElement, linkedRecord, requestedField.SubFields);
            }
          }

          if (fieldElement == null)
          {
            // Enumeration fields carry the neutral value plus their language texts; other fields
            // become a plain element.
            fieldElement = fieldInfo.IsEnumeration ? EnumerationElement(fieldInfo, data) : new XElement(fieldInfo.Name, data);
          }

          // In grouped XML a grouped field goes into the group element for its occurrence;
          // otherwise fields are inserted in name order.
          if (xmlType == PelnemexXmlType.Grouped && !string.IsNullOrWhiteSpace(fieldInfo.GroupName))
          {
            InsertFieldInGroup(parentElement, fieldInfo.GroupName, occ, fieldElement);
          }
          else
          {
            InsertField(parentElement, fieldElement);
          }
        }
      }
    }

    private void AddSubFields(XElement insertElement, IPelnemexRecord linkedRecord, IRequestedFieldList subFields)
    {
      // Every occurrence of every requested sub field of the linked record is added.
      foreach (var subField in subFields)
      {
        for (int count = linkedRecord.RepCount(subField.FieldInformation.Tag), occ = 1; occ <= count; occ++)
        {
          AddSubField(insertElement, linkedRecord, occ, subField);
        }
      }
    }

    private void AddSubField(XElement insertElement, IPelnemexRecord record, int occ, IRequestedField requestedField)
    {
      var fieldInfo = requestedField.FieldInformation;
      // IncludeField.Include decides per occurrence whether the sub field is output.
      if (!IncludeField.Include(record, requestedField, occ))
      {
        return;
      }

      XElement fieldElement = null;
      if (fieldInfo.IsEnumeration)
      {
        var data = record[fieldInfo.Tag, occ];
        fieldElement = EnumerationElement(fieldInfo, data);
      }
      else
      {
        fieldElement = new XElement(requestedField.FieldInformation.Name);
      }

      // A grouped sub field joins the occ-th group element when there is one, or starts a new
      // group element; an ungrouped one is added at the end of insertElement below.
      if (!string.IsNullOrWhiteSpace(fieldInfo.GroupName))
      {
        var groupElements = insertElement.Elements(fieldInfo.GroupName);
        if (groupElements != null && groupElements.Count() >= occ)
        {
          groupElements.ElementAt(occ - 1).Add(fieldElement);
        }
        else
        {
          insertElement.Add(new XElement(fieldInfo.GroupName, fieldElement));
        }
      }

      // A linked sub field takes its value from the record it points to: its nested sub fields
      // when requested, otherwise the index value.
      if (fieldInfo.IsLinked && !string.IsNullOrEmpty(fieldInfo.LinkRefTag))
      {
        var linkRef = record[fieldInfo.LinkRefTag, occ];
        if (!string.IsNullOrWhiteSpace(linkRef))
        {
          var linkedRecord = DatabaseEngine.ReadRecord(fieldInfo.LinkedDatabaseInfo, linkRef, defaultLanguage);
          if (linkedRecord != null)
          {
            if (requestedField.SubFields != null && requestedField.SubFields.Count > 0)
            {
              AddSubFields(fieldElement, linkedRecord, requestedField.SubFields);
            }
            else
            {
              fieldElement.Value = linkedRecord[fieldInfo.LinkIndexTag, 1];
            }
          }
        }
      }
      else if (!fieldInfo.IsEnumeration)
      {
        // A plain sub field takes the record's value; enumeration elements already hold theirs.
        fieldElement.Value = record[fieldInfo.Tag, occ];
      }

      if (string.IsNullOrWhiteSpace(fieldInfo.GroupName))
      {
        insertElement.Add(fieldElement);
      }
    }

    private bool MatchConditions(ISearchPage searchPage, IFieldInfo fieldInfo, int occ)
    {
      // Node operators combine child results: And, Or, and Not as left and not right; any other
      // operator gives false.
      var searchNode = searchPage as ISearchNode;
      if (searchNode != null)
      {
        switch (searchNode.BooleanOperator)
        {
          case BooleanOperator.And:
            return MatchConditions(searchNode.Lhs, fieldInfo, occ) && MatchConditions(searchNode.Rhs, fieldInfo, occ);
          case BooleanOperator.Or:
            return MatchConditions(searchNode.Lhs, fieldInfo, occ) || MatchConditions(searchNode.Rhs, fieldInfo, occ);
          case BooleanOperator.Not:
            return MatchConditions(searchNode.Lhs, fieldInfo, occ) && !MatchConditions(searchNode.Rhs, fieldInfo, occ);
          default:
            return false;
        }
      }

      var searchLeaf = searchPage as ISearchOnFieldLeaf;
      if (searchLeaf != null)
      {
        var targetFieldInfo = searchLeaf.TargetField.FieldInfo;
        // When the condition's target field shares a group with the output field, only the
        // target's value at this same occurrence is compared; otherwise the condition holds when
        // any occurrence of the target matches through RepFind, an exact ordinal comparison.
        if (!string.IsNullOrWhiteSpace(fieldInfo.GroupName) && fieldInfo.GroupName == targetFieldInfo.GroupName)
        {
          var data = GetField(targetFieldInfo.Tag, occ);
          switch (searchLeaf.Operator)
          {
            case SearchOperator.Equals:
              return data == searchLeaf.SearchValue;
            case SearchOperator.NotEquals:
              return data != searchLeaf.SearchValue;
            default:
              throw new NotImplementedException(string.Format("Operator '{0}' not implemented in conditional fields", searchLeaf.Operator));
          }
        }

        var foundOcc = RepFind(targetFieldInfo.Tag, searchLeaf.SearchValue);
        switch (searchLeaf.Operator)
        {
          case SearchOperator.Equals:
            return foundOcc > 0;
          case SearchOperator.NotEquals:
            return foundOcc == 0;
          default:
            throw new NotImplementedException(string.Format("Operator '{0}' not implemented in conditional fields", searchLeaf.Operator));
        }
      }

      return false;
    }

    private void InsertMultiLingualField(PelnemexXmlType xmlType, XElement recordElement, IFieldInfo fieldInfo, IPelnemexField pelnemexField, int occ)
    {
      // Grouped XML gives one element per occurrence with a value child per language, each with
      // language and invariant attributes; unstructured XML gives one element per language. A
      // plain value in a multilingual field gets an empty language attribute.
      if (pelnemexField.IsMultiLingual)
      {
        if (xmlType == PelnemexXmlType.Grouped)
        {
          var fieldElement = new XElement(fieldInfo.Name);
          foreach (var language in pelnemexField.MultiLingualData)
          {
            fieldElement.Add(new XElement(PelnemexXmlElement.Value,
              new XAttribute(PelnemexXmlElement.Lang, language.Key),
              new XAttribute(PelnemexXmlElement.Invariant, language.Value.Invariant),
              language.Value.Data));
          }

          InsertGroupedField(recordElement, fieldInfo.GroupName, occ, fieldElement);
          return;
        }

        foreach (var language in pelnemexField.MultiLingualData)
        {
          InsertField(recordElement, new XElement(fieldInfo.Name,
            new XAttribute(PelnemexXmlElement.Lang, language.Key),
            new XAttribute(PelnemexXmlElement.Invariant, language.Value.Invariant),
            language.Value.Data));
        }
      }
      else
      {
        var data = this[fieldInfo.Tag, occ];
        if (xmlType == PelnemexXmlType.Grouped)
        {
          var groupedElement = new XElement(fieldInfo.Name,
            new XElement(PelnemexXmlElement.Value, new XAttribute(PelnemexXmlElement.Lang, string.Empty), data));
          InsertGroupedField(recordElement, fieldInfo.GroupName, occ, groupedElement);
          return;
        }

        var fieldElement = new XElement(fieldInfo.Name, new XAttribute(PelnemexXmlElement.Lang, string.Empty), data);
        InsertField(recordElement, fieldElement);
      }
    }

    private void InsertGroupedField(XElement parentElement, string group, int occ, XElement xElement)
    {
      // Without a group name the element goes straight into the record in name order.
      if (!string.IsNullOrWhiteSpace(group))
      {
        InsertFieldInGroup(parentElement, group, occ, xElement);
        return;
      }

      InsertField(parentElement, xElement);
    }

    private XElement EnumerationElement(IFieldInfo fieldInfo, string data)
    {
      var enumerationElement = new XElement(fieldInfo.Name);
      // Empty data gives an empty element. Otherwise the stored value comes first with language
      // "neutral", followed by each non-blank text of the matching enumeration value, its language
      // written as the enum's integer value.
      if (!string.IsNullOrEmpty(data))
      {
        enumerationElement.Add(new XElement(PelnemexXmlElement.Value, new XAttribute(PelnemexXmlElement.Lang, "neutral"), data));
        var enumerationValue = fieldInfo.FindEnumerationValue(data);
        if (enumerationValue != null)
        {
          foreach (var languageText in enumerationValue.TextList)
          {
            if (!string.IsNullOrWhiteSpace(languageText.Text))
            {
              enumerationElement.Add(new XElement(PelnemexXmlElement.Value, new XAttribute(PelnemexXmlElement.Lang, (int)languageText.Language), languageText.Text));
            }
          }
        }
      }

      return enumerationElement;
    }

    private XElement ToXmlWithoutDatabaseInfo(IEnumerable<string> requestedFields)
    {
      var recordElement = new XElement(PelnemexXmlElement.Record);
      foreach (var tag in Tags)
      {
        // requestedFields filters by tag here. Each occurrence becomes an element named after its
        // tag holding the plain data, plus a child named after each language key.
        if (requestedFields == null || requestedFields.Contains(tag.Key))
        {
          foreach (var field in tag.Value)
          {
            var fieldElement = new XElement(tag.Key, field.Data);
            if (field.MultiLingualData != null)
            {
              foreach (var language in field.MultiLingualData)
              {
                fieldElement.Add(new XElement(language.Key, language.Value));
              }
            }

            InsertField(recordElement, fieldElement);
          }
        }
      }

      return recordElement;
    }

    /// <summary>
    /// Inserts an element in alphabetical order of the element names.
    /// </summary>
    private void InsertField(XElement recordElement, XElement xElement)
    {
      // Inserts before the first child whose name sorts after the new one, else appends. Example:
      // children a and c with new element b give a, b, c; an equal name goes after its namesakes,
      // so occurrences keep their order.
      foreach (var element in recordElement.Elements())
      {
        if (string.Compare(element.Name.ToString(), xElement.Name.ToString()) > 0)
        {
          element.AddBeforeSelf(xElement);
          return;
        }
      }

      recordElement.Add(xElement);
    }

    private void InsertFieldInGroup(XElement recordElement, string groupName, int occ, XElement insertNode)
    {
      var groupElements = recordElement.Elements(groupName);
      // When occ is beyond the existing group elements, one new group element holding the node is
      // inserted at its sorted place among the record's children; otherwise the node joins the
      // occ-th group element in name order.
      if (occ > groupElements.Count())
      {
        foreach (var element in recordElement.Elements())
        {
          if (string.Compare(element.Name.ToString(), groupName) > 0)
          {
            element.AddBeforeSelf(new XElement(groupName, insertNode));
            return;
          }
        }

        recordElement.Add(new XElement(groupName, insertNode));
        return;
      }

      InsertField(groupElements.ElementAt(occ - 1), insertNode);
    }

    /// <summary>
    /// Creates the xml of the record.
    /// </summary>
    /// <param name="memory">When false, inherited and non persistent fields are left out.</param>
    private string ToXml(bool memory)
    {
      var recordElement = CreateRecordElement();
      // Enumerates through the record's own cursor, one attribute per occurrence and language.
      foreach (var field in this)
      {
        var include = true;
        // Storage XML (memory false) leaves out inherited values and non-persistent fields;
        // ToString (memory true) keeps them.
        if (!memory && DatabaseInfo != null)
        {
          include = !field.Inherited && !DatabaseInfo.FieldInfoCollection.IsNonPersistent(field.Tag);
        }

        // The invariant attribute is written for any value of a field that is multilingual either
        // by its data or by its definition.
        var multiLingual = field.MultiLingual;
        if (!multiLingual && DatabaseInfo != null)
        {
          multiLingual = DatabaseInfo.FieldInfoCollection.IsMultiLingual(field.Tag);
        }

        if (include)
        {
          var fieldElement = new XElement(PelnemexXmlElement.Field,
            new XAttribute(PelnemexXmlElement.Tag, field.Tag),
            new XAttribute(PelnemexXmlElement.Occ, field.Occ));
          if (multiLingual)
          {
            fieldElement.Add(new XAttribute(PelnemexXmlElement.Invariant, field.Invariant));
          }
          if (field.Language != null)
          {
            fieldElement.Add(new XAttribute(PelnemexXmlElement.Lang, field.Language));
          }
          // Year 1 is DateTime's default, so only stamps that were set are written.
          if (field.Creation.Year > 1)
          {
            fieldElement.Add(new XAttribute(PelnemexXmlElement.Cd, IsoDate.ToString(field.Creation)));
          }
          if (field.CreationUser != null)
          {
            fieldElement.Add(new XAttribute(PelnemexXmlElement.Cu, field.CreationUser));
          }
          if (field.Modification.Year > 1)
          {
            fieldElement.Add(new XAttribute(PelnemexXmlElement.Md, IsoDate.ToString(field.Modification)));
          }
          if (field.ModificationUser != null)
          {
            fieldElement.Add(new XAttribute(PelnemexXmlElement.Mu, field.ModificationUser));
          }
          if (field.Data != null)
          {
            fieldElement.Value = field.Data;
          }

          recordElement.Add(fieldElement);
        }
      }

      using (var stringWriter = new StringWriter())
      {
        var settings = new XmlWriterSettings();
        // Entitize writes line breaks as character entities, so they are not normalized away when
        // the XML is read back.
        settings.NewLineHandling = NewLineHandling.Entitize;
        using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
        {
          var document = new XDocument(recordElement);
          document.Save(xmlWriter);
        }

        return stringWriter.ToString();
      }
    }

    public string Xml
    {
      // Storage form, without inherited and non-persistent fields.
      get { return ToXml(false); }
    }

    public override string ToString()
    {
      return ToXml(true);
    }

    /// <summary>
    /// Gets all occurrences (and languages) of a tag as field attributes.
    /// </summary>
    public IEnumerable<IPelnemexFieldAttribute> Select(string tag)
    {
      // Returns a new list with the attributes of each occurrence (one per language for
      // multilingual ones), numbered from 1; a missing tag gives an empty list.
      var result = new List<IPelnemexFieldAttribute>();
      if (tags.ContainsKey(tag))
      {
        var occ = 0;
        foreach (var field in tags[tag])
        {
          occ++;
          result.AddRange(field.ToFieldAttributes(tag, occ));
        }
      }

      return result;
    }

    internal virtual bool FromXml(string xml, FieldIgnoredDelegate callback)
    {
      using (var reader = new XmlTextReader(new StringReader(xml)))
      {
        // With no resolver set, external entities and DTD references in the XML are not fetched.
        reader.XmlResolver = null;
        var recordElement = XDocument.Load(reader).Element(PelnemexXmlElement.Record);
        var prirefAttribute = recordElement.Attribute(PelnemexXmlElement.Priref);
        // A missing priref attribute gives 0; creation and modification dates are parsed in the
        // current culture and left unchanged when absent.
        Priref = prirefAttribute != null ? int.Parse(prirefAttribute.Value) : 0;
        var creationAttribute = recordElement.Attribute(PelnemexXmlElement.Creation);
        if (creationAttribute != null)
        {
          Creation = DateTime.Parse(creationAttribute.Value);
        }
        var modificationAttribute = recordElement.Attribute(PelnemexXmlElement.Modification);
        if (modificationAttribute != null)
        {
          Modification = DateTime.Parse(modificationAttribute.Value);
        }

        // Returns true when linked fields were left out, which Init stores in Dirty.
        return ProccessFields(recordElement, callback);
      }
    }

    /// <summary>
    /// Reads the fields of the record element into the record.
    /// </summary>
    /// <returns>True if linked fields were left out.</returns>
    private bool ProccessFields(XElement recordElement, FieldIgnoredDelegate callBack)
    {
      // processedTags holds tags already read as domain or write-back tags of a linked field, so
      // their own elements are skipped when the loop reaches them.
      var fieldsIgnored = false;
      var processedTags = new List<string>();
      foreach (var fieldElement in recordElement.Elements(PelnemexXmlElement.Field))
      {
        var tag = fieldElement.Attribute(PelnemexXmlElement.Tag).Value;
        if (processedTags.Contains(tag))
        {
          continue;
        }

        var occ = int.Parse(fieldElement.Attribute(PelnemexXmlElement.Occ).Value);
        var invariantAttribute = fieldElement.Attribute(PelnemexXmlElement.Invariant);
        var invariant = invariantAttribute != null ? bool.Parse(invariantAttribute.Value) : false;
        var languageAttribute = fieldElement.Attribute(PelnemexXmlElement.Lang);
        var fieldInfo = Validate.Tag(tag, DatabaseInfo, Priref, ProcessingOptions);
        // Unless ReadLinkedFields is set, values of linked fields with a linkref tag, and of
        // merged fields under such a link, are not stored; they go to the callback and are left to
        // link resolution from the linkref.
        if (fieldInfo != null && !ProcessingOptions.HasFlag(RecordProcessingOptions.ReadLinkedFields))
        {
          if (fieldInfo.IsLinked && !string.IsNullOrWhiteSpace(fieldInfo.LinkRefTag))
          {
            callBack?.Invoke(Priref, tag, occ, languageAttribute?.Value, fieldElement.Value);
            fieldsIgnored = true;
            continue;
          }

          if (fieldInfo.IsMergedField && !string.IsNullOrWhiteSpace(fieldInfo.LinkFieldInfo.LinkRefTag))
          {
            callBack?.Invoke(Priref, tag, occ, languageAttribute?.Value, fieldElement.Value);
            fieldsIgnored = true;
            continue;
          }
        }

        // A linked field first has its domain and write-back tags read, so they are in place
        // before the linked value's link lookup uses them.
        if (fieldInfo != null && fieldInfo.IsLinked)
        {
          if (!string.IsNullOrWhiteSpace(fieldInfo.LinkDomainTag))
          {
            var domainElements = recordElement.Elements(PelnemexXmlElement.Field)
              .Where(f => f.Attribute(PelnemexXmlElement.Tag).Value == fieldInfo.LinkDomainTag);
            // The domain value is the occ-th element of the domain tag in document order, read
            // with its own occurrence, language and invariant attributes.
            if (domainElements.Count() >= occ)
            {
              var domainElement = domainElements.ElementAt(occ - 1);
              if (domainElement != null)
              {
                var domainOcc = int.Parse(domainElement.Attribute(PelnemexXmlElement.Occ).Value);
                var domainInvariant = domainElement.Attribute(PelnemexXmlElement.Invariant) != null ? bool.Parse(domainElement.Attribute(PelnemexXmlElement.Invariant).Value) : false;
                var domainLanguage = domainElement.Attribute(PelnemexXmlElement.Lang);
                ProccessField(domainElement, fieldInfo.LinkDomainTag, domainOcc, domainInvariant, domainLanguage);
              }
            }

            processedTags.Add(fieldInfo.LinkDomainTag);
          }

          var writeBackTagList = fieldInfo.WriteBackTagList;
          if (writeBackTagList != null && writeBackTagList.Count > 0)
          {
            // All elements of each write-back source tag are read.
            foreach (var writeBackField in fieldInfo.WriteBackTagList)
            {
              var writeBackElements = recordElement.Elements(PelnemexXmlElement.Field)
                .Where(f => f.Attribute(PelnemexXmlElement.Tag).Value == writeBackField.Source);
              foreach (var writeBackElement in writeBackElements)
              {
                var writeBackOcc = int.Parse(writeBackElement.Attribute(PelnemexXmlElement.Occ).Value);
                var writeBackInvariant = writeBackElement.Attribute(PelnemexXmlElement.Invariant) != null ? bool.Parse(writeBackElement.Attribute(PelnemexXmlElement.Invariant).Value) : false;
                var writeBackLanguage = writeBackElement.Attribute(PelnemexXmlElement.Lang);
                ProccessField(writeBackElement, writeBackField.Source, writeBackOcc, writeBackInvariant, writeBackLanguage);
              }

              processedTags.Add(writeBackField.Source);
            }
          }
        }

        // Then the element itself is stored.
        ProccessField(fieldElement, tag, occ, invariant, languageAttribute);
      }

      return fieldsIgnored;
    }

    private void ProccessField(XElement fieldElement, string tag, int occ, bool invariant, XAttribute languageAttribute)
    {
      IPelnemexField pelnemexField;
      // NoLinkRefLookup stores linked values without searching the linked database.
      var resolveLink = !ProcessingOptions.HasFlag(RecordProcessingOptions.NoLinkRefLookup);
      if (languageAttribute != null)
      {
        // Same invariant rule as the copy constructor: declared, or the culture's two-letter name
        // equals the invariant culture's, or the culture is not found.
        if (!invariant)
        {
          try
          {
            invariant = CultureInfo.GetCultureInfo(languageAttribute.Value).TwoLetterISOLanguageName ==
                        CultureInfo.InvariantCulture.TwoLetterISOLanguageName;
          }
          catch (CultureNotFoundException)
          {
            invariant = true;
          }
        }

        pelnemexField = SetFieldInternal(tag, occ, languageAttribute.Value, fieldElement.Value, invariant, resolveLink);
      }
      else
      {
        // Without a language, a multilingual field goes under the default language as invariant
        // when ExitLanguages is set and a default exists.
        var fieldInfo = Validate.Tag(tag, DatabaseInfo, Priref, ProcessingOptions);
        if (fieldInfo != null && fieldInfo.IsMultiLingual &&
            !string.IsNullOrWhiteSpace(defaultLanguage) &&
            ProcessingOptions.HasFlag(RecordProcessingOptions.ExitLanguages))
        {
          pelnemexField = SetFieldInternal(tag, occ, defaultLanguage, fieldElement.Value, true, resolveLink);
        }
        else
        {
          pelnemexField = SetFieldInternal(tag, occ, fieldElement.Value, resolveLink);
        }
      }

      // Creation and modification stamps and users from the element are copied onto the stored
      // occurrence, with dates parsed in the current culture.
      var creationAttribute = fieldElement.Attribute(PelnemexXmlElement.Cd);
      if (creationAttribute != null)
      {
        pelnemexField.Creation = DateTime.Parse(creationAttribute.Value);
      }
      var creationUserAttribute = fieldElement.Attribute(PelnemexXmlElement.Cu);
      if (creationUserAttribute != null)
      {
        pelnemexField.CreationUser = creationUserAttribute.Value;
      }
      var modificationAttribute = fieldElement.Attribute(PelnemexXmlElement.Md);
      if (modificationAttribute != null)
      {
        pelnemexField.Modification = DateTime.Parse(modificationAttribute.Value);
      }
      var modificationUserAttribute = fieldElement.Attribute(PelnemexXmlElement.Mu);
      if (modificationUserAttribute != null)
      {
        pelnemexField.ModificationUser = modificationUserAttribute.Value;
      }
    }

    public IEnumerator<IPelnemexFieldAttribute> GetEnumerator()
    {
      // Returns the record itself, so the record is its own enumerator; each foreach ends with
      // Dispose, which rewinds the shared cursor.
      return this;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public void Dispose()
    {
      // foreach calls Dispose at its end, so leaving a loop early still rewinds the cursor.
      Reset();
    }

    public bool MoveNext()
    {
      // First call: an empty record ends at once; otherwise the cursor moves to the first tag,
      // occurrence and language.
      if (tagIndex == -1)
      {
        if (tags.Count == 0)
        {
          return false;
        }

        tagIndex++;
        occurrenceIndex = languageIndex = 0;
        return tagIndex < tags.Count;
      }

      var tag = tags.ElementAt(tagIndex);
      var field = tag.Value[occurrenceIndex];
      // A multilingual occurrence steps through its languages first; past the last language it
      // moves to the next occurrence, and past the last occurrence to the next tag. Reaching the
      // end resets the cursor and returns false.
      if (field.IsMultiLingual)
      {
        languageIndex++;
        if (languageIndex == field.LanguageCount)
        {
          languageIndex = 0;
          occurrenceIndex++;
          if (occurrenceIndex == tag.Value.Count)
          {
            occurrenceIndex = 0;
            tagIndex++;
            if (tagIndex < tags.Count)
            {
              return true;
            }

            Reset();
            return false;
          }
        }

        return true;
      }

      // A plain occurrence moves straight to the next occurrence or tag. Example: tag A with two
      // occurrences and tag B with one give A/1, A/2, B/1 and then false.
      occurrenceIndex++;
      if (occurrenceIndex == tag.Value.Count)
      {
        languageIndex = occurrenceIndex = 0;
        tagIndex++;
        if (tagIndex < tags.Count)
        {
          return true;
        }

        Reset();
        return false;
      }

      return true;
    }

    public void Reset()
    {
      // Only tagIndex is rewound; MoveNext zeroes the other indexes on its first call.
      tagIndex = -1;
    }

    object IEnumerator.Current
    {
      get { return Current; }
    }

    public IPelnemexFieldAttribute Current
    {
      get
      {
        // Built fresh on each read from the cursor; Occ is 1-based, and a multilingual occurrence
        // reports the language entry's own data, flags and stamps.
        var tag = tags.ElementAt(tagIndex);
        var field = tag.Value[occurrenceIndex];
        if (field.IsMultiLingual)
        {
          var language = field.GetLanguage(languageIndex);
          var languageField = language.Value;
          return new PelnemexFieldAttribute
          {
            Tag = tag.Key,
            Occ = occurrenceIndex + 1,
            Language = language.Key,
            Data = languageField.Data,
            Invariant = languageField.Invariant,
            MultiLingual = true,
            Inherited = languageField.IsInherited,
            Creation = languageField.Creation,
            CreationUser = languageField.CreationUser,
            Modification = languageField.Modification,
            ModificationUser = languageField.ModificationUser
          };
        }

        return new PelnemexFieldAttribute
        {
          Tag = tag.Key,
          Occ = occurrenceIndex + 1,
          Data = field.Data,
          Inherited = field.IsInherited,
          Creation = field.Creation,
          CreationUser = field.CreationUser,
          Modification = field.Modification,
          ModificationUser = field.ModificationUser
        };
      }
    }

    /// <summary>
    /// Writes the record in tagged format.
    /// </summary>
    public void DumpTagged(StreamWriter streamWriter)
    {
      // Tagged format: a "%0" line with the priref, one "tag data" line per field value with each
      // line break in the data followed by three spaces, and "**" closing the record.
      streamWriter.WriteLine(string.Format("%0 {0}", Priref));
      foreach (var field in this)
      {
        streamWriter.WriteLine(field.Tag + " " + field.Data.Replace("\r\n", "\r\n   "));
      }
      streamWriter.WriteLine("**");
    }

    public bool Match(ISearchPage searchPage)
    {
      // Structural match: Or, Not (left and not right) and And combine children; When and WhenNot
      // compare occurrence numbers, matching when both sides hit a shared occurrence, or when left
      // hits one that right does not. A leaf on its own counts as a match.
      var searchNode = searchPage as ISearchNode;
      if (searchNode != null)
      {
        switch (searchNode.BooleanOperator)
        {
          case BooleanOperator.Or:
            return Match(searchNode.Lhs) || Match(searchNode.Rhs);
          case BooleanOperator.Not:
            return Match(searchNode.Lhs) && !Match(searchNode.Rhs);
          case BooleanOperator.When:
            return WhenResult(MatchingOccurrences(searchNode.Lhs), MatchingOccurrences(searchNode.Rhs)).Count > 0;
          case BooleanOperator.WhenNot:
            return WhenNotResult(MatchingOccurrences(searchNode.Lhs), MatchingOccurrences(searchNode.Rhs)).Count > 0;
          default:
            return Match(searchNode.Lhs) && Match(searchNode.Rhs);
        }
      }

      return true;
    }

    public bool MatchSequential(ISearchPage searchPage)
    {
      // Evaluates leaves against the data, stopping at the first matching occurrence; pages that
      // are neither nodes nor field leaves count as matches, and When operators fall to the And
      // branch here.
      var searchNode = searchPage as ISearchNode;
      if (searchNode != null)
      {
        switch (searchNode.BooleanOperator)
        {
          case BooleanOperator.Or:
            return MatchSequential(searchNode.Lhs) || MatchSequential(searchNode.Rhs);
          case BooleanOperator.Not:
            return MatchSequential(searchNode.Lhs) && !MatchSequential(searchNode.Rhs);
          default:
            return MatchSequential(searchNode.Lhs) && MatchSequential(searchNode.Rhs);
        }
      }

      return !(searchPage is ISearchOnFieldLeaf) || MatchingOccurrences(searchPage, true).Count > 0;
    }

    private List<int> MatchingOccurrences(ISearchPage searchPage, bool anyMatch = false)
    {
      // Any operator node here becomes the intersection of its children's occurrence lists.
      var searchNode = searchPage as ISearchNode;
      if (searchNode != null)
      {
        return WhenResult(MatchingOccurrences(searchNode.Lhs), MatchingOccurrences(searchNode.Rhs));
      }

      var searchLeaf = searchPage as ISearchOnFieldLeaf;
      var hits = new List<int>();
      var tag = searchLeaf.TargetField.FieldInfo.Tag;
      // The language is used only when the leaf names one and the field is multilingual; a missing
      // language value counts as empty text.
      var useLanguage = !string.IsNullOrWhiteSpace(searchLeaf.TargetField.Language) && searchLeaf.TargetField.FieldInfo.IsMultiLingual;
      List<IPelnemexField> occurrences;
      if (Tags.TryGetValue(tag, out occurrences))
      {
        for (var occ = 1; occ <= occurrences.Count; occ++)
        {
          string data;
          if (useLanguage)
          {
            data = this[tag, occ, searchLeaf.TargetField.Language] ?? string.Empty;
          }
          else
          {
            data = this[tag, occ].ToString();
          }

          if (Match(searchLeaf, data))
          {
            hits.Add(occ);
            // anyMatch returns after the first hit, which is all MatchSequential needs.
            if (anyMatch)
            {
              return hits;
            }
          }
        }
      }

      return hits;
    }

    private bool Match(ISearchOnFieldLeaf searchLeaf, string data)
    {
      // From and To are inclusive bounds, Greater and Smaller exclusive; other operators throw.
      switch (searchLeaf.Operator)
      {
        case SearchOperator.Equals:
          return Compare.Equals(searchLeaf, data);
        case SearchOperator.NotEquals:
          return !Compare.Equals(searchLeaf, data);
        case SearchOperator.Greater:
          return Compare.Greater(searchLeaf, data);
        case SearchOperator.From:
          return Compare.GreaterEquals(searchLeaf, data);
        case SearchOperator.Smaller:
          return Compare.Smaller(searchLeaf, data);
        case SearchOperator.To:
          return Compare.SmallerEquals(searchLeaf, data);
        default:
          throw new NotImplementedException();
      }
    }

    private List<int> WhenResult(List<int> leftHits, List<int> rightHits)
    {
      // Intersection keeping the left order. Example: left 1, 2, 3 and right 2, 3, 5 give 2, 3. A
      // number repeated on both sides is added once per pair.
      var result = new List<int>();
      foreach (var leftHit in leftHits)
      {
        foreach (var rightHit in rightHits)
        {
          if (leftHit == rightHit)
          {
            result.Add(leftHit);
          }
        }
      }

      return result;
    }

    private List<int> WhenNotResult(List<int> leftHits, List<int> rightHits)
    {
      var result = new List<int>();
      // Left occurrences absent from the right list. Example: left 1, 2, 3 and right 2 give 1, 3;
      // a null or empty right list returns all of left.
      if (rightHits == null || rightHits.Count == 0)
      {
        result.AddRange(leftHits);
      }
      else
      {
        foreach (var leftHit in leftHits)
        {
          if (!rightHits.Contains(leftHit))
          {
            result.Add(leftHit);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// This method removes the occurrences of the fields at the end of a field.
    /// </summary>
    internal void RemoveTrailingWhiteSpaceFields()
    {
      // Keys are copied with ToList so whole tags can be removed inside the loop.
      foreach (var tagToRemove in this.Tags.Keys.ToList())
      {
        // Walks each tag from its last occurrence backwards and deletes until an occurrence with
        // data is met. Example: "a", "", " " loses occurrences 3 and 2 and keeps "a"; empty
        // occurrences before the last filled one stay.
        for (var occurrence = this.RepCount(tagToRemove); occurrence > 0; occurrence--)
        {
          var fields = this.tags[tagToRemove];
          var data = string.Empty;
          if (occurrence <= fields.Count)
          {
            var field = fields[occurrence - 1];
            // Only a resolved occurrence counts as holding data here, with the first language
            // entry standing for a multilingual one.
            if (field.Resolved)
            {
              if (field.IsMultiLingual)
              {
                if (field.MultiLingualData.Count() > 0)
                {
                  var first = field.MultiLingualData.ElementAt(0);
                  data = first.Value.Data;
                }
              }
              else
              {
                data = field.Data;
              }
            }
          }

          if (!string.IsNullOrWhiteSpace(data))
          {
            break;
          }

          var toBeRemoved = this.Tags[tagToRemove][occurrence - 1];
          var empty = true;
          // A multilingual occurrence with any non-empty language entry also stops the removal.
          if (toBeRemoved != null && toBeRemoved.IsMultiLingual)
          {
            foreach (var langField in toBeRemoved.MultiLingualData)
            {
              if (!string.IsNullOrEmpty(langField.Value.Data))
              {
                empty = false;
                break;
              }
            }
          }

          if (!empty)
          {
            break;
          }

          // DeleteInternal removes the tag key when its last occurrence goes, which can only
          // happen in the final iteration for that tag.
          this.DeleteInternal(tagToRemove, occurrence);
        }
      }
    }

    /// <summary>
    /// Determines whether the target field of the search leaf holds the search value,
    /// ignoring case and diacritics.
    /// </summary>
    /// <param name="searchOnField">The field and its options to evaluate.</param>
    /// <returns>True if an occurrence matches.</returns>
    public bool MatchExact(ISearchOnFieldLeaf searchOnField)
    {
      // Option 1280 makes RepFind ignore case and non-spacing marks, searching from occurrence 1;
      // a leaf without a target field or field information gives false.
      var targetField = searchOnField.TargetField;
      if (targetField != null)
      {
        var fieldInfo = targetField.FieldInfo;
        if (fieldInfo != null)
        {
          return this.RepFind(fieldInfo.Tag, 1, searchOnField.SearchValue, 1280) > 0;
        }
      }

      return false;
    }

    public void Lock()
    {
      // Takes the lock only when the current user does not already hold it.
      if (DatabaseEngine?.WhoLockedRecord(DatabaseInfo.BaseName, Priref) != DatabaseEngine.User)
      {
        DatabaseEngine.AddLock(DatabaseInfo.BaseName, Priref, DatabaseEngine.User);
        // Commit is required here as records might get locked very early in the process and keeping the database locked while 
        // long proceses are running should not be preferable.
        DatabaseEngine.Commit();
      }
    }

    public int RepCountEx(string tag)
    {
      // Temporarily return 1 when priref is asked
      if (tag == "%0")
      {
        return 1;
      }

      // With DatabaseInfo, an unknown field counts 0. Linked fields are counted by their linkref
      // occurrences and merged fields by their parent's linkref occurrences, since the linkref
      // holds the stored prirefs while the display values may not be resolved yet.
      if (DatabaseInfo != null)
      {
        var fieldInfo = DatabaseInfo.FindFieldByTagOrName(tag);
        if (fieldInfo == null)
        {
          return 0;
        }

        if (fieldInfo.IsLinked && !String.IsNullOrWhiteSpace(fieldInfo.LinkRefTag))
        {
          // Linked fields are extented with the LinkRefTag
          return TagCount(fieldInfo.LinkRefTag);
        }

        if (fieldInfo.IsMergedField)
        {
          // Merged fields are extented with the LinkRefTag from the LinkFieldInfo (ParentField)
          var parentFieldInfo = fieldInfo.LinkFieldInfo;
          if (parentFieldInfo != null)
          {
            return TagCount(parentFieldInfo.LinkRefTag);
          }
        }
      }
      // Without DatabaseInfo, and for plain fields, the stored occurrences are counted.
      return TagCount(tag);
    }

    private int TagCount(string tag)
    {
      // Blank or missing tags count 0.
      if (String.IsNullOrWhiteSpace(tag))
      {
        return 0;
      }

      List<IPelnemexField> list;
      if (!this.Tags.TryGetValue(tag, out list))
      {
        return 0;
      }
      return list.Count;
    }

    public IPelnemexField GetPelnemexFieldEx(string tag, int occ)
    {
      // The priref is returned as a field of its own
      if (tag == "%0")
      {
        // The priref is wrapped in a new field object, not stored in the record.
        return new PelnemexField(Priref.ToString());
      }

      // Without DatabaseInfo the stored occurrence is returned; an out-of-range occ throws and a
      // missing tag gives null.
      if (DatabaseInfo == null)
      {
        List<IPelnemexField> occurences;
        if (Tags.TryGetValue(tag, out occurences))
        {
          if (occ < 1 || occ > occurences.Count)
          { // Occurence not found
            throw new InvalidOccurrenceException(Priref, tag, occ, DatabaseInfo);
          }

          return occurences[occ - 1];
        }
        return null;
      }

      // When DatabaseInfo is known continue resolving a tag first, the result will come back as an IPelnemexField

      var fieldInfo = DatabaseInfo.FindFieldByTagOrName(tag);
      // With DatabaseInfo an unknown tag throws, and so does an occ above 1 on a field that is not
      // repeated.
      if (fieldInfo == null)
      { // Field information not found
        throw new TagNotFoundException(tag, DatabaseInfo, Priref);
      }

      if (occ > 1 && !fieldInfo.Repeated)
      {
        throw new FieldNotRepeatedException(this, fieldInfo.Name, DatabaseInfo.BaseName);
      }
      // A linked field with a linkref tag returns the index-tag field of the linked record through
      // RecordCache, found by the numeric linkref at occ, or null when that linkref is missing or
      // not numeric; a linked field without a linkref tag returns the stored occurrence.
      if (fieldInfo.IsLinked)
      { // Link field can hold link refs
        string linkref = fieldInfo.LinkRefTag;
        if (string.IsNullOrWhiteSpace(linkref))
        {
          List<IPelnemexField> field;
          if (Tags.TryGetValue(tag, out field))
          {
            return field[occ - 1];
          }
          return null;
        }

        string linkRefIndex = fieldInfo.LinkIndexTag;
        List<IPelnemexField> linkrefFields;
        int linkRefValue;
        if (Tags.TryGetValue(linkref, out linkrefFields) && int.TryParse(linkrefFields[occ - 1].Data, out linkRefValue))
        {
          return RecordCache.GetPelnemexField(DatabaseEngine, fieldInfo.LinkedDatabaseInfo, linkRefValue, linkRefIndex);
        }

        return null;
      }
      // A merged field finds its source tag in the parent's merge list and returns that field of
      // the linked record named by the parent's linkref at occ.
      if (fieldInfo.IsMergedField)
      {
        var linkrefFieldInfo = fieldInfo.LinkFieldInfo;
        if (linkrefFieldInfo == null)
        {
          throw new Exception(string.Format("Link field not found for merged field {0} in database {1}", fieldInfo.Tag, DatabaseInfo.BaseName));
        }

        string mergeTag = null;
        foreach (var mergedFields in linkrefFieldInfo.MergeTagList)
        {
          if (mergedFields.Destination == tag)
          {
            mergeTag = mergedFields.Source;
            break;
          }
        }

        List<IPelnemexField> linkrefFieldPelnemexFieldList;
        int linkRefValue;
        if (Tags.TryGetValue(linkrefFieldInfo.LinkRefTag, out linkrefFieldPelnemexFieldList)
            && int.TryParse(linkrefFieldPelnemexFieldList[occ - 1].Data, out linkRefValue))
        {
          return RecordCache.GetPelnemexField(DatabaseEngine, linkrefFieldInfo.LinkedDatabaseInfo, linkRefValue, mergeTag);
        }

        return null;
      }
      // Plain fields return the stored occurrence, or null when the tag is absent.
      List<IPelnemexField> fields;
      if (Tags.TryGetValue(tag, out fields))
      {
        return fields[occ - 1];
      }
      return null;
    }

    private bool InheritField(IPelnemexRecord record, string tag, string linkRefTag, int linkRef, List<int> prirefs)
    {

      // Ancestors are read through RecordCache from this record's own database. When the ancestor
      // has non-blank values of the tag, they are set on the given record with the inherited flag
      // and true is returned.
      var linkedRecord = RecordCache.ReadRecord(DatabaseEngine, DatabaseInfo, linkRef);
      if (linkedRecord != null)
      {
        if (linkedRecord.RepCount(tag) > 0)
        {
          var changed = false;
          for (var i = 1; i <= linkedRecord.RepCount(tag); i++)
          {
            var fieldLinkedRecordField = linkedRecord.GetField(tag, i);
            if (!string.IsNullOrWhiteSpace(fieldLinkedRecordField))
            {
              record.SetField(tag, i, fieldLinkedRecordField, true);
              changed = true;
            }
          }

          if (changed)
          {
            return true;
          }
        }

        // Otherwise the ancestor's own linkref at occurrence 1 leads one level further up; prirefs
        // records the path so a loop throws CircularReferenceException. Returns false at the top
        // of the hierarchy or when a record is missing.
        var adl = linkedRecord.GetPelnemexFieldEx(linkRefTag, 1);
        if (adl != null && !String.IsNullOrWhiteSpace(adl.Data))
        {
          int linkPriref = System.Convert.ToInt32(adl.Data);
          if (prirefs.Contains(linkPriref))
          {
            throw new CircularReferenceException(record.DatabaseInfo.BaseName, linkRefTag, linkPriref);
          }

          prirefs.Add(linkPriref);

          return InheritField(linkedRecord, tag, linkRefTag, linkPriref, prirefs);
        }
      }
      return false;
    }

    /// <summary>
    /// Method inspect heritable tags, when the data for such tag is not available, we examine the linkref tags, and if available,
    /// we traverse the linked records with the call to Inheritfield. Traversing the data will set the tag, flag to Inherited true on the 
    /// field that has been set with data.
    /// </summary>
    private void InheritData()
    {
      if (ProcessingOptions.HasFlag(RecordProcessingOptions.ReadLinkedRecordRaw))
      {
        return;
      }

      // Returns early when there are no hierarchy fields, no numeric linkref values or no
      // inheritable fields.
      if (DatabaseInfo.HierarchyFields.Count() == 0)
      {
        return;
      }

      Dictionary<string, List<int>> linkrefData = new Dictionary<string, List<int>>();

      // First, find the linkref for the hierarchy tag
      foreach (var f in DatabaseInfo.HierarchyFields)
      {
        // Collects the values that parse as integers for each hierarchy linkref tag; other values
        // are ignored.
        List<IPelnemexField> fieldList;
        if (Tags.TryGetValue(f.LinkRefTag, out fieldList) && fieldList.Count > 0)
        {
          List<int> values = new List<int>();
          foreach (var fld in fieldList)
          {
            int linkref = 0;
            if (int.TryParse(fld.Data, out linkref))
            {
              values.Add(linkref);
            }
          }

          if (values.Count > 0)
          {
            linkrefData.Add(f.LinkRefTag, values);
          }
        }
      }
      if (linkrefData.Count == 0)
      {
        return;
      }

      // If there are no tags to inherit, this procedure need not be done
      if (DatabaseInfo.InheritableFields.Count() == 0)
      {
        return;
      }

      // Set before any ancestor is read, so records built from XML in the meantime skip their own
      // inheritance; the finally block clears it again.
      inheritingData = true;

      try
      {
        // Do the deed
        foreach (var inheritField in DatabaseInfo.InheritableFields)
        {
          // Only inheritable fields with a blank first occurrence are filled. Linkref values are
          // tried in order, each with its own priref history, and the first that yields data ends
          // the search for that field.
          if (string.IsNullOrWhiteSpace(GetField(inheritField.Tag, 1)))
          {
            foreach (string tagKey in linkrefData.Keys)
            {
              // We follow a special mehcanism to exit loops, see below after processing the loops
              var exitLoop = false;

              foreach (int linkRefTagValue in linkrefData[tagKey])
              {
                List<int> prirefHistory = new List<int>(); // We must keep track of refs to avoid circular references
                prirefHistory.Add(linkRefTagValue);
                if (InheritField(this, inheritField.Tag, tagKey, linkRefTagValue, prirefHistory))
                {
                  exitLoop = true;
                  break; // exit mid-loop when value(s) found
                }
              }

              if (exitLoop)
              {
                break; // explicit exit from outer loop
              }
            }
          }
        }
      }
      catch (Exception)
      {
        inheritingData = false;
        throw;
      }
      finally
      {
        inheritingData = false;
      }
    }
  }
}
