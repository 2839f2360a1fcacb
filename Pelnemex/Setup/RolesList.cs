/*
 * Serializable list of Role entries with only a parameterless constructor.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Setup
{
	[Serializable]
	public class RolesList : List<Role>
	{
		public RolesList()
		{
		}
	}
}
