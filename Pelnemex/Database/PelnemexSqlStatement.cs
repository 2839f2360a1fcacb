using System.Collections.Generic;
using System.Data.SqlClient;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    /// <summary>
    /// PelnemexSqlStatement contains an Sql select, a list of common table expressions
    /// and a list of parameters.
    /// The Sql select in the constructor of Dataset or SearchStatement.
    /// This is the Sql following from when-, sequential- and exact-fields
    /// </summary>
    public class PelnemexSqlStatement : IPelnemexSqlStatement
    {
        //  common table expression for joining the search- with the fullsort-expression

        private ICommonTableExpressionCollection commonTableExpressions = new CommonTableExpressionCollection();
        /// <summary>
        /// The getter returns the live collection, so callers add expressions to this statement in
        /// place.
        /// </summary>
        public ICommonTableExpressionCollection CommonTableExpressions
        {
            get { return commonTableExpressions; }
        }

        //  a list of parameters used in the greater context where the sql will be used

        private Dictionary<string, ISearchParameter> parameterList = new Dictionary<string, ISearchParameter>();
        /// <summary>
        /// The live dictionary is exposed, so callers add or replace parameters by name directly.
        /// </summary>
        public Dictionary<string, ISearchParameter> ParameterList
        {
            get { return parameterList; }
        }

        //  the SQL statement loosely based on the SearchTree

        public string Statement { get; set; }

        public int Depth { get; set; }

        public PelnemexSqlStatement()
        {
            // Depth starts at zero and is changed only by callers.
            Depth = 0;
        }

        public void Dispose()
        {
            // Dispose empties both collections but keeps the same instances, so the object remains
            // usable afterwards.
            commonTableExpressions.Clear();
            parameterList.Clear();
        }
    }
}
