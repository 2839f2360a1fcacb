/*
 * Tests how EditorScreen lays out occurrences of a field and how Editor.Leave checks a record.
 * NewScreen saves a screen with four objects on rows 2 to 5 and reads it back from its file. The
 * first test adds and deletes occurrences of au and checks where the inputs below it end up. The
 * second loads a record into an Editor in edit mode and calls Leave. Leave must cancel while ti is
 * empty and report it through ValidationError. Once ti is filled, Leave passes and the general
 * date keeps its value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Pelnemex.Constants;
using Pelnemex.Database.IO;
using Pelnemex.Dialog.RecordEditor;
using Pelnemex.Dialog.RecordEditor.Controls;
using Pelnemex.Record;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Screen;
using Xunit;

namespace Pelnemex.Tests
{
    /// <summary>
    /// The record editor without an HTML engine (Mono's WebBrowser has none): the screen's layout of
    /// occurrences, and the field checks and date transform of Editor.Leave.
    /// </summary>
    public class EditorTests
    {
        /// <summary>
        /// A screen of data fields (au, a label, ti, and the general date dg), written and read back as the product does.
        /// </summary>
        static ScreenInfo NewScreen(out DatabaseInfo databaseInfo)
        {
            string folder = DatabaseInfoTests.NewFolder();
            databaseInfo = DatabaseInfoTests.NewDatabase(folder, "books");
            // dg is added to the definition so the screen's date field has a general date field
            // behind it.
            databaseInfo.AddField(FieldTypeEnum.DateGeneral, "dg", "acquired", 10);
            // The screen file is saved in the same folder as the database definition.
            var written = new ScreenInfo(new Storage()) { PhysicalPath = Path.Combine(folder, "books.fmt") };
            AddField(written, "au", 2, ScreenValidationType.Adapl);
            // The label has no tag. Its row 3 lies between au and ti, so it has to move with them.
            AddField(written, null, 3, ScreenValidationType.Adapl).Type = ScreenObjectType.Label;
            AddField(written, "ti", 4, ScreenValidationType.NotEmpty);
            AddField(written, "dg", 5, ScreenValidationType.Adapl);
            written.Save();
            // The screen is read back from the saved file, so the tests work on what was written.
            return new ScreenInfo(written.PhysicalPath, new Storage());
        }

        static ScreenFieldInfo AddField(ScreenInfo screenInfo, string tag, int row, ScreenValidationType validation)
        {
            var field = screenInfo.CreateField();
            field.Tag = tag;
            // Text and data share a row, so an input's top row equals the row given here.
            field.TextRow = field.DataRow = row;
            field.TextColumn = field.DataColumn = 10;
            field.Columns = 20;
            field.Validation = validation;
            return field;
        }

        static int Row(EditorScreen screen, string tag, int occ)
        {
            // Finds the editable field for the tag and occurrence and returns the row of its top
            // as an Input.
            return ((Input)screen.FindEditableField(tag, occ)).Top.Row;
        }

        [Fact]
        public void OccurrencesOfARepeatedFieldMoveTheObjectsBelowAndAreRenumberedWhenOneIsDeleted()
        {
            DatabaseInfo databaseInfo;
            var screen = new EditorScreen(NewScreen(out databaseInfo), databaseInfo, null);
            screen.RenderData("au", 1, "Smith", null);
            screen.RenderData("au", 2, "Jones", null);
            // The second occurrence of au takes row 3, just below the first on row 2. This pushes
            // the label and ti down by one, so ti moves from row 4 to row 5.
            Assert.Equal(3, Row(screen, "au", 2));
            Assert.Equal(5, Row(screen, "ti", 1));
            Assert.Equal("Jones", ((Input)screen.FindEditableField("au", 2)).Data);

            // Deleting occurrence 1 renumbers Jones to occurrence 1 on row 2, leaves no occurrence
            // 2, and moves ti back to row 4.
            screen.DeleteData("au", 1);
            Assert.Null(screen.FindEditableField("au", 2));
            Assert.Equal("Jones", ((Input)screen.FindEditableField("au", 1)).Data);
            Assert.Equal(2, Row(screen, "au", 1));
            Assert.Equal(4, Row(screen, "ti", 1));

            // an image moved along keeps its height
            var imageField = new ScreenFieldInfo { Type = ScreenObjectType.Image, TextRow = 6, DataRow = 7 };
            var image = new ImageControl(null, imageField, null, 1);
            image.Move(1);
            Assert.Equal(new[] { 7, 8 }, new[] { image.Top.Row, image.BottomRow });
        }

        [Fact]
        public void LeavingTheEditorChecksTheScreensFieldsAndTakesAGeneralDate()
        {
            DatabaseInfo databaseInfo;
            var screenInfo = NewScreen(out databaseInfo);
            var record = new PelnemexRecord(databaseInfo) { Priref = 1 };
            record["dg", 1] = "1965-08-01";
            var errors = new List<string>();
            var editor = new Editor(new WebBrowser());
            editor.ValidationError += (sender, e) => errors.Add(e.Field + " " + e.ErrorType);
            editor.LoadScreen(screenInfo, databaseInfo, "books", record);
            // Edit mode is set before DisplayRecord, so the fields are shown for editing.
            editor.EditMode = EditorMode.Edit;
            editor.DisplayRecord();
            var leave = new CancelEventArgs();
            // ti is empty under a NotEmpty check, so Leave cancels with exactly one error. The
            // empty au, which has an Adapl check, raises none.
            editor.Leave(leave);
            Assert.True(leave.Cancel);
            Assert.Equal("ti NotEmpty", Assert.Single(errors));

            // The record is shown again after ti is set, so the editor holds the new value when
            // Leave checks it.
            record["ti", 1] = "Dune";
            editor.DisplayRecord();
            leave = new CancelEventArgs();
            editor.Leave(leave);
            Assert.False(leave.Cancel);
            // The general date set in ISO form is the same after Leave's date transform.
            Assert.Equal("1965-08-01", record["dg", 1]);
        }
    }
}
