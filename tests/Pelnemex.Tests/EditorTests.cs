using Pelnemex.Database.IO;
using Pelnemex.Dialog.RecordEditor;
using Pelnemex.Dialog.RecordEditor.Controls;
using Pelnemex.Dialog.RecordEditor.Exceptions;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Screen;
using Xunit;

namespace Pelnemex.Tests
{
    /// <summary>
    /// The record editor's screen layout without an HTML engine (Mono's WebBrowser has none, and
    /// WinForms controls need an X display): occurrences and the field checks behind Editor.Leave.
    /// </summary>
    public class EditorTests
    {
        static EditorScreen NewScreen()
        {
            var screenInfo = new ScreenInfo(new Storage());
            AddField(screenInfo, ScreenObjectType.Input, "au", 2, ScreenValidationType.Adapl);
            AddField(screenInfo, ScreenObjectType.Label, null, 3, ScreenValidationType.Adapl);
            AddField(screenInfo, ScreenObjectType.Input, "ti", 4, ScreenValidationType.NotEmpty);
            return new EditorScreen(screenInfo, DatabaseInfoTests.NewDatabase(DatabaseInfoTests.NewFolder(), "books"), null);
        }

        static void AddField(ScreenInfo screenInfo, ScreenObjectType type, string tag, int row, ScreenValidationType validation)
        {
            var field = screenInfo.CreateField();
            field.Type = type;
            field.Tag = tag;
            field.TextRow = field.DataRow = row;
            field.TextColumn = field.DataColumn = 10;
            field.Columns = 20;
            field.Validation = validation;
        }

        static int Row(EditorScreen screen, string tag, int occ)
        {
            return ((Input)screen.FindEditableField(tag, occ)).Top.Row;
        }

        [Fact]
        public void OccurrencesOfARepeatedFieldMoveTheObjectsBelowAndAreRenumberedWhenOneIsDeleted()
        {
            var screen = NewScreen();
            screen.RenderData("au", 1, "Smith", null);
            screen.RenderData("au", 2, "Jones", null);
            Assert.Equal(3, Row(screen, "au", 2));
            Assert.Equal(5, Row(screen, "ti", 1));
            Assert.Equal("Jones", ((Input)screen.FindEditableField("au", 2)).Data);

            screen.DeleteData("au", 1);
            Assert.Null(screen.FindEditableField("au", 2));
            Assert.Equal("Jones", ((Input)screen.FindEditableField("au", 1)).Data);
            Assert.Equal(2, Row(screen, "au", 1));
            Assert.Equal(4, Row(screen, "ti", 1));
        }

        [Fact]
        public void AFieldTheScreenWantsFilledStopsLeavingWhileEmpty()
        {
            var screen = NewScreen();
            var ex = Assert.Throws<ValidationException>(() => screen.ValidateFields());
            Assert.Equal(ScreenValidationType.NotEmpty, ex.ErrorType);
            Assert.Equal("ti", ex.Field);

            screen.RenderData("ti", 1, "Dune", null);
            screen.ValidateFields();
        }
    }
}
