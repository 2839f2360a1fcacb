using System.Collections.Generic;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Record;
using Pelnemex.Setup.Database;
using Pelnemex.Xml;

namespace Pelnemex.Database
{
    /// <summary>
    /// HitList contains a list of primaries that is used to produce output for exporting data or
    /// for mass update functions
    /// </summary>
    public class HitList : IHitList
    {
        private readonly IDatabaseEngine databaseEngine;

        private const string TableNameColumn = "table_name";

        /// <summary>
        /// The name of the temp link table, the table with primaries used in CommonTableExpressions
        /// </summary>
        private string TableNameLimit
        {
            get
            {
                // Example: "#hitlist" gives "#hitlist_Limit". The "#" prefix carries over, so the
                // side table is also a session temp table.
                return string.Format("{0}_Limit", TableName);
            }
        }

        /// <summary>
        /// The constructor always assigns TableName, so this default only matters if the property
        /// is read before construction finishes.
        /// </summary>
        public string TableName { get; set; } = "#hitlist";

        /// <summary>
        /// A name starting with "#" is a SQL Server local temp table that belongs to the
        /// connection's session.
        /// </summary>
        public HitList(IDatabaseEngine databaseEngine, string tableName = "#hitlist")
        {
            this.databaseEngine = databaseEngine;
            TableName = tableName;

            // An existing table is emptied instead of created, because "create table" fails on a
            // name already in use.
            if (databaseEngine.TableExists(TableName))
            {
                Clear();
            }
            else
            {
                Create();
            }
        }

        private void Create()
        {
            CreateTemp(TableName);
        }

        private void CreateTemp(string tableName)
        {
            using (var cmd = databaseEngine.CreateTransactionalCommand())
            {
                // The table has a single int column and no key, so the same priref can be stored
                // more than once.
                cmd.CommandText = string.Format("create table {0} (priref int);", tableName);
                cmd.ExecuteNonQuery();
            }
        }

        private void Drop()
        {
            DropTemp(TableName);
        }

        private void DropTemp(string tableName)
        {
            using (var cmd = databaseEngine.CreateTransactionalCommand())
            {
                cmd.CommandText = string.Format("drop table {0}", tableName);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Read the primary records in the hitlist
        /// </summary>
        /// <returns></returns>
        public IPrirefList Read()
        {
            var hitlist = new PrirefList();
            using (var cmd = databaseEngine.CreateTransactionalCommand())
            {
                cmd.CommandText = string.Format("select priref from {0}", TableName);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The cast needs a non-null int; a NULL priref would throw
                        // InvalidCastException.
                        hitlist.Add((int)reader[0]);
                    }
                }
            }
            return hitlist;
        }

        /// <summary>
        /// Write records to the hitlist
        /// </summary>
        /// <param name="hitlist"></param>
        public void Write(IPrirefList hitlist)
        {
            using (var cmd = databaseEngine.CreateTransactionalCommand())
            {
                // One command is reused with one insert per priref. An empty list executes
                // nothing.
                foreach (var priref in hitlist)
                {
                    cmd.CommandText = string.Format("insert into {0} (priref) values ({1})", TableName, priref);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Add a Priref to the hitlist
        /// </summary>
        public void Add(int priref)
        {
            using (var cmd = databaseEngine.CreateTransactionalCommand())
            {
                cmd.CommandText = string.Format("insert into {0} (priref) values ({1})", TableName, priref);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Remove the record with the indicated priref from the hitlist
        /// </summary>
        public void Remove(int priref)
        {
            using (var cmd = databaseEngine.CreateTransactionalCommand())
            {
                cmd.CommandText = string.Format("delete from {0} where priref = {1}", TableName, priref);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Remove all records from the hitlist
        /// </summary>
        public void Clear()
        {
            using (var cmd = databaseEngine.CreateTransactionalCommand())
            {
                cmd.CommandText = string.Format("delete from {0}", TableName);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The table is dropped, so this instance cannot be used again afterwards.
        /// </summary>
        public void Dispose()
        {
            Drop();
        }

        /// <summary>
        /// Randomize the hitlist
        /// </summary>
        /// <param name="randomInfo">Contains criteria for the randomization</param>
        public void Randomize(IRandomInfo randomInfo)
        {
            // A null randomInfo leaves the hitlist unchanged.
            if (randomInfo != null)
            {
                using (var cmd = databaseEngine.CreateTransactionalCommand())
                {
                    // This runs as one batch. Sample rows are taken in newid() order into a side
                    // table. The original is dropped before "select into" recreates it, because
                    // "select into" fails if the target exists.
                    cmd.CommandText = string.Format("select top {0} priref, newid() as rand into {1}_limit from {2} order by rand;",
                        randomInfo.Sample,
                        TableName,
                        TableName);
                    cmd.CommandText += string.Format("drop table {0};", TableName);
                    cmd.CommandText += string.Format("select priref into {0} from {1}_limit;", 
                        TableName, 
                        TableName);
                    cmd.CommandText += string.Format("drop table {0}_limit;", TableName);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Limit the hitlist according to the specified startFrom and limit values
        /// </summary>
        public void Limit(int startFrom, int limit)
        {
            using (var cmd = databaseEngine.CreateTransactionalCommand())
            {
                // This runs as a separate command before the batch, so the limit table exists when
                // the insert executes.
                CreateTemp(string.Format("{0}",TableNameLimit));

                // startFrom is 1-based, and values of 1 or less give offset 0. Example: startFrom
                // 11 and limit 10 keep rows 11 to 20 in priref order.
                var startRow = startFrom > 1 ? startFrom - 1 : 0;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(string.Format("insert into {0} select priref from {1} order by priref offset {2} rows",
                    TableNameLimit,
                    TableName,
                    startRow));
                // A limit of 0 or less keeps every row from the offset onward.
                if (limit > 0)
                {
                    sb.Append(string.Format(" fetch next {0} rows only", 
                        limit));
                }
                sb.AppendLine(";");

                // remove any rows that do not belong
                sb.AppendLine(string.Format("delete from {0};", TableName));
                
                // move the selected primaries from the limit table to the hitlist
                sb.AppendLine(string.Format("insert into {0} select priref from {1};", TableName, TableNameLimit));

                sb.AppendLine(string.Format("drop table {0};", TableNameLimit));

                cmd.CommandText = sb.ToString();

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Evaluate the when-fields used in the searchTree and remove priref that does not match the
        /// when-field criteria 
        /// </summary>
        public void ApplyWhenFilter(IPelnemexDatabaseInfo databaseInfo, ISearchTree searchTree)
        {
            // Read() builds the full list first, so Remove inside the loop does not disturb the
            // iteration. Each priref costs one record read.
            foreach (var priref in Read())
            {
                var record = databaseEngine.ReadRecord(databaseInfo, priref);
                if (!record.Match(searchTree.Root))
                {
                    Remove(priref);
                }
            }
        }

        /// <summary>
        /// Evaluate the sequential-fields used in the searchTree and remove priref that does not match the
        /// sequential-field criteria 
        /// </summary>
        public void ApplySequentialFilter(IPelnemexDatabaseInfo databaseInfo, ISearchTree searchTree)
        {
            // Without sequential fields, no records are read at all.
            if (searchTree.SequentialFields.Count > 0)
            {
                foreach (var priref in Read())
                {
                    var record = databaseEngine.ReadRecord(databaseInfo, priref);
                    if (!record.MatchSequential(searchTree.Root))
                    {
                        Remove(priref);
                    }
                }
            }
        }

        /// <summary>
        /// Any single matching exact field is enough. An empty list returns false.
        /// </summary>
        private bool MatchExact(IPelnemexRecord record, List<ISearchOnFieldLeaf> exactFields)
        {
            foreach (var exactField in exactFields)
            {
                if (record.MatchExact(exactField))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluate the when-fields used in the searchTree and remove priref that does not match the
        /// when-field criteria 
        /// </summary>
        public void ApplyFilters(IPelnemexDatabaseInfo databaseInfo, ISearchTree searchTree)
        {
            // A record must pass every filter that has fields, and checks stop at the first
            // failure. A tree with none of the three field kinds leaves the hitlist untouched.
            if (searchTree.WhenFields.Count > 0 || searchTree.ExactFields.Count > 0 || searchTree.SequentialFields.Count > 0)
            {
                foreach (var priref in Read())
                {
                    var record = databaseEngine.ReadRecord(databaseInfo, priref);
                    var isSelected = true;
                    if (searchTree.WhenFields.Count > 0)
                    {
                        isSelected = record.Match(searchTree.Root);
                    }
                    if (isSelected && searchTree.ExactFields.Count > 0)
                    {
                        isSelected = MatchExact(record, searchTree.ExactFields);
                    }
                    if (isSelected && searchTree.SequentialFields.Count > 0)
                    {
                        isSelected = record.MatchSequential(searchTree.Root);
                    }
                    if (!isSelected)
                    {
                        Remove(priref);
                    }
                }
            }
        }
 
        /// <summary>
        /// Number of hits processed by a search
        /// </summary>
        public int Hits { get; set; }
    }
}
