namespace Pelnemex.Dialog.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The dialogs' resources: the strings of Resources.resx and the menu images, which are drawn here.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Created on first use by the ResourceManager property.
        /// </summary>
        private static ResourceManager resourceManager;

        /// <summary>
        /// The ResourceManager of Resources.resx.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    // The base name must be the embedded resource's full name, namespace plus file
                    // name. Otherwise every lookup throws MissingManifestResourceException.
                    resourceManager = new ResourceManager("Pelnemex.Dialog.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceManager;
            }
        }

        /// <summary>
        /// Image key of a checked menu item.
        /// </summary>
        internal static string CheckItem
        {
            // The lookup uses the current UI culture and falls back to the neutral resources. A
            // name that is missing from all of them gives null.
            get { return ResourceManager.GetString("CheckItem", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Image key of an unchecked menu item.
        /// </summary>
        internal static string UncheckedItem
        {
            get { return ResourceManager.GetString("UncheckedItem", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Text of the menu item that opens the field list.
        /// </summary>
        internal static string FieldsString
        {
            get { return ResourceManager.GetString("FieldsString", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Format of a recently used field's menu item: {0} its number, {1} its name.
        /// </summary>
        internal static string FieldListFormatString
        {
            get { return ResourceManager.GetString("FieldListFormatString", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// A 16x16 check mark.
        /// </summary>
        internal static Bitmap check2
        {
            get
            {
                // Every get draws a new bitmap. The caller owns it and must dispose it.
                Bitmap bitmap = new Bitmap(16, 16);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (Pen pen = new Pen(Color.Black, 2))
                {
                    // One polyline, 2 pixels wide: down from (3,8) to (6,11), then up to (12,4).
                    graphics.DrawLines(pen, new[] { new Point(3, 8), new Point(6, 11), new Point(12, 4) });
                }
                return bitmap;
            }
        }

        /// <summary>
        /// An empty (transparent) 16x16 image.
        /// </summary>
        internal static Bitmap empty
        {
            // A new Bitmap is 32-bit ARGB with all pixels zero, so it is fully transparent.
            get { return new Bitmap(16, 16); }
        }
    }
}
