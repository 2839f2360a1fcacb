/*
 * Rejects a counter name; the message states that counter names must have two characters.
 */
namespace Pelnemex.Exceptions
{
	public class InvalidCounterNameException : System.Exception
	{
		public InvalidCounterNameException(string counterName) : base(string.Format("Invalid counter name '{0}', a counter name must have two characters", counterName)) {
			CounterName = counterName;
		}

		public string CounterName { get; private set; }
	}
}
