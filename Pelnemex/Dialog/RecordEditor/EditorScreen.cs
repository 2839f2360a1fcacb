/*
 * Builds a record-editing screen from ScreenInfo, renders its objects into an HtmlDocument and
 * re-raises their events as the screen's own. Boxes are created first, then images, inputs, labels
 * and buttons, and each input's events are wired to forwarding handlers. RenderHtml stores the
 * document, language, role and mode that later repeated occurrences render with, so it has to run
 * before RenderData can add occurrences. RenderData and DeleteData grow and shrink repeatable
 * fields, shifting the object below or resizing the enclosing box by the rows one occurrence
 * takes. CurrentInput tracks focus and raises FieldExit and FieldEnter around each change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Pelnemex.Dialog;
using Pelnemex.Interfaces;
using Pelnemex.Setup;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Screen;
using Pelnemex.Dialog.RecordEditor.Controls;
using Pelnemex.Dialog.RecordEditor.Events;
using Pelnemex.Setup.Database;

namespace Pelnemex.Dialog.RecordEditor
{
    class EditorScreen
    {
        PelnemexColor background;
        readonly IPelnemexDatabaseInfo databaseInfo;
        readonly ScreenInfo screenInfo;
        EditorObjectList objectList;

        /// <summary>
        /// These are saved by RenderHtml so that both Repeat overloads and RepeatGroupMembers can
        /// render new occurrences later with the same document, language, role and mode.
        /// </summary>
        HtmlDocument document;
        int languageNo;
        string role;
        EditorMode editMode;

        /// <summary>
        /// Holds the input that last took focus. It changes through the CurrentInput setter, except
        /// in Focus, which assigns the field directly.
        /// </summary>
        Input currentInput;

        /// <param name="screenInfo">The screen information.</param>
        /// <param name="databaseInfo">The database information.</param>
        /// <param name="imageFolder">The folder where the image data can be found..</param>
        internal EditorScreen(ScreenInfo screenInfo, IPelnemexDatabaseInfo databaseInfo, string imageFolder)
        {
            // Set before BuildScreen, because each ImageControl receives ImageFolder when it is
            // constructed; changing the property afterwards does not reach images already built.
            ImageFolder = imageFolder;
            this.screenInfo = screenInfo;
            this.databaseInfo = databaseInfo;
            BuildScreen();
            // The mode stays ReadOnly until RenderHtml supplies the one to use.
            editMode = EditorMode.ReadOnly;
        }

        internal event EventHandler<ScreenButtonClickEventArgs> ButtonClick;

        internal event EventHandler<TextChangedEventArgs> TextChanged;

        internal event EventHandler<EventArgs> ScreenLoaded;

        internal event EventHandler<EditorFunctionEventArgs> FunctionRequest;

        internal event EventHandler<FieldExitEventArgs> FieldExit;

        internal event EventHandler<FieldEnterEventArgs> FieldEnter;

        internal event EventHandler<TransformFieldEventArgs> TransformField;

        /// <summary>
        /// Gets or sets the folder where the image data can be found.
        /// </summary>
        public string ImageFolder { get; set; }

        void BuildScreen()
        {
            background = screenInfo.ScreenBackground;
            // Every object built in the two passes is added to this list. Field types that are not
            // handled in the switches are skipped.
            objectList = new EditorObjectList(null);

            // Create Box objects first, so boxed input objects find their parent...
            foreach (ScreenFieldInfo screenField in screenInfo.FieldList)
            {
                EditorObject newObject = null;
                switch (screenField.Type)
                {
                    case ScreenObjectType.Box:
                        newObject = new Box(screenInfo, screenField, Box_Expanding);
                        break;
                }
                if (newObject != null)
                {
                    newObject.Error += EditorObject_Error;
                    objectList.Add(newObject);
                }
            }
            // ...then all other objects!
            foreach (ScreenFieldInfo screenField in screenInfo.FieldList)
            {
                EditorObject newObject = null;
                switch (screenField.Type)
                {
                    case ScreenObjectType.Image:
                        // The result of FindFieldInfo is cast with as, so fieldInfo is null when
                        // no FieldInfo comes back; CurrentInput then treats the field as not
                        // allowing link forcing.
                        var fieldInfo = databaseInfo.FindFieldInfo(screenField.Tag) as FieldInfo;
                        newObject = new ImageControl(screenInfo, screenField, fieldInfo, 1) { ImageFolder = ImageFolder };
                        break;
                    case ScreenObjectType.Data:
                        fieldInfo = databaseInfo.FindFieldInfo(screenField.Tag) as FieldInfo;
                        // Each data input gets four events wired here. RepeatedInput and
                        // RepeatGroupMembers wire the same four, so repeated occurrences report in
                        // the same way as originals.
                        newObject = new Input(screenInfo, screenField, fieldInfo, 1);
                        (newObject as Input).TextChanged += Text_Changed;
                        (newObject as Input).FunctionRequest += Function_Request;
                        (newObject as Input).GotFocus += Input_GotFocus;
                        (newObject as Input).ZoomRecord += Input_ZoomRecord;
                        break;
                    case ScreenObjectType.Label:
                        newObject = new LabelControl(screenInfo, screenField);
                        break;
					case ScreenObjectType.Button:
                        newObject = new ButtonControl(screenInfo, screenField, Button_Click);
                        break;
                }
                if (newObject != null)
                {
                    newObject.Error += EditorObject_Error;
                    objectList.Add(newObject);
                }
            }
        }

        /// <summary>
        /// Occurs when [zoom record].
        /// </summary>
        public event EventHandler ZoomRecord;

        /// <summary>
        /// The original sender is passed on, so subscribers see the Input that asked to zoom rather
        /// than the screen.
        /// </summary>
        void Input_ZoomRecord(object sender, EventArgs e)
        {
            if (ZoomRecord != null)
                ZoomRecord(sender, e);
        }

        internal Input CurrentInput
        {
            get
            {
                return currentInput;
            }
            set
            {
                // Switching to a different input first raises FieldExit for the old one. A handler
                // that sets Cancel keeps the old input current and also suppresses FieldEnter.
                if (value != currentInput)
                {
                    if (currentInput != null && FieldExit != null)
                    {
                        // InputPossible is passed as false on exit whatever the field's read-only
                        // state.
                        var args = new FieldExitEventArgs(currentInput.Tag, currentInput.Occ, currentInput.Data, false, currentInput.Repeatable);
                        FieldExit(currentInput, args);
                        if (args.Cancel)
                        {
                            return;
                        }
                    }
                    currentInput = value;
                }
                // This is also reached when value equals the current input, so refocusing the same
                // field raises FieldEnter again without any FieldExit.
                if (currentInput != null && FieldEnter != null)
                {
                    bool canZoom = currentInput.Zoomable;
                    // An empty field offers zoom only when its FieldInfo allows link forcing. For
                    // example, Zoomable true with empty Data and a null FieldInfo gives canZoom
                    // false, while non-empty Data keeps the Zoomable value.
                    if (string.IsNullOrEmpty(currentInput.Data))
                    {
                        if (currentInput.FieldInfo == null || !currentInput.FieldInfo.LinkForcingAllowed)
                        {
                            canZoom = false;
                        }
                    }
                    FieldEnter(currentInput, new FieldEnterEventArgs(currentInput.Tag, currentInput.Occ, !currentInput.ReadOnly, currentInput.Repeatable, canZoom,currentInput.FieldInfo));
                }
            }
        }


        void Input_GotFocus(object sender, FieldEnterEventArgs e)
        {
            // Focus changes from every input, original or repeated, go through the CurrentInput
            // setter so that exit and enter events fire.
            CurrentInput = sender as Input;
        }

        internal event EventHandler<ExceptionEventArgs> Error;
        void EditorObject_Error(object sender, ExceptionEventArgs e)
        {
            // With no Error subscriber, the exception is thrown from here, on the call path of
            // whichever object raised it.
            if (Error != null)
            {
                Error(sender, e);
            }
            else
            {
                throw e.Exception;
            }
        }

        void Function_Request(object sender, EditorFunctionEventArgs e)
        {
            if (FunctionRequest != null)
            {
                FunctionRequest(sender, e);
            }
        }

        /// <summary>
        /// Inserts the next occurrence of a repeatable input below the given one. The object on the
        /// first row below is pushed down if it shares the input's parent; otherwise the parent box
        /// grows. A top-level input with nothing below it shifts nothing.
        /// </summary>
        Input Repeat(Input input)
        {
            int yOffset = 1;
            var groupMembers = objectList.GetGroupMembers(input);
            bool onSameRow = objectList.GroupOnSameRow(input);
            // When the group shares one row, yOffset is 1; otherwise it is the group's row span
            // plus one. Example: an input on DataRow 4 with members on rows 5 and 6 gives a span
            // of 2 and a yOffset of 3.
            yOffset = onSameRow ? 1 : CalculateOffset(input, groupMembers) + 1;
            // When the group is not on one row, the search starts below the first group member
            // instead of the input.
            EditorObject editorObject = FindFirstEditorObject(onSameRow ? input.BottomRow + yOffset : groupMembers[0].BottomRow + yOffset);
            bool onSameLevel = (editorObject != null && editorObject.Parent == input.Parent);
            if (onSameLevel)
            {
                editorObject.Move(yOffset);
            }
            else if (input.Parent != null)
            {
                input.Parent.Expand(yOffset);
            }
            Input repeatedInput = RepeatedInput(input, yOffset);
            // The new occurrence goes into its parent box's list, or the top-level list, before it
            // is rendered into the stored document.
            AddToList(repeatedInput);
            repeatedInput.RenderHtml(document, languageNo, role, editMode);
            // Group members are repeated after the input, each through CreateRepeat, with the
            // offset recomputed the same way.
            RepeatGroupMembers(input);
            return repeatedInput;
        }

        ImageControl Repeat(ImageControl image)
        {
            // Images always repeat with an offset of one row. Unlike inputs, they shift no other
            // objects and have no group members.
            int yOffset = 1;
            yOffset = 1;
            ImageControl repeatedImage = RepeatedImage(image, yOffset);
            AddToList(repeatedImage);
            repeatedImage.RenderHtml(document, languageNo, role, editMode);
            return repeatedImage;
        }

        Input RepeatedInput(Input input, int yOffset)
        {
            Input repeatedInput = input.CreateRepeat(input, yOffset);
            repeatedInput.TextChanged += Text_Changed;
            repeatedInput.GotFocus += Input_GotFocus;
            repeatedInput.FunctionRequest += Function_Request;
            repeatedInput.ZoomRecord += Input_ZoomRecord;
            return repeatedInput;
        }

        static ImageControl RepeatedImage(ImageControl image, int yOffset)
        {
            ImageControl repeatedImage = image.CreateRepeat(image, yOffset);
            return repeatedImage;
        }

        void AddToList(EditorObject editorObject)
        {
            var box = editorObject.Parent;
            if (box == null)
            {
                objectList.Add(editorObject);
            }
            else
            {
                box.ObjectList.Add(editorObject);
            }
        }

        void RemoveFromList(Input input)
        {
            var box = input.Parent;
            if (box == null)
            {
                objectList.Remove(input);
            }
            else
            {
                box.ObjectList.Remove(input);
            }
        }

        void RepeatGroupMembers(Input input)
        {
            if (!string.IsNullOrEmpty(input.Group))
            {
                var groupMembers = objectList.GetGroupMembers(input);
                int yOffset = objectList.GroupOnSameRow(input) ? 1 : CalculateOffset(input, groupMembers) + 1;
                foreach (var member in groupMembers)
                {
                    var repeatedGroupMember = member.CreateRepeat(member, yOffset);
                    repeatedGroupMember.TextChanged += Text_Changed;
                    repeatedGroupMember.FunctionRequest += Function_Request;
                    repeatedGroupMember.GotFocus += Input_GotFocus;
                    repeatedGroupMember.ZoomRecord += Input_ZoomRecord;
                    AddToList(repeatedGroupMember);
                    repeatedGroupMember.RenderHtml(document, languageNo, role, editMode);
                }
            }
        }

        /// <summary>
        /// Returns the distance between the highest and lowest rows used by the input's DataRow and
        /// the members' DataRow and TextRow. A minRow of zero counts as unset and takes the next
        /// member's DataRow. Example: input DataRow 4 with members at rows 5 and 6 gives 6 - 4 = 2.
        /// </summary>
        static int CalculateOffset(Input input, List<Input> groupMembers)
        {
            int minRow = input.ScreenFieldInfo.DataRow;
            int maxRow = input.ScreenFieldInfo.DataRow;
            foreach (var groupMember in groupMembers)
            {
                if (minRow == 0)
                {
                    minRow = groupMember.ScreenFieldInfo.DataRow;
                }
                if (groupMember.ScreenFieldInfo.DataRow < minRow)
                {
                    minRow = groupMember.ScreenFieldInfo.DataRow;
                }
                if (groupMember.ScreenFieldInfo.TextRow < minRow)
                {
                    minRow = groupMember.ScreenFieldInfo.TextRow;
                }
                if (groupMember.ScreenFieldInfo.DataRow > maxRow)
                {
                    maxRow = groupMember.ScreenFieldInfo.DataRow;
                }
                if (groupMember.ScreenFieldInfo.TextRow > maxRow)
                {
                    maxRow = groupMember.ScreenFieldInfo.TextRow;
                }
            }
            return maxRow - minRow;
        }

        /// <summary>
        /// Mirrors Repeat with the same offset: it pulls the next same-level object up or shrinks
        /// the parent box, then removes the group members before the input itself.
        /// </summary>
        void Remove(Input input)
        {
            int yOffset = 1;
            var groupMembers = objectList.GetGroupMembers(input);
            bool onSameRow = objectList.GroupOnSameRow(input);
            yOffset = onSameRow ? 1 : CalculateOffset(input, groupMembers) + 1;
            EditorObject nextEditorObject = FindFirstEditorObject(onSameRow ? input.BottomRow + yOffset : groupMembers[0].BottomRow + yOffset);
            if (nextEditorObject != null && nextEditorObject.Parent == input.Parent)
            {
                nextEditorObject.Move(-yOffset);
            }
            else if (input.Parent != null)
            {
                input.Parent.Expand(-yOffset);
            }
            RemoveGroupMembers(input);
            RemoveFromList(input);
        }

        void RemoveGroupMembers(Input input)
        {
            if (!string.IsNullOrEmpty(input.Group))
            {
                foreach (var member in objectList.GetGroupMembers(input))
                {
                    RemoveFromList(member);
                }
            }
        }

        /// <summary>
        /// Clearing keeps the occurrence on screen and only empties the input and each of its group
        /// members.
        /// </summary>
        void Clear(Input input)
        {
            input.Clear();
            foreach (var member in objectList.GetGroupMembers(input))
            {
                member.Clear();
            }
        }

        /// <summary>
        /// Depth-first search: a top-level object on the row wins before a box's children are
        /// searched. Null means nothing sits on that row.
        /// </summary>
        EditorObject FindFirstEditorObject(int row)
        {
            foreach (var editorObject in objectList)
            {
                if (editorObject.OnSameRow(row))
                {
                    return editorObject;
                }
                var box = editorObject as Box;
                if (box != null)
                {
                    var found = box.FindFirstEditorObject(row);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        internal EditorObject FindFirstEditableField()
        {
            return objectList.FindFirstEditableObject();
        }

        internal EditorObject FindEditableField(string tag, int occ)
        {
            return objectList.FindEditableObject(tag, occ);
        }

        void Button_Click(object sender, EventArgs e)
        {
            // Re-raised with the screen as sender; only the button Id travels in the arguments.
            var button = sender as ButtonControl;
            if (ButtonClick != null)
            {
                ButtonClick(this, new ScreenButtonClickEventArgs(button.Id));
            }
        }

        void Text_Changed(object sender, TextChangedEventArgs e)
        {
            if (TextChanged != null)
            {
                // The same args object is passed on, so a Cancel set by a subscriber can be read
                // back by the input that raised it.
                TextChanged(this, e);
            }
        }

        void Box_Expanding(object sender, Dialog.Events.RowEventArgs e)
        {
            var senderBox = sender as Box;
            // Only top-level objects are checked. Each one other than the expanding box that the
            // >= operator places at or after it moves by e.Rows.
            foreach (var editorObject in objectList)
            {
                if (!ReferenceEquals(editorObject, senderBox) && editorObject >= senderBox)
                {
                    editorObject.Move(e.Rows);
                }
            }
        }


        internal void RenderData(string tag, int occ, string data, string language)
        {
            // An existing occurrence is filled directly, and an image bound to the same tag and
            // occurrence gets the same data.
            EditorObject editorObject = objectList.FindElement(tag, occ);
            if (editorObject != null)
            {
                editorObject.RenderData(data, language);

                editorObject = objectList.FindImageElement(tag, occ);
                if (editorObject != null)
                {
                    editorObject.RenderData(data, language);
                }
            }
            else
            {
                // A missing occurrence is only created from the one just before it, so occurrences
                // must arrive in order. With occ 1 on screen, occ 2 repeats it, but occ 4 arriving
                // before occ 3 is not rendered.
                if (occ > 1)
                {
                    EditorObject previousEditorObject = objectList.FindElement(tag, occ - 1);
                    if (previousEditorObject != null)
                    {
                        EditorObject nextEditorObject = null;
                        var input = previousEditorObject as Input;
                        // If the previous element is neither a repeatable input nor a repeatable
                        // image, the data is not rendered.
                        if (input != null && input.Repeatable)
                        {
                            nextEditorObject = Repeat(input);
                        }
                        else
                        {
                            var image = previousEditorObject as ImageControl;
                            if (image != null && image.Repeatable)
                            {
                                nextEditorObject = Repeat(image);
                            }
                        }

                        if (nextEditorObject != null)
                        {
                            nextEditorObject.RenderData(data, language);
                        }
                    }
                }
            }
        }

        internal void DeleteData(string tag, int occ)
        {
            EditorObject editorObject = objectList.FindElement(tag, occ);
            if (editorObject != null)
            {
                Remove(editorObject as Input);
                // After removal, focus goes to whatever now answers to the same occurrence,
                // falling back to occ - 1 when nothing does.
                editorObject = objectList.FindElement(tag, occ);
                if (editorObject == null)
                {
                    editorObject = objectList.FindElement(tag, occ - 1);
                }
                var input = editorObject as Input;
                if (input != null)
                {
                    input.Focus();
                }
            }
        }

        internal void ClearData(string tag, int occ)
        {
            var editorObject = objectList.FindElement(tag, occ);
            if (editorObject != null)
            {
                Clear(editorObject as Input);
                var input = editorObject as Input;
                if (input != null)
                {
                    input.Focus();
                }
            }
        }

        internal void RenderHtml(HtmlDocument htmlDocument, int language, string userRole, EditorMode mode)
        {
            // These four values are kept for later repeats, so RenderHtml must run before
            // RenderData can add occurrences.
            document = htmlDocument;
            languageNo = language;
            role = userRole;
            editMode = mode;
            htmlDocument.Body.Style = Css.Background(background);
            foreach (EditorObject editorObject in objectList)
            {
                editorObject.RenderHtml(htmlDocument, language, userRole, mode);
            }
            // ScreenLoaded fires only after every top-level object has rendered.
            if (ScreenLoaded != null)
            {
                ScreenLoaded(this, EventArgs.Empty);
            }
        }

        internal void Focus(string tag, int occ)
        {
            var input = objectList.FindElement(tag, occ) as Input;
            if (input != null)
            {
                // Sets the field directly, which skips FieldExit for the previous input. If
                // input.Focus then raises GotFocus, the setter sees the same input and raises only
                // FieldEnter.
                currentInput = input;
                input.Focus();
            }
        }

        internal void ValidateFields()
        {
            ValidateFields(objectList);
        }

        void ValidateFields(EditorObjectList editorObjectList)
        {
            // Recurses into every object's ObjectList, so inputs nested in boxes are validated
            // too.
            foreach (EditorObject editorObject in editorObjectList)
            {
                var fld = editorObject as Input;
                if (fld != null)
                {
                    fld.Validate();
                }
                ValidateFields(editorObject.ObjectList);
            }
        }

        /// <summary>
        /// Transforms all input fields on the screen using the fieldtransformer.
        /// </summary>
        internal void TransformFields()
        {
            TransformFields(objectList);
        }

        internal void TransformCurrentField()
        {
            // Nothing is raised until an input has taken focus.
            if (currentInput != null)
            {
                if (TransformField != null)
                {
                    TransformField(this, new TransformFieldEventArgs(currentInput.FieldInfo, currentInput.Occ, currentInput.Data));
                }
            }
        }

        void TransformFields(EditorObjectList editorObjectList)
        {
            // Raises TransformField once for each Input, depth first through nested lists; the
            // subscribed handler does the transforming.
            foreach (EditorObject editorObject in editorObjectList)
            {
                var fld = editorObject as Input;
                if (fld != null)
                {
                    if (TransformField != null)
                    {
                        TransformField(this, new TransformFieldEventArgs(fld.FieldInfo, fld.Occ, fld.Data));
                    }
                }
                TransformFields(editorObject.ObjectList);
            }
        }
    }
}
