/*
 * Converts objects to and from JSON with one set of Json.NET settings, and after reading
 * reconnects the result to its runtime context. Both FromJson overloads deserialize and then call
 * FixupObject, which gives top-level objects their IIOAdapter and links a DatabaseInfo's fields
 * and indexes back to it.
 */
namespace Pelnemex.Setup.Serialization
{
    using System;
    using System.IO;
    using System.Text;
    using Pelnemex.Interfaces;
    using Pelnemex.Setup.Database;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    /// <summary>
    /// Class for serializing PelneMex objects to/from JSON
    /// </summary>
    public class PelnemexObjectSerializer
    {
        private static readonly JsonSerializerSettings jsonSettings;

        static PelnemexObjectSerializer()
        {
            // Built once: no type names in the JSON, camel-case property names, existing objects
            // and collections replaced rather than merged on read, indented output, plus the
            // custom converter.
            jsonSettings = new JsonSerializerSettings
                               {
                                   TypeNameHandling = TypeNameHandling.None,
                                   ContractResolver = new CamelCasePropertyNamesContractResolver(),
                                   ObjectCreationHandling = ObjectCreationHandling.Replace,
                                   Formatting = Formatting.Indented
                               };
            jsonSettings.Converters.Add(new PelnemexObjectsJsonConverter());
        }

        /// <summary>
        /// Fixup the object after deserialization
        /// </summary>
        public static void FixupObject<T>(T obj, IIOAdapter ioAdapter)
        {
            // A null object matches neither test and is left as it is.
            if (obj is TopPelnemexObject)
            {
                (obj as TopPelnemexObject).IoAdapter = ioAdapter;
            }

            if (obj is DatabaseInfo)
            {
                var databaseInfo = obj as DatabaseInfo;

                // Each field gets its back-link before FindIndexes is called for it.
                foreach (IFieldInfo field in databaseInfo.FieldInfoCollection.Values)
                {
                    field.DatabaseInfo = databaseInfo;
                    databaseInfo.FindIndexes(field);
                }

                foreach (IIndexInfo index in databaseInfo.IndexList)
                {
                    index.DatabaseInfo = databaseInfo;
                }
            }
        }

        /// <summary>
        /// Read a JSON from a stream
        /// </summary>
        public static object FromJson(Stream stream, Type t, IIOAdapter ioAdapter)
        {
            var serializer = JsonSerializer.CreateDefault(jsonSettings);

            // Disposing the StreamReader also closes the caller's stream.
            using (StreamReader streamReader = new StreamReader(stream))
            using (JsonTextReader reader = new JsonTextReader(streamReader))
            {
                object value = serializer.Deserialize(reader, t);
                FixupObject(value, ioAdapter);
                return value;
            }
        }

        public static T FromJson<T>(Stream stream, IIOAdapter ioAdapter)
        {
            var serializer = JsonSerializer.CreateDefault(jsonSettings);

            using (StreamReader streamReader = new StreamReader(stream))
            using (JsonTextReader reader = new JsonTextReader(streamReader))
            {
                T value = serializer.Deserialize<T>(reader);
                FixupObject(value, ioAdapter);
                return value;
            }
        }

        public static void ToJson<T>(Stream stream, T value)
        {
            var serializer = JsonSerializer.CreateDefault(jsonSettings);

            // leaveOpen is true, so the caller's stream stays open; the JSON writer is flushed
            // before disposal and the output is UTF-8.
            using (StreamWriter streamWriter = new StreamWriter(stream, Encoding.UTF8, 1024, true))
            using (JsonTextWriter writer = new JsonTextWriter(streamWriter))
            {
                serializer.Serialize(writer, value);
                writer.Flush();
            }
        }
	}
}
