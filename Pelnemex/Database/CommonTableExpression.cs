using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    /// <summary>
    /// One named SQL fragment; the collection renders it as "name as (sql)".
    /// </summary>
    class CommonTableExpression : ICommonTableExpression
    {
        //  constructor

        internal CommonTableExpression(string name, string sql)
        {
            Name = name;
            Sql = sql;
        }

        //  sql statement for the temporary table CommonTableExpression

        public string Sql { get; set; }

        //  friendly string

        public override string ToString()
        {
            // Returns only Name, because SqlStatement formats each expression with {0} and this
            // text becomes the expression name.
            return Name;
        }

        //  name

        public string Name { get; private set; }
    }
}
