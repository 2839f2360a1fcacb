namespace Pelnemex.Eval
{
    /// <summary>
    /// The second byte of a double-byte instruction: the compiled code holds <see cref="OpCodes.DoubleByte"/> (0xFF, the
    /// last single-byte opcode) followed by one of these values, and then the operands of the instruction, if any.
    /// The values are numbered from 1 in the order the interpreter handles them (0 is not an instruction, as in
    /// <see cref="OpCodes"/>); the compiler that wrote them is not available, so they are this interpreter's choice.
    /// </summary>
    public enum DoubleByteOpCodes
    {
        /// <summary>
        /// Only Flush has an explicit number and the rest follow on. Inserting a name in between
        /// therefore renumbers every later value, and code compiled with the old numbers then runs
        /// the wrong instruction.
        /// </summary>
        Flush = 1, ErrorInfo, Escape, SendMailEx, FormatField, EnumCode, GetCounter, GuidS, DebugInfo, ValueCount
    }
}
