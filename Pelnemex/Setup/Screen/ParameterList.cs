/*
 * A serializable list of Parameter objects with no members of its own.
 */
using System;
using System.Collections.Generic;
using Pelnemex.Interfaces;
using Pelnemex.Constants;

namespace Pelnemex.Setup.Screen
{
    [Serializable]
    public class ParameterList : List<Parameter>
    {
    }
}
