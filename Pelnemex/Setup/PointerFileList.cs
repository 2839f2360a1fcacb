namespace Pelnemex.Setup
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;
	using System.Security.Permissions;
	using Pelnemex.Interfaces;

	/// <summary>
	/// Enhanced ArrayList of IPointerFile
	/// </summary>
	[Serializable]
	[CollectionDataContractAttribute]
	[KnownType (typeof (PointerFile))]
  [SuppressMessage ("Microsoft.StyleCop.CSharp.SpacingRules", "SA1030:DoNotUseCref", Justification = "Reviewed. Suppression is OK here.")]
  public class PointerFileList : List <IPointerFile>, IPointerFileList
  {
		/// <summary>
		/// Initializes a new instance of the <see cref="PointerFileList" /> class.
		/// </summary>
    public PointerFileList()
      : base()
    {
    }
  }
}
