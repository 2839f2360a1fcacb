using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database {

    /// <summary>
    /// Collection of <see cref="LinkControlNode"/>
    /// </summary>
    [Serializable]
    [CollectionDataContract]
    [KnownType(typeof(LinkControlNode))]
    public class LinkControlNodeCollection : List<ILinkControlNode>, ILinkControlNodeCollection, INotifyCollectionChanged {
        #region Events

        /// <summary>
        /// Indicates that the collection has changed in one way or another
        /// </summary>
        [field: NonSerialized]
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion Events

        #region Methods
        /// <summary>
        /// Raises the CollectionChanged event for the given action
        /// </summary>
        void OnCollectionChanged(NotifyCollectionChangedAction action) {
            if (CollectionChanged != null) {
                CollectionChanged(this,
                    new NotifyCollectionChangedEventArgs(action));
            }
        }

        /// <summary>
        /// Raises the CollectionChanged event for the given action and item
        /// </summary>
        void OnCollectionChanged(NotifyCollectionChangedAction action, object item) {
            if (CollectionChanged != null) {
                CollectionChanged(this,
                    new NotifyCollectionChangedEventArgs(action, item));
            }
        }

        /// <summary>
        /// For a standard Add on the List object to take place we 
        /// must also trigger a NotifyCollectionChangedEvent to service the CollectionChanged
        /// </summary>
        /// <param name="linkControlNode">The node to add</param>
        public void AddNode(ILinkControlNode linkControlNode) {
            // A node with no parent ID belongs at the top level of this collection; any other node
            // is placed under the node whose ID matches its ParentId.
            if (LinkControlNode.GuidNullOrEmpty(linkControlNode.ParentId)) {
                Add(linkControlNode);
                OnCollectionChanged(NotifyCollectionChangedAction.Add, linkControlNode);
            } else {
                foreach (var controlNode in this) {
                    // A direct child's match adds the node to that child's Nodes but raises the
                    // event on this collection, then stops the search.
                    if (controlNode.ID == linkControlNode.ParentId) {
                        controlNode.Nodes.Add(linkControlNode);
                        OnCollectionChanged(NotifyCollectionChangedAction.Add, linkControlNode);
                        break;
                    }
                    // A child that does not match passes the node down its own subtree, so parents
                    // at any depth are reached.
                    controlNode.Nodes.AddNode(linkControlNode);
                }
            }
        }
        #endregion Methods
    }
}
