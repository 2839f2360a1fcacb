/*
 * Holds a gateway URL as a mutable string that starts out empty rather than null.
 */
namespace Pelnemex.Setup
{
    public class GatewayDefinition 
    {
        private string url = string.Empty;

        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                if (value != url)
                {
                    url = value;
                }
            }
        }
    }
}
