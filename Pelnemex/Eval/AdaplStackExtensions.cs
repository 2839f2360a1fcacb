using System;
using System.Collections.Generic;
using System.Globalization;

namespace Pelnemex.Eval
{
    /// <summary>
    /// Pops of the ADAPL interpreter's value stack, which holds ints (addresses, integer results), doubles and strings:
    /// each pop converts the value on top to the type the instruction needs.
    /// </summary>
    public static class AdaplStackExtensions
    {
        /// <summary>
        /// Pops the value on top as a number.
        /// </summary>
        public static double PopDouble(this Stack<object> stack)
        {
            // Invariant culture makes a string on the stack such as "1.5" read the same under any
            // thread culture. A string that is no number throws FormatException, and null gives 0.
            return Convert.ToDouble(stack.Pop(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Pops the value on top as an integer; a number with a fraction is truncated, as ADAPL's int() does.
        /// </summary>
        public static int PopInt(this Stack<object> stack)
        {
            // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
            return (int)stack.PopDouble();
        }

        /// <summary>
        /// Pops the value on top as a string (an empty string for null).
        /// </summary>
        public static string PopString(this Stack<object> stack)
        {
            var value = stack.Pop();
            // Convert.ToString gives an empty string for null. A double comes out in invariant
            // form, so 1.5 is "1.5" and never "1,5".
            return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
