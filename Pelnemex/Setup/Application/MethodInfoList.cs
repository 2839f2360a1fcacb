/*
 * A typed, serializable list of MethodInfo entries with no added members.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Setup.Application
{
    [Serializable]
    public class MethodInfoList : List<MethodInfo>
    {
    }
}
