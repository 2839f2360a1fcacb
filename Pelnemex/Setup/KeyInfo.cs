/*
 * Immutable pairing of a key as displayed with the same key after conversion, plus an optional
 * domain. ToString formats all three.
 */
namespace Pelnemex.Setup
{
	public class KeyInfo
	{
        public KeyInfo(object displayKey, object convertedKey, string domain = null)
		{
            DisplayKey = displayKey;
            ConvertedKey = convertedKey;
            Domain = domain;
		}

		public override string ToString()
		{
            return string.Format("Display key: '{0}', Converted: '{1}', Domain: '{2}'", DisplayKey, ConvertedKey,
				Domain);
		}

        public object ConvertedKey { get; private set; }
        public object DisplayKey { get; private set; }
        public string Domain { get; private set; }
	}
}
