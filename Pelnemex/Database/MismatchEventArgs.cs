namespace Pelnemex.Database
{
  using System;

  using Pelnemex.Interfaces;

  public class MismatchEventArgs : EventArgs
  {
    public MismatchEventArgs( int priref, IFieldInfo fieldInfo, int occ, string reference, string data )
    {
      Priref = priref;
      FieldInfo = fieldInfo;
      Occ = occ;
      Reference = reference;
      Data = data;
    }

    /// <summary>Gets the priref of the record that has a mismatch</summary>
    public int Priref { get; private set; }

    public IFieldInfo FieldInfo { get; private set; }

    /// <summary>Gets the occurrence</summary>
    public int Occ { get; private set; }

    /// <summary>The value of the linkref</summary>
    public string Reference { get; private set; }

    /// <summary>The value of the linked field</summary>
    public string Data { get; private set; }

    public override string ToString()
    {
      // FieldInfo must not be null, because its LinkRefTag and Tag are read here.
      return "Mismatch in record: " + Priref + " between link reference and linked field; data is removed; reference is preserved, Occ=" + Occ + ", linkref=" + FieldInfo.LinkRefTag + ",value=" + Reference + ", linked field=" + FieldInfo.Tag + ", 'data=" + Data + "'";
    }
  }
}
