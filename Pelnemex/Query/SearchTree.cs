/*
 * Parses a text search statement into a tree of search pages, and can also rebuild a tree from
 * JSON or write it back as text or JSON. A recursive-descent parser reads one token ahead.
 * GetToken fills currentToken from searchStatement at pos, and Accept and Expect consume it. The
 * grammar methods push the pages they build onto a shared stack; binary keywords pop two pages and
 * push one. The query comes first, then optional group, sort and random clauses in that order, and
 * the page left on top of the stack becomes Root. Field names are resolved through DatabaseInfo
 * when it is set, with read rights checked against the security info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Setup;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Exceptions;
using Newtonsoft.Json.Linq;
using SO = Pelnemex.Constants.SearchOperator;

namespace Pelnemex.Query
{
	/// <summary>
	/// Parse runs once, from a parsing constructor, and pos, the stacks and the collected lists are
	/// never reset, so each statement needs a new instance.
	/// </summary>
	public class SearchTree : ISearchTree
    {
	    protected QueryMapping queryMapping;

	    /// <summary>
	    /// Reserved names. SearchCurrentToken matches priref, creation, modification and owner
	    /// case-sensitively in its switch, while dataset is matched case-insensitively through
	    /// Accept.
	    /// </summary>
	    public const string Dataset = "dataset";
	    public const string Priref = "priref";
	    public const string Creation = "creation";
	    public const string Modification = "modification";
	    public const string Owner = "owner";
		private const string All = "all";
		private const string And = "and";
		private const string Ascending = "ascending";
		private const string Comma = ",";
        private const string Descending = "descending";
		private const string EqualTo = "=";
		private const string Exclamation = "!";
        private const string Contains = "_";
        private const string GreaterThan = ">";
		private const string Minus = "-";
		private const string Nand = "nand";
		private const string Not = "not";
		private const string OR = "or";
		private const string Lbracket = "[";
		private const string LessThan = "<";
		private const string LParentheses = "(";
		private const string Plus = "+";
		private const string Pointer = "pointer";
		/// <summary>
		/// Another field token that SearchCurrentToken treats the same as priref.
		/// </summary>
		private const string Prireftag = "%0";
	    private const string Profile = "profile";
		private const string Random = "random";
		private const string Rbracket = "]";
		private const string RParentheses = ")";
		private const string SeedKeyword = "seed";
		private const string SortKeyword = "sort";
        private const string GroupKeyword = "group";
        private const string TodayKeyword = "today";
		private const string UniqueKeyword = "unique";
        private const string WhenKeyword = "when";
        private const string Quotes = "'\"";

		/// <summary>
		/// Operand stack of parsed pages. Leaves and parenthesised statements leave one page here.
		/// Binary keywords pop the right operand first, then the left, and push the combined page,
		/// so after a successful parse the top holds the whole query.
		/// </summary>
		private readonly Stack<SearchPage> stack = new Stack<SearchPage>();
        /// <summary>
        /// Saved context for '-&gt;' indirection. The outer database and field are pushed before
        /// the linked sub-statement is parsed and popped afterwards, so nested arrows each restore
        /// their own caller's context.
        /// </summary>
        private readonly Stack<IPelnemexDatabaseInfo> databaseInfoStack = new Stack<IPelnemexDatabaseInfo>();
        private readonly Stack<SearchField> searchFieldStack = new Stack<SearchField>();

		private string searchStatement;
        /// <summary>
        /// One-token lookahead. An empty string means the end of the text; an empty quoted literal
        /// such as '' produces the same empty string.
        /// </summary>
        private string currentToken;
        private SearchField currentSearchField;
        /// <summary>
        /// Set by AcceptSearchOperator and read by NewSearchLeaf. Value lists such as a,b+c reuse
        /// it for every leaf they create.
        /// </summary>
        private SO currentSearchOperator;
        /// <summary>
        /// Index of the next unread character in searchStatement.
        /// </summary>
        private int pos;
        /// <summary>
        /// Scratch list that the WhenFields getter replaces and CheckWhen fills on every read.
        /// </summary>
        private List<string> whenFields;
        /// <summary>
        /// Scratch list that the SequentialFields getter replaces and CheckSequential fills on
        /// every read.
        /// </summary>
        private List<ISearchOnFieldLeaf> sequentialFields;
	    private readonly int languageNo;
	    private readonly ISecurityInfo securityInfo;
        private readonly List<GroupField> groupFields = new List<GroupField>();


	    /// <summary>
	    /// Set to true once an expand or topterm function passes ValidateSearchFunction.
	    /// </summary>
	    public bool IsRelationalSearch { get; private set; }
	    public IList<GroupField> GroupFields { get; } = new List<GroupField>();
	    /// <summary>
	    /// Leaves whose value was still wrapped in double quotes after tokenizing, collected by
	    /// NewSearchLeaf in parse order.
	    /// </summary>
	    public List<ISearchOnFieldLeaf> ExactFields { get; } = new List<ISearchOnFieldLeaf>();
		public ISortFieldList SortFields { get; set; } = new SortFieldList();

		public SearchTree() {}

		/// <summary>
		/// DatabaseInfo stays null here, so field names are taken as written and SearchCurrentToken
		/// gives them a new FieldInfo with only the name set. Language number is 0 and there is no
		/// security info.
		/// </summary>
		public SearchTree(string searchStatement, QueryMapping queryMapping)
		{
			this.queryMapping = queryMapping;
			Parse(searchStatement);
		}

		/// <summary>
		/// Fields are resolved against databaseInfo using languageNo. A null securityInfo makes
		/// HasRights grant every read.
		/// </summary>
		public SearchTree(IPelnemexDatabaseInfo databaseInfo, string searchStatement, int languageNo = 0, ISecurityInfo securityInfo = null)
		{
			DatabaseInfo = databaseInfo;
		    this.languageNo = languageNo;
            this.securityInfo = securityInfo;
			Parse(searchStatement);
		}

		/// <summary>
		/// True only when the whole query is a single field leaf on the field named priref with the
		/// Equals operator; any boolean node or other operator gives false.
		/// </summary>
		public bool IsPrirefSearch
		{
			get { return Root is SearchOnFieldLeaf l && l.TargetField.FieldName == Priref && l.Operator == SO.Equals; }
		}

	    /// <summary>
	    /// Grants access when there is no security info, when any of the user's groups equals the
	    /// admin group ignoring case, or when Access on the object returns true. A null answer from
	    /// Access also counts as granted, through the ?? true.
	    /// </summary>
	    private bool HasRights(AccessType accessType, IPelnemexObject testObject)
	    {
            return securityInfo == null || ((securityInfo.Groups.Any(group => group.Equals(PelnemexObject.Admin, StringComparison.CurrentCultureIgnoreCase)) ? true : testObject.Access(securityInfo.UserName, securityInfo.Groups, accessType)) ?? true);
	    }


		/// <summary>
		/// The grammar order is fixed: query, then group, sort and random, each optional. Any token
		/// left over raises UnexpectedTokenException. For example, in 'title=x random 5 sort title'
		/// the parse fails on 'sort', because the random clause has already been read.
		/// </summary>
		private void Parse(string searchStatement)
		{
			if (string.IsNullOrWhiteSpace(searchStatement))
			{
				throw new NoSearchStatementException();
			}
			this.searchStatement = searchStatement.Trim();
			// Primes the lookahead; every grammar method expects currentToken to already hold its
			// first token.
			GetToken();
			ParseSearchStatement();

            if (Accept(GroupKeyword))
            {
                ValidateCurrentToken();
                ParseGroupFields();
            }

		    if (Accept(SortKeyword))
		    {
		        if (String.IsNullOrEmpty(currentToken))
		        {
                    throw new UnexpectedEndOfStatementException();
                }
		        ParseSortFields();
		    }
		    if (Accept(Random))
		    {
		        ProcessRandom();
		    }
		    if (!string.IsNullOrEmpty(currentToken))
		    {
		        throw new UnexpectedTokenException(string.Empty, currentToken);
		    }
            // Only the top page becomes Root, and it is flagged as the root.
            var n = stack.Count == 0 ? null : stack.Peek();
            var l = n as ISearchPage;
		    Root = n;
		    if (l != null)
		    {
		        Root.IsRoot = true;
		    }
		}

	    /// <summary>
	    /// The extra statement is parsed as a separate tree with the same database, language and
	    /// security info, and only its Root is used, so any group, sort or random clause in it is
	    /// dropped. The old root loses its IsRoot flag; the combined page is not flagged here.
	    /// </summary>
	    public void AddAndStatement(string searchStatement)
	    {
	        Root.IsRoot = false;
			Root = (SearchPage)Root & (SearchPage)new SearchTree(DatabaseInfo, searchStatement, languageNo, securityInfo).Root;
	    }

	    /// <summary>
	    /// Reads a comma-separated field list by recursion, so 'group a, b' adds a and then b, in
	    /// text order. The index is looked up by the field's name, but for a linked field it is
	    /// replaced by the linked database's index for the link index tag.
	    /// </summary>
	    private void ParseGroupFields()
	    {
	        var fieldInfo = DatabaseInfo.FindFieldByTagOrName(currentToken);
	        if (fieldInfo == null)
	        {
	            throw new FieldNotFoundException(currentToken, DatabaseInfo.BaseName);
	        }
	        var indexInfo = DatabaseInfo.FindIndex(fieldInfo.Name);
	        if (fieldInfo.IsLinked)
	        {
	            var db = fieldInfo.LinkedDatabaseInfo;
	            var tag = fieldInfo.LinkIndexTag;
	            indexInfo = db.FindIndex(tag);
	        }
			GroupFields.Add(new GroupField(fieldInfo, indexInfo));
	        GetToken();
            if (Accept(Comma))
	        {
	            ParseGroupFields();
	        }
        }

	    private void ValidateCurrentToken()
	    {
	        if (string.IsNullOrEmpty(currentToken))
	        {
	            throw new UnexpectedEndOfStatementException();
	        }
	    }

		/// <summary>
		/// Goes through the QueryMapping constructor, so field names are not looked up. The
		/// returned text is whatever ToString builds from the parsed tree.
		/// </summary>
		public static string CreateSruQuery(string pelnemexQuery, QueryMapping queryMapping)
		{
			return new SearchTree(pelnemexQuery, queryMapping).ToString();
		}

		public IPelnemexDatabaseInfo DatabaseInfo { get; set; }

		public IRandomInfo RandomStatement { get; private set; }
		public ISearchPage Root { get; set; }

		/// <summary>
		/// Characters that always form one-character tokens. '!' and '_' are not among them, so
		/// 'title!=x' splits into 'title!', '=' and 'x', and the field token becomes title!;
		/// writing 'title != x' gives the not-equal operator.
		/// </summary>
		private bool SpecialCharacter => IsSpecialChar(Ch);

	    private bool IsSpecialChar(char ch)
	    {
	        return "()[]<>-+=,".IndexOf(ch) >= 0;
	    }

        private bool Quote => IsQuote(Ch);

	    private bool EndOfStatement => searchStatement == null || pos >= searchStatement.Length;

		/// <summary>
		/// Returns '\0' outside the text, so looking ahead past the end never indexes out of range.
		/// </summary>
		private char Ch => (searchStatement == null || pos < 0 || pos >= searchStatement.Length) ? '\0' : searchStatement[pos];

		/// <summary>
		/// True when the current character is the last one, or the next character is whitespace or
		/// a special character. A quote only closes a quoted literal in that position: in 'it's'
		/// the inner quote is followed by s, so it is kept and the token is it's.
		/// </summary>
		private bool LiteralEnds => pos >= searchStatement.Length - 1 || char.IsWhiteSpace(searchStatement[pos + 1]) || IsSpecialChar(searchStatement[pos + 1]);

	    private bool IsQuote(char ch)
		{
			return ch == '"' || ch == '\'';
		}

		/// <summary>
		/// Rebuilds the statement text from Root, then adds the sort and random parts.
		/// AddSortStatement parses this text again, so it has to stay valid input for Parse.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			if (Root != null)
			{
                sb.Append(Root);
			}
			if (SortFields.Count > 0)
			{
                sb.Append(' ').Append(SortKeyword).Append(' ').Append(SortFields);
			}
			if (RandomStatement != null)
			{
                sb.Append(RandomStatement);
			}
            return sb.ToString();
		}

		/// <summary>
		/// Skips whitespace, then reads either one special character or a literal. At the end of
		/// the text it leaves an empty token.
		/// </summary>
		private void GetToken()
		{
			while (!EndOfStatement && char.IsWhiteSpace(Ch))
			{
				pos++;
			}

			var sb = new StringBuilder();

			if (!EndOfStatement && SpecialCharacter)
			{
				sb.Append(Ch);
				pos++;
			}
			else
			{
				GetLiteral(sb);
			}

		    currentToken = sb.ToString();
		}

		/// <summary>
		/// An unquoted literal stops at whitespace or a special character. A literal that starts
		/// with ' or " runs, spaces and specials included, until the same quote appears where
		/// LiteralEnds holds, and both quote marks are dropped. Without a closing quote the literal
		/// runs to the end of the text.
		/// </summary>
		private void GetLiteral(StringBuilder sb)
		{
			var endQuote = ' ';

			var quote = false;
			if (!EndOfStatement && Quote)
			{
				quote = true;
				endQuote = Ch;
				pos++;
			}

			while (!EndOfStatement && ((!char.IsWhiteSpace(Ch) && !SpecialCharacter) || quote))
			{
				if (quote && Ch == endQuote && LiteralEnds)
				{
					pos++;
					return;
				}

				if (!EndOfStatement)
				{
					// A backslash before a quote or another backslash yields that character alone.
					// Before any other character, both characters are kept. A backslash as the
					// last character throws UnexpectedEndOfStatementException.
					if (Ch == '\\')
					{
						pos++;
                        if (EndOfStatement)
                        {
                            throw new UnexpectedEndOfStatementException();
                        }
                        switch (Ch)
						{
							case '"':
							case '\'':
							case '\\':
								sb.Append(Ch);
								break;
							default:
                                sb.Append('\\');
                                sb.Append(Ch);
                                break;
						}
					}
					else
					{
                        sb.Append(Ch);
					}
				    pos++;
				}
			}
		}

		/// <summary>
		/// Replaces SortFields by parsing this tree's text again with the new sort clause appended,
		/// and discards the rest of that temporary tree. The temporary tree gets only DatabaseInfo,
		/// so it uses language 0 and no security info. Blank input leaves the sort unchanged.
		/// </summary>
		public void AddSortStatement(string sort)
		{
			if (!string.IsNullOrWhiteSpace(sort))
			{
				var st = new SearchTree(DatabaseInfo, $"{this} sort {sort}");
				SortFields = st.SortFields;
			}
		}

		private void PrirefSearch()
		{
			// Without DatabaseInfo the field is a new FieldInfo carrying only the name priref. No
			// language suffix is read for priref.
			currentSearchField = new SearchField { DatabaseInfo = DatabaseInfo, FieldInfo = DatabaseInfo != null ? DatabaseInfo.FindFieldByTagOrName(Priref) : new Pelnemex.Setup.Database.FieldInfo { Name = Priref } };
			GetToken();
		}

		/// <summary>
		/// Metadata fields get a FieldName but no FieldInfo. ExpectSearchValue relies on that null
		/// FieldInfo to turn creation and modification values into dates.
		/// </summary>
		private void MetaDataSearch(string fieldName)
		{
			currentSearchField = new SearchField { DatabaseInfo = DatabaseInfo, FieldName = fieldName };
			GetToken();
		}

		/// <summary>
		/// Resolves the field token into currentSearchField. Because the switch compares
		/// case-sensitively, unlike Accept, PRIREF is looked up as an ordinary field. Priref and
		/// metadata fields return early, before the language suffix is parsed.
		/// </summary>
		private void SearchCurrentToken(IPelnemexDatabaseInfo databaseInfo)
		{
			IFieldInfo fieldInfo;

			switch (currentToken)
			{
				case Priref:
				case Prireftag:
                    PrirefSearch();
					return;
				case Creation:
				case Modification:
				case Owner:
                    MetaDataSearch(currentToken);
					return;
				default:
					if (databaseInfo != null)
					{
						fieldInfo = databaseInfo.FindFieldByTagOrName(currentToken, languageNo);
						if (fieldInfo == null)
						{
							throw new FieldNotFoundException(currentToken, databaseInfo.BaseName, databaseInfo.CurrentDataset);
						}
                        // Fields are resolved first and then checked for read access, so an
                        // unknown field reports FieldNotFoundException before any rights question
                        // arises.
                        if (!HasRights(AccessType.Read, fieldInfo))
                        {
                            throw new NoReadAccessException(securityInfo?.CurrentRole, databaseInfo.BaseName, fieldInfo, databaseInfo.CurrentDataset);
                        }
					}
					else
					{
						fieldInfo = new Pelnemex.Setup.Database.FieldInfo { Name = currentToken };
					}
            		break;
			}

			GetToken();

			// Optional [lang] or [lang-sub] suffix. An enumeration field without one gets
			// languageNo as text, for example 0, and passes the check below because enumerations
			// are exempt.
			var language = AcceptLanguage();
	        if (language == null && fieldInfo.IsEnumeration)
	        {
                language = languageNo.ToString();
            }
			if (string.IsNullOrWhiteSpace(language) == false && fieldInfo.IsMultiLingual == false && fieldInfo.IsEnumeration == false)
			{
				throw new SearchFieldIsNotMultiLingualException(fieldInfo, language);
			}

			currentSearchField = new SearchField { DatabaseInfo = databaseInfo, FieldInfo = fieldInfo, Language = language };
		}

		/// <summary>
		/// Parses 'dataset = a, b'. Every name has to exist in DatabaseInfo, otherwise
		/// DatasetNotFoundException is thrown, and all the names go into a single leaf.
		/// </summary>
		private void PushDatasetLeaf()
		{
			Expect("=");

			var datasetInfoList = new List<IDatasetInfo>();
			do
			{
				var datasetInfo = DatabaseInfo.FindDataset(currentToken);
				if (datasetInfo != null)
				{
					datasetInfoList.Add(datasetInfo);
				}
				else
				{
                    throw new DatasetNotFoundException(currentToken, DatabaseInfo);
				}
                GetToken();
			} while (Accept(Comma));

			stack.Push(new DatasetSearchLeaf { DatabaseInfo = DatabaseInfo, DatasetList = datasetInfoList });
		}

		/// <summary>
		/// Reads '[', a code, optionally '-' and a second part, then ']'. Because '-' is special,
		/// [en-GB] arrives as five tokens and is joined again as en-GB. Returns null when no '['
		/// follows.
		/// </summary>
		private string AcceptLanguage()
		{
			string language = null;

			if (!string.IsNullOrEmpty(currentToken) && Accept(Lbracket))
			{
                language = currentToken;
				GetToken();
				if (Accept("-"))
				{
					language = language + "-" + currentToken;
					GetToken();
				}

				Expect(Rbracket);
			}

			return language;
		}

		/// <summary>
		/// Case-insensitive match that consumes the token and reads the next one only on success. A
		/// failed Accept leaves the lookahead in place for the next alternative.
		/// </summary>
		private bool Accept(string token)
		{
			if (string.Compare(currentToken, token, StringComparison.OrdinalIgnoreCase) == 0)
			{
				GetToken();
				return true;
			}
			return false;
		}

		/// <summary>
		/// First rewrites the words from, to and contains as &gt;, &lt; and _. So 'from' alone
		/// means Greater, while 'from =' means From.
		/// </summary>
		private bool AcceptSearchOperator()
		{
            if (currentToken.Equals("from", StringComparison.CurrentCultureIgnoreCase))
            {
                currentToken = ">";
            }

            if (currentToken.Equals("to", StringComparison.CurrentCultureIgnoreCase))
            {
                currentToken = "<";
            }

            if (currentToken.Equals("contains", StringComparison.CurrentCultureIgnoreCase))
            {
                currentToken = Contains;
            }

		    switch (currentToken)
			{
				case EqualTo:
					currentSearchOperator = SO.Equals;
					GetToken();
					return true;
				// '>' and '<' are separate tokens from a following '=', so '>=' and '<=' arrive as
				// two tokens and are upgraded here to From and To. '<>' likewise gives NotEquals.
				case GreaterThan:
					currentSearchOperator = SO.Greater;
					GetToken();
					if (Accept(EqualTo))
					{
						currentSearchOperator = SO.From;
					}
					return true;
				case LessThan:
					currentSearchOperator = SO.Smaller;
					GetToken();
					if (Accept(EqualTo))
					{
						currentSearchOperator = SO.To;
					}
					else if (Accept(">"))
					{
						currentSearchOperator = SO.NotEquals;
					}
					return true;
				case Exclamation:

					GetToken();
					if (Accept(EqualTo))
					{
                        currentSearchOperator = SO.NotEquals;
					}
					return true;
                // Contains is an Equals search with the value wrapped in asterisks: 'title
                // contains abc' searches for *abc*, while a lone * stays as it is. The Accept here
                // always succeeds, because the token is already _, and moves on to the value.
                case Contains:
                    currentSearchOperator = SO.Equals;
                    if (Accept(Contains))
                    {
                        if (!currentToken.Equals("*"))
                        {
                            currentToken = $"*{currentToken}*";
                        }
                    }
                    return true;
                case All:
					GetToken();
					currentSearchOperator = SO.All;
					return true;
				// Any other SearchOperator member name is accepted regardless of case, for example
				// narrower.
				default:
					if (Enum.TryParse(currentToken, true, out currentSearchOperator))
					{
						GetToken();
						return true;
					}
					return false;
			}
		}

		/// <summary>
		/// Only the SearchOperator type is recognised; any other type never matches.
		/// </summary>
		private bool Accept(Type type)
		{
			return type == typeof(SO) && AcceptSearchOperator();
		}

		private void Expect(string token)
		{
			if (!Accept(token))
			{
                throw new UnexpectedTokenException(token, currentToken);
			}
		}

        /// <summary>
        /// Parses the current token with Convert.ToInt32 and consumes it only on success.
        /// Non-numeric text becomes InvalidIntegerException.
        /// </summary>
        private int ExpectInt()
        {
            try
            {
                var result = Convert.ToInt32(currentToken);
                GetToken();
                return result;
            }
            catch (FormatException)
            {
                throw new InvalidIntegerException(currentToken);
            }
        }

        private void Expect(Type type)
		{
			if (!Accept(type))
			{
				if (EndOfStatement)
				{
					throw new UnexpectedEndOfStatementException();
				}
				throw new UnexpectedTokenException(type.ToString(), currentToken);
			}
		}

        private int GetOffset(string ndays)
        {
            try
			{
				var offset = Convert.ToInt32(ndays);
                return offset;
			}
			catch (FormatException)
			{
                throw new InvalidIntegerException(currentToken);
			}
        }

		/// <summary>
		/// Whole days relative to DateTime.Now, keeping the time of day. For example, today - 7 on
		/// the 10th gives the 3rd at the current time.
		/// </summary>
		private DateTime TodaySubtract(string nDays)
        {
			var offset = GetOffset(nDays);
	        var result = DateTime.Now - new TimeSpan(offset, 0, 0, 0);
	        return result;
		}

        private DateTime TodayAdd(string nDays)
        {
        	var offset = GetOffset(nDays);
            var result = DateTime.Now + new TimeSpan(offset, 0, 0, 0);
	        return result;
		}

		/// <summary>
		/// Called with currentToken already on the token after 'today'. 'today - 7' splits into
		/// today, - and 7 because the minus is special, so after Accept(Minus) the token 7 is the
		/// offset. DateGeneral fields get date-only text; other fields and metadata fields get the
		/// culture-dependent default DateTime text.
		/// </summary>
		private string DateExpression(IFieldInfo fieldInfo)
		{
		    DateTime date;
			if (Accept(Minus))
			{
			    date = TodaySubtract(currentToken);
				GetToken();
			}
            else if (Accept(Plus))			
			{
				date = TodayAdd(currentToken);
				GetToken();
			}
			else
			{
				date = DateTime.Now;
			}

			if (fieldInfo == null)
			{
				return date.ToString();
			}
			else
			{
				var fieldType = fieldInfo.Type;

				if (fieldType == FieldTypeEnum.DateGeneral)
				{
					return date.ToString("yyy-MM-dd");
				}

				return date.ToString();
			}
		}

		/// <summary>
		/// Consumes one value token and converts it according to the field. For metadata fields
		/// (null FieldInfo), creation and modification become DateTime values through
		/// Convert.ToDateTime, which throws FormatException on unparseable text; owner values stay
		/// as text. For other fields, * passes through unchanged, integers are only validated,
		/// 'today' becomes a date on date fields, and enumerations map to neutral values.
		/// </summary>
		private object ExpectSearchValue()
		{
			object searchValue;
			var fieldInfo = currentSearchField.FieldInfo;
		    {
                searchValue = currentToken;
                var currentTokenValue = currentToken;
                GetToken();

                if (fieldInfo == null)
                {
                    var fieldName = currentSearchField.FieldName;

	                if (fieldName == Creation || fieldName == Modification)
                    {
						searchValue = Convert.ToDateTime(String.Compare(currentTokenValue, TodayKeyword, StringComparison.OrdinalIgnoreCase) == 0 ? DateExpression(fieldInfo) : currentTokenValue);
                    }
                }
                else
                {
                    if (currentTokenValue.Equals("*"))
                    {
                        searchValue = currentTokenValue;
                    }
                    else
                    {
						switch (fieldInfo.Type)
						{
							case FieldTypeEnum.Integer:
								var num = 0;

								if (int.TryParse(currentTokenValue, out num))
								{
                                    // The original text is kept; TryParse only validates it.
                                    searchValue = currentTokenValue;
								}
								else
								{
									throw new InvalidSearchValueException(fieldInfo, currentTokenValue);
								}
								break;
							case FieldTypeEnum.DateGeneral:
								if (String.Compare(currentTokenValue, TodayKeyword, StringComparison.OrdinalIgnoreCase) == 0)
								{
									searchValue = DateExpression(fieldInfo);
								}
						        break;
							case FieldTypeEnum.Enumerate:
                                searchValue = GetEnumValue(fieldInfo, currentTokenValue);
								break;
							default:
								// Other types turn 'today' into a date only when the field reports
								// IsDate.
								if (fieldInfo.IsDate && String.Compare(currentTokenValue, TodayKeyword, StringComparison.OrdinalIgnoreCase) == 0)
								{
									searchValue = DateExpression(fieldInfo);
								}
								break;
						}
                    }
                }
		    }
			return searchValue;
		}

        /// <summary>
        /// Compares the token with each enumeration entry's text in the search language, then in
        /// English, then with the neutral value, and returns the neutral value of the first entry
        /// that matches. A trailing * makes these prefix comparisons, so Act* matches Active.
        /// Entries with no text in the search language are skipped entirely. Without a match, the
        /// original token is returned, asterisk included.
        /// </summary>
        private string GetEnumValue(IFieldInfo fieldInfo, string currentToken)
        {
            var token = currentToken;
            var truncated = false;
            if (token.EndsWith("*"))
            {
                truncated = true;
                token = token.TrimEnd('*');
            }
            if (!string.IsNullOrEmpty(token))
            {
                foreach (EnumerationValueInfo enumerationValueInfo in fieldInfo.EnumerationValueList)
                {
                    // A negative languageNo falls back to English.
                    var languageType = languageNo >= 0 ? languageNo : (int)LanguageType.English;
                    var languageValue = enumerationValueInfo.GetLanguageValue((LanguageType)languageType);
                    if (!string.IsNullOrEmpty(languageValue))
                    {
                        if (CompareEnumToken(languageValue, token, truncated)) return enumerationValueInfo.NeutralValue;
                        if (languageType != (int)LanguageType.English)
                        {
                            languageValue = enumerationValueInfo.GetLanguageValue(LanguageType.English);
                            if (!string.IsNullOrEmpty(languageValue) && CompareEnumToken(languageValue, token, truncated)) return enumerationValueInfo.NeutralValue;
                        }
                        if (CompareEnumToken(enumerationValueInfo.NeutralValue, token, truncated)) return enumerationValueInfo.NeutralValue;
                    }
                }
            }
            return currentToken;
        }

        /// <summary>
        /// string.Compare is culture-sensitive and case-sensitive here. The truncated form compares
        /// only the first token.Length characters, so an entry text shorter than the token never
        /// matches.
        /// </summary>
        private bool CompareEnumToken(string languageValue, string token, bool truncated = false)
        {
            if (!truncated)
            {
                return string.Compare(languageValue, token) == 0;
            }
            return (string.Compare(languageValue, 0, token, 0, token.Length) == 0);
        }

        private void PushAllSearch()
		{
			stack.Push(new SearchAllLeaf { DatabaseInfo = DatabaseInfo });
		}


		/// <summary>
		/// The set function is recorded on the page at the top of the stack, which is the
		/// parenthesised statement, instead of wrapping it in a new page. The closing parenthesis
		/// is required.
		/// </summary>
		private void PushSearchFunction(SearchSetFunctions function)
		{
			if (Accept(LParentheses))
			{
				ParseSearchStatement();
			}
			Expect(RParentheses);
			stack.Peek().SetFunctions.Add(function);
		}


		/// <summary>
		/// Handles either 'field -&gt; statement' for a linked field, or 'field operator value',
		/// optionally followed by more values joined with ',', '+' or '-'.
		/// </summary>
		private void PushFieldSearch()
		{
			SearchCurrentToken(DatabaseInfo);

			// The arrow arrives as '-' and then '>'. Everything after it is parsed as a full
			// statement in the linked database, including later and/or clauses. So
			// 'author->name=smith and year=2000' applies both conditions in the linked database
			// unless the first part is in parentheses.
			if (Accept(Minus))
			{
				Expect(GreaterThan);
				if (currentSearchField.FieldInfo != null && currentSearchField.FieldInfo.IsLinked)
				{
					// Saves the outer database and field, switches DatabaseInfo to the linked one,
					// and restores both after the sub-statement. The parsed linked page is then
					// popped and wrapped on the saved field.
					databaseInfoStack.Push(DatabaseInfo);
					searchFieldStack.Push(currentSearchField);
                    DatabaseInfo = currentSearchField.FieldInfo.LinkedDatabaseInfo;
					ParseSearchStatement();
                    currentSearchField = searchFieldStack.Pop();
                    if (databaseInfoStack.Count > 0)
						DatabaseInfo = databaseInfoStack.Pop();
                    stack.Push(new IndirectSearchLeaf { TargetField = currentSearchField, LinkedSearchPage = stack.Pop() });
                }
				else
				{
					throw new SearchException("Only linked fields can use indirection");
				}
			}
			else
			{
				// With pos past the end, at most the operator token remains and no value can
				// follow, so this is reported as an unexpected end.
				if (EndOfStatement)
				{
                    throw new UnexpectedEndOfStatementException();
                }

                Expect(typeof(SO));

				stack.Push(NewSearchLeaf());
				// Extra values reuse the same field and operator: ',' joins with OR, '+' with AND
				// and '-' with NOT, folded from left to right. So title=a,b+c becomes (a OR b) AND
				// c. Hyphenated values therefore need quotes.
				while (currentToken == Comma || currentToken == Plus || currentToken == Minus)
				{
                    var op = BooleanOperator.Or;
					switch (currentToken)
					{
						case Plus:
							op = BooleanOperator.And;
							break;
						case Minus:
							op = BooleanOperator.Not;
							break;
					}
					GetToken();
					stack.Push(new SearchNode(stack.Pop(), op, NewSearchLeaf()));
				}
			}
		}

        /// <summary>
        /// Accepts only a positive int. pointer 12 is valid, while pointer 0 or pointer x throws
        /// InvalidPointerFileNumberException.
        /// </summary>
        private int ValidatePointerFileNumber(string token)
        {
            int number;
            if (int.TryParse(token, out number))
            {
                if (number <= 0)
                {
                    throw new InvalidPointerFileNumberException(token);
                }
                return number;
            }
            throw new InvalidPointerFileNumberException(token);
        }

		private void PushPointerFileLeaf()
		{
			stack.Push(new PointerFileSearchLeaf { DatabaseInfo = DatabaseInfo, Number = ValidatePointerFileNumber(currentToken) });
		    GetToken();
		}

        private void PushProfileFileLeaf()
        {
            stack.Push(new ProfileSearchLeaf { DatabaseInfo = DatabaseInfo, Number = ValidatePointerFileNumber(currentToken) });
            GetToken();
        }

		/// <summary>
		/// One operand: a parenthesised statement, which may carry its own group and random clauses
		/// written into the same GroupFields and RandomStatement; all; pointer N; profile N;
		/// dataset = list; expand(...) or topterm(...); or otherwise a field search. Keywords are
		/// tried before field lookup, so at this point a token such as all or pointer is never read
		/// as a field name.
		/// </summary>
		private void Statement()
		{
			if (Accept(LParentheses))
			{
				ParseSearchStatement();
                if (Accept(GroupKeyword))
                {
                    ValidateCurrentToken();
                    ParseGroupFields();
                }
                if (Accept(Random))
				{
					ProcessRandom();
				}
				Expect(RParentheses);
			}
			else if (Accept(All))
			{
				PushAllSearch();
			}
			else if (Accept(Pointer))
			{
				PushPointerFileLeaf();
			}
            else if (Accept(Profile))
            {
                PushProfileFileLeaf();
            }
            else if (Accept(Dataset))
			{
				PushDatasetLeaf();
			}
			else if (AcceptSearchFunction(out var searchFunction))
			{
				PushSearchFunction(searchFunction);
			}
			else
			{
				PushFieldSearch();
			}
		}

		/// <summary>
		/// Syntax: random N [seed M] [unique]. A later random clause replaces an earlier one, for
		/// example one written inside parentheses.
		/// </summary>
		private void ProcessRandom()
		{
            if (String.IsNullOrEmpty(currentToken))
			{
                throw new UnexpectedEndOfStatementException();
			}
		    RandomInfo randomInfo = new RandomInfo
		    {
		        Sample = ExpectInt()
		    };
		    if (Accept(SeedKeyword))
		    {
                randomInfo.Seed = ExpectInt();
            }
            if (Accept(UniqueKeyword))
            {
                randomInfo.Unique = true;
            }
        	RandomStatement = randomInfo;
		}

		/// <summary>
		/// Names accepted as set functions. They are matched case-insensitively through Accept.
		/// </summary>
		private static readonly SearchSetFunction[] searchFunctionList =
        {
            new SearchSetFunction { Function = SearchSetFunctions.Expand, Name = "expand"},
            new SearchSetFunction { Function = SearchSetFunctions.TopTerm, Name = "topterm"}
        };

        private bool AcceptSearchFunction(out SearchSetFunctions setFunction)
        {
	        var found = false;
            setFunction = default(SearchSetFunctions);
            foreach (var searchFunction in searchFunctionList)
            {
                if (Accept(searchFunction.Name))
                {
                    ValidateSearchFunction(searchFunction);
                    setFunction = searchFunction.Function;
                    found = true;
                    break;
                }
            }
	        return found;
		}

        /// <summary>
        /// Both functions need a database that allows expanded search, and both mark the tree as
        /// relational. Any other function is rejected with a plain Exception.
        /// </summary>
        private void ValidateSearchFunction(SearchSetFunction searchSetFunction)
        {
		    switch (searchSetFunction.Function)
            {
                case SearchSetFunctions.Expand:
                    if (!DatabaseInfo.ExpandedSearchPossible)
                    {
                        SearchFunctionException(searchSetFunction);
                    }
                    IsRelationalSearch = true;
                    break;
                case SearchSetFunctions.TopTerm:
                    if (!DatabaseInfo.ExpandedSearchPossible)
                    {
                        SearchFunctionException(searchSetFunction);
                    }
                    IsRelationalSearch = true;
                    break;
                default:
                    SearchFunctionException(searchSetFunction);
                    break;
            }
        }

        private void SearchFunctionException(SearchSetFunction searchSetFunction)
        {
            throw new Exception($"Set function '{searchSetFunction}' cannot be used on database '{DatabaseInfo}'");
        }

        /// <summary>
        /// The broader, narrower, equivalent, related and pseudonym operators are allowed only when
        /// the field's FieldInfo permits that kind of search. Metadata fields have no FieldInfo, so
        /// these operators always fail on them.
        /// </summary>
        private SearchLeaf NewSearchLeaf()
		{
			switch (currentSearchOperator)
			{
                case SO.Broader:
                case SO.BroaderEqual:
                    if (currentSearchField == null || currentSearchField.FieldInfo == null || !currentSearchField.FieldInfo.BroaderSearchPossible)
				    {
                        throw new InvalidSearchOperatorException(currentSearchOperator, currentSearchField);
                    }
				    break;
                case SO.Narrower:
                case SO.NarrowerEqual:
                    if (currentSearchField == null || currentSearchField.FieldInfo == null || !currentSearchField.FieldInfo.NarrowerSearchPossible)
				    {
                        throw new InvalidSearchOperatorException(currentSearchOperator, currentSearchField);
                    }
				    break;
                case SO.Equivalent:
                    if (currentSearchField == null || currentSearchField.FieldInfo == null || !currentSearchField.FieldInfo.EquivalentSearchPossible)
                    {
                        throw new InvalidSearchOperatorException(currentSearchOperator, currentSearchField);
                    }
                    break;
                case SO.Related:
                    if (currentSearchField == null || currentSearchField.FieldInfo == null || !currentSearchField.FieldInfo.RelatedSearchPossible)
                    {
                        throw new InvalidSearchOperatorException(currentSearchOperator, currentSearchField);
                    }
			        break;
                case SO.Pseudonym:
				    if (currentSearchField == null || currentSearchField.FieldInfo == null || !currentSearchField.FieldInfo.PseudonymSearchPossible)
				    {
                        throw new InvalidSearchOperatorException(currentSearchOperator, currentSearchField);
                    }
				    break;
			}

			// A string value still wrapped in double quotes marks an exact match: the quotes are
			// removed and the leaf is recorded in ExactFields. Double quotes survive tokenizing
			// only inside single quotes or when escaped, so '"Smith"' becomes "Smith" and then
			// Smith with FullMatch set.
			var searchValue = ExpectSearchValue();
            var fullMatch = false;
            var s = searchValue as string;
			if (s != null && s.StartsWith("\"") && s.EndsWith("\""))
			{
				fullMatch = true;
				searchValue = s.Substring(1, s.Length - 2);
			}
			var result = new SearchOnFieldLeaf { TargetField = currentSearchField, Operator = currentSearchOperator, Value = searchValue, FullMatch = fullMatch };
            if (result.FullMatch)
            {
                ExactFields.Add(result);
            }

			return result;
		}

		/// <summary>
		/// The right side of 'or' is parsed by ParseSearchStatement, which takes the whole rest of
		/// the statement. Combinations therefore nest to the right without precedence: a or b and c
		/// becomes a OR (b AND c), and a and b or c becomes a AND (b OR c).
		/// </summary>
		private void OrStatement()
		{
			Statement();
			while (Accept(OR))
			{
				ParseSearchStatement();
				var search1 = stack.Pop();
				var search2 = stack.Pop();
				stack.Push(search2 | search1);
			}
		}

		/// <summary>
		/// 'nand' builds the combined page with the minus operator, the same as 'and not'.
		/// </summary>
		private void NandStatement()
		{
			while (Accept(Nand))
			{
				ParseSearchStatement();
				var search1 = stack.Pop();
				var search2 = stack.Pop();
				stack.Push(search2 - search1);
			}
		}

		/// <summary>
		/// After the first operand, any 'nand' clauses are handled before 'and'. 'and not x' uses
		/// minus like nand, and plain 'and' uses &amp;.
		/// </summary>
		private void AndStatement()
		{
			OrStatement();
			NandStatement();
			while (Accept(And))
			{
                if (Accept(Not))
                {
					ParseSearchStatement();
                    var search1 = stack.Pop();
                    var search2 = stack.Pop();
                    stack.Push(search2 - search1);
                }
                else
                {
					ParseSearchStatement();
					stack.Push(stack.Pop() & stack.Pop());
				}
            }
		}

		/// <summary>
		/// Outermost level of the grammar. 'when' combines with + and 'when not' with /, each
		/// taking everything after it as the right operand.
		/// </summary>
		private void WhenStatement()
		{
			AndStatement();
			while (Accept(WhenKeyword))
			{
				if (Accept(Not))
				{
					ParseSearchStatement();
					var search1 = stack.Pop();
					var search2 = stack.Pop();
					stack.Push(search2 / search1);
				}
				else
				{
					ParseSearchStatement();
					var search1 = stack.Pop();
					var search2 = stack.Pop();
					stack.Push(search2 + search1);
				}
			}
		}

		/// <summary>
		/// Entry point of the chain When, And, Or/Nand, Statement. Each level calls back here for
		/// its right operands.
		/// </summary>
		private void ParseSearchStatement()
		{
			WhenStatement();
		}

		/// <summary>
		/// Only non-stemmed indexes without metadata are considered. The loop stops at the first
		/// index that either has the field's tag as its single tag or lists it among its tags, so
		/// list order decides the result. The exact/indexInfo split only records which kind was
		/// found.
		/// </summary>
		private IIndexInfo FindSortIndex(IFieldInfo fieldInfo)
		{
			var tag = fieldInfo.Tag;
			IIndexInfo exactIndexInfo = null;
			IIndexInfo indexInfo = null;
			foreach (var indexInfoItem in DatabaseInfo.IndexList)
			{
				if (indexInfoItem.LogicalKeyType != IndexType.STEMMEDSEARCH && indexInfoItem.MetaDataType == MetaDataType.MetaDataNone)
				{
					if (indexInfoItem.IndexTags.Count() == 1 && indexInfoItem.FirstIndexTag.Equals(tag))
					{
						exactIndexInfo = indexInfoItem;
						break;
					}

					if (indexInfoItem.MetaDataType == MetaDataType.MetaDataNone)
					{
						if (indexInfoItem.IndexTags.Any(indexTag => indexTag.Text.Equals(tag)))
						{
							indexInfo = indexInfoItem;
							break;
						}
					}
				}
			}
			return exactIndexInfo ?? indexInfo;
		}

		/// <summary>
		/// A field needs a matching index unless it is linked. The direction defaults to ascending,
		/// and an unrecognised token after the field is left for the caller, for example random.
		/// Later fields are parsed by recursion before this one is inserted at position 0, so 'sort
		/// a, b descending' ends as [a ascending, b descending], in text order.
		/// </summary>
		private void ParseSortFields()
		{
		    var fieldName = currentToken;
			var fieldInfo = DatabaseInfo.FindFieldByTagOrName(fieldName);
			if (fieldInfo == null)
			{
                throw new FieldNotFoundException(currentToken, DatabaseInfo.BaseName);
			}
            var indexInfo = FindSortIndex(fieldInfo);
            if (indexInfo == null && fieldInfo.IsLinked == false)
            {
                throw new SearchException("Sort field needs an index");
            }
			GetToken();
		    var language = AcceptLanguage();
            // A language suffix is allowed only on multilingual fields; unlike in
            // SearchCurrentToken, enumerations get no exception here.
            if (string.IsNullOrEmpty(language) == false && fieldInfo.IsMultiLingual == false)
		    {
		        throw new SearchException("Field is not multilingual");
		    }
		    var sortSequence = SortSequence.Ascending;
			if (string.IsNullOrEmpty(currentToken) == false)
			{
				var ok = false;
				if (Accept(Ascending))
				{
					sortSequence = SortSequence.Ascending;
					ok = true;
				}
				else if (Accept(Descending))
				{
					sortSequence = SortSequence.Descending;
					ok = true;
				}
				else
				{
					sortSequence = SortSequence.Ascending;
					ok = true;
				}
				if (Accept(Comma))
				{
					ParseSortFields();
				}
				else if (!ok)
				{
					throw new SearchException("Expected ascending or descending");
				}
			}
            SortFields.Insert(
                0,
                new SortField { FieldName = fieldName, FieldInfo = fieldInfo, IndexInfo = indexInfo, SortSequence = sortSequence, Language = language });
		}

		/// <summary>
		/// Rebuilt on every read. It walks Root and collects, without duplicates, the field names
		/// of leaves that are direct children of WhenAnd or WhenNand nodes.
		/// </summary>
		public List<string> WhenFields
		{
			get
			{
				whenFields = new List<string>();
				CheckWhen(Root);

				return whenFields;
			}
		}

		/// <summary>
		/// Appends a leaf with OR above the current root. On an empty tree the leaf becomes Root.
		/// </summary>
		public void AddOr(SearchLeaf searchLeaf)
		{
			if (Root == null)
			{
				Root = searchLeaf;
			}
			else
			{
				Root = new SearchNode(Root, BooleanOperator.Or, searchLeaf);
			}
		}

		private void CheckWhen(ISearchPage searchPage)
		{
			var searchNode = searchPage as ISearchNode;
			if (searchNode != null)
			{
				if (searchNode.BooleanOperator == BooleanOperator.WhenAnd || searchNode.BooleanOperator == BooleanOperator.WhenNand)
				{
					CheckWhenLeaf(searchNode.Lhs);
					CheckWhenLeaf(searchNode.Rhs);
				}
				CheckWhen(searchNode.Lhs);
				CheckWhen(searchNode.Rhs);
			}
		}

		private void AddWhenField(string fieldName)
		{
			if (!whenFields.Contains(fieldName))
			{
				whenFields.Add(fieldName);
			}
		}

		/// <summary>
		/// When the leaf also has a linked field-leaf page, the first merge entry whose source is
		/// the leaf's own tag adds its destination field too, looked up in the field's database; a
		/// destination that is not found is skipped. The leaf's own field name is added in every
		/// case.
		/// </summary>
		private void CheckWhenLeaf(ISearchPage searchPage)
		{
			var searchOnFieldLeaf = searchPage as SearchOnFieldLeaf;
			if (searchOnFieldLeaf != null)
			{
				var fieldName = searchOnFieldLeaf.TargetField.FieldName;

                if (searchOnFieldLeaf.LinkedSearchPage != null)
                {
					if (searchOnFieldLeaf.LinkedSearchPage is SearchOnFieldLeaf)
					{
						var leafTag = searchOnFieldLeaf.TargetField.FieldInfo.Tag;
						foreach (var mergeInfo in searchOnFieldLeaf.TargetField.FieldInfo.MergeTagList)
						{
							if (mergeInfo.Source == leafTag)
							{
                                var mergedFieldTag = mergeInfo.Destination;
                                var mergedFieldInfo = searchOnFieldLeaf.TargetField.FieldInfo.DatabaseInfo.FindFieldByTagOrName(mergedFieldTag);
								if (mergedFieldInfo == null)
								{
									break;
								}
                                AddWhenField(mergedFieldInfo.Name);
                                break;
							}
						}
					}
				}
				AddWhenField(fieldName);
			}
		}

		/// <summary>
		/// Rebuilt on every read. Collects field leaves whose field is not indexed and is not a
		/// merged field with a merged index.
		/// </summary>
		public List<ISearchOnFieldLeaf> SequentialFields
		{
			get
			{
				sequentialFields = new List<ISearchOnFieldLeaf>();
				CheckSequential(Root);

				return sequentialFields;
			}
		}

		/// <summary>
		/// For a node, both children are checked as leaves and then walked. A Root that is itself a
		/// leaf is checked directly.
		/// </summary>
		private void CheckSequential(ISearchPage searchPage)
		{
			var node = searchPage as ISearchNode;
			if (node != null)
			{
				CheckSequentialLeaf(node.Lhs);
				CheckSequentialLeaf(node.Rhs);
				CheckSequential(node.Lhs);
				CheckSequential(node.Rhs);
			}
			else
			{
				CheckSequentialLeaf(searchPage);
			}
		}

		private void CheckSequentialLeaf(ISearchPage searchPage)
		{
			var searchOnFieldLeaf = searchPage as SearchOnFieldLeaf;
			if (searchOnFieldLeaf != null)
			{
				var fieldInfo = searchOnFieldLeaf.TargetField.FieldInfo;
				if (fieldInfo != null && !fieldInfo.Indexed && !(fieldInfo.IsMergedField && fieldInfo.MergedIndex != null))
				{
					sequentialFields.Add(searchOnFieldLeaf);
				}
			}
		}

		/// <summary>
		/// Builds a tree without DatabaseInfo. The same object is passed to the page, sort and
		/// random readers.
		/// </summary>
		public static ISearchTree FromJSon(JObject jObject)
		{
			return new SearchTree
			{
				Root = PageFromJSon(jObject),
				SortFields = SortFieldList.FromJSon(jObject),
				RandomStatement = RandomInfo.FromJSon(jObject)
			};
		}

		/// <summary>
		/// Reads only the first property of the object. 'node' holds lhs, operator and rhs, read
		/// recursively. 'leaf' is tried as pointer, then profile, then operator. Operator names go
		/// through Enum.Parse, which is case-sensitive here and throws on unknown names. Field
		/// leaves carry only name and language, with the value as text.
		/// </summary>
		private static ISearchPage PageFromJSon(JObject jObject)
		{
			var jProperty = jObject.First as JProperty;
			var value = jProperty.First as JObject;
			switch (jProperty.Name)
			{
				case "node":
					return new SearchNode(
						PageFromJSon(value["lhs"] as JObject),
						(BooleanOperator)Enum.Parse(typeof(BooleanOperator), (string)value["operator"]),
						PageFromJSon(value["rhs"] as JObject));
				case "leaf":
					var pointer = (string)value[Pointer];
					if (pointer != null)
					{
						return new PointerFileSearchLeaf()
						{
							Number = int.Parse(pointer)
						};
					}
				    var profile = (string)value[Profile];
				    if (profile != null)
				    {
				        return new ProfileSearchLeaf()
				        {
				            Number = int.Parse(profile)
				        };
				    }
				    var searchOperator = (SearchOperator)Enum.Parse(typeof(SearchOperator), (string)value["operator"]);
					if (searchOperator == SO.All)
					{
						return new SearchAllLeaf();
					}
					var specificCommonSearchField = value["field"];				
					return new SearchOnFieldLeaf()
					{
						TargetField = new SearchField()
						{
							FieldName = (string)specificCommonSearchField["name"],
							Language = (string)specificCommonSearchField["language"]
						},
						Operator = searchOperator,
						Value = (string)value["value"]
					};
				default:
					throw new Exception($"Unsupported node type: {jProperty.Name}");
			}
		}

		/// <summary>
		/// Root has to be set. The sort and random parts are added only when present.
		/// </summary>
		public JObject ToJSon()
		{
			var result = new JObject(Root.ToJSon());
			if (SortFields.Count() > 0)
			{
				result.Add(SortFields.ToJSon());
			}
		    if (RandomStatement != null)
		    {
		        result.Add(RandomStatement.ToJSon());
		    }
			return result;
		}
	}
}
