using System;
using System.Collections.Generic;
using System.Linq;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;

namespace Pelnemex.Record
{
  /// <summary>
  /// One occurrence of a field in a record: its data, or for a multilingual field its data per language,
  /// with the creation and modification details.
  /// </summary>
  public class PelnemexField : IPelnemexField
  {
    /// <summary>
    /// Holds the data only while MultiLingualData is null or empty. Once a language is added, Data
    /// reads and writes the language values instead.
    /// </summary>
    private string data;

    private bool isInherited;

    private DateTime creation;

    private string creationUser;

    private DateTime modification;

    private string modificationUser;

    /// <summary>
    /// The language value set last; the details set after it (inherited, creation, modification) belong to that language.
    /// </summary>
    private IPelnemexField languageField;

    /// <summary>
    /// An empty field occurrence.
    /// </summary>
    public PelnemexField()
    {
    }

    /// <summary>
    /// A field occurrence holding the given data.
    /// </summary>
    /// <param name="data">The data.</param>
    public PelnemexField(string data)
    {
      this.data = data;
    }

    /// <summary>
    /// The language in which data set without a language is stored in a multilingual field.
    /// </summary>
    public string DefaultLanguage { get; set; }

    /// <summary>
    /// The data of the field; for a multilingual field the data in the default language (else the first language).
    /// </summary>
    /// <exception cref="LanguageIsRequiredException">Set on a multilingual field without a default language.</exception>
    public string Data
    {
      get
      {
        if (!IsMultiLingual)
        {
          return data;
        }

        IPelnemexField field;
        // Without a default language, or when that language has no value, the first language in
        // dictionary order is returned.
        return !string.IsNullOrEmpty(DefaultLanguage) && MultiLingualData.TryGetValue(DefaultLanguage, out field)
          ? field.Data
          : MultiLingualData.First().Value.Data;
      }
      set
      {
        if (!IsMultiLingual)
        {
          data = value;
          return;
        }

        // A multilingual field without a default language has no way to tell which language to
        // overwrite.
        if (string.IsNullOrEmpty(DefaultLanguage))
        {
          throw new LanguageIsRequiredException();
        }

        // SetData also makes the default language the target of the detail setters called next.
        SetData(DefaultLanguage, false, value);
      }
    }

    /// <summary>
    /// The data per language code (null for a field without languages).
    /// </summary>
    public Dictionary<string, IPelnemexField> MultiLingualData { get; set; }

    /// <summary>
    /// Whether the field holds data per language.
    /// </summary>
    public bool IsMultiLingual
    {
      // An empty dictionary counts as no languages, so the field then falls back to its plain
      // data.
      get { return MultiLingualData != null && MultiLingualData.Count > 0; }
    }

    /// <summary>
    /// The number of languages of the field.
    /// </summary>
    public int LanguageCount
    {
      get { return MultiLingualData == null ? 0 : MultiLingualData.Count; }
    }

    /// <summary>
    /// Whether the (language) value is not language dependent.
    /// </summary>
    public bool Invariant { get; set; }

    /// <summary>
    /// Whether the field holds its final data (links resolved).
    /// </summary>
    public bool Resolved { get; set; }

    /// <summary>
    /// Whether the data is inherited from a broader record.
    /// </summary>
    public bool IsInherited
    {
      get { return isInherited; }
      set
      {
        isInherited = value;
        // Forwarded so that a detail set right after SetData also lands on that language value.
        // Creation, CreationUser, Modification and ModificationUser follow the same rule.
        if (languageField != null)
        {
          languageField.IsInherited = value;
        }
      }
    }

    /// <summary>
    /// Creation date/time.
    /// </summary>
    public DateTime Creation
    {
      get { return creation; }
      set
      {
        creation = value;
        if (languageField != null)
        {
          languageField.Creation = value;
        }
      }
    }

    /// <summary>
    /// Creation user.
    /// </summary>
    public string CreationUser
    {
      get { return creationUser; }
      set
      {
        creationUser = value;
        if (languageField != null)
        {
          languageField.CreationUser = value;
        }
      }
    }

    /// <summary>
    /// Last modification date/time.
    /// </summary>
    public DateTime Modification
    {
      get { return modification; }
      set
      {
        modification = value;
        if (languageField != null)
        {
          languageField.Modification = value;
        }
      }
    }

    /// <summary>
    /// Last modification user.
    /// </summary>
    public string ModificationUser
    {
      get { return modificationUser; }
      set
      {
        modificationUser = value;
        if (languageField != null)
        {
          languageField.ModificationUser = value;
        }
      }
    }

    /// <summary>
    /// Gets the data in a language: for a field without languages its data; for a multilingual field
    /// the data in that language, else an invariant value, else an empty string.
    /// </summary>
    /// <param name="language">Language code.</param>
    public string GetData(string language)
    {
      if (!IsMultiLingual)
      {
        return Data;
      }

      IPelnemexField field;
      // A null language is looked up as the empty key.
      if (!MultiLingualData.TryGetValue(language ?? string.Empty, out field))
      {
        // A missing language falls back to the first value marked invariant.
        field = MultiLingualData.Values.FirstOrDefault(f => f.Invariant);
      }

      return field == null ? string.Empty : field.Data;
    }

    /// <summary>
    /// Sets the data in a language; without a language the data of the field is set.
    /// </summary>
    /// <param name="language">Language code.</param>
    /// <param name="invariant">Whether the value is not language dependent.</param>
    /// <param name="value">The data.</param>
    public void SetData(string language, bool invariant, string value)
    {
      if (string.IsNullOrEmpty(language))
      {
        // Without a language this goes through Data, which throws for a multilingual field lacking
        // a default language.
        Data = value;
        return;
      }

      if (MultiLingualData == null)
      {
        MultiLingualData = new Dictionary<string, IPelnemexField>();
      }

      IPelnemexField field;
      if (!MultiLingualData.TryGetValue(language, out field))
      {
        MultiLingualData[language] = field = new PelnemexField();
      }

      field.Data = value;
      field.Invariant = invariant;
      // Remembered so that IsInherited, Creation and the other details set next are copied to this
      // language value.
      languageField = field;
    }

    /// <summary>
    /// Gets a language of a multilingual field.
    /// </summary>
    /// <param name="index">0-based index of the language.</param>
    /// <returns>The language code and its value.</returns>
    public KeyValuePair<string, IPelnemexField> GetLanguage(int index)
    {
      // The index follows the dictionary's enumeration order, which is the order MoveNext and
      // Current in PelnemexRecord walk.
      return MultiLingualData.ElementAt(index);
    }

    /// <summary>
    /// Creates a copy of the field, languages included.
    /// </summary>
    public IPelnemexField Clone()
    {
      var clone = (PelnemexField)MemberwiseClone();
      // MemberwiseClone copies the reference to the original's language value. It is cleared so
      // that setting details on the clone leaves the original alone.
      clone.languageField = null;
      if (MultiLingualData != null)
      {
        // Language values are cloned one by one, so the copy shares no language value with the
        // original.
        clone.MultiLingualData = MultiLingualData.ToDictionary(language => language.Key, language => language.Value.Clone());
      }

      return clone;
    }

    /// <summary>
    /// Gets the field as field attributes: one for each language of a multilingual field, else one.
    /// </summary>
    /// <param name="tag">Tag of the field.</param>
    /// <param name="occ">1-based occurrence of the field.</param>
    public IEnumerable<IPelnemexFieldAttribute> ToFieldAttributes(string tag, int occ)
    {
      if (!IsMultiLingual)
      {
        return new[] { ToFieldAttribute(tag, occ, null, this) };
      }

      return MultiLingualData.Select(language => ToFieldAttribute(tag, occ, language.Key, language.Value)).ToList();
    }

    private static IPelnemexFieldAttribute ToFieldAttribute(string tag, int occ, string language, IPelnemexField field)
    {
      // Invariant and MultiLingual are only set for a language value. A field without languages
      // always gives false for both.
      return new PelnemexFieldAttribute
      {
        Tag = tag,
        Occ = occ,
        Language = language,
        Data = field.Data,
        Invariant = language != null && field.Invariant,
        MultiLingual = language != null,
        Inherited = field.IsInherited,
        Creation = field.Creation,
        CreationUser = field.CreationUser,
        Modification = field.Modification,
        ModificationUser = field.ModificationUser
      };
    }

    /// <summary>
    /// Returns the data of the field.
    /// </summary>
    public override string ToString()
    {
      return Data;
    }
  }
}
