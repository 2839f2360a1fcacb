namespace Pelnemex.Setup
{
  using Pelnemex.Interfaces;
  using System.Xml.Linq;
  using System.Runtime.Serialization;

  /// <summary>
  /// Class for a PointerFile  hit.
  /// </summary>
	[DataContract]
  public class PointerFileHit : IPointerFileHit
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PointerFileHit" /> class.
    /// Default constructor for PointerFileHit.
    /// </summary>
    public PointerFileHit()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PointerFileHit" /> class.
    /// </summary>
    /// <param name="priref">Priref of the hit.</param>
    /// <param name="metadata">MetaData for the hit.</param>
    public PointerFileHit(int priref, XElement metadata)
    {
      Priref = priref;
      MetaData = metadata;
    }

		/// <summary>
		/// Initializes a new instance of the <see cref="PointerFileHit"/> class.
		/// </summary>
		/// <param name="priref">The priref.</param>
		/// <param name="metadatastring">The metadatastring as xml.</param>
    public PointerFileHit(int priref, string metadatastring)
    {
			// Only text starting with "<" is parsed; any other text, including text with leading
			// whitespace, leaves MetaData null instead of throwing.
			if (!string.IsNullOrEmpty (metadatastring) && metadatastring.StartsWith ("<")) {
       this.MetaData = XDocument.Parse (metadatastring).Root;
     }

      Priref = priref;
    }

    /// <summary>
    /// Gets or sets the priref.
    /// </summary>
    /// <value>
    /// The priref.
    /// </value>
		[DataMember]
    public int Priref { get; set; }

    /// <summary>
    /// Gets or sets the meta data as xml.
    /// </summary>
    /// <value>
    /// The meta data as xml.
    /// </value>
		[DataMember]
    public string MetaDataXml
      {
        get
        {
          if (MetaData == null) {
            return string.Empty;
          }

          // Unindented output keeps the serialized text compact and free of added whitespace.
          return MetaData.ToString (SaveOptions.DisableFormatting);
        }

        set
        {
          // Null or empty maps back to a null MetaData, matching the getter, so an absent element
          // round-trips.
          if (string.IsNullOrEmpty (value)) {
            MetaData = null;
            return;
          }

          // MetaData is excluded from the data contract, so this string is how it is serialized;
          // malformed XML throws here during deserialization.
          MetaData = XDocument.Parse (value).Root;
        }
      }

    /// <summary>
    /// Gets or sets the meta data as xml element.
    /// </summary>
    /// <value>
    /// The meta data.
    /// </value>
		[IgnoreDataMember]
    public XElement MetaData { get; set; }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
      {
        return Priref.ToString();
      }
  }
}
