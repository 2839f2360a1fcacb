using System;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.AdCirc
{
	/// <summary>
	/// Summary description for AdCircFileInfo.
	/// </summary>
	public class AdCircFileInfo
	{
		#region Attributes
        /// <summary>
        /// Caption is fixed at construction and never raises ObjectChanged.
        /// </summary>
        private readonly string caption = string.Empty;
        private string path = string.Empty;
        private string adapl = string.Empty;
		#endregion
		#region Associations
        private readonly TagList tagList = new TagList();
		#endregion
		#region Events
		/// <summary>
		/// Occurs when the AdCircFileInfo changed.
		/// </summary>
        public event EventHandler ObjectChanged;
		#endregion
        #region Constructors
        /// <summary>
		/// Initializes a new instance of AdCircFileInfo using the specified parameters.
		/// </summary>
		/// <param name="caption">The caption.</param>
		public AdCircFileInfo(string caption)
		{
			this.caption = caption;
            // Forwarding tag list changes makes edits to the tags raise ObjectChanged on this
            // object, so subscribers need not watch the list.
            tagList.ListChanged += TagListListChanged;
		}
		#endregion
		#region Methods
		private void TagListListChanged(object sender, EventArgs e)
		{
			// The sender passed on is the tag list, not this instance, unlike Path and Adapl
			// changes.
			OnObjectChanged(sender);
		}
		private void OnObjectChanged(object sender)
		{
			ObjectChanged?.Invoke(sender, EventArgs.Empty);
		}
        #endregion
        #region Parameters
        /// <summary>
        /// Gets the caption.
        /// </summary>
        /// <value>The caption.</value>
        public string Caption
        {
            get { return caption; }
        }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get { return path; }
            set 
            { 
                // The event fires only on a real change; assigning the same string raises nothing.
                if (path != value)
                {
                    path = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the adapl.
        /// </summary>
        /// <value>The adapl.</value>
        public string Adapl
        {
            get { return adapl; }
            set 
            { 
                if (value != adapl)
                {
                    adapl = value;
                    OnObjectChanged(this);
                }
            }
        }


        /// <summary>
        /// Gets the tags.
        /// </summary>
        /// <value>The tags.</value>
        public TagList TagList
        {
            get { return tagList; }
        }
        #endregion
	}
}
