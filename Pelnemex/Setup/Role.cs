using System;

namespace Pelnemex.Setup
{
	/// <summary>
	/// A role (user group) that access rights are given to; roles sort by name.
	/// </summary>
	[Serializable]
	public class Role : IComparable<Role>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Role"/> class.
		/// </summary>
		/// <param name="name">Name of the role.</param>
		public Role(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Gets the name of the role.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Compares the names of two roles.
		/// </summary>
		public int CompareTo(Role other)
		{
			// Ordinal, case-sensitive comparison, so "admin" and "Admin" differ; a null other
			// throws NullReferenceException.
			return string.Compare(Name, other.Name, StringComparison.Ordinal);
		}
	}
}
