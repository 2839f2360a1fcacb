/*
 * Engine error denying deletion of a record to a role, keeping both values.
 */
namespace Pelnemex.Exceptions
{
    public class NoDeleteAccessException : DatabaseEngineException
    {
        public NoDeleteAccessException(int priref, string role)
            : base("No delete access for record with priref '" + priref + "' for role '" + role + "'" )
        {
            Priref = priref;
            Role = role;
        }

        public int Priref { get; private set; }
        public string Role { get; private set; }
    }
}
