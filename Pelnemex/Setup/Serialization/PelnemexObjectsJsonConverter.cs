using System;
using System.Collections.Generic;
using System.Linq;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Application;
using Pelnemex.Setup.Database;
using Newtonsoft.Json;

namespace Pelnemex.Setup.Serialization
{
	/// <summary>
	/// Class provides JSON conversion
	/// </summary>
	public class PelnemexObjectsJsonConverter : JsonConverter
	{
		/// <summary>
		/// Maps an interface to its implementing type.
		/// </summary>
		static readonly Dictionary<string, Type> typeMap = new Dictionary<string, Type>();
		/// <summary>
		/// Mpas an Activator runtime createable object type.
		/// </summary>
		static readonly Dictionary<string, Type> objectTypes = new Dictionary<string, Type>();

		/// <summary>
		/// The target types of this instance (encapsulates typeMap.Values)
		/// </summary>
		static readonly Type[] knownTypes;

		/// <summary>
		/// Each interface may be registered only once: Dictionary.Add throws on a duplicate
		/// FullName, which fails the static constructor and makes the converter unusable.
		/// </summary>
		static PelnemexObjectsJsonConverter()
		{
			AddKnownType<ILanguageText, LanguageText>();
			AddKnownType<ILanguageTextCollection, LanguageTextCollection>();
			AddKnownType<IAccessInfoList, AccessInfoList>();
			AddKnownType<IAccessInfo, AccessInfo>();
			AddKnownType<IDatasetCollection, DatasetCollection>();
			AddKnownType<IDatasetInfo, DatasetInfo>();
			AddKnownType<IInternalLinkCollection, InternalLinkCollection>();
			AddKnownType<IInternalLinkInfo, InternalLinkInfo>();
			AddKnownType<ILinkControlNodeCollection, LinkControlNodeCollection>();
			AddKnownType<ILinkControlNode, LinkControlNode>();
			AddKnownType<IFeedBackDatabaseCollection, FeedBackDatabaseCollection>();
			AddKnownType<IFeedBackDatabaseInfo, FeedbackDatabaseInfo>();
			AddKnownType<IFieldInfoCollection, FieldInfoCollection>();
			AddKnownType<IFieldInfo, FieldInfo>();
			AddKnownType<IIndexCollection, IndexCollection>();
			AddKnownType<IIndexInfo, IndexInfo>();
			AddKnownType<IIndexTag, IndexTag>();
			AddKnownType<IEnumerationValueCollection, EnumerationValueCollection>();
			AddKnownType<IEnumerationValueInfo, EnumerationValueInfo>();
			AddKnownType<IRecordTypeCollection, RecordTypeCollection>();
			AddKnownType<IMergeList, MergeList>();
			AddKnownType<IMergeInfo, MergeInfo>();
			AddKnownType<ILanguageTagCollection, LanguageTagCollection>();
			AddKnownType<ILanguageTagInfo, LanguageTagInfo>();
			AddKnownType<IPointerFile, PointerFile>();
			AddKnownType<IUserRole, UserRole>();
			AddKnownType<ITaskInfoCollection, TaskInfoCollection>();
			AddKnownType<ITaskInfo, TaskInfo>();
			AddKnownType<IDataSchema, DataSchema>();
			AddKnownType<IConnectEntitiesCollection, ConnectEntitiesCollection>();
			AddKnownType<IConnectEntities, ConnectEntities>();

			// Snapshot taken after every registration above; it does not track later changes to
			// typeMap.
			knownTypes = typeMap.Values.ToList().ToArray();
		}
		/// <summary>
		/// Gets the known target types of this instance (encapsulates the typeMap.Values array)
		/// </summary>
		/// <value>The types.</value>
		public static Type[] KnownTypes
		{
			get { return knownTypes; }
		}
		/// <summary>
		/// Adds an interface-to-implementing type to the type map.
		/// </summary>
		/// <typeparam name="TInterface">The interface type.</typeparam>
		/// <typeparam name="TConcrete">The type implementing the interface.</typeparam>
		static void AddKnownType<TInterface, TConcrete>()
		{
			// Keyed by FullName, so CanConvert and ReadJson only match the exact interface type
			// registered here.
			typeMap.Add(typeof(TInterface).FullName, typeof(TConcrete));
		}

		/// <summary>
		/// Adds an concrete type to the object type map.
		/// </summary>
		/// <typeparam name="TObject">The object type.</typeparam>
		static void AddObjectType<TObject>()
		{
			objectTypes.Add(typeof(TObject).FullName, typeof(TObject));
		}

		/// <summary>
		/// Checks which type want to be converted
		/// </summary>
		/// <param name="objectType"></param>
		/// <returns></returns>
		public override bool CanConvert(Type objectType)
		{
			return (typeMap.ContainsKey(objectType.FullName) || (objectTypes.ContainsKey(objectType.FullName)));
		}

		/// <summary>
		/// Deserialize method
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="objectType"></param>
		/// <param name="existingValue"></param>
		/// <param name="serializer"></param>
		/// <returns></returns>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			Type type;
			// The value is read as the registered concrete type; concrete types are not keys in
			// typeMap, so this converter is not chosen again for them.
			if (typeMap.TryGetValue(objectType.FullName, out type))
			{
				return serializer.Deserialize(reader, type);
			}
			throw new NotSupportedException(string.Format("Type {0} unexpected.", objectType));
		}

		/// <summary>
		/// Serialize method
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="value"></param>
		/// <param name="serializer"></param>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// The runtime value is a concrete type rather than a registered interface, so this
			// call goes to the serializer's normal handling instead of back into this converter.
			serializer.Serialize(writer, value);
		}
	}
}
