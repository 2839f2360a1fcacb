using System;
using System.IO;
using System.Windows.Forms;
using Pelnemex.Constants;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Screen;

namespace Pelnemex.Dialog.RecordEditor.Controls
{
    /// <summary>
    /// An image shown for one occurrence of a field that holds an image file name,
    /// in the rectangle from the screen field's text position to its data position.
    /// </summary>
    internal class ImageControl : EditorObject
    {
        #region Fields

        private string fileName = string.Empty;
        #endregion

        internal ImageControl(ScreenInfo screenInfo, ScreenFieldInfo screenFieldInfo, FieldInfo fieldInfo, int occ)
            : base(screenInfo, screenFieldInfo, screenFieldInfo.TextRow, screenFieldInfo.TextColumn)
        {
            Bottom = new EditorPoint(screenFieldInfo.DataRow, screenFieldInfo.DataColumn);
            Bottom.PointChanged += Point_Changed;
            FieldInfo = fieldInfo;
            Occ = occ;
        }

        #region Properties

        /// <summary>
        /// The folder the image files are found in.
        /// </summary>
        internal string ImageFolder { get; set; }

        internal FieldInfo FieldInfo { get; private set; }

        internal int Occ { get; private set; }

        internal EditorPoint Bottom { get; private set; }

        internal override int BottomRow
        {
            get { return Bottom.Row; }
        }

        internal bool Repeatable
        {
            get { return FieldInfo != null && FieldInfo.Repeated; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Moves the image, its top and its bottom, down (or, negative, up) by a number of rows.
        /// </summary>
        internal override void Move(int rows)
        {
            base.Move(rows);
            Bottom.Row += rows;
        }

        internal bool Match(string tag, int occ)
        {
            return string.Equals(ScreenFieldInfo.Tag, tag, StringComparison.OrdinalIgnoreCase) && Occ == occ;
        }

        /// <summary>
        /// An image for the next occurrence, yOffset rows below the given one.
        /// </summary>
        internal ImageControl CreateRepeat(ImageControl image, int yOffset)
        {
            ImageControl repeat = new ImageControl(image.ScreenInfo, image.ScreenFieldInfo, image.FieldInfo, image.Occ + 1) { ImageFolder = image.ImageFolder, Parent = image.Parent };
            repeat.Top.Row = image.Top.Row + yOffset;
            repeat.Bottom.Row = image.Bottom.Row + yOffset;
            return repeat;
        }

        internal override void RenderData(string data, string language)
        {
            fileName = data ?? string.Empty;
            if (Element != null)
            {
                Element.SetAttribute("src", Source());
            }
        }

        internal override void RenderHtml(HtmlDocument document, int language, string role, EditorMode mode)
        {
            if (document == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(role) && ScreenFieldInfo.GetAccessRights(role) == AccessType.None)
            {
                return;
            }
            CreateElement(document, "img").SetAttribute("src", Source());
        }

        protected override string Style()
        {
            return Css.PositionAbsolute +
                   Css.Left(Top.Col * PixelsPerColumn) +
                   Css.Top((Top.Row - 1) * PixelsPerRow) +
                   Css.Width((Bottom.Col - Top.Col) * PixelsPerColumn) +
                   Css.Height((Bottom.Row - Top.Row + 1) * PixelsPerRow);
        }

        string Source()
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }
            string path = string.IsNullOrEmpty(ImageFolder) ? fileName : Path.Combine(ImageFolder, fileName);
            return Path.IsPathRooted(path) ? new Uri(path).AbsoluteUri : path;
        }

        #endregion
    }
}
