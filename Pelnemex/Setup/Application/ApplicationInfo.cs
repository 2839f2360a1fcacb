/*
 * ApplicationInfo holds one application's data sources, facs entries, users and search parameters,
 * loads them from a binary ".pbk" file and writes them back. Reader reads a magic number that
 * picks the character set, then a flat stream of records. Each record starts with an Int16 object
 * type and an Int16 element count. Child records attach to the most recently read parent of the
 * matching kind, such as a data source, method, output or export job, task or field. Edits made
 * through this class call OnObjectChanged, and children that are read or appended get
 * ApplicationInfo_ObjectChanged so their own changes reach the application. DataLanguageInfo is a
 * small locale record that Reader collects into Parameters.DataLanguages.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.AddOn;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Exceptions;
namespace Pelnemex.Setup.Application
{
	/// <summary>
	/// This class bundles information about the DataSourceS. It has been serialised.	
	/// </summary>
	//============================
	#region ApplicationInfo class
	//============================
	[Serializable]
	[DataContract]
	public class ApplicationInfo : TopPelnemexObject
	{
		//=======================
		#region ApplicationInfo
		//=======================
		private ApplicationInfo() : this(null) { }

		//-----------------------------------------------
		public ApplicationInfo(IIOAdapter ioAdapter) : base(ioAdapter)
		{
			// InitApplicationInfo must run before the system entry is added, because it is what
			// creates DataSourceList.
			InitApplicationInfo();

			// The first database is the system database.
			DataSourceInfo newDataSource = new DataSourceInfo();
			// The system entry is added straight to the list rather than through AppendDataSource,
			// so it gets no ObjectChanged hookup and raises no change notification.
			newDataSource.DatabaseType = DatabaseType.Unknown;
			newDataSource.TextList[0].Text = "System database";
			DataSourceList.Add(newDataSource);
		}

		//------------------------------------------------------------------------------
		public ApplicationInfo(string parameterFileName, IIOAdapter ioAdapter) : this(ioAdapter)
		{
			// The chained constructor has already run InitApplicationInfo and added the system
			// entry. This second call creates new empty lists, which discards that entry, so after
			// loading the lists hold only what Reader finds in the file.
			InitApplicationInfo();

			// PhysicalPath must be set before Reader runs, because Reader opens the object at that
			// path.
			PhysicalPath = AddExtension(parameterFileName, ".pbk");
			Reader();
		}

		//=============================
		#endregion  ApplicationInfo
		//=============================

		//=============================
		#region InitApplicationInfo
		//=============================
		private void InitApplicationInfo()
		{
			// This is the default element count that Writer puts in the application header. Reader
			// overwrites it with the count read from the file's ApplicationInfo record.
			elementCount = 6;

			Parameters = new ParameterInfo();
			FacsList = new List<FacsInfo>();
			UserList = new List<UserInfo>();
			DataSourceList = new List<DataSourceInfo>();
			TextList[0].Text = "New application";
		}
		//====================================
		#endregion  InitApplicationInfo
		//====================================

		//==============================
		#region Extension
		//==============================
		public override String Extension
		{
			get
			{
				// This is the same extension that the file-name constructor passes to
				// AddExtension.
				return ".pbk";
			}
		}

		#endregion  Extension

		//==============================
		#region Delete
		//==============================
		//----------------------
		public override void Delete()
		{
			// Only the backing file is removed. The in-memory lists stay as they are, and a
			// missing file is not an error.
			if (ioAdapter.FileExists(PhysicalPath))
			  ioAdapter.DeleteFile(PhysicalPath);
		}

		//-----------------------------------------------
		public void Delete(DataSourceInfo dataSourceInfo)
		{
			// List.Remove drops the first equal entry and ignores an item that is not in the list,
			// but the change notification is raised either way.
			DataSourceList.Remove(dataSourceInfo);
			OnObjectChanged(this);
		}

		//-------------------------------
		public void Delete(FacsInfo facsInfo)
		{
			FacsList.Remove(facsInfo);
			OnObjectChanged(this);
		}

		//----------------------
		public void ClearFacsList()
		{
			FacsList.Clear();
			OnObjectChanged(this);
		}
		//----------------------------
		public void Delete(UserInfo userInfo)
		{
			UserList.Remove(userInfo);
			OnObjectChanged(this);
		}
		//--------------------------------
		public void UpdateUser(UserInfo userInfo)
		{
			// The scan matches on UserName, so userIndex ends equal to Count when nothing matches.
			// For example, with 3 users and no match, userIndex is 3 and the user is appended. A
			// match on the second user gives index 1 and a possible replacement. This path sets
			// Modified and does not raise OnObjectChanged, and a replaced or added user does not
			// get the ObjectChanged hookup.
			int userIndex = 0;
			foreach (UserInfo user in UserList)
			{
				if (user.UserName == userInfo.UserName)
					break;
				userIndex++;
			}

			if (userIndex < UserList.Count)
			{
				// The entry is replaced only when CompareTo reports a difference, so passing
				// identical data leaves Modified unchanged.
				if (UserList[userIndex].CompareTo(userInfo) != 0)
				{
					UserList[userIndex] = userInfo;
					Modified = true;
				}
			}
			else //apparently a new user in the list
			{
				UserList.Add(userInfo);
				Modified = true;
			}
		}

		//------------------------
		public void ClearUserList()
		{
			UserList.Clear();
			OnObjectChanged(this);
		}
		//===============================
		#endregion   Delete
		//===============================
		//========================
		#region DataSourceList
		//========================
		[DataMember]
		public List<DataSourceInfo> DataSourceList { get; set; }

		/// <summary>
		/// A null argument is ignored. Hooking the child's ObjectChanged makes later edits to the
		/// data source notify this application.
		/// </summary>
		public void AppendDataSource(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo != null)
			{
				dataSourceInfo.ObjectChanged = ApplicationInfo_ObjectChanged;

				DataSourceList.Add(dataSourceInfo);
				OnObjectChanged(this);
			}
		}
		//===========================
		#endregion  DataSourceList
		//===========================

		//=============
		#region FacsList
		//=============
		[DataMember]
		public List<FacsInfo> FacsList
		{
			get;
			set;
		}
		#endregion  FacsList

		//=============
		#region UserList
		//=============
		[DataMember]
		public List<UserInfo> UserList
		{
			get;
			set;
		}
		//=============
		#endregion  UserList
		//=============
		//===================
		#region Parameters
		//===================
		[DataMember]
		public ParameterInfo Parameters { get; set; }

		/// <summary>
		/// Unlike AppendDataSource there is no null check, so a null userInfo throws a
		/// NullReferenceException when ObjectChanged is assigned.
		/// </summary>
		public void AppendUser(UserInfo userInfo)
		{
			userInfo.ObjectChanged = ApplicationInfo_ObjectChanged;

			UserList.Add(userInfo);
			OnObjectChanged(this);
		}

		//--------------------------------
		public void AppendFacs(FacsInfo facsInfo)
		{
			// A null facsInfo throws here for the same reason as in AppendUser.
			facsInfo.ObjectChanged = ApplicationInfo_ObjectChanged;

			FacsList.Add(facsInfo);
			OnObjectChanged(this);
		}
		//======================
		#endregion Parameters
		//======================

		//==============================
		#region Reader
		//==============================
		public override void Reader()
		{
			// Both the stream and the reader are disposed when the method ends. The reader is also
			// stored in the binaryReader field, and that field is what gets passed to the record
			// loop.
			using (Stream stream = OpenObject())
			{
				using (BinaryReader reader = binaryReader = new BinaryReader(stream))
				{
					ReadMagic();
					// The magic value sets the character set used for every string in the file,
					// and Writer later reuses it. An unrecognised value throws
					// InvalidMagicException with the file path.
					switch (magic)
					{
						case MagicNumber.ApplicationInfoAnsi:
							pelnemexFileIoCharacterSet = CharacterSet.Ansi;
							break;
						case MagicNumber.ApplicationInfoDos:
							pelnemexFileIoCharacterSet = CharacterSet.Oem;
							break;
						case MagicNumber.ApplicationInfoUtf8:
							pelnemexFileIoCharacterSet = CharacterSet.Utf8;
							break;
						default:
							throw new InvalidMagicException(magic, PhysicalPath);
					}

					Reader(binaryReader, pelnemexFileIoCharacterSet);
				}
			}
		}

		//------------------------------------------------------------------------------------
		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			// -1 marks "no record yet". If the very first record is illegal, that value is
			// reported as the previous type.
			ObjectType previousObjectType = (ObjectType)(-1);
            ObjectType currentObjectType = (ObjectType)(-1);
            // methodSequence counts consecutive MethodScreen records. Every record of another type
            // sets it back to 0.
            int methodSequence = 0;
			int previousElementCount = 0;
			int currentElementCount = 0;
			// The start offset of each record is kept for the error message. When IsUrl is true it
			// is never updated, so errors report position 0.
			long position = 0;
			// This remembers whether the last job record was an output or an export, so that
			// following title, description and role records go to the right job. Before any job
			// has been read it defaults to output.
			ObjectType outputOrExport = ObjectType.OutputFormat;
			bool insideMethodContext = false;

			// These hold the most recent parent of each kind. They are never reset when a parent
			// of another kind arrives, so a child attaches to whatever instance of its kind was
			// read last.
			DataSourceInfo dataSourceInfo = null;
			MethodInfo methodInfo = null;
			OutputInfo outputInfo = null;
			ExportInfo exportInfo = null;
			FriendlyDatabaseInfo friendlyDatabase = null;
			EnumerationValueInfo enumerationValueInfo = null;
			PrivateCloudInfo privateCloudInfo = null;
			TaskInfo taskInfo = null;
			ConnectEntities connectEntities = null;
			FieldInfo fieldInfo = null;

			// Records are read until the end of the stream. Each one starts with a type and an
			// element count, and the element count is handed to the child object's reader.
			while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
			{
				if (!IsUrl)
					position = binaryReader.BaseStream.Position;
				previousObjectType = currentObjectType;
				currentObjectType = (ObjectType)binaryReader.ReadInt16();
				previousElementCount = currentElementCount;
				currentElementCount = binaryReader.ReadInt16();

				// This switch tracks the method context. A Method record sets the flag and sets
				// the count to 0. The following MethodScreen records count 1, 2, 3 and so on. Any
				// other record, including MethodText or MethodRole, ends the method context, so a
				// later screen goes to the data source instead.
				switch (currentObjectType)
				{
					case ObjectType.Method:
						insideMethodContext = true;
						methodSequence = 0;
						break;
					case ObjectType.MethodScreen:
						methodSequence++;
						break;
					default:
						insideMethodContext = false;
						methodSequence = 0;
						break;
				}

				switch (currentObjectType)
				{
					case ObjectType.ApplicationInfo:
						{
							// The count from the file is kept so that Writer writes the
							// application header back with the same element count.
							elementCount = currentElementCount;


							pelnemexObjectTextList[0].Text = ((PelnemexFileIO.StringReader(binaryReader, characterSet)));
							pelnemexObjectName = pelnemexObjectTextList[0].Text;
							break;
						}
					case ObjectType.DataSourceInfo:
						{
							// This data source becomes the parent for later Method, screen, text,
							// job, role, friendly database, private cloud, task and connect
							// entities records.
							dataSourceInfo = new DataSourceInfo()
							{
								ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
							};
							dataSourceInfo.Reader(binaryReader, characterSet);
							DataSourceList.Add(dataSourceInfo);
							break;
						}
					case ObjectType.Method:
						{
							methodInfo = new MethodInfo()
							{
								ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
							};
							methodInfo.Reader(binaryReader, characterSet);
							// A Method record needs a DataSourceInfo record before it. Otherwise
							// dataSourceInfo is null and this Add throws.
							dataSourceInfo.MethodList.Add(methodInfo);
							break;
						}
					case ObjectType.MethodRole:
						{
							var accessInfo = new AccessInfo()
							{
								ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
							};
							accessInfo.Reader(binaryReader, characterSet);
							methodInfo.AccessList.Add(accessInfo);
							break;
						}
					case ObjectType.MethodScreen:
						{
							// The first screen after the start of a context goes to the search
							// list and the second to the list screens. The third and any later
							// ones go to the detail screens. For example, the sequence Method,
							// screen, screen, screen fills methodInfo's search, list and detail
							// lists in that order.
							var screenInfo = PelnemexFileIO.StringReader(binaryReader, characterSet);
							if (insideMethodContext)
							{
								switch (methodSequence)
								{
									case 1:
										methodInfo.SearchScreenList.Add(screenInfo);
										break;
									case 2:
										methodInfo.ListScreenList.Add(screenInfo);
										break;
									default:
										methodInfo.DetailScreenList.Add(screenInfo);
										break;
								}
							}
							else
							{
								switch (methodSequence)
								{
									case 1:
										dataSourceInfo.SearchScreenList.Add(screenInfo);
										break;
									case 2:
										dataSourceInfo.ListScreenList.Add(screenInfo);
										break;
									default:
										dataSourceInfo.DetailScreenList.Add(screenInfo);
										break;
								}
							}
							break;
						}
					case ObjectType.DataBaseText:
						{
							// The string is read before the null check. That way an orphan text
							// record still has its bytes consumed, and the stream stays aligned on
							// the next record header.
							var text = PelnemexFileIO.StringReader(binaryReader, characterSet);
							if (dataSourceInfo == null)
								continue;

							dataSourceInfo.AddText(text);
							break;
						}
					case ObjectType.MethodText:
						{
							var methodText = PelnemexFileIO.StringReader(binaryReader, characterSet);
							// A method text with no method read yet is consumed and then dropped.
							if (methodInfo == null)
								continue;

							methodInfo.AddText(methodText);
							break;
						}
					case ObjectType.MethodSortSpecification:
						{
							MethodSortInfo methodSortInfo = new MethodSortInfo()
							{
								ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
							};
							methodSortInfo.Reader(binaryReader, characterSet);
							methodInfo.SortList.Add(methodSortInfo);
							break;
						}
					case ObjectType.OutputFormat:
						{
							// Switching outputOrExport here sends the following title, description
							// and role records to this output job.
							outputOrExport = currentObjectType;
							outputInfo = new OutputInfo()
							{
								ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
							};
							outputInfo.Reader(binaryReader, characterSet);
							dataSourceInfo.OutputJobList.Add(outputInfo);
							break;
						}
					case ObjectType.ExportFormat:
						{
							// From this point job titles, descriptions and roles go to this export
							// until the next OutputFormat record.
							outputOrExport = currentObjectType;
							exportInfo = new ExportInfo()
							{
								ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
							};
							exportInfo.Reader(binaryReader, characterSet);
							dataSourceInfo.ExportJobList.Add(exportInfo);
							break;
						}
					case ObjectType.OutputJobTitle:
						{
							var outputExportText = PelnemexFileIO.StringReader(binaryReader, characterSet);
							// A title is dropped only when the job kind named by outputOrExport
							// has not been read yet.
							if (outputOrExport == ObjectType.OutputFormat)
							{
								if (outputInfo == null)
									continue;

								outputInfo.AddText(outputExportText);
							}
							else
							{
								if (exportInfo == null)
									continue;

								exportInfo.AddText(outputExportText);
							}
							break;
						}
					case ObjectType.OutputJobDescription:
						{
							var outputExportComment = PelnemexFileIO.StringReader(binaryReader, characterSet);
							if (outputOrExport == ObjectType.OutputFormat)
							{
								if (outputInfo == null)
									continue;

								outputInfo.AddComment(outputExportComment);
							}
							else
							{
								if (exportInfo == null)
									continue;

								exportInfo.AddComment(outputExportComment);
							}
							break;
						}
					case ObjectType.OutputJobRole:
						{
							AccessInfo outputAccessInfo = new AccessInfo()
							{
								ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
							};
							outputAccessInfo.Reader(binaryReader, characterSet);
							// The role goes to the output or export job chosen by outputOrExport.
							// That job must already exist, or the Add throws.
							if (outputOrExport == ObjectType.OutputFormat)
								outputInfo.AccessList.Add(outputAccessInfo);
							else
								exportInfo.AccessList.Add(outputAccessInfo);
							break;
						}
					case ObjectType.DataSourceRole:
						{
							AccessInfo dataSourceAccess = new AccessInfo()
							{
								ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
							};
							dataSourceAccess.Reader(binaryReader, characterSet);
							dataSourceInfo.AccessList.Add(dataSourceAccess);
							break;
						}
					case ObjectType.FacsName:
						{
							var facsInfo = new FacsInfo()
							{
								ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
							};
							facsInfo.Reader(binaryReader, characterSet);
							FacsList.Add(facsInfo);
							break;
						}
					// Each title record appends one text after the name at index 0. Writer writes
					// these back from index 1 onward.
					case ObjectType.ApplicationTitle:
						AddText((PelnemexFileIO.StringReader(binaryReader, characterSet)));
						break;
					case ObjectType.User:
						var userInfo = new UserInfo()
						{
							ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
						};
						userInfo.Reader(binaryReader, characterSet);
						UserList.Add(userInfo);
						break;
					case ObjectType.SearchParameters:
						// The existing Parameters object is reused and not replaced. Its element
						// count must be set before its Reader runs.
						Parameters.ElementCount = currentElementCount;
						Parameters.Reader(binaryReader, characterSet);
						Parameters.ObjectChanged = ApplicationInfo_ObjectChanged;
						break;
					case ObjectType.FriendlyDatabase:
						friendlyDatabase = new FriendlyDatabaseInfo()
						{
							ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
						};
						friendlyDatabase.Reader(binaryReader, characterSet);
						// A friendly database needs a data source before it. It also becomes the
						// target for the text and role records that follow.
						dataSourceInfo.FriendlyDatabaseList.Add(friendlyDatabase);
						break;
					case ObjectType.FriendlyDatabaseText:
						var text11 = PelnemexFileIO.StringReader(binaryReader, characterSet);
						if (friendlyDatabase == null)
							continue;

						friendlyDatabase.AddText(text11);
						break;
					case ObjectType.FriendlyDatabaseRole:
						var friendlyAccessInfo = new AccessInfo()
						{
							ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
						};
						friendlyAccessInfo.Reader(binaryReader, characterSet);
						friendlyDatabase.AccessList.Add(friendlyAccessInfo);
						break;
					case ObjectType.DataLanguageInfo:
						// The locale starts at 0 and stays at 0 when the record's element count is
						// 0.
						DataLanguageInfo dataLanguageInfo = new DataLanguageInfo(0)
						{
							ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
						};
						dataLanguageInfo.Reader(binaryReader, characterSet);
						Parameters.DataLanguages.Add(dataLanguageInfo);
						break;
					case ObjectType.PrivateCloudInfo:
						privateCloudInfo = new PrivateCloudInfo()
						{
							ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
						};
						privateCloudInfo.Reader(binaryReader, characterSet);
						dataSourceInfo.PrivateCloudInfoList.Add(privateCloudInfo);
						break;
					case ObjectType.PrivateCloudText:
						var privateCloudText = PelnemexFileIO.StringReader(binaryReader, characterSet);
						if (privateCloudInfo == null)
							continue;
						privateCloudInfo.AddText(privateCloudText);
						break;
					case ObjectType.PrivateCloudRoleInfo:
						AccessInfo privateCloudAccessInfo = new AccessInfo()
						{
							ElementCount = currentElementCount, ObjectChanged = ApplicationInfo_ObjectChanged
						};
						privateCloudAccessInfo.Reader(binaryReader, characterSet);
						privateCloudInfo.AccessList.Add(privateCloudAccessInfo);
						break;
					case ObjectType.TaskInfo:
						// A task read with no data source still becomes the current task, so the
						// fields and texts after it attach to this task, which is then dropped.
						// ObjectChanged is set after Reader here, not in the initializer.
						taskInfo = new TaskInfo() {ElementCount = currentElementCount};
						taskInfo.Reader(binaryReader, characterSet);
						taskInfo.ObjectChanged = ApplicationInfo_ObjectChanged;
						if (dataSourceInfo == null)
							continue;
						dataSourceInfo.TaskList.Add(taskInfo);
						break;
					case ObjectType.TaskInfoText:
						if (taskInfo == null)
							continue;
						taskInfo.AddText(PelnemexFileIO.StringReader(binaryReader, characterSet));
						break;
					case ObjectType.ConnectEntitiesObject:
						 // Connect entities follow the same pattern as a task: they are read fully
						 // and remain current even when there is no data source to hold them.
						 connectEntities = new ConnectEntities() {ElementCount = currentElementCount};
						 connectEntities.Reader(binaryReader, characterSet);
						 connectEntities.ObjectChanged = ApplicationInfo_ObjectChanged;
						if (dataSourceInfo == null)
							continue;
						 dataSourceInfo.ConnectEntitiesList.Add(connectEntities);
						break;
					case ObjectType.ConnectEntitiesText:
						if (connectEntities == null)
							continue;
						connectEntities.AddText(PelnemexFileIO.StringReader(binaryReader, characterSet));
						break;
					case ObjectType.Field:
						// A field becomes the current field even without a task. Its texts and
						// enumeration values then attach to that field, which is not kept
						// anywhere.
						fieldInfo = new FieldInfo() {ElementCount = currentElementCount};
						fieldInfo.Reader(binaryReader, characterSet);
						fieldInfo.ObjectChanged = ApplicationInfo_ObjectChanged;
						if (taskInfo == null)
							continue;
						taskInfo.AddField(fieldInfo);
						break;
					case ObjectType.EnumerationValue:
						enumerationValueInfo = new EnumerationValueInfo() {ElementCount = currentElementCount};
						enumerationValueInfo.Reader(binaryReader, characterSet);
						enumerationValueInfo.ObjectChanged = ApplicationInfo_ObjectChanged;
						// An enumeration value needs a field before it, and an enumeration
						// language text needs an enumeration value before it. Otherwise these
						// lines throw.
						fieldInfo.EnumerationValueList.Add(enumerationValueInfo);
						break;
					case ObjectType.EnumerationLanguageValue:
						enumerationValueInfo.AddText(PelnemexFileIO.StringReader(binaryReader, characterSet));
						break;
					case ObjectType.LanguageFieldNames:
					case ObjectType.Defaults:
					case ObjectType.FieldMethodText:
					case ObjectType.FieldLabelText:
					case ObjectType.RelationText:
					case ObjectType.ReverseRelationText:
					case ObjectType.LanguageFieldTag:
						// AddFieldInfoObject returns true for all seven listed types, so continue
						// is always taken here, which has the same effect as break.
						if (AddFieldInfoObject(currentObjectType, fieldInfo, binaryReader, characterSet, currentElementCount))
							continue;
						break;
					case ObjectType.TaskInfoRole:
						// Unlike the other access records, these role objects are given their
						// ObjectType, and their ObjectChanged is set after reading.
						AccessInfo connectEntitiesAccess = new AccessInfo()
						{
							ElementCount = currentElementCount, ObjectType = currentObjectType
						};
						connectEntitiesAccess.Reader(binaryReader, characterSet);
						connectEntitiesAccess.ObjectChanged = ApplicationInfo_ObjectChanged;
						taskInfo.AccessList.Add(connectEntitiesAccess);
						break;
					case ObjectType.ConnectEntitiesRole:
						AccessInfo connectEntitiesAccess2 = new AccessInfo()
						{
							ElementCount = currentElementCount, ObjectType = currentObjectType
						};
						connectEntitiesAccess2.Reader(binaryReader, characterSet);
						connectEntitiesAccess2.ObjectChanged = ApplicationInfo_ObjectChanged;
						if (connectEntities == null)
							continue;
						connectEntities.AccessList.Add(connectEntitiesAccess2);
						break;
					case ObjectType.FieldTag:
						TagInfo tagInfo = new TagInfo()
						{
							ElementCount = currentElementCount
						};
						tagInfo.Reader(binaryReader, characterSet);
						// The target is chosen by which jobs exist, not by outputOrExport. Once
						// any OutputFormat record has been read, tags go to the most recent output
						// even after an export record. A tag with no job read yet is still
						// consumed and then dropped.
						if (outputInfo != null)
							outputInfo.RequestedFields.Add(tagInfo);
						else if (exportInfo != null)
							exportInfo.RequestedFields.Add(tagInfo);
						break;
					default:
						// The exception carries the offset, path, previous record type and
						// previous count so the place where the stream went wrong can be found.
						throw new IllegalObjectException(currentObjectType, position, PhysicalPath, previousObjectType,
						  previousElementCount);
				}
			}
		}

		//-----------------------------------------------------------------------------------------------------------

		public static bool AddFieldInfoObject(ObjectType objectType, FieldInfo fieldInfo, BinaryReader binaryReader,
		  CharacterSet characterSet, int elementCount)
		{
			// The text cases use ?. so the string is always consumed even when there is no field.
			// LanguageFieldTag dereferences fieldInfo directly, so it throws when the field is
			// null. The method returns false only for types outside these seven.
			switch (objectType)
			{
				case ObjectType.LanguageFieldNames:
					fieldInfo?.AddText(PelnemexFileIO.StringReader(binaryReader, characterSet));
					break;
				case ObjectType.Defaults:
					fieldInfo?.AddDefaultsText(PelnemexFileIO.StringReader(binaryReader, characterSet));
					break;
				case ObjectType.FieldMethodText:
					fieldInfo?.AddMethodText(PelnemexFileIO.StringReader(binaryReader, characterSet));
					break;
				case ObjectType.FieldLabelText:
					fieldInfo?.AddScreenLabelText(PelnemexFileIO.StringReader(binaryReader, characterSet));
					break;
				case ObjectType.RelationText:
					fieldInfo?.AddRelationText(PelnemexFileIO.StringReader(binaryReader, characterSet));
					break;
				case ObjectType.ReverseRelationText:
					fieldInfo?.AddReverseRelationText(PelnemexFileIO.StringReader(binaryReader, characterSet));
					break;
				case ObjectType.LanguageFieldTag:
					LanguageTagInfo languageTagInfo = new LanguageTagInfo() {ElementCount = elementCount};
					languageTagInfo.Reader(binaryReader, characterSet);
					fieldInfo.LanguageTagList.Add(languageTagInfo);
					break;
				default:
					return false;
			}

			return true;
		}

		//-------------------------------------------------------------------------------------
		private void ApplicationInfo_ObjectChanged(object sender)
		{
			// A change in any child is reported as a change of the application itself, and the
			// sender is ignored.
			OnObjectChanged(this);
		}

		//============================
		#endregion  Reader
		//============================

		//==========================
		#region Writer
		//==========================

		public override void Writer()
		{
			// Create mode replaces any existing file. Modified is cleared only after the whole
			// write finishes, so an exception leaves it set.
			using (Stream stream = ioAdapter.OpenFile(PhysicalPath, IOFileMode.Create, IOFileAccess.Write))
			{
				using (BinaryWriter binaryWriter = new BinaryWriter(stream))
				{
					// The magic number follows the character set that Reader found, so a loaded
					// file is written back in its own encoding. A value outside these three cases
					// writes no magic number at all.
					switch (pelnemexFileIoCharacterSet)
					{
						case CharacterSet.Oem:
							binaryWriter.Write((short) MagicNumber.ApplicationInfoDos);
							break;
						case CharacterSet.Ansi:
							binaryWriter.Write((short) MagicNumber.ApplicationInfoAnsi);
							break;
						case CharacterSet.Utf8:
							binaryWriter.Write((short) MagicNumber.ApplicationInfoUtf8);
							break;
					}

					Writer(binaryWriter, pelnemexFileIoCharacterSet);
					Modified = false;
				}
			}
		}
//-------------------------------------------------------------------------------------
		//----------------------------------------------------------------------------------
		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			// The order is: header and name, data sources (each writing its own children), facs
			// entries, titles, users, then parameters. Reader dispatches record by record, so what
			// it needs is that every child follows its parent.
			binaryWriter.Write((Int16) ObjectType.ApplicationInfo);
			binaryWriter.Write((Int16) elementCount);
			PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[0].Text);

			foreach (DataSourceInfo dataSourceInfo in DataSourceList)
				dataSourceInfo.Writer(binaryWriter, characterSet);
			foreach (FacsInfo facsInfo in FacsList)
				facsInfo.Writer(binaryWriter, characterSet);

			// Writes the description
			for (int i = 1; i < pelnemexObjectTextList.Count; i++)
			{
				// The element-count slot also receives the ApplicationTitle value. Reader does not
				// use the count for this record type.
				binaryWriter.Write((Int16) ObjectType.ApplicationTitle);
				binaryWriter.Write((Int16) ObjectType.ApplicationTitle);
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[i].Text);
			}


			// Write userinfo.
			foreach (UserInfo userInfo in UserList)
				userInfo.Writer(binaryWriter, characterSet);

			Parameters.Writer(binaryWriter, characterSet);
		}

		//=========================
		#endregion  Writer
		//=========================

		//-+------------------------------
		#region  RemoveDataSource
		//-+------------------------------
		public void RemoveDataSource(DataSourceInfo dataSourceInfo)
		{
			// This behaves the same as Delete(DataSourceInfo).
			DataSourceList.Remove(dataSourceInfo);
			OnObjectChanged(this);
		}

		//-------------------------------
		public void RemoveUser(UserInfo userInfo)
		{
			UserList.Remove(userInfo);
			OnObjectChanged(this);
		}

		//--------------------------
		public void RemoveUserList()
		{
			// Removing from the end raises one notification per removed user, and an empty list
			// raises none. ClearUserList, by contrast, always raises exactly one.
			for (int i = UserList.Count - 1; i >= 0; i--)
			{
				UserInfo userInfo = UserList[i];
				UserList.Remove(userInfo);
				OnObjectChanged(this);
			}
		}

		//-------------------------------
		public void RemoveFacs(FacsInfo facsInfo)
		{
			FacsList.Remove(facsInfo);
			OnObjectChanged(this);
		}

		//-------------------------
		public void RemoveFacsList()
		{
			// Like RemoveUserList, this raises one notification per removed entry.
			for (int i = FacsList.Count - 1; i >= 0; i--)
			{
				FacsInfo facsInfo = FacsList[i];
				FacsList.Remove(facsInfo);
				OnObjectChanged(this);
			}
		}
		//========================
		#endregion
		//========================
		//----------------------------------------------------------------------------------------------
		public void InsertDataSource(DataSourceInfo existingDataSource, DataSourceInfo newDataSource)
		{
			// The new source is inserted before the first entry equal to existingDataSource. If no
			// entry matches, nothing is inserted and no notification is raised.
			int index = 0;
			foreach (DataSourceInfo dataSource in DataSourceList)
			{
				if (existingDataSource == dataSource)
				{
					DataSourceList.Insert(index, newDataSource);
					OnObjectChanged(this);
					return;
				}
				index++;
			}
		}

		//--------------------------------------------------------------
		public void InsertDataSource(DataSourceInfo dataSource, int index)
		{
			// The new item goes after the given index. For example, with [A,B] and index 0 it is
			// inserted at 1, giving [A,new,B]. An empty list ignores the index. Any index above
			// Count-1 throws ArgumentOutOfRangeException.
			if (DataSourceList.Count == 0)
				DataSourceList.Add(dataSource);
			else
				DataSourceList.Insert(index + 1, dataSource);
			OnObjectChanged(this);
		}

		//-----------------------------------------------------------
		public void InsertUser(UserInfo userSource, int index)
		{
			// This uses the same after-index rule as InsertDataSource.
			if (UserList.Count == 0)
				UserList.Add(userSource);
			else
				UserList.Insert(index + 1, userSource);
			OnObjectChanged(this);
		}

		//--------------------------------------------------------------
		public void InsertFacs(FacsInfo facsSource, int index)
		{
			// This uses the same after-index rule as InsertDataSource.
			if (FacsList.Count == 0)
				FacsList.Add(facsSource);
			else
				FacsList.Insert(index + 1, facsSource);
			OnObjectChanged(this);
		}

		//----------------------------------------------------------------------
		public void MoveDataSource(DataSourceInfo source, DataSourceInfo destination)
		{
			// The source is removed first, so destination's index is found in the shortened list
			// and the source lands just before it. For example, moving A to C in [A,B,C] gives
			// [B,A,C]. If destination is missing, IndexOf returns -1 and Insert throws after the
			// source has already been removed.
			DataSourceList.Remove(source);
			DataSourceList.Insert(DataSourceList.IndexOf(destination), source);
			OnObjectChanged(this);
		}

		//------------------------------------------------------------
		public void MoveUser(UserInfo source, UserInfo destination)
		{
			// This uses the same move rule as MoveDataSource.
			UserList.Remove(source);
			UserList.Insert(UserList.IndexOf(destination), source);
			OnObjectChanged(this);
		}

		//------------------------------------------------------------
		public void MoveFacs(FacsInfo source, FacsInfo destination)
		{
			// This uses the same move rule as MoveDataSource.
			FacsList.Remove(source);
			FacsList.Insert(FacsList.IndexOf(destination), source);
			OnObjectChanged(this);
		}

		//------------------------
		public string GetDirectory()
		{
			// The search is case-sensitive for the exact name, and the method returns everything
			// before it. For example, "data/pelnemex.pbk" gives "data/". When the name is absent
			// or at position 0, the result is an empty string.
			int pos = PhysicalPath.IndexOf("pelnemex.pbk", 0);

			if (pos > 0)
				return PhysicalPath.Remove(pos, PhysicalPath.Length - pos);
			else
				return String.Empty;
		}

		//-------------------------------------------------------------
		public void SubObjectChanged(object sender, EventArgs e)
		{
			OnObjectChanged(this);
		}

		//----------------------------
		public Object Clone()
		{
			// MemberwiseClone copies every field shallowly. The lists and Parameters are then
			// replaced with copies of cloned elements, so edits to the clone's children do not
			// reach the original. Fields not replaced here keep the references that
			// MemberwiseClone copied.
			ApplicationInfo app = (ApplicationInfo) MemberwiseClone();
			app.AccessList = new AccessInfoList();
			foreach (AccessInfo accessInfo in AccessList)
				app.AccessList.Add((AccessInfo) accessInfo.Clone());
			app.DataSourceList = new List<DataSourceInfo>();
			foreach (DataSourceInfo dataSourceInfo in DataSourceList)
				app.DataSourceList.Add((DataSourceInfo) dataSourceInfo.Clone());
			app.FacsList = new List<FacsInfo>();
			foreach (FacsInfo facsInfo in FacsList)
				app.FacsList.Add((FacsInfo) facsInfo.Clone());
			app.UserList = new List<UserInfo>();
			foreach (UserInfo userInfo in UserList)
				app.UserList.Add((UserInfo) userInfo.Clone());
			app.Parameters = (ParameterInfo) Parameters.Clone();
			return app;
		}

		/// <summary>
		/// This is true as soon as at least one data language has been loaded or added.
		/// </summary>
		public bool IsMultiLingual => Parameters.DataLanguages.Count > 0;

	    public bool UsesTwoFactor => Parameters.TwoFactorAuthenticationProvider != TwoFactorMethod.None;

	    //==========================
		#region Reload
		//==========================
		//----------------------
		public override void Reload()
		{
		}

		//==========================
		#endregion  Reload
		//==========================

		//==========================
		#region Validate
		//==========================
		public override void Validate()
		{
		}

		/// <summary>
		/// The private parameterless constructor passes a null adapter, so an object built that way
		/// needs this call before Delete or Writer.
		/// </summary>
		public void SetIOAdapter(IIOAdapter ioAdapter)
		{
			this.ioAdapter = ioAdapter;
		}
		//==========================
		#endregion   Validate
		//==========================
	} // ApplicationInfo
	//==================================
	#endregion  ApplicationInfo class
	//==================================

	//==================================
	#region DataLanguageInfo class
	//==================================
	[Serializable]
	[DataContract]
	public class DataLanguageInfo : PelnemexObject
	{
		/// <summary>
		/// The locale is stored in 16 bits. In the default unchecked context the int constructor
		/// wraps larger values, for example 70000 becomes 4464.
		/// </summary>
		private Int16 localeID;

		public DataLanguageInfo()
		{
		}

		public DataLanguageInfo(int localeId) : this()
		{
			localeID = (Int16) localeId;
		}

		[DataMember]
		public Int16 LocaleID
		{
			get { return localeID; }
			// Assigning an unchanged value raises nothing. A real change notifies first and then
			// raises elementCount to at least 1 so that Writer includes the locale.
			set
			{
				if (localeID != value)
				{
					localeID = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 1);
				}
			}
		}

		/// <summary>
		/// The event is raised only when a handler is attached, for example the one that
		/// ApplicationInfo.Reader assigns.
		/// </summary>
		void OnObjectChanged()
		{
			if (ObjectChanged != null)
				ObjectChanged(this);
		} // OnObjectChanged

		//=============================
		#region Reader
		//=============================

		//---------------------------------------------------------------------------------
		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			// An element count of 0 means no locale is stored, and localeID keeps its current
			// value.
			if (elementCount > 0)
				localeID = binaryReader.ReadInt16();
		}
		//=========================
		#endregion  Reader
		//=========================


		//=============================
		#region Writer
		//=============================

		//----------------------------------------------------------------------------------
		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			// The header is always written. The locale follows only when elementCount is above 0,
			// which matches what Reader expects.
			binaryWriter.Write((Int16) ObjectType.DataLanguageInfo);
			binaryWriter.Write((Int16) elementCount);

			if (elementCount > 0)
				binaryWriter.Write(localeID);
		}

		//=========================
		#endregion  Writer
		//=========================

		//==============================
		#region Validate
		//==============================
		public override void Validate()
		{
		}

		public Object Clone()
		{
			// The copy gets its own locale and element count, because these are value fields.
			return (DataLanguageInfo) MemberwiseClone();
		}
		//==========================
		#endregion  Validate
		//==========================
	} // DataLanguageInfo
	//=====================================
	#endregion  DataLanguageInfo class
	//=====================================
} // Pelnemex.Setup.Application
