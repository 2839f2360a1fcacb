/*
 * A typed, serializable list of FriendlyDatabaseInfo entries with no added members.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Setup.Application
{
    [Serializable]
    public class FriendlyDatabaseInfoList : List<FriendlyDatabaseInfo>
    {
    }
}
