/*
 * Checks the ADAPL runtime against a program that is put together byte by byte. AdaplBin writes
 * the variable data, symbol table and code in the binary layout AdaplInfo reads. The test patches
 * the forward jump targets, saves the file, checks that AdaplInfo writes it back byte for byte,
 * and runs it against a record. It then asserts the display and error texts, the stored field, and
 * the rejection of unknown opcodes.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Pelnemex.Constants;
using Pelnemex.Database.IO;
using Pelnemex.Eval;
using Pelnemex.Exceptions;
using Pelnemex.Record;
using Pelnemex.Setup;
using Xunit;

namespace Pelnemex.Tests
{
    public class AdaplTests
    {
        /// <summary>
        /// A compiled ADAPL program in the layout AdaplInfo reads: header size, code, data (variables), symbol table.
        /// </summary>
        private class AdaplBin
        {
            private readonly MemoryStream data = new MemoryStream();
            private readonly MemoryStream symbols = new MemoryStream();
            private int symbolCount;
            /// <summary>
            /// Code is public so that the test can seek back into it and patch jump operands once
            /// the targets are known.
            /// </summary>
            public readonly MemoryStream Code = new MemoryStream();

            /// <summary>A string variable of 20 characters or, with isDouble, a number; returns its address.</summary>
            public int Variable(string name, string initial = null, bool isDouble = false)
            {
                // The offset is taken before the dimension header is written, so a variable's
                // address points at its header. A string takes (21+20)/4*4+4-20 = 24 value bytes
                // and a double takes (8+20)/4*4+4-20 = 12.
                int offset = (int)data.Position, size = isDouble ? 8 : 21, padded = (size + 20) / 4 * 4 + 4 - 20;
                var dims = new[] { isDouble ? 0 : 1, isDouble ? 0 : 20, 0, 0, 0 }; // dimensions and dimension list
                var writer = new BinaryWriter(data);
                foreach (var n in dims) writer.Write(n);
                var value = new byte[padded];
                Encoding.UTF8.GetBytes(initial ?? string.Empty).CopyTo(value, 0);
                writer.Write(value);
                writer = new BinaryWriter(symbols);
                // Each symbol entry holds, in order: the value 1, the name in 33 bytes, the type,
                // the data offset, the same dimension list, two empty 33-byte fields, and the
                // value 1.
                writer.Write(1); writer.Write(Fixed(name));
                writer.Write((int)(isDouble ? AdaplSymbolType.Double : AdaplSymbolType.String)); writer.Write(offset);
                foreach (var n in dims) writer.Write(n);
                writer.Write(Fixed("")); writer.Write(Fixed("")); writer.Write(1);
                symbolCount++;
                return offset;
            }

            public AdaplBin Op(OpCodes op, params object[] operands)
            {
                Code.WriteByte((byte)op);
                var writer = new BinaryWriter(Code);
                foreach (var operand in operands)
                {
                    // Doubles are written as 8 bytes; any other operand is unboxed as int and
                    // written as 4 bytes, so it must be an int.
                    if (operand is double) writer.Write((double)operand); else writer.Write((int)operand);
                }
                return this;
            }

            public string Save(string folder)
            {
                string path = Path.Combine(folder, "test.bin");
                using (var writer = new BinaryWriter(File.Create(path)))
                {
                    writer.Write(-1); // header of 0 bytes, 32 bit code
                    writer.Write((int)Code.Length); writer.Write(Code.ToArray());
                    writer.Write((int)data.Length); writer.Write(data.ToArray());
                    writer.Write(symbolCount); writer.Write(135); // symbol size above 119: 32 bit ints
                    writer.Write(symbols.ToArray());
                }
                return path;
            }

            private static byte[] Fixed(string text)
            {
                // Text is zero-padded to 33 bytes; text longer than 33 UTF-8 bytes makes CopyTo
                // throw.
                var bytes = new byte[33];
                Encoding.UTF8.GetBytes(text).CopyTo(bytes, 0);
                return bytes;
            }
        }

        [Fact]
        public void ProgramStoresReadsBranchesAndWritesARecordFieldAndUnknownOpCodesAreRejected()
        {
            string folder = DatabaseInfoTests.NewFolder();
            var bin = new AdaplBin();
            int greeting = bin.Variable("greeting", "hello"), copy = bin.Variable("copy"), field = bin.Variable("field", "rec ti"),
                never = bin.Variable("never", "never"), number = bin.Variable("number", isDouble: true), jug = bin.Variable("jug", "delft JUG"),
                catalog = bin.Variable("catalog", "catalog"), cat = bin.Variable("cat", "cat"), dog = bin.Variable("dog", "dog");
            bin.Op(OpCodes.GetString, greeting).Op(OpCodes.StoreString, copy)
               .Op(OpCodes.PushDouble, 7.5).Op(OpCodes.StoreDouble, number)
               .Op(OpCodes.GetDouble, number).Op(OpCodes.PushDouble, 5.0).Op(OpCodes.GtD);
            // The operand comes one byte after the one-byte opcode; the jump is written with 0 and
            // patched at the end.
            int jz = (int)bin.Code.Length + 1;
            bin.Op(OpCodes.Jz, 0).Op(OpCodes.GetString, copy).Op(OpCodes.Display);
            int jmp = (int)bin.Code.Length + 1;
            bin.Op(OpCodes.Jmp, 0);
            int elseBranch = (int)bin.Code.Length;
            bin.Op(OpCodes.GetString, never).Op(OpCodes.Display);
            int end = (int)bin.Code.Length;
            bin.Op(OpCodes.GetString, copy).Op(OpCodes.StoreStrTag, field)
               .Op(OpCodes.GetStrTag, field).Op(OpCodes.Errorm)
               .Op(OpCodes.GetString, jug).Op(OpCodes.PushDouble, 10.0).Op(OpCodes.CvtSS).Op(OpCodes.Display) // cvt$(jug, lower + first letter upper)
               .Op(OpCodes.PushDouble, 5.0).Op(OpCodes.PushDouble, 3.0).Op(OpCodes.Mod).Op(OpCodes.Display)
               .Op(OpCodes.PushDouble, 1.0).Op(OpCodes.GetString, catalog).Op(OpCodes.GetString, cat).Op(OpCodes.GetString, dog)
               .Op(OpCodes.PushDouble, 4.0).Op(OpCodes.ReplaceS).Op(OpCodes.Display).Op(OpCodes.Halt); // replace$(1, catalog, cat, dog, whole words)
            // Jz now jumps to the "never" branch, and Jmp jumps past it to the shared tail.
            bin.Code.Position = jz; new BinaryWriter(bin.Code).Write(elseBranch);
            bin.Code.Position = jmp; new BinaryWriter(bin.Code).Write(end);

            string path = bin.Save(folder);
            byte[] saved = File.ReadAllBytes(path);
            // Writer rewrites the file from what AdaplInfo read, so matching bytes show that
            // reading and writing agree.
            new AdaplInfo(new Storage(), path).Writer();
            Assert.Equal(saved, File.ReadAllBytes(path));
            var adapl = new Adapl(new AdaplInfo(new Storage(), path));
            var record = new PelnemexRecord(DatabaseInfoTests.NewDatabase(folder, "books"));
            adapl.AddRecord("rec", record);
            var shown = new List<string>();
            adapl.Display += (s, e) => shown.Add("display " + e.Text);
            adapl.Errorm += (s, e) => shown.Add("errorm " + e.Text);
            adapl.Run();

            // Since 7.5 > 5, Jz does not jump and "hello" is shown. Mod gives 2 for 5 and 3, and
            // "catalog" is unchanged because cat is not a whole word there.
            Assert.Equal(new[] { "display hello", "errorm hello", "display Delft jug", "display 2", "display catalog" }, shown);
            Assert.Equal("hello", record.GetField("ti", 1));
            // A zero byte, and the two-byte prefix followed by zero, must both throw
            // UnrecognizedOpCodeException.
            foreach (var code in new[] { new byte[] { 0 }, new byte[] { (byte)OpCodes.DoubleByte, 0 } })
            {
                var unknown = new AdaplBin();
                unknown.Code.Write(code, 0, code.Length);
                Assert.Throws<UnrecognizedOpCodeException>(() => new Adapl(new AdaplInfo(new Storage(), unknown.Save(folder))).Run());
            }
        }
    }
}
