/*
 * Base for search leaves. It wraps leaf text in set functions and builds field leaves from a field
 * name, resolving names against database info and following "->" links into linked databases by
 * recursion.
 */
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Exceptions;

namespace Pelnemex.Query {
    public abstract class SearchLeaf : SearchPage {
        protected SearchLeaf() {
        }

        protected string SearchFunction(string statement) {
            string searchStatement = statement;
            // Functions apply in list order, each wrapping the previous result, so set functions
            // [F, G] turn "all" into "G(F(all))"; None entries are skipped.
            foreach (SearchSetFunctions searchSetFunction in SetFunctions) {
                if (searchSetFunction != SearchSetFunctions.None) {
                    searchStatement = string.Format("{0}({1})", searchSetFunction, searchStatement);
                }
            }
            return searchStatement;
        }

        /// <summary>
        /// Create the proper SearchLeaf subclass
        /// </summary>
        public static SearchLeaf CreateSearchLeaf(IPelnemexDatabaseInfo databaseInfo, string fieldName, SearchOperator searchOperator, object searchValue) {
            int indexOf;
            // Check if it is an indirect search leaf (indicated by the "->" infix)
            if ((indexOf = fieldName.IndexOf("->")) > 1) {
                string preFix = fieldName.Substring(0, indexOf);
                // Only the first "->" splits the name, so "ab->cd->ef" resolves "ab" here and
                // passes "cd->ef" to the recursive call against the linked database.
                fieldName = fieldName.Substring(indexOf + 2);
                IFieldInfo preFieldInfo = GetFieldInfo(databaseInfo, preFix);
                // The prefix field must be marked as linked; otherwise a FieldNotLinkedException
                // reports it together with the operator.
                if (!preFieldInfo.IsLinked) {
                    throw new FieldNotLinkedException(preFieldInfo, searchOperator);
                }
                return new IndirectSearchLeaf {
                    LinkedSearchPage = CreateSearchLeaf(preFieldInfo.LinkedDatabaseInfo, fieldName, searchOperator, searchValue),
                    Operator = searchOperator,
                    Value = searchValue,
                    TargetField = new SearchField
                    {
                        FieldName = fieldName,
                        DatabaseInfo = databaseInfo,
                        FieldInfo = GetFieldInfo(databaseInfo, preFix)
                    }
                };
            }
            return new SearchOnFieldLeaf {
                TargetField = new SearchField {
                    FieldName = fieldName,
                    DatabaseInfo = databaseInfo,
                    FieldInfo = GetFieldInfo(databaseInfo, fieldName)
                },
                Operator = searchOperator,
                Value = searchValue
            };
        }

        private static IFieldInfo GetFieldInfo(IPelnemexDatabaseInfo databaseInfo, string fieldNameOrTag) {
            IFieldInfo fieldInfo = null;
            // With database info the name or tag must resolve or FieldNotFoundException is thrown.
            // Without it, a bare FieldInfo carries the text as its name, so the result is never
            // null.
            if (databaseInfo != null) {
                fieldInfo = databaseInfo.FindFieldByTagOrName(fieldNameOrTag);
                if (fieldInfo == null) {
                    throw new FieldNotFoundException(fieldNameOrTag, databaseInfo.BaseName, null);
                }
            } else {
                fieldInfo = new FieldInfo {
                    Name = fieldNameOrTag
                };
            }
            return fieldInfo;
        }
    }
}
