/*
 * Runs compiled script byte code on a stack machine. Run takes the code from the AdaplInfo,
 * optionally resets its variable data, then reads one opcode byte at a time; inline operands are
 * 4-byte ints or 8-byte doubles, read by LongConstant and DoubleConstant, and values pass between
 * instructions on one shared object stack. Variables live in Heap, keyed by integer address.
 * Record fields go through RecordStorage, using "name tag" strings that GetTag or
 * DecodeFdNameAndTag split. Work the host must do (display, dialogs, record open, read, write and
 * lock, counters, formatting) is raised as events, and handlers report results back through the
 * event args, mostly as an error code kept on RecordStorage. The loop ends when a Halt opcode runs
 * or an exception escapes.
 */
using System.Collections.Generic;
using System.Text;
using System;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Setup;
using Pelnemex.AddOn;
using Pelnemex.Eval.Interfaces;
using Pelnemex.Interfaces;

namespace Pelnemex.Eval
{
    /// <summary>
    /// One interpreter instance keeps Ip, the stack, the flags and the record storage between
    /// instructions, so Step and Break handlers see the live state in the middle of Run.
    /// </summary>
    public class Adapl : IAdapl
    {
        /// <summary>
        /// Turns the zero-terminated byte buffers kept in Heap into strings and back again in
        /// GetString, GetChar, StoreChar and StoreString.
        /// </summary>
        private readonly UTF8Encoding utf8 = new UTF8Encoding();
        /// <summary>
        /// Holds boxed ints, doubles and strings side by side, and holds return addresses too,
        /// because Call pushes the return Ip here. Each opcode pops its operands in reverse order
        /// of pushing, using the helper for the type it expects, so the compiled code must leave
        /// exactly the type each instruction pops.
        /// </summary>
        private readonly Stack<object> stack = new Stack<object>();
        private readonly AdaplInfo adaplInfo;
        /// <summary>
        /// Set at the start of each Run and read directly by the fetch, by LongConstant and
        /// DoubleConstant, and by the dimension-count bytes that several opcodes read inline.
        /// </summary>
        private byte[] code;
        /// <summary>
        /// Variable table keyed by the 4-byte address operands. Run reassigns it after any reset,
        /// so a lookup always reaches the current variable data; an address missing from the
        /// dictionary throws KeyNotFoundException.
        /// </summary>
        internal Dictionary<int, AdaplVariable> Heap;
        /// <summary>
        /// Comparisons push these two doubles. Jz and Not test only for exact equality with False,
        /// so any nonzero double counts as true. Or adds, so true Or true gives 2.0, which still
        /// counts as true.
        /// </summary>
        private const double True = 1.0;
        private const double False = 0.0;
        /// <summary>
        /// Read by the &amp;6 reserved tag and passed to Texts.Open, so the host must assign it
        /// before a script uses either one; both paths use it without a null check.
        /// </summary>
        public IPelnemexDatabaseInfo DatabaseInfo;
        /// <summary>
        /// When this is null or empty, CurrentUser falls back to the operating-system account name.
        /// </summary>
        public string UserName;
        /// <summary>
        /// user$(3) returns this ahead of any directory lookup whenever it is not blank.
        /// </summary>
        public string DisplayName;
        
        /// <summary>
        /// Size of the index buffer that SiDouble and GiDouble fill. A dimension byte larger than
        /// this would write past the end of the buffer.
        /// </summary>
        private const int MaxDim = 4;

        /// <summary>
        /// Offset of the next byte to read. The fetch and each operand read move it forward; Jmp,
        /// Jz, Call and PopPc overwrite it with an absolute offset.
        /// </summary>
        public int Ip { get; private set; }
        /// <summary>
        /// Checked by OnBreak before each instruction, with the offset of the instruction about to
        /// run.
        /// </summary>
        private readonly BreakPoints breakPoints = new BreakPoints();
        /// <summary>
        /// Run sets this to true. Select then sets it from its operand, and FacsWrite reports
        /// RepeatReadNotDone instead of the handler's code while it is false.
        /// </summary>
        public bool Selected { get; private set; }
        /// <summary>
        /// Redisplay, NoExecute and Continue are cleared by Run and set only by RedisplayFunction,
        /// so after Run returns the host can read what the script asked for.
        /// </summary>
        public bool Redisplay { get; private set; }
        public bool NoExecute { get; private set; }
        public bool Continue { get; private set; }
        /// <summary>
        /// Storage for the &amp;-prefixed reserved values. The host fills it through SetReservedTag
        /// and the GetAmp opcodes read it through GetReservedTag.
        /// </summary>
        private readonly ReservedVariableList reservedVariables;
        /// <summary>
        /// Loop condition of Run. Only the Halt opcode sets it.
        /// </summary>
        private bool halted;
        /// <summary>
        /// Created on first access to RecordStorage and then kept for the life of the instance,
        /// across any number of Run calls.
        /// </summary>
        private IRecordStorage recordStorage;
        /// <summary>
        /// Static, so every instance shares one client. SendMail creates it on the first call that
        /// finds a configured host and reuses it from then on.
        /// </summary>
        private static System.Net.Mail.SmtpClient smtpClient;
        /// <summary>
        /// Static and shared by all instances. GetStrTag, GIStrTag, TextS and Word document
        /// creation receive it, and the &amp;P reserved tag returns it.
        /// </summary>
        public static int Language;

        /// <summary>
        /// Builds the AdaplInfo from a script path and an IO adapter, then defers to the other
        /// constructor.
        /// </summary>
        public Adapl(string adaplPath, IIOAdapter ioAdapter)
            : this(new AdaplInfo(ioAdapter, adaplPath))
        {
        }

        /// <summary>
        /// Takes an already loaded AdaplInfo. Nothing runs until Run is called.
        /// </summary>
        public Adapl(AdaplInfo adaplInfo)
        {
            this.adaplInfo = adaplInfo;
            // Each instance starts with its own empty reserved-variable list.
            reservedVariables  = new ReservedVariableList();
        }
        /// <summary>
        /// Raised once, by the Halt opcode, before the loop sees the halted flag and returns.
        /// </summary>
        public event EventHandler EvalHalted;
        public event EventHandler Step;                 // Invoked when a single step is performed while debugging
        public event EventHandler Break;                // Invoked when a breakpoint is hit while executing
        /// <summary>
        /// Raised after Selected has been updated, so a handler reads the new state.
        /// </summary>
        public event EventHandler Select;
        /// <summary>
        /// With no handler attached, the text goes to the console without a trailing newline.
        /// </summary>
        public event EventHandler<StringEventArgs> Display;
        public event EventHandler<StringEventArgs> StatusbarText;
        /// <summary>
        /// Carries the record name, the tag and the first index taken from the stack.
        /// </summary>
        public event EventHandler<FieldEventArgs> Errorf;
        public event EventHandler<StringEventArgs> Errorm;
        public event EventHandler<FieldEventArgs> SetCursor;
        /// <summary>
        /// The handler fills in Response. Without a handler the dialog opcode pushes 1.
        /// </summary>
        public event EventHandler<YesNoEventArgs> YesNo;
        /// <summary>
        /// Open, Read, Write, Delete, Lock and Unlock handlers report success or failure through
        /// the ErrorCode on their args, which is then copied to RecordStorage.
        /// </summary>
        public event EventHandler<FacsOpenEventArgs> Open;
        public event EventHandler<FacsWriteEventArgs> Write;
        public event EventHandler<FacsWriteEventArgs> WriteEmpty;
        public event EventHandler<FacsEventArgs> Delete;
        public event EventHandler<FacsReadEventArgs> Read;
        public event EventHandler<FacsLockEventArgs> Lock;
        public event EventHandler<FacsLockEventArgs> Unlock;
        /// <summary>
        /// Raised after SIStrTag or StoreStrTag has written a value.
        /// </summary>
        public event EventHandler<FieldChangedEventArgs> FieldChanged;
        /// <summary>
        /// The handler must set Count; without a handler the counter opcode returns 0.
        /// </summary>
        public event EventHandler<FacsGetCounterEventArgs> GetCounter;
        public event EventHandler<AdaplDebugEventArgs> DebugEvent;
        public event EventHandler<WordEventArgs> WordCreateDocument;
        public event EventHandler<BooleanEventArgs> Wait;
        /// <summary>
        /// The handler sets Count; without a handler the count is whatever the args were
        /// constructed with.
        /// </summary>
        public event EventHandler<ValueCountEventArgs> GetValueCount;
        /// <summary>
        /// The handler may replace Value; Formatfield returns Value after the call.
        /// </summary>
        public event EventHandler<FormatFieldEventArgs> FormatField;

        public string Name { get { return adaplInfo.Name; } }

        /// <summary>
        /// Creates the storage lazily, so the first caller, whether a script opcode or the host
        /// through AddRecord or DataLanguageId, decides when it comes into being.
        /// </summary>
        public IRecordStorage RecordStorage
        {
            get
            {
                if (recordStorage == null)
                {
                    recordStorage = new RecordStorage();
                }
                return recordStorage;
            }
        }

        /// <summary>
        /// Only settable from outside. The private getter feeds OnWordCreateDocument, and either
        /// accessor forces RecordStorage into existence.
        /// </summary>
        public string DataLanguageId
        {
            private get { return this.RecordStorage.DataLanguageId; }
            set { this.RecordStorage.DataLanguageId = value; }
        }

        public BreakPoints BreakPoints { get { return breakPoints; } }

        /// <summary>
        /// Runs before every instruction, the Halt included, so a debugger sees Ip before the
        /// fetch.
        /// </summary>
        private void OnStep()
        {
            if (Step != null)
            {
                Step(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised only when a handler is attached and the breakpoint list reports a break at the
        /// given offset. It runs synchronously before the instruction at that offset executes.
        /// </summary>
        private void OnBreak(int ip)
        {
            if ((Break != null) && breakPoints.Break(ip))
            {
                Break(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Executes from offset 0 until Halt. With reset false the variable data keeps its values
        /// from the previous run; Ip and the four flags are reinitialized either way.
        /// </summary>
        public void Run(bool reset = true)
        {
            // The code is read again on every Run, so a change to the AdaplInfo code takes effect
            // on the next call.
            this.code = this.adaplInfo.Code;
            if (reset)
            {
                // Resets the variable data before Heap is taken from it on the next line, so Heap
                // points at the reset values.
                this.adaplInfo.AdaplData.Reset();
            }
            Heap = this.adaplInfo.AdaplData.Variables;

            Ip = 0;
            this.halted = false;
            Selected = true;
            Redisplay = false;
            NoExecute = false;
            Continue = false;
            while (!this.halted)
            {
                this.OnStep();
                this.OnBreak(Ip);
                // Ip moves past the opcode byte before the case reads any operands, so each
                // operand read starts at the byte after the opcode.
                var op = (OpCodes)code[this.Ip++];
                switch (op)
                {
                    // Integer binary operators pop the right operand first. Pushing 7 and then 2
                    // leaves 9 for Add, 5 for Sub and 14 for Mult.
                    case OpCodes.Add:
                        {
                            var tos = this.stack.PopInt();
                            var tos1 = this.stack.PopInt();
                            this.stack.Push(tos1 + tos);
                            break;
                        }
                    case OpCodes.Sub:
                        {
                            var tos = this.stack.PopInt();
                            var tos1 = this.stack.PopInt();
                            this.stack.Push(tos1 - tos);
                            break;
                        }
                    // Integer division truncates toward zero, so 7 and 2 give 3 and -7 and 2 give
                    // -3. A zero divisor throws DivideByZeroException out of Run.
                    case OpCodes.Div:
                        {
                            var tos = this.stack.PopInt();
                            var tos1 = this.stack.PopInt();
                            this.stack.Push(tos1/tos);
                            break;
                        }
                    case OpCodes.Mult:
                        {
                            var tos = this.stack.PopInt();
                            var tos1 = this.stack.PopInt();
                            this.stack.Push(tos1*tos);
                            break;
                        }
                    // The 4-byte operand is the Heap address; GetLong pushes the int value found
                    // there.
                    case OpCodes.GetLong:
                        this.GetLong(this.LongConstant());
                        break;
                    // Pops an int and stores it at the address given by the operand.
                    case OpCodes.StoreLong:
                        this.StoreLong(this.LongConstant());
                        break;
                    case OpCodes.PopLong:
                        this.stack.Pop();
                        break;
                    // Pushes the inline 4-byte constant as a boxed int, not a double.
                    case OpCodes.PushLong:
                        this.stack.Push(this.LongConstant());
                        break;
                    // Integer negation; the result stays an int.
                    case OpCodes.UMinus:
                        {
                            var tos = this.stack.PopInt();
                            this.stack.Push(-tos);
                        }
                        break;
                    // The only normal exit. The halted flag ends the while loop after EvalHalted
                    // has run.
                    case OpCodes.Halt:
                        this.halted = true;
                        if (EvalHalted != null)
                        {
                            EvalHalted(this, EventArgs.Empty);
                        }
                        break;
                    // Double arithmetic keeps the same operand order as the integer forms: the
                    // value pushed first is the left operand.
                    case OpCodes.AddD:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push(tos1 + tos);
                            break;
                        }
                    case OpCodes.SubD:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push(tos1 - tos);
                            break;
                        }
                    // Double division by zero gives infinity or NaN instead of throwing.
                    case OpCodes.DivD:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push(tos1/tos);
                            break;
                        }
                    case OpCodes.MultD:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push(tos1*tos);
                            break;
                        }
                    // Double comparisons push True or False, so their result can go straight to
                    // Jz, And, Or or Not.
                    case OpCodes.EqD:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push((tos1 == tos) ? True : False);
                            break;
                        }
                    case OpCodes.NeD:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push((tos1 != tos) ? True : False);
                            break;
                        }
                    case OpCodes.GtD:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push((tos1 > tos) ? True : False);
                            break;
                        }
                    case OpCodes.GteD:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push((tos1 >= tos) ? True : False);
                            break;
                        }
                    case OpCodes.LtD:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push((tos1 < tos) ? True : False);
                            break;
                        }
                    case OpCodes.LteD:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push((tos1 <= tos) ? True : False);
                            break;
                        }
                    // Scalar read: zero dimensions and a one-slot index array that is never
                    // indexed.
                    case OpCodes.GetDouble:
                        this.GetDouble(this.LongConstant(), 0, new int[1]);
                        break;
                    // The address operand is read before the value is popped. The two don't
                    // interfere, because the operand is in the code and the value is on the stack.
                    case OpCodes.StoreDouble:
                        this.StoreDouble(this.LongConstant(), this.stack.PopDouble(), 0, new int[1]);
                        break;
                    case OpCodes.PopDouble:
                        this.stack.Pop();
                        break;
                    case OpCodes.PushDouble:
                        this.stack.Push(this.DoubleConstant());
                        break;
                    // Layout: a 4-byte base address, then one byte giving the number of indexes.
                    // The value is on top, with the indexes under it. Because the indexes were
                    // pushed in order, popping fills dimList from the last slot backwards: a[2,5]
                    // = v pops v, then 5 into dimList[1], then 2 into dimList[0].
                    case OpCodes.SiDouble:
                        {
                            var baseAddress = this.LongConstant();
                            var value = this.stack.PopDouble();
                            var dimensions = code[this.Ip++];
                            var dimList = new int[MaxDim];
                            var n = dimensions;
                            while (n-- > 0)
                                dimList[n] = (int)this.stack.PopDouble();
                            this.StoreDouble(baseAddress, value, dimensions, dimList);
                            break;
                        }
                    // Same index decoding as SiDouble but with no value to pop; the element read
                    // is pushed as a double.
                    case OpCodes.GiDouble:
                        {
                            var address = this.LongConstant();
                            var dimensions = code[this.Ip++];
                            var dimList = new int[MaxDim];
                            var n = dimensions;
                            while (n-- > 0)
                                dimList[n] = (int)this.stack.PopDouble();
                            this.GetDouble(address, dimensions, dimList);
                            break;
                        }
                    case OpCodes.UMinusD:
                        this.stack.Push(-this.stack.PopDouble());
                        break;
                    // Scalar string variable: the zero-terminated bytes at the address, decoded by
                    // GetString.
                    case OpCodes.GetString:
                        {
                            var address = this.LongConstant();
                            this.stack.Push(this.GetString(address, 0, new int[1]));
                            break;
                        }
                    // The string is popped before the address operand is read.
                    case OpCodes.StoreString:
                        {
                            var value = this.stack.PopString();
                            var baseAddress = this.LongConstant();
                            this.StoreString(baseAddress, value, 0, new int[1]);
                            break;
                        }
                    // Unlike the double forms, the index array here has exactly as many slots as
                    // the dimension byte says.
                    case OpCodes.SIString:
                        {
                            var value = this.stack.PopString();
                            var baseAddress = this.LongConstant();
                            var dimensions = code[this.Ip++];
                            var dimList = new int[dimensions];
                            var n = dimensions;
                            while (n-- > 0)
                                dimList[n] = (int)this.stack.PopDouble();
                            this.StoreString(baseAddress, value, dimensions, dimList);
                            break;
                        }
                    case OpCodes.GIString:
                        {
                            var address = this.LongConstant();
                            var dimensions = code[this.Ip++];
                            var dimList = new int[dimensions];
                            var n = dimensions;
                            while (n-- > 0)
                                dimList[n] = (int)this.stack.PopDouble();
                            var pushValue = this.GetString(address, dimensions, dimList);
                            this.stack.Push(pushValue);
                            break;
                        }
                    // Reads a scalar char variable the same way as a whole string, so the script
                    // receives a string.
                    case OpCodes.GetChar:
                        {
                            var address = this.LongConstant();
                            this.stack.Push(this.GetString(address, 0, new int[1]));
                            break;
                        }
                    // Stores only the first character of the popped string, so an empty string
                    // throws IndexOutOfRangeException. It passes one dimension with index 1, so
                    // StoreChar writes position 1 of the buffer.
                    case OpCodes.StoreChar:
                        {
                            var address = this.LongConstant();
                            var value = this.stack.PopString();
                            this.StoreChar(address, value[0], 1, new[] { 1 });
                            break;
                        }
                    // The last index is the 1-based character position; StoreChar uses the indexes
                    // before it to choose the element.
                    case OpCodes.SIChar:
                        {
                            var value = this.stack.PopString();
                            var baseAddress = this.LongConstant();
                            var dimensions = code[this.Ip++];
                            var dimList = new int[dimensions];
                            var n = dimensions;
                            while (n-- > 0)
                                dimList[n] = (int)this.stack.PopDouble();
                            this.StoreChar(baseAddress, value[0], dimensions, dimList);
                            break;
                        }
                    // As in SIChar, the last index is the character position; GetChar pushes that
                    // single character as a string.
                    case OpCodes.GIChar:
                        {
                            var address = this.LongConstant();
                            var dimensions = code[this.Ip++];
                            var dimList = new int[dimensions];
                            var n = dimensions;
                            while (n-- > 0)
                                dimList[n] = (int)this.stack.PopDouble();
                            this.GetChar(address, dimensions, dimList);
                            break;
                        }
                    // The value pushed first ends up on the left of the result.
                    case OpCodes.Concat:
                        {
                            var tos = this.stack.PopString();
                            var tos1 = this.stack.PopString();
                            this.stack.Push(tos1 + tos);
                            break;
                        }
                    // String == is an ordinal, case-sensitive test, unlike the ordering
                    // comparisons below, which use CompareTo.
                    case OpCodes.EqS:
                        {
                            var tos = this.stack.PopString();
                            var tos1 = this.stack.PopString();
                            this.stack.Push((tos1 == tos) ? True : False);
                            break;
                        }
                    case OpCodes.NeS:
                        {
                            var tos = this.stack.PopString();
                            var tos1 = this.stack.PopString();
                            this.stack.Push((tos1 != tos) ? True : False);
                            break;
                        }
                    // CompareTo is culture-sensitive. tos.CompareTo(tos1) < 0 means the top value
                    // sorts before the left operand, so "b" > "a" gives tos1 = "b", tos = "a", a
                    // negative result and True.
                    case OpCodes.GtS:
                        {
                            var tos = this.stack.PopString();
                            var tos1 = this.stack.PopString();
                            this.stack.Push((tos.CompareTo(tos1) < 0) ? True : False);
                            break;
                        }
                    case OpCodes.GteS:
                        {
                            var tos = this.stack.PopString();
                            var tos1 = this.stack.PopString();
                            this.stack.Push((tos.CompareTo(tos1) <= 0) ? True : False);
                            break;
                        }
                    case OpCodes.LtS:
                        {
                            var tos = this.stack.PopString();
                            var tos1 = this.stack.PopString();
                            this.stack.Push((tos.CompareTo(tos1) > 0) ? True : False);
                            break;
                        }
                    case OpCodes.LteS:
                        {
                            var tos = this.stack.PopString();
                            var tos1 = this.stack.PopString();
                            this.stack.Push((tos.CompareTo(tos1) >= 0) ? True : False);
                            break;
                        }
                    // Absolute jump to the 4-byte operand.
                    case OpCodes.Jmp:
                        this.Ip = this.LongConstant();
                        break;
                    // The target is read first and the condition is always popped. The jump is
                    // taken only when the condition equals 0.0 exactly; any other value continues
                    // with the next instruction.
                    case OpCodes.Jz:
                        {
                            var address = this.LongConstant();
                            if (this.stack.PopDouble() == False)
                            {
                                this.Ip = address;
                            }
                            break;
                        }
                    case OpCodes.Int2Num:
                        {
                            this.stack.Push(Convert.ToDouble(this.stack.Pop()));
                            break;
                        }
                    // ToString formats with the current culture, so the decimal separator follows
                    // the thread culture.
                    case OpCodes.Num2Str:
                        {
                            this.stack.Push(this.stack.Pop().ToString());
                            break;
                        }
                    case OpCodes.Display:
                        {
                            var text = this.stack.PopString();
                            if (Display != null)
                            {
                                Display(this, new StringEventArgs(text));
                            }
                            else
                            {
                                Console.Write(text);
                            }
                            break;
                        }
                    // The byte after the opcode is the number of indexes. They are popped last
                    // first, and popping stops at the first index below 1. The string under them
                    // must contain a space: the first token is the record name and the second the
                    // tag. With no indexes, occurrence 1 is reported.
                    case OpCodes.Errorf:
                        {
                            var noIndex = code[this.Ip++];
                            var indeces = new int[noIndex];
                            var n = noIndex;
                            var q = 0;
                            while (n-- > 0)
                            {
                                var index = (int)this.stack.PopDouble();
                                q = indeces[n] = index;
                                if (q < 1)
                                {
                                    break;
                                }
                            }
                            var x = this.stack.PopString().Split(' ');
                            if (this.Errorf != null)
                            {
                                this.Errorf(this, new FieldEventArgs(x[0], x[1], noIndex > 0 ? indeces[0] : 1));
                            }
                            break;
                        }
                    // The message is popped even when no handler is attached, so the stack stays
                    // balanced.
                    case OpCodes.Errorm:
                        {
                            var text = this.stack.PopString();
                            if (this.Errorm != null)
                            {
                                this.Errorm(this, new StringEventArgs(text));
                            }
                            break;
                        }
                    // The 4-byte operand is a bit set that RedisplayFunction decodes.
                    case OpCodes.Redisplay:
                        this.RedisplayFunction(this.LongConstant());
                        break;
                    // Decodes its operands exactly like Errorf but raises SetCursor.
                    case OpCodes.Cursor:
                        {
                            var noIndex = code[this.Ip++];
                            var indeces = new int[noIndex];
                            var n = noIndex;
                            var q = 0;
                            while (n-- > 0)
                            {
                                var index = (int)this.stack.PopDouble();
                                q = indeces[n] = index;
                                if (q < 1)
                                {
                                    break;
                                }
                            }
                            var x = this.stack.PopString().Split(' ');
                            if (this.SetCursor != null)
                            {
                                this.SetCursor(this, new FieldEventArgs(x[0], x[1], noIndex > 0 ? indeces[0] : 1));
                            }
                            break;
                        }
                    // Pushes Ip, which already points past the address operand, as the return
                    // address, then jumps. PopPc returns by popping that value, so the subroutine
                    // must leave the stack as it found it.
                    case OpCodes.Call:
                        {
                            var address = this.LongConstant();
                            this.stack.Push(this.Ip);
                            this.Ip = address;
                            break;
                        }
                    case OpCodes.Select:
                        {
                            var state = this.LongConstant();
                            // 1:DEFAULT; 2:SELECTED
                            this.Selected = (state == 2);
                            if (this.Select != null)
                            {
                                this.Select(this, EventArgs.Empty);
                            }
                            break;
                        }
                    // Only the record-name part of the path is used; the tag part is discarded.
                    case OpCodes.Clear:
                        {
                            var path = this.stack.PopString();
                            this.FacsClear(path);
                            break;
                        }
                    // Returns from a subroutine by popping the address that Call pushed. It
                    // expects an int on top.
                    case OpCodes.PopPc:
                        this.Ip = this.stack.PopInt();
                        break;
                    // The pointer is on top with the path under it; the options are an inline
                    // operand.
                    case OpCodes.Open:
                        {
                            var pointer = this.stack.PopDouble();
                            var path = this.stack.PopString();
                            var options = this.LongConstant();
                            this.FacsOpen(path, options, pointer);
                            break;
                        }
                    // FacsClose only sets an error code, from the path and bit 1 of the options.
                    case OpCodes.Close:
                        {
                            var path = this.stack.PopString();
                            var options = this.LongConstant();
                            this.FacsClose(path, options);
                            break;
                        }
                    case OpCodes.CloseAll:
                        this.FacsCloseAll();
                        break;
                    // For the four flag options a key value sits on top, with a "name tag" string
                    // under it and the path under both; GetTag splits the string and only the tag
                    // is passed on. Any other option pops only the path and passes a null key, and
                    // FacsRead then sets FdWrongInterface.
                    case OpCodes.Read:
                        {
                            var options = (FacsReadOptions)this.LongConstant();
                            var fdname = string.Empty;
                            string tag = string.Empty;
                            object obj = null;
                            if (options.HasFlag(FacsReadOptions.MfnPri) ||
                                options.HasFlag(FacsReadOptions.MfnOnly) || options.HasFlag(FacsReadOptions.PriOnly) ||
                                options.HasFlag(FacsReadOptions.ForeignKey))
                            {
                                obj = this.stack.Pop();
                                GetTag(this.stack.PopString(), out fdname, out tag);
                            }
                            FacsRead(this.stack.PopString(), options, tag, obj);
                            break;
                        }
                    // The options operand follows the opcode; the path comes from the stack.
                    case OpCodes.Write:
                        {
                            var options = this.LongConstant();
                            var path = this.stack.PopString();
                            FacsWrite(path, options);
                            break;
                        }
                    case OpCodes.Lock:
                        {
                            var path = this.stack.PopString();
                            FacsLock(path);
                            break;
                        }
                    case OpCodes.Unlock:
                        {
                            var path = this.stack.PopString();
                            FacsUnlock(path);
                        }
                        break;
                    case OpCodes.Abs:
                        this.stack.Push(Math.Abs(this.stack.PopDouble()));
                        break;
                    // Pushes the UTF-16 code of the first character as an int, or 0 for an empty
                    // string.
                    case OpCodes.Asc:
                        {
                            var stringValue = this.stack.PopString();
                            this.stack.Push(stringValue.Length > 0 ? (int)stringValue[0] : 0);
                            break;
                        }
                    // The code is truncated to int and cast to a char, so values above 65535 wrap
                    // around.
                    case OpCodes.ChrS:
                        {
                            var arg = (int)this.stack.PopDouble();
                            this.stack.Push(((char)arg).ToString());
                            break;
                        }
                    // The option is on top as a double and is turned into the Case flag set; the
                    // source string is under it.
                    case OpCodes.CvtSS:
                        {
                            var option = (Case)(int)this.stack.PopDouble();
                            var s = this.stack.PopString();
                            this.stack.Push(Cvt(s, option));
                            break;
                        }
                    // The top value is the script's second argument. Datdif subtracts the first
                    // argument from the second, so the result is positive when the second date is
                    // later; a blank date counts as DateTime.MinValue.
                    case OpCodes.Datdif:
                        {
                            var date1 = this.stack.PopString();
                            var date2 = this.stack.PopString();
                            this.stack.Push(Datdif(date1, date2));
                            break;
                        }
                    case OpCodes.DateS:
                        this.stack.Push(DateS(this.stack.PopDouble()));
                        break;
                    // The cast truncates toward zero: -2.7 gives -2, pushed as an int.
                    case OpCodes.Int:
                        this.stack.Push((int)this.stack.PopDouble());
                        break;
                    // Stack order from the bottom: text, length, key. See JustifyString for what
                    // each key sign does.
                    case OpCodes.Jstr:
                        {
                            var key = (int)this.stack.PopDouble();
                            var length = (int)this.stack.PopDouble();
                            var text = this.stack.PopString();
                            this.stack.Push(JustifyString(text, length, key));
                            break;
                        }
                    // Machine scope is tried first and process scope only when that is blank. When
                    // neither is set, GetEnvironmentVariable returns null and null is pushed.
                    case OpCodes.GetVar:
                        {
                            var name = this.stack.PopString();

                            string x = Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine);
                            if (string.IsNullOrWhiteSpace(x))
                            {
                                x = Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Process);
                            }
                            this.stack.Push(x);
                            break;
                        }
                    // From the bottom: start position, string to search, substring. The result is
                    // 1-based and 0 means not found or start out of range: start 2 in "abcabc" for
                    // "c" searches from index 1, finds 2 and pushes 3.
                    case OpCodes.InstrS:
                        {
                            var stringToSearch = this.stack.PopString();
                            var stringToBeSearched = this.stack.PopString();
                            var startpos = (int)this.stack.PopDouble();
                            if (!string.IsNullOrEmpty(stringToBeSearched) && (startpos >= 1 && startpos <= stringToBeSearched.Length))
                            {
                                var index = stringToBeSearched.IndexOf(stringToSearch, startpos - 1);
                                this.stack.Push((index >= 0) ? index + 1 : 0);
                            }
                            else
                            {
                                this.stack.Push(0);
                            }
                            break;
                        }
                    // Pushes the UTF-16 length as an int.
                    case OpCodes.Len:
                        this.stack.Push(this.stack.PopString().Length);
                        break;
                    // The length is a double, compared before truncation. A text no longer than
                    // the length is returned as is, so left$('abc',5) gives 'abc' and
                    // left$('abcdef',2.9) gives 'ab'.
                    case OpCodes.LeftS:
                        {
                            var length = this.stack.PopDouble();
                            var text = this.stack.PopString();
                            if (string.IsNullOrEmpty(text) || text.Length < length)
                            {
                                this.stack.Push(text);
                            }
                            else
                            {
                                this.stack.Push(text.Substring(0, (int)length));
                            }
                            break;
                        }
                    // The integer remainder takes the sign of the dividend, so -7 and 3 give -1.
                    case OpCodes.LMod:
                        {
                            var tos = this.stack.PopInt();
                            var tos1 = this.stack.PopInt();
                            this.stack.Push(tos1 % tos);
                            break;
                        }
                    // The count of values is an inline operand. Starting from int.MinValue means a
                    // count of 0 pushes that value as a double.
                    case OpCodes.Max:
                        {
                            var count = this.LongConstant();
                            var max = (double)int.MinValue;
                            while (count-- > 0)
                            {
                                max = Math.Max(this.stack.PopDouble(), max);
                            }
                            this.stack.Push(max);
                            break;
                        }
                    // The start is 1-based. mid$('abcdef',2,3) has 5 <= 6 and gives 'bcd'.
                    // mid$('abcdef',5,4) has 9 > 6 and returns the rest, 'ef'. A start beyond the
                    // length gives an empty string.
                    case OpCodes.MidS:
                        {
                            var length = this.stack.PopDouble();
                            var start = this.stack.PopDouble();
                            var str = this.stack.PopString();
                            if (start > str.Length)
                            {
                                this.stack.Push(string.Empty);
                            }
                            else if ((start+length) > str.Length)
                            {
                                this.stack.Push(str.Substring((int)(start - 1)));
                            }
                            else
                            {
                                this.stack.Push(str.Substring((int)(start - 1), (int)length));
                            }
                            break;
                        }
                    // Mirror image of Max: it starts from int.MaxValue, so a count of 0 pushes
                    // that value.
                    case OpCodes.Min:
                        {
                            var count = this.LongConstant();
                            var min = (double)int.MaxValue;
                            while (count-- > 0)
                            {
                                min = Math.Min(this.stack.PopDouble(), min);
                            }
                            this.stack.Push(min);
                            break;
                        }
                    // Unlike LMod, this takes the double remainder and then truncates it: 7.5 and
                    // 2 give 1.5 and then 1, pushed as an int.
                    case OpCodes.Mod:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push((int)(tos1 % tos));
                            break;
                        }
                    // The inline byte is the number of dimensions. For 0, occurrence 0 goes to
                    // RecordStorage.Null. For 1, the occurrence is popped from under the "name
                    // tag" string. Larger values throw.
                    case OpCodes.Null:
                        {
                            switch (code[this.Ip++])
                            {
                                case 0:
                                    {
                                        string fd;
                                        string tag;
                                        GetTag(this.stack.PopString(), out fd, out tag);
                                        RecordStorage.Null(fd, tag, 0);
                                        break;
                                    }

                                case 1:
                                    {
                                        string fd;
                                        string tag;
                                        GetTag(this.stack.PopString(), out fd, out tag);
                                        var occ = (int)this.stack.PopDouble();
                                        RecordStorage.Null(fd, tag, occ);
                                        break;
                                    }

                                default:
                                    throw new AdaplException("Null can only be called with 1 or less dimensions");
                            }
                            break;
                        }
                    // Parses the date and pushes whole days since the base date built on the next
                    // line; with "today", the time of day adds a fraction that the int cast
                    // truncates.
                    case OpCodes.Ndays:
                        {
                            var s = this.stack.PopString();
                            var d = ParseDateString(s);
                            var baseDate = new DateTime(1900, 1, 1);
                            this.stack.Push((int)(d - baseDate).TotalDays);
                            break;
                        }
                    // Each Rep* query takes a "name tag" string from the stack, split by GetTag,
                    // and pushes what RecordStorage returns.
                    case OpCodes.RepCnt:
                        {
                            string fd;
                            string tag;
                            GetTag(this.stack.PopString(), out fd, out tag);
                            this.stack.Push(this.RecordStorage.RepCnt(fd, tag));
                            break;
                        }
                    // From the bottom: "name tag", position, value to insert.
                    case OpCodes.RepIns:
                        {
                            var value = this.stack.PopString();
                            var pos = (int)this.stack.PopDouble();
                            string fd;
                            string tag;
                            GetTag(this.stack.PopString(), out fd, out tag);
                            this.stack.Push(this.RecordStorage.RepIns(fd, tag, pos, value));
                            break;
                        }
                    case OpCodes.RepMax:
                        {
                            string fd;
                            string tag;
                            GetTag(this.stack.PopString(), out fd, out tag);
                            this.stack.Push(this.RecordStorage.RepMax(fd, tag));
                            break;
                        }
                    case OpCodes.RepMin:
                        {
                            string fd;
                            string tag;
                            GetTag(this.stack.PopString(), out fd, out tag);
                            this.stack.Push(this.RecordStorage.RepMin(fd, tag));
                            break;
                        }
                    case OpCodes.RepSum:
                        {
                            string fd;
                            string tag;
                            GetTag(this.stack.PopString(), out fd, out tag);
                            this.stack.Push(this.RecordStorage.RepSum(fd, tag));
                            break;
                        }
                    // Takes the last length characters: right$('abcdef',2) is Substring(4,2),
                    // giving 'ef'. A shorter text is returned unchanged.
                    case OpCodes.RightS:
                        {
                            var length = this.stack.PopDouble();
                            var text = this.stack.PopString();
                            this.stack.Push((text.Length < (int)length) ? text : text.Substring(text.Length - (int)length, (int)length));
                            break;
                        }
                    // Math.Round with no mode rounds midpoints to even, so 2.5 to 0 decimals gives
                    // 2.
                    case OpCodes.Round:
                        {
                            var decimals = (int)this.stack.PopDouble();
                            var value = this.stack.PopDouble();
                            this.stack.Push(Math.Round(value, decimals));
                            break;
                        }
                    // Sets a process-scope variable only. Pushes 0 on success, and -1 when
                    // SetEnvironmentVariable throws, for example on an empty name.
                    case OpCodes.SetVar:
                        {
                            var value = this.stack.PopString();
                            var name = this.stack.PopString();
                            try
                            {
                                Environment.SetEnvironmentVariable(name, value);
                                this.stack.Push(0);
                            }
                            catch (Exception)
                            {
                                this.stack.Push(-1);
                            }
                        }
                        break;
                    case OpCodes.StrS:
                        {
                            var formatString = this.stack.PopString();
                            var arg = this.stack.PopDouble();
                            this.stack.Push(AdaplStr.StrS(formatString, arg));
                            break;
                        }
                    // The count is on top and the text to repeat under it.
                    case OpCodes.StringS:
                        {
                            var count = (int)this.stack.PopDouble();
                            var t = this.stack.PopString();
                            this.stack.Push(t.Repeat(count));
                            break;
                        }
                    case OpCodes.TimeS:
                        this.stack.Push(TimeS(this.stack.PopDouble()));
                        break;
                    // Returns an object: a string for every accepted type. Unknown types throw
                    // AdaplException.
                    case OpCodes.UserS:
                        this.stack.Push(UserS(this.stack.PopDouble()));
                        break;
                    // The text is trimmed and parsed with the current culture; anything that does
                    // not parse pushes 0.0 instead of failing.
                    case OpCodes.Val:
                        {
                            double value;
                            if (!double.TryParse(this.stack.PopString().Trim(), out value))
                            {
                                value = 0;
                            }
                            this.stack.Push(value);
                            break;
                        }
                    // An empty date gives an empty string. The "yyy" specifier pads years to at
                    // least three digits, so a four-digit year prints in full.
                    case OpCodes.Whatdate:
                        {
                            var days = (int)this.stack.PopDouble();
                            var s = this.stack.PopString();
                            if (string.IsNullOrEmpty(s))
                            {
                                this.stack.Push(string.Empty);
                            }
                            else
                            {
                                var date = ParseDateString(s);
                                this.stack.Push(date.AddDays(days).ToString("yyy-MM-dd"));
                            }
                            break;
                        }
                    // Each GetAmp opcode reads a dimension byte inline and pops the occurrence
                    // from the stack; GetReservedTag uses the dimension count only in its error
                    // message.
                    case OpCodes.GetAmp0:
                        this.stack.Push(this.GetReservedTag("&0", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    case OpCodes.GetAmp1:
                        this.stack.Push(this.GetReservedTag("&1", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    case OpCodes.GetAmp4:
                        this.stack.Push(this.GetReservedTag("&4", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    case OpCodes.GetAmp6:
                        this.stack.Push(this.GetReservedTag("&6", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    case OpCodes.GetAmpB:
                        this.stack.Push(this.GetReservedTag("&B", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    case OpCodes.GetAmpC:
                        this.stack.Push(this.GetReservedTag("&C", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    case OpCodes.GetAmpD:
                        this.stack.Push(this.GetReservedTag("&D", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    case OpCodes.GetAmpE:
                        this.stack.Push(this.GetReservedTag("&E", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    case OpCodes.GetAmpF:
                        this.stack.Push(this.GetReservedTag("&F", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    case OpCodes.GetAmpH:
                        this.stack.Push(this.GetReservedTag("&H", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    case OpCodes.GetAmpI:
                        this.stack.Push(this.GetReservedTag("&I", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    case OpCodes.GetAmpP:
                        this.stack.Push(this.GetReservedTag("&P", this.code[this.Ip++], (int)this.stack.PopDouble()));
                        break;
                    // Integer power goes through Math.Pow on doubles and truncates the result back
                    // to int.
                    case OpCodes.Pow:
                        {
                            var tos = this.stack.PopInt();
                            var tos1 = this.stack.PopInt();
                            this.stack.Push((int)Math.Pow(tos1, tos));
                            break;
                        }
                    case OpCodes.PowD:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push(Math.Pow(tos1, tos));
                            break;
                        }
                    case OpCodes.PopString:
                        this.stack.Pop();
                        break;
                    // Logic is arithmetic on 1.0 and 0.0: And multiplies, so any false operand
                    // gives 0.0, and Or adds, giving a nonzero sum whenever either side is
                    // nonzero.
                    case OpCodes.And:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push(tos1*tos);
                            break;
                        }
                    case OpCodes.Or:
                        {
                            var tos = this.stack.PopDouble();
                            var tos1 = this.stack.PopDouble();
                            this.stack.Push(tos1 + tos);
                            break;
                        }
                    // Maps exactly 0.0 to True and any other value to False.
                    case OpCodes.Not:
                        {
                            var tos = this.stack.PopDouble();
                            this.stack.Push((tos == False) ? True : False);
                            break;
                        }
                    // The address names a string variable that holds "name tag". The
                    // dimension-count byte is skipped with Ip++, and PopOccAndLanguage then works
                    // out from the stack whether a language string sits above the occurrence.
                    case OpCodes.SIStrTag:
                        {
                            var value = this.stack.PopString();
                            var address = this.LongConstant();
                            this.Ip++;
                            
                            var tag = GetString(address, 0, new int[1]);
                            string fdName;
                            string tagName;
                            GetTag(tag, out fdName, out tagName);
                            var occ = 0;
                            string language;
                            PopOccAndLanguage(out occ, out language);
                            
                            if (language != null)
                            {
                                this.RecordStorage.StoreStrTag(fdName, tagName, occ, language, value);
                            }
                            else
                            {
                                this.RecordStorage.StoreStrTag(fdName, tagName, occ, value);
                            }
                            
                            // The event reports the database's base name, taken from the record's
                            // DatabaseInfo, instead of the record name.
                            if (FieldChanged != null)
                            {
                                var entry = this.RecordStorage[fdName];
                                FieldChanged(this,
                                    new FieldChangedEventArgs(entry.Record.DatabaseInfo.BaseName, tagName, occ, value));
                            }
                            break;
                        }
                    // The operand addresses a string variable that holds "name tag". The
                    // occurrence is fixed at 1, and the event reports the entry's FdName.
                    case OpCodes.StoreStrTag:
                        {
                            var address = this.LongConstant();
                            string tagName, facsName;
                            GetTag(ref address, out facsName, out tagName);
                            var value = this.stack.PopString();
                            this.RecordStorage.StoreStrTag(facsName, tagName, 1, value);
                            if (FieldChanged != null)
                            {
                                var record = this.RecordStorage[facsName];
                                FieldChanged(this, new FieldChangedEventArgs(record.FdName, tagName, 1, value));
                            }
                            break;
                        }
                    // Reads occurrence 1 in the shared static Language.
                    case OpCodes.GetStrTag:
                        {
                            var address = this.LongConstant();
                            string fdname, tag;
                            this.GetTag(ref address, out fdname, out tag);
                            this.stack.Push(this.RecordStorage.GetStrTag(fdname, tag, 1, Language));
                            break;
                        }
                    // Mirrors SIStrTag: the dimension byte is skipped, and an optional language
                    // string on the stack replaces the static Language.
                    case OpCodes.GIStrTag:
                        {
                            var address = this.LongConstant();
                            this.Ip++;
                            var tag = GetString(address, 0, new int[1]);
                            string fdName;
                            string tagName;
                            GetTag(tag, out fdName, out tagName);
                            var occ = 0;
                            string language;
                            this.PopOccAndLanguage(out occ, out language);
                            var value = language != null
                                ? RecordStorage.GetStrTag(fdName, tagName, occ, language)
                                : RecordStorage.GetStrTag(fdName, tagName, occ, Language);
                            this.stack.Push(value);
                            break;
                        }
                    case OpCodes.TrimS:
                        this.Trim();
                        break;
                    case OpCodes.Print:
                        {
                            var text = this.stack.PopString();
                            var length = this.stack.PopDouble();
                            var start = this.stack.PopDouble();
                            this.Print(start, length, text);
                            break;
                        }
                    case OpCodes.Output:
                        {
                            var options = this.LongConstant();
                            double skip = 0;
                            if ((options & 8) == 8)
                                skip = this.stack.PopDouble();
                            this.Output(options, skip);
                            break;
                        }
                    // Pushes 0 when the whole value matches the expression and 1 otherwise; see
                    // RegValidate.
                    case OpCodes.RegValidate:
                        {
                            var value = this.stack.PopString();
                            var expression = this.stack.PopString();
                            this.stack.Push(this.RegValidate(expression, value));
                            break;
                        }
                    // The mode is on top and the URL under it; the pushed 200 or 404 comes from
                    // OpenUrl.
                    case OpCodes.OpenUrl:
                        {
                            var mode = (int)this.stack.PopDouble();
                            var url = this.stack.PopString();
                            this.stack.Push(this.OpenUrl(url, mode));
                            break;
                        }
                    // Pushes the int returned by IsIn; a path with a blank record name gives 0.
                    case OpCodes.IsIn:
                        {
                            var pri = this.stack.PopDouble();
                            var acsname = this.stack.PopString();
                            this.stack.Push(this.IsIn(acsname, pri));
                            break;
                        }
                    case OpCodes.RepSort:
                        {
                            var options = (int)this.stack.PopDouble();
                            string fdname, tag;
                            GetTag(this.stack.PopString(), out fdname, out tag);
                            this.stack.Push(this.RecordStorage.RepSort(fdname, tag, options));
                            break;
                        }
                    // The destination string is on top, so the script's second argument is the
                    // target and its first the source.
                    case OpCodes.RepCopy:
                        {
                            // repcopy('acsname tag', 'acsname tag')
                            string toFdName, totag, fromFdName, fromTag;
                            GetTag(this.stack.PopString(), out toFdName, out totag);
                            GetTag(this.stack.PopString(), out fromFdName, out fromTag);
                            this.stack.Push(this.RecordStorage.RepCopy(toFdName, totag, fromFdName, fromTag));
                            break;
                        }
                    // Only the record-name parts are used; the tags that DecodeFdNameAndTag
                    // returns are overwritten and ignored.
                    case OpCodes.RecCopy:
                        {
                            // reccopy('fdname', 'fdname')
                            var toName = this.stack.PopString();
                            var fromName = this.stack.PopString();
                            string toFdName, fromFdName, tag;
                            DecodeFdNameAndTag(toName, out toFdName, out tag);
                            DecodeFdNameAndTag(fromName, out fromFdName, out tag);
                            this.stack.Push(this.RecordStorage.RecCopy(toFdName, fromFdName));
                            break;
                        }
                    // From the bottom: "name tag", start position, search text, invert flag.
                    case OpCodes.RepFind:
                        {
                            var invert = (int)this.stack.PopDouble();
                            var search = this.stack.PopString();
                            var startpos = (int)this.stack.PopDouble();
                            // repfind('acsname tag', startpos, 'format(showprogress)', invert)
                            string fdname, tag;
                            GetTag(this.stack.PopString(), out fdname, out tag);
                            this.stack.Push(RecordStorage.RepFind(fdname, tag, startpos, search, invert));
                            break;
                        }
                    // Searches backwards in the first pos characters and returns a 1-based
                    // position, or 0 when not found because LastIndexOf returns -1. For 'a.b.c',
                    // '.' and pos 5 the prefix is the whole string, the last '.' is at 3, and 4 is
                    // pushed.
                    case OpCodes.RinstrS:
                        {
                            // 'searchstring, stringtobetaken, startpos
                            var searchString = this.stack.PopString();
                            var sourceString = this.stack.PopString();
                            var pos = (int)this.stack.PopDouble();
                            if (pos < 1)
                            {
                                this.stack.Push(0);
                            }
                            else
                            {
                                if (pos > sourceString.Length)
                                {
                                    // Correct start position if too long
                                    pos = sourceString.Length;
                                }
                                this.stack.Push(sourceString.Substring(0, pos).LastIndexOf(searchString) + 1);
                            }
                            break;
                        }
                    case OpCodes.Pdest:
                        {
                            var destination = this.stack.PopString();
                            var options = this.LongConstant();
                            this.Pdest(destination, options);
                            break;
                        }
                    // Rounds like Round, then formats with the current culture, so the decimal
                    // separator follows the thread culture.
                    case OpCodes.RoundS:
                        {
                            var fix = (int)this.stack.PopDouble();
                            var arg = this.stack.PopDouble();
                            this.stack.Push(Math.Round(arg, fix).ToString());
                            break;
                        }
                    // Swap turns "b, a" into "a b", splitting at the first comma only.
                    case OpCodes.Name:
                        this.stack.Push(Swap(this.stack.PopString()));
                        break;
                    // The options are on top and the path under them. Texts.Open receives
                    // DatabaseInfo and the adapter from the AdaplInfo.
                    case OpCodes.OpenFile:
                        {
                            var options = this.stack.PopInt();
                            var path = this.stack.PopString();
                            var result = Texts.Open(DatabaseInfo, path, options, this.adaplInfo.StorageAdapter);
                            this.stack.Push(result);
                            break;
                        }
                    // Texts.Close's result is widened to long before it is pushed.
                    case OpCodes.CloseFile:
                        {
                            var fd = this.stack.PopInt();
                            this.stack.Push((long)Texts.Close(fd));
                            break;
                        }
                    // The language argument is on top and the file number under it; the static
                    // Language is also passed.
                    case OpCodes.TextS:
                        {
                            var lang = this.stack.PopInt();
                            var filenum = this.stack.PopInt();
                            this.stack.Push(Texts.GetText(filenum, lang, Language));
                            break;
                        }
                    // Pushes .NET DayOfWeek as an int, 0 for Sunday to 6 for Saturday, and -1 for
                    // a blank string.
                    case OpCodes.DayOfWeek:
                        {
                            var str = this.stack.PopString();
                            if (string.IsNullOrWhiteSpace(str))
                                this.stack.Push(-1);
                            else
                            {
                                var d = this.ParseDateString(str);
                                this.stack.Push((int)d.DayOfWeek);
                            }
                            break;
                        }
                    // FacsWriteEmpty returns 0 on every path, so the script always receives 0.
                    case OpCodes.WriteEmpty:
                        {
                            var path = this.stack.PopString();
                            this.stack.Push(this.FacsWriteEmpty(path));
                        }
                        break;
                    case OpCodes.Delete:
                        {
                            var path = this.stack.PopString();
                            this.FacsDelete(path);
                            break;
                        }
                    // From the bottom: position, string, delimiter. AfterS uses the same order.
                    case OpCodes.BeforeS:
                        {
                            var str2 = this.stack.PopString();
                            var str1 = this.stack.PopString();
                            var pos = (int)this.stack.PopDouble();
                            this.stack.Push(this.StrBefore(pos, str1, str2));
                            break;
                        }
                    case OpCodes.AfterS:
                        {
                            var str2 = this.stack.PopString();
                            var str1 = this.stack.PopString();
                            var pos = (int)this.stack.PopDouble();
                            this.stack.Push(this.StrAfter(pos, str1, str2));
                            break;
                        }
                    // From the bottom: start position, original, search text, replacement, option
                    // bits.
                    case OpCodes.ReplaceS:
                        {
                            var searchOptions = (int)this.stack.PopDouble();
                            var str2 = this.stack.PopString();
                            var str1 = this.stack.PopString();
                            var orgStr = this.stack.PopString();
                            var pos = (int)this.stack.PopDouble();
                            this.stack.Push(this.ReplaceS(pos, orgStr, str1, str2, searchOptions));
                            break;
                        }
                    case OpCodes.YesNo:
                        this.YesNoDialog();
                        break;
                    // From the bottom: value, "name tag", type number. The type is passed to
                    // EnumValue as an int.
                    case OpCodes.EnumValue:
                        {
                            var noType = this.stack.PopDouble();
                            var tag = this.stack.PopString();
                            string fdname, fieldtag;
                            GetTag(tag, out fdname, out fieldtag);
                            var str = this.stack.PopString();
                            var result = this.RecordStorage.EnumValue(str, fdname, fieldtag, (int)noType);
                            this.stack.Push(result);
                            break;
                        }
                    // Always pushes the NoError code as an int, whether or not a handler is
                    // attached.
                    case OpCodes.SetStatusbarText:
                        this.stack.Push((int)this.SetStatusbarText(this.stack.PopString()));
                        break;
                    case OpCodes.Wait:
                        this.stack.Push(this.OnWait(true));
                        break;
                    case OpCodes.NoWait:
                        this.stack.Push(this.OnWait(false));
                        break;
                    // The single-byte form always sends plain text, because options is 0. The
                    // stack holds from, to, cc, subject, notes and attachments, with attachments
                    // on top; bcc is always empty.
                    case OpCodes.SendMail:
                        {
                            var options = 0;
                            var attachments = this.stack.PopString();
                            var notes = this.stack.PopString();
                            var subject = this.stack.PopString();
                            var cc = this.stack.PopString();
                            var to = this.stack.PopString();
                            var from = this.stack.PopString();
                            this.stack.Push((int)this.SendMail(from, to, cc, string.Empty, subject, notes, attachments, options));
                            break;
                        }
                    // From the bottom: document, template, options. The handler's Result is
                    // pushed.
                    case OpCodes.WordCreateDocument:
                        {
                            var options = this.stack.PopDouble();
                            var template = this.stack.PopString();
                            var document = this.stack.PopString();
                            this.stack.Push(this.OnWordCreateDocument(document, template, options));
                            break;
                        }
                    // Extended instructions: the next byte selects the operation, so every case
                    // below sits two bytes past the start of its instruction.
                    case OpCodes.DoubleByte:
                        var doubleByteInstruction = (DoubleByteOpCodes)code[this.Ip++];
                        switch (doubleByteInstruction)
                        {
                            // Has no operands and no stack effect.
                            case DoubleByteOpCodes.Flush:
                                break;
                            case DoubleByteOpCodes.ErrorInfo:
                                this.stack.PopInt();
                                this.stack.Push(""); // For now, just return an empty message
                                break;
                            // Doubles every backslash, so a\b becomes a\\b.
                            case DoubleByteOpCodes.Escape:
                                {
                                    var source = this.stack.PopString
                                        ();
                                    this.stack.Push(this.Escape(source, "\\"));
                                    break;
                                }
                            // Like SendMail, but with an options value on top; options above 0
                            // send an HTML body.
                            case DoubleByteOpCodes.SendMailEx:
                                {
                                    var options = this.stack.PopInt();
                                    var attachments = this.stack.PopString();
                                    var notes = this.stack.PopString();
                                    var subject = this.stack.PopString();
                                    var cc = this.stack.PopString();
                                    var to = this.stack.PopString();
                                    var from = this.stack.PopString();
                                    this.stack.Push((int)this.SendMail(from, to, cc, string.Empty, subject, notes, attachments, options));
                                    break;
                                }
                            // From the bottom: "name tag" path, occurrence, format selector.
                            case DoubleByteOpCodes.FormatField:
                                {
                                    var fmtsel = this.stack.PopString();
                                    var occ = this.stack.PopInt();
                                    var path = this.stack.PopString();
                                    string fdname;
                                    string tag;
                                    GetTag(path, out fdname, out tag);
                                    this.stack.Push(this.Formatfield(fdname, tag, occ, fmtsel));
                                    break;
                                }
                            // Same early-stop index decoding as Errorf. Only the first index
                            // reaches EnumCode, and occurrence 1 is used when the dimension byte
                            // is 0.
                            case DoubleByteOpCodes.EnumCode:
                                {
                                    var dims = code[this.Ip++];
                                    var dimList = new int[dims];
                                    var n = dims;
                                    var q = 0;
                                    while (n-- > 0)
                                    {
                                        var index = (int)this.stack.PopDouble();
                                        q = dimList[n] = index;
                                        if (q < 1)
                                        {
                                            break;
                                        }
                                    }

                                    var fdNameTag = this.stack.PopString();
                                    string fieldname, tag;
                                    GetTag(fdNameTag, out fieldname, out tag);
                                    this.stack.Push(this.EnumCode(fieldname, tag, dims, dimList));
                                    break;
                                }
                            // A path containing a space is split into record name and tag.
                            // Otherwise the whole path is the record name and the tag is empty.
                            case DoubleByteOpCodes.GetCounter:
                                {
                                    var id = this.stack.PopString();
                                    var path = this.stack.PopString();
                                    if (path.Contains(" "))
                                    {
                                        string fdname, tag;
                                        GetTag(path, out fdname, out tag);
                                        this.stack.Push(this.FacsGetCounter(fdname, tag, id));
                                    }
                                    else
                                    {
                                        this.stack.Push(this.FacsGetCounter(path, string.Empty, id));
                                    }
                                    break;
                                }
                            case DoubleByteOpCodes.GuidS:
                                this.stack.Push(Guid.NewGuid().ToString());
                                break;
                            // DebugInformation reads two more 4-byte operands from the code
                            // itself.
                            case DoubleByteOpCodes.DebugInfo:
                                this.DebugInformation();
                                break;
                            // From the bottom: base, dataset, path, value. Only the tag part of
                            // the path is used.
                            case DoubleByteOpCodes.ValueCount:
                                {
                                    var value = this.stack.PopString();
                                    var path = this.stack.PopString();
                                    var dataset = this.stack.PopString();
                                    var base1 = this.stack.PopString();
                                    string fieldname, tag;
                                    DecodeFdNameAndTag(path, out fieldname, out tag);
                                    this.stack.Push(this.ValueCount(base1, dataset, tag, value));
                                    break;
                                }
                            // Ip - 1 is the offset of the unrecognized sub-opcode byte.
                            default:
                                throw new UnrecognizedOpCodeException(string.Format("{0}", doubleByteInstruction), string.Format("{0}", this.Ip - 1));
                        }
                        break;
                    // Ip - 1 is the offset of the unrecognized opcode byte, because the fetch has
                    // already moved past it.
                    default:
                        throw new UnrecognizedOpCodeException(string.Format("{0}", op), string.Format("{0}", this.Ip - 1));
                }
            }

        }

        #region formatfield(fdname, tag, occ, format)

        /// <summary>
        /// The field is looked up by tag or name, and the selector, compared without regard to
        /// case, picks its thumbnail path, image path or format string. Any other selector leaves
        /// the format empty. An unknown record name returns an empty string without raising the
        /// event.
        /// </summary>
        private object Formatfield(string fdname, string tag, int occ, string fmtsel)
        {
            var record = this.RecordStorage[fdname];
            if (record != null)
            {
                var field = record.Record.DatabaseInfo.FindFieldByTagOrName(tag);
                var fmt = string.Empty;
                switch (fmtsel.ToLowerInvariant())
                {
                    case "thumbnail":
                        fmt = field.ThumbnailRetrievalPath;
                        break;
                    case "image":
                        fmt = field.RetrievalPath;
                        break;
                    case "default":
                        fmt = field.FormatString;
                        break;
                }
                // The value is read before the event is raised, so the handler receives both the
                // format and the raw value.
                var value = record.Record[tag, occ];
                var e = new FormatFieldEventArgs(fmt, value);
                if (this.FormatField != null)
                    FormatField(this, e);
                return e.Value;
            }

            return string.Empty;
        }

        #endregion
        
        #region valuecount(db, dataset, tag, value)

        /// <summary>
        /// Raises the event synchronously and returns whatever Count the handler left on the args.
        /// </summary>
        private int ValueCount(string database, string dataset, string tag, string value)
        {
            var e = new ValueCountEventArgs(database, dataset, tag, value);
            if (this.GetValueCount != null)
                GetValueCount(this, e);
            return e.Count;
        }

        #endregion
        
        #region isin(path, priref)

        /// <summary>
        /// Only the record name matters; a blank name returns 0 without consulting RecordStorage.
        /// </summary>
        private int IsIn(string path, double priref)
        {
            string fdname, tag;
            DecodeFdNameAndTag(path, out fdname, out tag);

            if (string.IsNullOrWhiteSpace(fdname))
            {
                return 0;
            }

            return this.RecordStorage.IsIn(fdname, priref);
        }

        #endregion

        /// <summary>
        /// Both Wait and NoWait return 0 whether or not a handler exists.
        /// </summary>
        private int OnWait(bool enable)
        { if (this.Wait != null)
                this.Wait(this, new BooleanEventArgs(enable));
            return 0;
        }

        #region ParseDateString

        /// <summary>
        /// Accepts "today" with an optional day offset: "today -3" strips the word, parses "-3" and
        /// returns three days before now, and "today + 5" drops the spaces first and parses "+5".
        /// An offset that does not parse is ignored. Other strings try the listed exact formats,
        /// then Convert.ToDateTime, which throws FormatException on failure.
        /// </summary>
        private DateTime ParseDateString(string dateString)
        {
            DateTime d;
            if (dateString.StartsWith("today"))
            {
                d = DateTime.Now;
                // Replace removes every "today" in the string, not only the leading one, before
                // the offset is parsed.
                var s = dateString.Replace("today", null).Trim();
                if (!string.IsNullOrWhiteSpace(s))
                {
                    var days = 0;
                    if (int.TryParse(s.Replace(" ", string.Empty), out days))
                    {
                        d = d.AddDays(days);
                    }
                }
                return d;
            }
// ReSharper disable AssignNullToNotNullAttribute
            if (DateTime.TryParseExact(dateString, new[] { "dd/MM/yyyy", "dd-MM-yyyy", "yyyy-MM-dd", "dd/MM/yy" }, null, System.Globalization.DateTimeStyles.None, out d))
// ReSharper restore AssignNullToNotNullAttribute
                return d;
            return Convert.ToDateTime(dateString);
        }

        #endregion

        #region popOccAndLanguage();

        /// <summary>
        /// The type of the top value decides the layout: a string is a language with the occurrence
        /// under it; anything else is the occurrence itself. Occurrence 0 is changed to 1, so
        /// indexes 0 and 1 reach the same value.
        /// </summary>
        private void PopOccAndLanguage(out int occ, out string language)
        {
            var tos = this.stack.Pop();
            if (tos is string) // Yes this is an overload, and we just determined that tos1 is a string => This *MUST* be a language pop.
            {
                language = (string)tos;
                occ = (int)this.stack.PopDouble();
            }
            else
            {
                occ = Convert.ToInt32(tos);
                language = null; // Means: use default;
            }
            if (occ == 0)
                occ = 1;
        }

        #endregion

        /// <summary>
        /// Reads the kind and the value as two 4-byte operands. Line and subroutine kinds produce
        /// text, which goes to the DebugEvent handler or, without one, to the console.
        /// </summary>
        private void DebugInformation()
        {
            var type = (DebugInfoEnum)this.LongConstant();
            var value = this.LongConstant();
            var text = string.Empty;
            switch (type)
            {
                case DebugInfoEnum.LineNumber:
                    text = string.Format("Adapl executing line: {0}", value);
                    break;
                case DebugInfoEnum.Gosub:
                    text = string.Format("Adapl calling subroutine: {0}", value);
                    break;
                case DebugInfoEnum.FileName:
                case DebugInfoEnum.SubroutineEnd:
                    // no-op (yet)
                    break;
                default:
                    // Ip - 9 steps back over the two 4-byte operands to the DebugInfo sub-opcode
                    // byte.
                    throw new Exception(string.Format("Unrecognized debug code={0} @ip: {1}", type, Ip - 9));
            }
            if (DebugEvent != null)
                DebugEvent(this, new AdaplDebugEventArgs(type, value, text));
            else
                Console.WriteLine(text);
        }

        #region replace$(startpos, originalString, stringToSearch, replaceWith, searchOptions);

        /// <summary>
        /// startpos is 1-based, and text before it is copied unchanged. Bit 0x1 replaces every
        /// match, otherwise only the first. replace$(1,'a-b-c','-','+',1) gives 'a+b+c'; option 0
        /// gives 'a+b-c'. A startpos below 1 throws AdaplException.
        /// </summary>
        private string ReplaceS(int startpos, string originalString, string stringToSearch, string replaceWith,
            int searchOptions)
        {
            if (startpos > 0)
            {
                var modifiedString = new StringBuilder();
                if (searchOptions > 15) // Check for:Ignore case and/or all occurrences and/or whole words and/or match start and end only
                {
                    throw new NotImplementedException();
                }
                var position = -1;
                var startIndex = startpos - 1;
                // A startpos beyond the string length makes Substring throw
                // ArgumentOutOfRangeException.
                modifiedString.Append(originalString.Substring(0, startIndex));
                do
                {
                    position = MatchString(originalString, startIndex, stringToSearch, searchOptions);
                    if (position >= 0)
                    {
                        modifiedString.Append(originalString.Substring(startIndex, position - startIndex));
                        modifiedString.Append(replaceWith);
                        // Searching resumes after the replaced text, so a replacement that
                        // contains the search text is not matched again.
                        startIndex = position + stringToSearch.Length;
                    }
                } while ((position >= 0) && ((searchOptions & 0x1) == 1) && (stringToSearch.Length > 0)); // Keep going as long as a match is found and all occurrences should be replaced
                // Whatever follows the last match, or the whole rest when nothing matched, is
                // appended; nothing is added when the last match reached the end.
                if ((startIndex >= 0) && (startIndex < originalString.Length)) // Add remainder of string if more to add?
                {
                    modifiedString.Append(originalString.Substring(startIndex));
                }
                return modifiedString.ToString();
            }

            throw new AdaplException(string.Format("Illegal argument in: replace$({0}, '{1}', '{2}', {3})", startpos, originalString, replaceWith, searchOptions));
        }

        /// <summary>
        /// Bit 0x2 selects case-insensitive culture comparison. Bit 0x8 accepts a match only when
        /// it starts at startPos and reaches the end of the input. Bit 0x4 accepts one that starts
        /// at startPos or after whitespace and ends at the end or before whitespace. "cat" in "cat
        /// dog" from 0 with bit 0x4 returns 0.
        /// </summary>
        private int MatchString(string input, int startPos, string stringToBeMatched, int options)
        {
            var position = input.IndexOf(stringToBeMatched, startPos, (((options & 0x2) == 0x2) ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture));
            if (position >= 0)
            {
                // Handle options
                if ((((options & 0x8) == 0x8) || ((options & 0x4) == 0x4)))
                {
                    // A match that spans exactly from startPos to the end satisfies both bits at
                    // once and is returned unchanged.
                    if (((position != startPos) || ((startPos + stringToBeMatched.Length) != input.Length)))
                    {
                        if ((options & 0x8) == 0x8)
                        {
                            return -1;
                        }
                        // Whole word only => Check if at start of string or following a whitespace character, and at end of string or followed by whitespace. Else return -1
                        return ((position == startPos || char.IsWhiteSpace(input[position - 1])) && ((position + stringToBeMatched.Length) == input.Length || char.IsWhiteSpace(input[position + stringToBeMatched.Length]))) ? position : -1;
                    }
                    
                }
                
            }
            return position;
        }
        
        #endregion

        /// <summary>
        /// Occurrence 1 is used when the instruction had no index.
        /// </summary>
        private string EnumCode(string fdname, string tag, int dims, int[] dimList)
        {
            var occ = dims > 0 ? dimList[0] : 1; // No occ to the function => use occ 1!
            return this.RecordStorage.EnumCode(fdname, tag, occ);
        }

        private void Print(double start, double length, string text)
        {
            throw new NotImplementedException(string.Format("Print({0}, {1}, {2})", start, length, text));
        }

        private void Output(long options, double skip)
        {
            // Output text to printer or printerfile.
            throw new NotImplementedException(string.Format("Output({0}, {1})", options, skip));
        }

        #region escape$(source, escape);

        /// <summary>
        /// Doubles every occurrence of the escape string: with a backslash, a\b becomes a\\b.
        /// </summary>
        private string Escape(string source, string escapeChar)
        {
            return source.Replace(escapeChar, escapeChar + escapeChar);
        }

        #endregion

        #region StatusbarText

        /// <summary>
        /// Returns NoError even when no handler is attached.
        /// </summary>
        private ErrorCode SetStatusbarText(string text)
        {
            if (StatusbarText != null)
            {
                StatusbarText(this, new StringEventArgs(text));
            }
            return ErrorCode.NoError;
        }
        #endregion

        #region SendMail(from, to, cc, bcc, subject, text, attachments, format, options);
        
        /// <summary>
        /// On the first call the host name comes from a machine-scope environment variable, then
        /// the process-scope one, and the static client is created. Without a host,
        /// SmtpHostnameNotFoundError is returned and nothing is cached, so later calls look again.
        /// Any exception while building or sending turns into MailError.
        /// </summary>
        private ErrorCode SendMail(string from, string to, string cc, string bcc, string subject, string notes,
            string attachments, int textType)
        {
            if (smtpClient == null)
            {
                var smartHost = Environment.GetEnvironmentVariable("PELNEMEX_SMARTHOST", EnvironmentVariableTarget.Machine);
                if (string.IsNullOrWhiteSpace(smartHost))
                {
                    smartHost =
                        Environment.GetEnvironmentVariable("PELNEMEX_SMARTHOST", EnvironmentVariableTarget.Process);
                }

                if (!string.IsNullOrWhiteSpace(smartHost))
                {
                    smtpClient = new System.Net.Mail.SmtpClient(smartHost);
                }
                else
                {
                    return ErrorCode.SmtpHostnameNotFoundError;
                }
            }
            try
            {
                var mailMessage = new System.Net.Mail.MailMessage
                {
                    From = new System.Net.Mail.MailAddress(@from),
                    Body = notes
                };

                // To
                mailMessage.To.Add(to.Replace(";", ","));
                // textType greater than 0 means an HTML body; 0 or negative means plain text.
                mailMessage.IsBodyHtml = (textType > 0);
                // Line breaks are stripped from the subject, which must be a single line.
                mailMessage.Subject = subject.Replace("\r\n", "");
                if (!string.IsNullOrEmpty(cc))
                {
                    mailMessage.CC.Add(cc.Replace(";", ","));
                }
                if (!string.IsNullOrEmpty(bcc))
                {
                    mailMessage.Bcc.Add(bcc.Replace(";", ","));
                }

                // Attachments
                if (!string.IsNullOrEmpty(attachments))
                {
                    // Each semicolon-separated entry is a file path opened as an attachment; an
                    // empty entry, for example from a trailing semicolon, makes the constructor
                    // throw and the call return MailError.
                    var items = attachments.Split(';');
                    foreach (var t in items)
                    {
                        var attachment = new System.Net.Mail.Attachment(t);
                        mailMessage.Attachments.Add(attachment);
                    }
                }

                smtpClient.Send(mailMessage);
                return ErrorCode.NoError;
            }
            catch (Exception)
            {
                return ErrorCode.MailError;
            }

        }

        #endregion
        
        #region pdest(destination, options);

        private int Pdest(string destination, int options)
        {
            // Specifies printer destination.
            throw new NotImplementedException(string.Format("Pdest({0}, {1})", destination, options));
        }

        #endregion
        
        #region jstr$(text, length, key)

        /// <summary>
        /// A text at least as long as the length is truncated to it. Otherwise a negative key pads
        /// on the right, 0 centres and a positive key pads on the left. Centring "ab" in 6 gives
        /// padding (2+6)/2 = 4, so "  ab", then left-aligned to 6 as "  ab  "; a positive key gives
        /// "    ab".
        /// </summary>
        private string JustifyString(string text, int length, int key)
        {
            if (text.Length >= length)
            {
                return text.Substring(0, length);
            }
            var justified = string.Empty;
            if (key < 0) // left
            {
                justified = string.Format("{0,-" + length + "}", (text));
            }
            else if (key == 0) // center
            {
                var padding = (text.Length + length) / 2;
                justified = string.Format("{0," + padding + "}", (text));
                justified = string.Format("{0,-" + length + "}", justified);
            }
            else // right
            {
                justified = string.Format("{0," + length + "}", (text));
            }
            return justified;
        }

        #endregion
        
        /// <summary>
        /// Bit 0x1 sets NoExecute and bit 0x2 sets Continue; Continue also clears Redisplay.
        /// Options 3 leaves NoExecute and Continue true and Redisplay false, and options 0 leaves
        /// only Redisplay true.
        /// </summary>
        private void RedisplayFunction(int options)
        {
            Redisplay = true;
            NoExecute = (options & 0x1) == 0x1;
            Continue = (options & 0x2) == 0x2;
            if (Continue)
            {
                Redisplay = false;
            }
        }
        
        #region cvt$(respectivebytes, options);

        /// <summary>
        /// The flags are applied in a fixed order: upper, lower, strip accents, capitalise first
        /// letter. When both Upper and Lower are set the result is lower case, and the final step
        /// can then capitalise the first character again.
        /// </summary>
        private string Cvt(string s, Case option)
        {
            var updatedString = s;

            if ((option & Case.Upper) == Case.Upper) // Upper case
            {
                updatedString = updatedString.ToUpperInvariant();
            }
            if ((option & Case.Lower) == Case.Lower) // Lower case
            {
                updatedString = updatedString.ToLowerInvariant();
            }
            if ((option & Case.Accent) == Case.Accent) // Remove accents
            {
                updatedString = updatedString.StripAccents();
            }
            if ((option & Case.True) == Case.True && updatedString.Length > 0) // Force upper case on first character only.
            {
                updatedString = updatedString.Substring(0, 1).ToUpperInvariant() + updatedString.Remove(0, 1);
            }
            return updatedString;
        }

        #endregion
        
        /// <summary>
        /// Records only an error code: an empty path or a clear bit 1 gives InvalidFdNameError,
        /// anything else NoError.
        /// </summary>
        private void FacsClose(string path, long options)
        {
            if (string.IsNullOrEmpty(path) || ((options & 1) != 1))
            {
                this.RecordStorage.ErrorCode = (double)ErrorCode.InvalidFdNameError;
                return;
            }
            this.RecordStorage.ErrorCode = (double)ErrorCode.NoError;
        }
        
        private void FacsCloseAll()
        {
            this.RecordStorage.ErrorCode = (double)ErrorCode.NoError;
        }
        
        /// <summary>
        /// The path's tag part is ignored; the whole record named by its first part is cleared.
        /// </summary>
        private void FacsClear(string path)
        {
            string fdname, tag;
            DecodeFdNameAndTag(path, out fdname, out tag);
            this.RecordStorage.Clear(fdname);
        }
        
        /// <summary>
        /// Without an Open handler nothing happens and the error code keeps its previous value.
        /// After the handler, the entry's Path is set to the tag part of the path, if the record
        /// name is known.
        /// </summary>
        private void FacsOpen(string path, long options, double pointer)
        {
            if (this.Open != null)
            {
                string fdname, tag;
                DecodeFdNameAndTag(path, out fdname, out tag);
                var e = new FacsOpenEventArgs(fdname, tag, options, pointer);
                this.Open(this, e);
                this.RecordStorage.ErrorCode = e.ErrorCode;
                var facs = this.RecordStorage[fdname];
                if (facs != null)
                {
                    facs.Path = tag;
                }
            }
        }
        
        /// <summary>
        /// Needs a Read handler, or nothing happens. A null key value gives FdWrongInterface, an
        /// unknown record name gives InvalidFdNameError, and otherwise the handler's code is
        /// stored.
        /// </summary>
        private void FacsRead(string path, FacsReadOptions options, string tag, object useObject)
        {
            if (this.Read != null)
            {
                if (useObject != null)
                {
                    string fdname, fieldtag;
                    DecodeFdNameAndTag(path, out fdname, out fieldtag);

                    var facs = this.RecordStorage[fdname];
                    if (facs == null)
                    {
                        this.RecordStorage.ErrorCode = (double) ErrorCode.InvalidFdNameError;
                        return;
                    }
                    var e = new FacsReadEventArgs(fdname, fieldtag, options, tag, useObject, facs);
                    this.Read(this, e);
                    this.RecordStorage.ErrorCode = e.ErrorCode;
                    return;
                }
                this.RecordStorage.ErrorCode = (double)ErrorCode.FdWrongInterface;
            }
        }
        
        /// <summary>
        /// An unknown record name gives InvalidFdNameError without raising the event. When the
        /// handler reports NoError, FacsUnlock runs and may overwrite the error code, but the last
        /// line sets it again: the handler's code when Selected, else RepeatReadNotDone.
        /// </summary>
        private void FacsWrite(string path, int options)
        {
            if (this.Write != null)
            {
                string fdname, tag;
                DecodeFdNameAndTag(path, out fdname, out tag);
                var record = this.RecordStorage[fdname];
                if (record == null)
                {
                    this.RecordStorage.ErrorCode = (double)ErrorCode.InvalidFdNameError;
                    return;
                }
                var e = new FacsWriteEventArgs(fdname, options, record);
                this.Write(this, e);
                // Automatically delete lock entry from the table IFF storage updated successfully
                if (e.ErrorCode == ErrorCode.NoError)
                {
                    FacsUnlock(path);
                }
                this.RecordStorage.ErrorCode = Selected ? (double)e.ErrorCode : (double)ErrorCode.RepeatReadNotDone;
            }
        }
        
        /// <summary>
        /// Raises WriteEmpty with options 0 for a known record. The handler's error code is not
        /// copied back, so only an unknown name changes the error code.
        /// </summary>
        private int FacsWriteEmpty(string path)
        {
            if (this.WriteEmpty != null)
            {
                string fdname, tag;
                DecodeFdNameAndTag(path, out fdname, out tag);
                var record = this.RecordStorage[fdname];
                if (record == null)
                {
                    this.RecordStorage.ErrorCode = (double)ErrorCode.InvalidFdNameError;
                    return 0;
                }
                var e = new FacsWriteEventArgs(fdname, 0, record);
                this.WriteEmpty(this, e);
            }
            return 0;
        }
        
        /// <summary>
        /// Delete, Lock and Unlock share one pattern: decode the name, require a known record,
        /// raise the event, store the handler's error code.
        /// </summary>
        private void FacsDelete(string path)
        {
            if (this.Delete != null)
            {
                string fdname, tag;
                DecodeFdNameAndTag(path, out fdname, out tag);
                var record = this.RecordStorage[fdname];
                if (record == null)
                {
                    this.RecordStorage.ErrorCode = (double)ErrorCode.InvalidFdNameError;
                    return;
                }
                var e = new FacsEventArgs(fdname, record);
                this.Delete(this, e);
                this.RecordStorage.ErrorCode = (int)e.ErrorCode;
            }
        }

        private void FacsLock(string path)
        {
            if (this.Lock != null)
            {
                string fdname, tag;
                DecodeFdNameAndTag(path, out fdname, out tag);
                var record = this.RecordStorage[fdname];
                if (record == null)
                {
                    this.RecordStorage.ErrorCode = (double)ErrorCode.InvalidFdNameError;
                    return;
                }
                // The script's name goes on the args so the handler can tell which script holds
                // the lock.
                var e = new FacsLockEventArgs(fdname, record) { AdaplName = this.adaplInfo.Name };
                this.Lock(this, e);
                this.RecordStorage.ErrorCode = (int)e.ErrorCode;
            }
        }

        private void FacsUnlock(string path)
        {
            if (this.Unlock != null)
            {
                string fdname, tag;
                DecodeFdNameAndTag(path, out fdname, out tag);
                var record = this.RecordStorage[fdname];
                if (record == null)
                {
                    this.RecordStorage.ErrorCode = (double)ErrorCode.InvalidFdNameError;
                    return;
                }
                var e = new FacsLockEventArgs(fdname, record) { AdaplName = this.adaplInfo.Name };
                this.Unlock(this, e);
                this.RecordStorage.ErrorCode = (int)e.ErrorCode;
            }
        }
        
        /// <summary>
        /// Without a handler the counter is 0. The record name is decoded again, so a "~" or space
        /// suffix on it is dropped, while the tag argument is what the event carries.
        /// </summary>
        private int FacsGetCounter(string fdname, string tag, string identifier)
        {
            var count = 0;
            if (this.GetCounter != null)
            {
                var name = string.Empty;
                DecodeFdNameAndTag(fdname, out fdname, out name);
                var args = new FacsGetCounterEventArgs
                {
                    FdName = fdname,
                    Identifier = identifier,
                    Tag = tag,
                    Count = count
                };
                GetCounter(this, args);
                count = (int)args.Count;
            }
            return count;
        }

        /// <summary>
        /// A "~" counts as the separator only after the first character; otherwise the path splits
        /// on spaces. "db~field rest" gives "db" and "field" after trimming and cutting at the
        /// space. "db field" gives "db" and "field". Two spaces in a row give an empty second
        /// token, so the tag is empty.
        /// </summary>
        private static void DecodeFdNameAndTag(string path, out string fdName, out string tag)
        {
            // Path format: [dbname~[fiendtag]]
            var tokens = path.IndexOf('~') > 0 ? path.Split('~') : path.Split(' ');
            fdName = tokens[0];
            tag = tokens.Length > 1 ? tokens[1].Trim() : string.Empty;
            if (!string.IsNullOrWhiteSpace(tag))
            {
                // Remove everything after a space in the fieldtag.
                var n = tag.IndexOf(' ');
                if (n > 0)
                {
                    tag = tag.Remove(n);
                }
            }
        }

        private object GetReservedTag(string tag, int dims, int occ)
        {
            switch (tag)
            {
                case "&B":
                    return (double)this.reservedVariables[tag, occ];
                case "&C":
                    if (occ == 1)
                        return (string)this.reservedVariables[tag, occ];
                    return string.Empty;
                case "&D":
                    return 0.0;
                case "&E":
                    return this.RecordStorage.ErrorCode;
                case "&I":
                    return (double)this.reservedVariables[tag];
                case "&O":
                    return this.reservedVariables[tag, occ];
                case "&P":
                    return (double)Language;
                case "&0":
                    if (occ < 1)
                        occ = 1;
                    var x = this.reservedVariables[tag, occ];
                    double result;
                    if (!string.IsNullOrEmpty(x.ToString()) && double.TryParse(x.ToString(), out result))
                    {
                        return result;
                    }
                    return 0;
                case "&1":
                    var y = this.reservedVariables[tag];
                    // A missing value or a string yields 0; any other value is unboxed as
                    // ReasonCodes, so it must hold that enum.
                    return (y != null && !(y is string) ? (double)(ReasonCodes)y : 0);
                case "&4":
                    // Occurrence 3 of &4 is turned into a string; other occurrences return the
                    // stored object as is.
                    if (occ == 3)
                        return this.reservedVariables[tag, occ].ToString();
                    return this.reservedVariables[tag, occ];
                case "&6":
                    switch (occ)
                    {
                        case 1: // Database name
                        case 4:
                            return this.DatabaseInfo.BaseName ?? string.Empty;
                        case 2: // Dataset name
                        case 5:
                            return this.DatabaseInfo.CurrentDataset ?? string.Empty;
                        case 3: // Database name and Dataset name
                        case 6:
                            // Joins the base name and, when a dataset is current, ">" plus the
                            // dataset name.
                            return this.DatabaseInfo.BaseName + 
                                (!string.IsNullOrEmpty(this.DatabaseInfo.CurrentDataset ) ? ">" + this.DatabaseInfo.CurrentDataset : string.Empty);

                    }
                    break;
            }
            throw new AdaplException(string.Format("Unrecognized reserved tag: {0}{1}, dims:{2}", tag,
                occ > 0 ? "[" + occ + "]" : string.Empty, dims));
        }

        /// <summary>
        /// Stores at occurrence 1, the occurrence most reserved tags are read with.
        /// </summary>
        public void SetReservedTag(string name, object value)
        {
            this.SetReservedTag(name, 1, value);
        }

        public void SetReservedTag(string name, int occ, object value)
        {
            this.reservedVariables[name, occ] = value;
        }

        #region yesno(top, left, text, deffolt)

        /// <summary>
        /// Pops default, text, left and top, in that order from the top. It pushes 1 for a positive
        /// response and 0 otherwise, or 1 when no handler is attached.
        /// </summary>
        private void YesNoDialog()
        {
            var noitem = 1;
            var dflt = this.stack.PopString();
            var text = this.stack.PopString();
            var left = this.stack.PopString();
            var top = this.stack.PopString();
            if (this.YesNo  != null)
            {
                var e = new YesNoEventArgs(top, left, text, dflt);
                this.YesNo(this, e);
                // returns true for "OK", "Yes" and "Continue", or false for "Cancel", "No" and "Abort"
                this.stack.Push(e.Response ? 1 : 0);
            }
            else this.stack.Push(noitem);
        }

        #endregion

        /// <summary>
        /// Reads the string variable at the address as a "name tag" pair with no indexes, then
        /// splits it like any other tag string.
        /// </summary>
        private void GetTag(ref int address, out string fdname, out string tag)
        {
            this.GetTag(this.GetString(address, 0, new int[1]), out fdname, out tag);
        }
        
        /// <summary>
        /// Splits at the first space only: "db tag" gives "db" and "tag", and "db tag extra" keeps
        /// "tag extra" as the tag. A string with no space is taken as a tag on the fixed default
        /// record name.
        /// </summary>
        private void GetTag(string facs, out string fdname, out string tag)
        {
            if (facs.Contains(" "))
            {
                fdname = StrBefore(1, facs, " ");
                tag = StrAfter(1, facs, " ");
            }
            else
            {
                // Default to the internal pelnemex_lite
                fdname = "pelnemex_lite";
                tag = facs;
            }
        }
        
        /// <summary>
        /// A blank date becomes DateTime.MinValue before subtracting. Days takes whole days only,
        /// so a difference of 1.9 days gives 1.
        /// </summary>
        private int Datdif(string date1, string date2)
        {
            var d2 = string.IsNullOrWhiteSpace(date1) ? DateTime.MinValue : this.ParseDateString(date1);
            var d1 = string.IsNullOrWhiteSpace(date2) ? DateTime.MinValue : this.ParseDateString(date2);
            return (d2 - d1).Days;
        }
        
        #region after$(position, string, delimiter)

        /// <summary>
        /// pos is 1-based and the search for the delimiter starts there. after$(1,'key=value','=')
        /// gives 'value'. A missing delimiter, an empty string or any exception gives an empty
        /// string.
        /// </summary>
        private string StrAfter(int pos, string s, string c)
        {
            try
            {
                if (string.IsNullOrEmpty(s))
                {
                    return string.Empty;
                }
                if (pos <= 0)
                {
                    throw new AdaplException(string.Format("Illegal argument in: after$({0}, '{1}', '{2}')", pos, s, c));
                }

                var start = pos - 1;
                var index = s.IndexOf(c, start);
                return ((index >= start) ? s.Substring(index + c.Length) : string.Empty);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        #endregion

        #region before$(position, string, delimiter)

        /// <summary>
        /// Returns the text from pos up to the first delimiter at or after pos:
        /// before$(1,'key=value','=') gives 'key'. A delimiter exactly at pos gives an empty
        /// string; no delimiter returns everything from pos on. A pos beyond the length makes
        /// IndexOf throw.
        /// </summary>
        private string StrBefore(int pos, string s, string c)
        {
            if (pos <= 0)
            {
                throw new AdaplException(string.Format("Illegal argument in: before$({0}, '{1}', '{2}')", pos, s, c));
            }
            var start = pos - 1;
            var index = s.IndexOf(c, start);
            return (index >= start) ? (index == start ? string.Empty : s.Substring(start, index - start)) : s.Substring(start);
        }

        #endregion

        #region trims$(String, type)

        /// <summary>
        /// The type is on top and the string under it. A null char array makes TrimStart and
        /// TrimEnd remove white space, like Trim; types other than 1 to 3 throw.
        /// </summary>
        private void Trim()
        {
            var type = (int) this.stack.PopDouble();
            var s = this.stack.PopString();
            switch (type)
            {
                case 1: // Leftside
                    this.stack.Push(s.TrimStart((char[])null));
                    break;

                case 2: // Rightside
                    this.stack.Push(s.TrimEnd((char[])null));
                    break;

                case 3:
                    this.stack.Push(s.Trim());
                    break;

                default:
                    throw new AdaplException(string.Format("Illegal argument in: trim$('{0}', {1})", s, type));
            }
        }

        #endregion
        
        #region time$(type)
        
        /// <summary>
        /// Only type 1 is accepted and returns the current time as 24-hour HH:mm:ss; other types
        /// throw.
        /// </summary>
        private string TimeS(double timeType)
        {
            var now = DateTime.Now;
            var format = string.Empty;
            var idx = (int)timeType;
            if (idx == 1)
            {
                format = "HH:mm:ss";
            }
            else
            {
                throw new AdaplException(string.Format("Illegal argument {0} in time$()", timeType));
            }
            return now.ToString(format);
        }

        #endregion

        #region user$(v)

        /// <summary>
        /// Prefers the name the host set and falls back to the operating-system account name.
        /// </summary>
        private string CurrentUser { get { return string.IsNullOrEmpty(this.UserName) ? Environment.UserName : this.UserName;} }

        /// <summary>
        /// Type 2 returns the process id as a string. Type 3 prefers DisplayName, then searches the
        /// domain directory for CurrentUser: a user that isn't found gives an empty string, and a
        /// failed lookup returns the login name.
        /// </summary>
        private object UserS(double userType)
        {
            var type = (int) userType;
            switch (type)
            {
                case 1: // LoginName
                    return this.CurrentUser;

                case 2: // Process identificator
                    type = System.Diagnostics.Process.GetCurrentProcess().Id;
                    return type.ToString();

                case 3: // Full Name
                    if (!string.IsNullOrWhiteSpace(this.DisplayName))
                    {
                        return this.DisplayName;
                    }
                    try
                    {
                        var principalContext = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain);
                        var user = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(principalContext, this.CurrentUser);
                        return user != null ? user.DisplayName : string.Empty;
                    }
                    catch (Exception)
                    {
                        return this.CurrentUser;
                    }
                default:
                    throw new AdaplException(string.Format("Illegal argument {0} in user$()", userType));
            }
        }
        #endregion

        #region date$(type)

        /// <summary>
        /// Accepts types 1, 3, 4, 5, 7 and 8; any other value throws. The backslash-escaped slashes
        /// print a literal "/" whatever the culture's date separator.
        /// </summary>
        private string DateS(double dateType)
        {
            var now = DateTime.Now;
            var dateFormat = string.Empty; 

            switch ((int) dateType)
            {
                case 1:
                    dateFormat = "MM\\/dd\\/yy";
                    break;
                case 3:
                    dateFormat = "dd\\/MM\\/yy";
                    break;
                case 4:
                    dateFormat = "yy-MM-dd";
                    break;
                case 5:
                    dateFormat = "MM\\/dd\\/yyyy";
                    break;
                case 7:
                    dateFormat = "dd\\/MM\\/yyyy";
                    break;
                case 8:
                    dateFormat = "yyy-MM-dd";
                    break;
                default:
                    throw new AdaplException("Illegal argument " + dateType + " in date$()");
            }

            return now.ToString(dateFormat);
        }

        #endregion

        #region regvalidate(regularExpression, value)

        /// <summary>
        /// A match as long as the value can only be the whole value, so 0 means valid and 1
        /// invalid. Pattern "[0-9]+" against "12a" matches "12", with length 2 against 3, and
        /// returns 1. An invalid pattern throws ArgumentException out of Run.
        /// </summary>
        private int RegValidate(string expression, string value)
        {
            var regex = new System.Text.RegularExpressions.Regex(expression);
            var match = regex.Match(value);
            return (!match.Success || (match.Success && match.Value.Length != value.Length)) ? 1 : 0;
        }

        #endregion
        
        #region openUrl(url, mode)
        
        /// <summary>
        /// Mode 0 sends a web request and returns 200 for an OK status; error statuses throw, and
        /// the catch turns them into 404. Any other mode starts a process with the URL as file name
        /// and waits for it to exit, returning 200 for exit code 0. Any exception returns 404.
        /// </summary>
        private int OpenUrl(string url, int mode)
        {
            try
            {
                if (mode == 0) // Check if url exists
                {
                    using (var response = (System.Net.HttpWebResponse)System.Net.WebRequest.Create(url).GetResponse())
                    {
                        return (response.StatusCode == System.Net.HttpStatusCode.OK) ? 200 : 404;
                    }
                }
                else
                {
                    using (var process = new System.Diagnostics.Process())
                    {
                        process.StartInfo.FileName = url;
                        process.Start();
                        process.WaitForExit();
                        return (process.ExitCode == 0) ? 200 : 404;

                    }
                }
            }
            catch
            {
                return 404;
            }
        }

        #endregion

        /// <summary>
        /// Splits at the first comma only, so "c, b, a" becomes "b, a c". A value with no comma is
        /// returned unchanged.
        /// </summary>
        private string Swap(string value)
        {
            var tokens = value.Split(new[] { ',' }, 2);
            return tokens.Length > 1 ? string.Format("{0} {1}", tokens[1].Trim(), tokens[0].Trim()) : value;
        }
        
        #region Process functions

        /// <summary>
        /// The element is unboxed as a double, so the variable must hold doubles; an int stored
        /// there would throw InvalidCastException.
        /// </summary>
        private void GetDouble(int address, int dims, int[] dimlist)
        {
            var data = this.Heap[address];
            var offset = 0;
            this.stack.Push((double)data.GetValue(dims, dimlist, ref offset));
        }

        private void StoreDouble(int address, double value, int dims, int[] dimlist)
        {
            var data = this.Heap[address];
            data.SetValue(dims, dimlist, value);
        }

        /// <summary>
        /// Copies the stored bytes up to the first zero byte or the end of the buffer, turning each
        /// two-byte sequence \ n into one newline byte; other backslashes are kept. slength counts
        /// output bytes, so bytes a,\,n,b,0 give three bytes and the string "a", newline, "b".
        /// </summary>
        private string GetString(int address, int dims, int[] dimlist)
        {
            var data = this.Heap[address];
            var offset = 0;
            var bytes = (byte[])data.GetValue(dims, dimlist, ref offset);
            var bytesLength = bytes.Length;
            var source = new byte[bytesLength];
            var dest = 0;
            var slength = 0;
            var index = 0;
            while ((index < bytesLength) && (bytes[index] != 0)) // zero terminated
            {                
                var ch = (char)bytes[index];
                if (ch == '\\')
                {
                    var esc = index + 1 < bytesLength ? (char)bytes[index + 1] : '\0';
                    // Escape handling - currently only \n
                    if (esc == 'n')
                    {
                        source[dest++] = 0x0A;
                        index += 2;
                    }
                    else
                    {
                        source[dest++] = bytes[index++];
                    }
                }
                else
                {
                    source[dest++] = bytes[index++];
                }
                ++slength;
            }
            return this.utf8.GetString(source, 0, slength);
        }

        /// <summary>
        /// The last index is the 1-based character position, converted to 0-based; the indexes
        /// before it select the string element. The element is decoded as UTF-8 and one character
        /// is pushed as a string.
        /// </summary>
        private void GetChar(int address, int dims, int[] dimlist)
        {
            var data = this.Heap[address];
            var offset = 0;
            // The next dimension is the char to fetch from the string
            var array = dimlist[dims - 1];
            array--; // Adapl use 1..n while .NET uses 0..(n-1)
            dims--;
            var st = (byte[])data.GetValue(dims, dimlist, ref offset);
            var ch  = this.utf8.GetChars(st);
            this.stack.Push(ch[array].ToString());
        }

        /// <summary>
        /// The last index is the 1-based character position, and a value below 1 throws. The
        /// element is decoded to chars, one char is replaced and the chars are encoded back. A
        /// non-ASCII character can change the byte length of what is stored.
        /// </summary>
        private void StoreChar(int address, char value, int dims, int[] dimlist)
        {
            var data = this.Heap[address];
            int position = 0;
            if ((position = dimlist[dims - 1]) < 1)
            {
                // Adapl strings use 1-based index and .NET used zero-based => We substract 1
                throw new AdaplException(String.Format("Index out of bounds in adapl {0}: variable '{1}', index {2}", this.adaplInfo.PhysicalPath, data.Name, position));
            }
            // The next dimension is the char to fetch from the string
            position--;
            dims = dims - 1;
            var offset = 0;
            var retrieve = (byte[])data.GetValue(dims, dimlist, ref offset);
            var ch = this.utf8.GetChars(retrieve);
            // -- Check array size
            if ((offset > 0) && (position > offset))
            {
                throw new AdaplException(String.Format("Index out of bounds in adapl {0}: variable '{1}', index {2}", this.adaplInfo.PhysicalPath, data.Name, position));
            }
            ch[position] = value;
            data.SetValue(dims, dimlist, this.utf8.GetBytes(ch));
        }
        
        /// <summary>
        /// With two or more dimensions the loop leaves offset at DimList[0]; with zero or one it
        /// stays 0. Dimensions 3, for example, visits DimList[1] and then DimList[0]. A positive
        /// offset truncates the value to that many characters before it is encoded.
        /// </summary>
        private void StoreString(int address, string value, int dims, int[] dimlist)
        {
            var data = this.Heap[address];
            var offset = 0;
            for (int n = dims - 1; n >= 0; n--)
            {
                if (n > 0)
                {
                    offset = data.DimList[n - 1];
                }
            }
            if ((offset > 0) && (value.Length > offset))
            {
                value = value.Substring(0, offset);
            }
            data.SetValue(dims, dimlist, this.utf8.GetBytes(value));
        }

        /// <summary>
        /// A byte-array value yields its first byte, or 0 when it is empty; any other value is
        /// unboxed as an int.
        /// </summary>
        private void GetLong(int address)
        {
            var data = this.Heap[address];
            var offset = 0;
            var value = data.GetValue(0, new int[1], ref offset);
            var x = 0;
            if (value is byte[])
            {
                if (((byte[])value).Length != 0)
                    x = ((byte[])value)[0];
            }
            else
            {
                x = (int)value;
            }
            this.stack.Push(x);
        }

        /// <summary>
        /// The int is popped before the heap lookup, so a bad address still consumes the value.
        /// </summary>
        private void StoreLong(int address)
        {
            var x = this.stack.PopInt();
            var data = this.Heap[address];
            data.SetValue(0, new int[1], x);
        }

        /// <summary>
        /// Reads four bytes at Ip as an int in machine byte order, without alignment, and moves Ip
        /// past them. This requires the project to allow unsafe code.
        /// </summary>
        private unsafe int LongConstant()
        {
            fixed (byte* pd = &this.code[this.Ip])
            {
                this.Ip += 4;
                return *(int*)pd;
            }
        }

        /// <summary>
        /// Same as LongConstant but reads eight bytes as a double.
        /// </summary>
        private unsafe double DoubleConstant()
        {
            fixed (byte* pd = &this.code[this.Ip])
            {
                this.Ip += 8;
                return *(double*)pd;
            }
        }

        #endregion
        
        /// <summary>
        /// The script's file name, so debuggers and logs show which script an instance runs.
        /// </summary>
        public override string ToString() { return this.adaplInfo.FileName; }

        /// <summary>
        /// Registers a record under a name; later opcodes find it through RecordStorage[name].
        /// </summary>
        public void AddRecord(string fdname, IPelnemexRecord record) { this.RecordStorage.AddRecord(fdname, record); }

        /// <summary>
        /// Passes the static Language and the current DataLanguageId to the handler and returns
        /// Result from the args, which stays as constructed when no handler is attached.
        /// </summary>
        public int OnWordCreateDocument(string document, string template, double options)
        {
            var e = new WordEventArgs(document, template, options, Adapl.Language, this.DataLanguageId);
            if (this.WordCreateDocument != null)
                WordCreateDocument(this, e);
            return e.Result;
        }
        
       
    }
}
