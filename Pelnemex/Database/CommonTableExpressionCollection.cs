using System.Collections.Generic;
using System.Linq;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    class CommonTableExpressionCollection : ICommonTableExpressionCollection
    {
        // list of all temporary tables

        private readonly Dictionary<string, ICommonTableExpression> expressions = 
          new Dictionary<string, ICommonTableExpression>();

        //  add new anonymous expression to list

        public ICommonTableExpression Add()
        {
            // The name comes from the current count, so with two entries the next one is CTE_2; an
            // entry already using that name is replaced.
            return AddNamedExpression(string.Concat("CTE_", expressions.Count), string.Empty);
        }

        //  add new anonymous expression to list with sql statement

        public ICommonTableExpression Add(string sql)
        {
            // Same naming rule as Add(); the given sql becomes the expression body.
            return AddNamedExpression(string.Concat("CTE_", expressions.Count), sql);
        }

        //  add new named statement, replace the one with same name already in list

        public ICommonTableExpression AddNamedExpression(string name, string statement)
        {
            var ce = new CommonTableExpression(name, statement);
            // The indexer overwrites an entry with the same name instead of throwing, as
            // Dictionary.Add would.
            expressions[name] = ce;
            return ce;
        }

        //  remove statement with that name from list

        public void RemoveNamedExpression(string name)
        {
            if (expressions.TryGetValue(name, out var expression))
            {
                expressions.Remove(name);
            }
        }

        //  friendly Sql statement consisting of all common table expressions

        public string SqlStatement
        {
            get
            {
                var statement = new System.Text.StringBuilder();
                var i = 0;
                foreach (var ce in expressions.Values)
                {
                    // The first expression gets the "with " prefix and every later one a comma and
                    // a line break. Example: A and B give "with A as (x),\r\nB as (y)". An empty
                    // collection gives an empty string.
                    statement.Append(i == 0 ? "with " : ",");
                    if (i != 0)
                    {
                        statement.AppendLine();
                    }
                    statement.Append(string.Format("{0} as ({1})", ce, ce.Sql));
                    i++;
                }
                return statement.ToString();
            }
        }

        public override string ToString()
        {
            throw new System.Exception("this should not happen");
        }

        //  clear list

        public void Clear()
        {
            expressions.Clear();
        }

        //  count of expressions in list

        public int Count => expressions.Count;

        //  return last statement added to the list

        public ICommonTableExpression Last
        {
            // Enumerable.Last throws InvalidOperationException when the collection is empty.
            get { return expressions.Last().Value; }
        }
    }
}
