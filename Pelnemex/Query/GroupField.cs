/*
 * Immutable pairing of a field with an index, set once through the public constructor, which
 * chains to the private one for the field.
 */
using Pelnemex.Interfaces;

namespace Pelnemex.Query {
    public class GroupField {
        public IFieldInfo FieldInfo { get; private set; }

        public IIndexInfo IndexInfo { get; private set; }

        private GroupField(IFieldInfo fieldInfo) {
            FieldInfo = fieldInfo;
        }

        public GroupField(IFieldInfo fieldInfo, IIndexInfo indexInfo) : this(fieldInfo) {
            IndexInfo = indexInfo;
        }
    }
}
