/*
 * Renders a linked-field search as "field->linked search", using the bare field name without any
 * language suffix.
 */
namespace Pelnemex.Query {
    public class IndirectSearchLeaf : SearchOnFieldLeaf {
        public override string ToString() {
            return string.Format("{0}->{1}", TargetField.FieldName, LinkedSearchPage);
        }
    }
}
