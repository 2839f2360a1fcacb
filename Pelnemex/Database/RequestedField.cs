using System.Text;

using Pelnemex.Setup.Exceptions;

namespace Pelnemex.Database
{
  using Exceptions;
  using Interfaces;
  using Query;

  /// <summary>
  /// Used for outputting field values of a given search result. Contains a field name that will be used for output, the name of
  /// the actual PelnemexField and possibly a list of sub requestedfields 
  /// </summary>
  public class RequestedField : IRequestedField
  {
    #region Privatevariables
    /// <summary>
    /// name that may be specified in the xml instead of the tagname (fieldname)
    /// </summary>
    private string xmlName;

    /// <summary>
    /// Kept so that the SearchTree for IncludeIf can be built lazily.
    /// </summary>
    private readonly IPelnemexDatabaseInfo databaseInfo;

    private SearchTree searchTree;

    #endregion

    #region Constructors
    /// <summary>
    /// Initializes an instance of RequestedField. The required field must be in the database
    /// </summary>
    public RequestedField( IPelnemexDatabaseInfo databaseInfo, string fieldName )
    {
      if (databaseInfo == null)
      {
        throw new DatabaseInfoIsNullException();
      }

      this.databaseInfo = databaseInfo;
      this.Name = fieldName;
      // The field may be given by tag or by name. Because a failed lookup throws, FieldInformation
      // is never null after construction.
      this.FieldInformation = databaseInfo.FindFieldByTagOrName( fieldName );

      if ( this.FieldInformation == null )
      {
        throw new FieldNotFoundException( fieldName, databaseInfo.BaseName, null );
      }
    }
    #endregion Constructors

    #region public Properties
    /// <summary>
    /// The name of the field to be outputted. This name need not to be the tag of the field
    /// </summary>
    public string Name { get; private set; }

    public string XmlName
    {
      // Falls back to the field's own name when no XML name is set; setting it to null or ""
      // restores the fallback.
      get { return string.IsNullOrEmpty( this.xmlName ) ? this.FieldInformation.Name : this.xmlName; }
      set { this.xmlName = value; }
    }

    /// <summary>
    /// Indicates how a field need to be truncated
    /// </summary>
    public Pelnemex.Constants.Truncate Truncation { get; set; }

    /// <summary>
    /// Indicates if pelnemex tags must be placed around the sub fields of the field
    /// </summary>
    public bool IsRichText { get; set; }

    /// <summary>
    /// Contains a condition that need to be fulfilled to include the field in the output
    /// </summary>
    public string IncludeIf { get; set; }

    public ISearchTree SearchTree
    {
      get
      {
        // The tree is built on first access and then cached, so changing IncludeIf afterwards has
        // no effect on it. It stays null while IncludeIf is null.
        if ( this.searchTree == null && this.IncludeIf != null )
        {
          this.searchTree = new SearchTree( this.databaseInfo, this.IncludeIf);
        }

        return this.searchTree;
      } 
    }

    /// <summary>
    /// Contains info about the required Pelnemex field.
    /// </summary>
    public IFieldInfo FieldInformation { get; private set; }
    #endregion public Properties

    public IRequestedFieldList SubFields { get; set; }

    public override string ToString()
    {
      return this.Name;
    }

    public bool IsLinked
    {
      get { return this.FieldInformation.IsLinked; }
    }

    public bool IsGrouped
    {
      get
      {
        // A field counts as grouped when its field info carries a non-empty group name.
        return !string.IsNullOrEmpty( this.FieldInformation.GroupName )
        ;
      }
    }

    public string LinkedSearch
    {
      get
      {
        // Follows only the first subfield at each level. A field "a" whose first subfield is "b",
        // which in turn has first subfield "c", gives "a->b->c".
        var retVal = new StringBuilder( this.FieldInformation.Name );

        if (this.SubFields != null)
        {
          foreach ( IRequestedField subfield in this.SubFields )
          {
            retVal.Append( string.Format( "->{0}", subfield.LinkedSearch ) );
            break;
          }
        }
        
        return retVal.ToString();
      }
    }
  }
}
