namespace Pelnemex.Database
{
    /// <summary>
    /// Only ToString reads the stored name and value.
    /// </summary>
    public class PelnemexSqlParameter
    {
        //  private variables

        readonly string name;
        readonly object value;

        //  constructor

        internal PelnemexSqlParameter(string name, object value)
        {
            this.name = name;
            this.value = value;
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // Example: name "term", value "abc" gives "term : abc". A null value gives "term : ".
            return name + " : " + value;
        }
    }

    /// <summary>
    /// List of parameters for an sql statement 
    /// </summary>
    public class PelnemexSqlParameterList : System.Collections.Generic.List<PelnemexSqlParameter>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="count">initial capacity</param>
        internal PelnemexSqlParameterList(int count)
            : base(count)
        {
        }
    }
}
