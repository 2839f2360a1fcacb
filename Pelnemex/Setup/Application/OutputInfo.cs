/*
 * Describes an output format: a PelnemexJobInfo given the OutputFormat record type and an element
 * count of 8.
 */
using System;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using onrType = Pelnemex.Constants.ObjectType;

namespace Pelnemex.Setup.Application
{
    [Serializable]
    [DataContract]
    public class OutputInfo : PelnemexJobInfo
    {
        public OutputInfo()
        {
            this.objectType = onrType.OutputFormat;
            this.elementCount = 8;
        }

        public override void Validate()
        {
        }
    }        
}
