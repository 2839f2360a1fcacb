using System.Collections.Generic;
using Pelnemex.Interfaces;
using System.Runtime.Serialization;

namespace Pelnemex.Setup.Application
{
    /// <summary>
    /// Manages the role into which a user can fit.
    /// </summary>
    public class UserRole : IUserRole
    {
        /// <summary>
        /// Every new role starts with an empty collection rather than null.
        /// </summary>
        Pelnemex.Interfaces.ILanguageTextCollection textList = new LanguageTextCollection();
        /// <summary>
        /// Gets the list of text in various languages describing the element.
        /// </summary>
        public Pelnemex.Interfaces.ILanguageTextCollection TextList
        {
            get { return textList; }
            // The setter replaces the collection instance; code holding the old one keeps the old
            // texts.
            set { textList = value; }
        }

        /// <summary>
        /// Gets or sets the id for this element.
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    /// Summary description for UserRoleList.
    /// </summary>
    [CollectionDataContract]
    [KnownType(typeof(UserRole))]
    public class UserRoleList : System.Collections.Generic.List<IUserRole>
    { }
}
