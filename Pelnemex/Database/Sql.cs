/*
 * Supplies SQL keyword fragments and small helpers for building statement text by concatenation,
 * plus the mapping from search operators to SQL comparison operators.
 */
using System;
using System.Linq;
using Pelnemex.Exceptions;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    /// <summary>
    /// Most constants carry their own leading and trailing spaces so they can be joined without
    /// extra separators: Select + Star + From + "t" gives "select * from t". A few, such as SqlInt,
    /// SqlNull, Not, Rp and Group, have no trailing space, so the next fragment must supply one. Lp
    /// has a leading space and no trailing one.
    /// </summary>
    class Sql
    {
        internal const string Add = " add ";
        internal const string Alter = " alter ";
        internal const string And = " and ";
        internal const string SqlAs = " as ";
        internal const string By = " by ";
        internal const string SqlChar = " char";
        internal const string Clustered = " clustered ";
        internal const string Create = "create ";
        internal const string Collate = " collate ";
        internal const string Column = " column ";
        internal const string Comma = ", ";
        internal const string Commit = "commit ";
        internal const string Database = "database ";
        internal const string Dot = ".";
        internal const string Delete = "delete ";
        internal const string Distinct = "distinct ";
        internal const string Drop = "drop ";
        internal const string Except = " except ";
        internal const string From = " from ";
        internal const string Global = "global ";
        internal const string SqlIn = " in ";
        internal const string SqlInt = " int";
        internal const string SqlIs = " is ";
        internal const string Index = " index ";
        internal const string Inner = " inner ";
        internal const string Insert = "insert ";
        internal const string Intersect = " intersect ";
        internal const string Into = "into ";
        internal const string Join = "join ";
        internal const string Like = " like ";
        internal const string NoLock = "(NOLOCK) ";
        internal const string Not = " not";
        internal const string SqlNull = " null";
        internal const string Nvarcharmax = " nvarchar(max)";
        internal const string Order = " order ";
        internal const string On = " on ";
        internal const string Or = " or ";
        internal const string Preserve = "preserve ";
        internal const string PrimaryKey = " primary key";
        internal const string Resulttable = "resultTtable";
        internal const string Rownum = " rownum";
        internal const string Rows = "rows";
        internal const string Select = "select ";
        internal const string Set = " set ";
        internal const string Semi = "; ";
        internal const string Star = "*";
        internal const string Top = "top ";
        internal const string Table = " table ";
        internal const string Temporary = " temporary";
        internal const string Union = " union ";
        internal const string Unique = " unique ";
        internal const string Update = "update ";
        internal const string Values = " values ";
        internal const string Varbinarymax = " varbinary(max) ";
        internal const string View = " view ";
        internal const string Where = " where ";
        internal const string With = " with ";
        internal const string Eq = " = ";
        internal const string Gt = " > ";
        internal const string Ge = " >= ";
        internal const string Lt = " < ";
        internal const string Le = " <= ";
        internal const string Lp = " (";
        internal const string Rp = ")";
        internal const string Group = " group";

        /// <summary>
        /// Wraps the expression with a leading space, so Count("*") gives " count(*)".
        /// </summary>
        internal static string Count(string expression)
        {
            return string.Format(" count({0})", expression);
        }

        /// <summary>
        /// Every equality-like operator, whether Equals, SortEq, FirstWord, Stemmed, Segmented,
        /// Word, RelevantEquals or RelevantWord, maps to " = ". Greater and Smaller give strict
        /// comparisons, while From and To are inclusive: From gives " &gt;= " and To gives " &lt;=
        /// ". Any other operator throws UnImplementedCompareOperatorException, so a new operator
        /// needs a case here before it can be compared.
        /// </summary>
        internal static string Compare(SearchOperator op)
        {
            switch (op)
            {
                case SearchOperator.Equals:
                case SearchOperator.SortEq:
                case SearchOperator.FirstWord:
                case SearchOperator.Stemmed:
                case SearchOperator.Segmented:
                case SearchOperator.Word:
                case SearchOperator.RelevantEquals:
                case SearchOperator.RelevantWord:
                    return Eq;
                case SearchOperator.Greater:
                    return Gt;
                case SearchOperator.From:
                    return Ge;
                case SearchOperator.Smaller:
                    return Lt;
                case SearchOperator.To:
                    return Le;
                default:
                    throw new UnImplementedCompareOperatorException(op);
            }
        }
    }
}
