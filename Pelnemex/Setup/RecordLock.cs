/*
 * Lists and releases record locks stored in a binary .lck file next to a database file. The file
 * holds a 4-byte count, then 24-byte records: an Int32 priref, 16 zero-padded process-id bytes,
 * and an Int32 count of seconds since 1970-01-01. ListLocks and Delete both walk the records
 * through ProcessRecordLocks, and a priref of 0 marks a free slot that ListLocks skips and Delete
 * writes.
 */
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Pelnemex.Setup
{
    public class RecordLock : IComparable<RecordLock>, IRecordLock
    {
		/// <summary>
		/// Offset of this record in the stream, set by Read so Write can overwrite the same bytes.
		/// </summary>
		private long position;

        public RecordLock(string databaseName)
        {
            DatabaseName = databaseName;
		}
		public RecordLock(string databaseName, int priref, string processId, DateTime lockDateTime) : this(databaseName)
		{
			Priref = priref;
			ProcessId = processId;
			LockDateTime = lockDateTime;
		}

		public string DatabaseName { get; set; }
		public int Priref { get; set; }
		public string ProcessId { get; set; }
		public DateTime LockDateTime { get; set; }
		public string Notes { get; set; }

		public override string ToString()
		{
			return string.Format("{0}, {1}, {2}", Priref, ProcessId, LockDateTime);
		}

		private static string LockFileName(IPelnemexDatabaseInfo databaseInfo, IIOAdapter ioAdapter)
		{
			return ioAdapter.GetFileInfo(databaseInfo.PhysicalPath).ChangeExtension(".lck");
		}

		/// <summary>
		/// Zero bytes in the 16-byte id are dropped rather than ending it. The seconds are added to
		/// an Unspecified date, which ToLocalTime treats as UTC.
		/// </summary>
		private void Read(BinaryReader binaryReader)
		{
			position = binaryReader.BaseStream.Position;
			Priref = binaryReader.ReadInt32();
			byte value;
			var idStr = new StringBuilder(16);
			for (var i = 0; i < 16; i++)
				if ((value = binaryReader.ReadByte()) != '\0')
					idStr.Append((char)value);
			ProcessId = idStr.ToString();
			var dayStart = new DateTime(1970,1,1); // This date has no special meaning but as UTC time is wanted there has to be a reference date
			dayStart = dayStart.AddSeconds(binaryReader.ReadInt32());
			LockDateTime = dayStart.ToLocalTime();
		}

		/// <summary>
		/// Ids are cut to 16 chars or zero-padded, each char cast to a byte. The writer leaves the
		/// stream open and ends just past this record, so the caller's reader goes on with the next
		/// one.
		/// </summary>
		private void Write(BinaryReader binaryReader)
		{
			using (var binaryWriter = new BinaryWriter(binaryReader.BaseStream, Encoding.UTF8, true))
			{
				binaryWriter.BaseStream.Seek(position, SeekOrigin.Begin);
				binaryWriter.Write(Priref);
				var i = 0;
				while (i < 16 && i < ProcessId.Length)
				{
					var value = (byte) ProcessId[i];
					binaryWriter.Write(value);
					i++;
				}

				while (i < 16)
				{
					binaryWriter.Write((byte)0);
					i++;
				}

				binaryWriter.Write((Int32)(LockDateTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds));
			}
		}

		/// <summary>
		/// A missing file gives an empty list; an IOException ends reading and returns the locks
		/// gathered so far.
		/// </summary>
		public static IList<IRecordLock> ListLocks(Database.DatabaseInfo databaseInfo, IIOAdapter ioAdapter)
		{
			if (databaseInfo == null)
				throw new ArgumentNullException();
			var lockList = new List<IRecordLock>();
			var fileName = LockFileName(databaseInfo, ioAdapter);
			if (ioAdapter.FileExists(fileName))
				try
				{
					using (var stream = ioAdapter.OpenFile(fileName, IOFileMode.Open, IOFileAccess.Read))
					using (var binaryReader = new BinaryReader(stream))
						ProcessRecordLocks(databaseInfo, binaryReader, recordLock =>
						{
							if (recordLock.Priref != 0)
								lockList.Add(recordLock);
						});
				}
				catch (IOException)
				{
				}
			return lockList;
		}

		private static void ProcessRecordLocks(IPelnemexDatabaseInfo databaseInfo, BinaryReader binaryReader, Action<RecordLock> operationCallback)
		{
			binaryReader.ReadInt32(); // Ignore this count because it will just tell how many locks are inside the file. It has only information value.

			// The count comes from the length, not the header: 52 bytes gives (52 - 4) / 24 = 2
			// records.
			var nLocks = (binaryReader.BaseStream.Length - 4) / 24;
			for (var i = 0; i < nLocks; i++)
			{
				var recordLock = new RecordLock(databaseInfo.BaseName);
				recordLock.Read(binaryReader);
				operationCallback(recordLock);
			}
		}

        /// <summary>
        /// Frees every record whose priref matches, regardless of process id. A read-only file
        /// throws before it is opened.
        /// </summary>
        public void Delete(IPelnemexDatabaseInfo databaseInfo, IIOAdapter ioAdapter)
        {
			var fileName = LockFileName(databaseInfo, ioAdapter);
			if (ioAdapter.FileExists(fileName))
			{
				if (ioAdapter.GetFileInfo(fileName).IsReadOnly)
					throw new Exception($"Cannot remove locks from readonly file {fileName}");

				using (var stream = ioAdapter.OpenFile(fileName, Pelnemex.Constants.IOFileMode.Open, Pelnemex.Constants.IOFileAccess.ReadWrite))
				using (var binaryReader = new BinaryReader(stream))
				{
					ProcessRecordLocks(databaseInfo, binaryReader, recordLock =>
					{
						if (recordLock.Priref == Priref)
						{
							recordLock.Priref = 0;
							recordLock.ProcessId = string.Empty;
							recordLock.Write(binaryReader);
						}
					});
				}
			}
		}

		#region Implementation of ICloneable

		public object Clone()
		{
			return MemberwiseClone();
		}

		#endregion

		#region Implementation of IComparable<RecordLock>

		/// <summary>
		/// Returns 0 when Priref and DatabaseName both match and 1 otherwise, never negative, so it
		/// tests equality rather than order.
		/// </summary>
		public int CompareTo(RecordLock other)
		{
			if (other.Priref != Priref || other.DatabaseName != DatabaseName)
				return 1;
			return 0;
		}

		#endregion
	}

}
