/*
 * Keeps reserved field tags as string constants; Priref is "%0".
 */
namespace Pelnemex.Constants
{
    public class ReservedTags
    {
        public const string Priref = "%0";
    }
}
