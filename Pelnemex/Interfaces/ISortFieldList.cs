/*
 * An editable list of sort fields that renders as one JProperty.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface ISortFieldList : IList<ISortField>
	{
		JProperty ToJSon();
	}
}
