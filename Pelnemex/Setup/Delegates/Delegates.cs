using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Delegates
{
	/// <summary>
	/// Called when a setup object or one of its parts has changed.
	/// </summary>
	public delegate void ObjectChangedDelegate(object sender);

	/// <summary>
	/// Called when the description of a setup object has changed.
	/// </summary>
	public delegate void DescriptionChangedDelegate();

	/// <summary>
	/// Called when the access rights of a setup object have changed.
	/// </summary>
	public delegate void AccessListChangedDelegate(PelnemexObject pelnemexObject);

	/// <summary>
	/// Tells whether an access right entry grants a kind of access.
	/// </summary>
	public delegate bool AccessRights(AccessInfo accessInfo);

	/// <summary>
	/// Creates the SQL index of an index definition.
	/// </summary>
	public delegate void CreateIndexDelegate(IIndexInfo indexInfo);

	/// <summary>
	/// Deletes the SQL index of a deleted index definition.
	/// </summary>
	public delegate void DeleteIndexDelegate(IIndexInfo indexInfo);

	/// <summary>
	/// Asks whether the modified setup objects in the cache should be saved.
	/// </summary>
	public delegate bool SaveDialog(TopPelnemexObject topPelnemexObject);
}
