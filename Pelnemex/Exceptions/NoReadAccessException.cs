/*
 * Read error denying access to a role, optionally narrowed to a field in a database and dataset.
 * The base message is fixed at construction, but Message is recomposed on each read whenever a
 * field is present.
 */
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
    public class NoReadAccessException : DatabaseReadException
    {
        public NoReadAccessException(string role)
            : base("No read access for role '" + role + "'")
        {
            Role = role;
        }

        /// <summary>
        /// field must be non-null, because its Name is read for the base message; datasetName is
        /// optional.
        /// </summary>
        public NoReadAccessException(string role, string databaseName, IFieldInfo field, string datasetName = null)
            : base("No read access for role '" + role + "' in '" + databaseName + "' for field '" + field.Name + "'")
        {
            Role = role;
            DatabaseName = databaseName;
            Field = field;
			DatasetName = datasetName;
        }

        public string Role { get; private set; }
        public string DatabaseName { get; private set; }
		public string DatasetName { get; private set; }
        public IFieldInfo Field { get; private set; }


        /// <summary>
        /// Without a field the base text is returned. With one, a non-blank dataset is added, so
        /// role "guest", database "books", dataset "public" and field "title" give "No read access
        /// for role 'guest' in database 'books', dataset 'public' for field 'title'".
        /// </summary>
        public override string Message
        {
            get 
            {
                if (Field == null)
                    return base.Message;
                var database = string.Format("database '{0}'", DatabaseName);
                if (!string.IsNullOrWhiteSpace(DatasetName)) {
                    database += string.Format(", dataset '{0}'", DatasetName);
                }
				return string.Format("No read access for role '{0}' in {1} for field '{2}'", Role, database, Field.Name); 
            }
        }
    }
}
