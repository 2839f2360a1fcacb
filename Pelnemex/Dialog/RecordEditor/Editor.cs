/*
 * Drives a WinForms WebBrowser as a record-editing surface for one screen and one record.
 * LoadScreen builds an EditorScreen from the screen metadata and wires its events and the before-
 * and after-screen Adapl procedures. It then blanks the browser, so that DocumentCompleted renders
 * the screen HTML into the fresh document. DisplayRecord runs the before-screen procedure, and
 * LoadRecord pushes every stored occurrence into the rendered inputs, while typed text flows back
 * into the record through Screen_TextChanged. Field exit and Leave run a chain of duplicate-key,
 * linked-field, transform and after-screen checks, cancelling and refocusing when one fails. Most
 * outcomes are surfaced as events, and several error paths rethrow when no handler is subscribed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Pelnemex.Constants;
using Pelnemex.Database;
using Pelnemex.Dialog.RecordEditor.Controls;
using Pelnemex.Dialog.RecordEditor.Events;
using Pelnemex.Dialog.RecordEditor.Exceptions;
using Pelnemex.Eval;
using Pelnemex.Interfaces;
using Pelnemex.Record;
using Pelnemex.Setup;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Exceptions;
using Pelnemex.Setup.Screen;
using Pelnemex.AddOn;
using Screen = Pelnemex.Setup.Screen.ScreenInfo;



namespace Pelnemex.Dialog.RecordEditor
{
    /// <summary>
    /// An editor that can render and control an mkb screen in a web browser.
    /// </summary>
    public class Editor
    {
        /// <summary>
        /// The current record
        /// </summary>
        private IPelnemexRecord record;

        /// <summary>
        /// Browser used by the editor to render a screen in html.
        /// </summary>
        private WebBrowser browser;

        /// <summary>
        /// Screen metadata from the last LoadScreen call. Clear sets it to null, and ReloadScreen
        /// does nothing while it is null.
        /// </summary>
        private Screen screenInfo;
        /// <summary>
        /// Dictionary used to resolve screen tags to field definitions when loading, editing and
        /// linking. It is set only by LoadScreen.
        /// </summary>
        private IPelnemexDatabaseInfo databaseInfo;
        /// <summary>
        /// Database name passed on to save, duplicate-check and linked-field validation handlers.
        /// </summary>
        private string databaseName;
        /// <summary>
        /// Rendered screen built by LoadScreen. Almost every editing method dereferences it and its
        /// CurrentInput, so a screen must be loaded before they are called. A LoadScreen call with
        /// a null screen keeps the previous one.
        /// </summary>
        private EditorScreen screen;
        /// <summary>
        /// Numeric form of Language, computed in its setter and passed to RenderHtml. It keeps its
        /// default of 0 until Language is assigned.
        /// </summary>
        private int languageNo;
        /// <summary>
        /// Mode passed to RenderHtml when the document completes. The occurrence operations act
        /// only in Edit, and Leave skips all checks in ReadOnly.
        /// </summary>
        private EditorMode editMode = EditorMode.ReadOnly;
        /// <summary>
        /// Interface language. It is used for rendering field data and for the static
        /// Adapl.Language before each procedure run.
        /// </summary>
        private string language = null;
        /// <summary>
        /// Language used to read and write multilingual fields. When it is null or empty,
        /// multilingual fields are accessed without a language.
        /// </summary>
        private string dataLanguage = null;
        /// <summary>
        /// Backing field for Modified. Writing it directly, rather than through the property,
        /// raises no RecordModifiedChanged event.
        /// </summary>
        private bool modified = false;
        

        /// <summary>
        /// Instatiates the browser using the supplied WebBrowser
        /// </summary>
        /// <param name="browser">The WebBrowser used as the editor canvas</param>
        public Editor(WebBrowser browser)
        {
            // The browser is required because LoadScreen and Clear write its DocumentText.
            if (browser == null)
            {
                throw new ArgumentNullException("WebBrowser");
            }
            this.browser = browser;
            // Rendering is driven by this handler. LoadScreen only sets the document text, and the
            // screen HTML is built once the browser reports the document complete.
            browser.DocumentCompleted += DocumentCompleted;
            // Starts with an empty role, so RenderHtml receives a string rather than null until a
            // role is assigned.
            this.Role = string.Empty;
        }
        public WebBrowser Browser
        {
            get
            {
                return this.browser;                
            }
            set
            {
                // Detaches from the previous browser so that it can no longer trigger rendering
                // into this editor. Without this, a browser assigned twice would render twice.
                if (this.browser != null)
                {
                    this.browser.DocumentCompleted -= DocumentCompleted;
                }
                this.browser = value;
                // Null is accepted here, which is how Clear detaches the browser. LoadScreen needs
                // a browser to be assigned again before it is used.
                if (value != null)
                {
                    this.browser.DocumentCompleted += DocumentCompleted;
                }
            }
        }

        /// <summary>
        /// Relayed from EditorScreen with the editor as sender.
        /// </summary>
        public event EventHandler<System.EventArgs> ScreenLoaded;
        public event EventHandler<SaveRecordEventArgs> SaveRecord;
        public event EventHandler<ScreenButtonClickEventArgs> ScreenButtonClick;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<FieldEnterEventArgs> FieldEnter;
        public event EventHandler<FieldExitEventArgs> FieldExit;
        public event EventHandler<FieldChangeEventArgs> FieldChanged;
        public event EventHandler<ScreenValidationErrorEventArgs> ValidationError;
        public event EventHandler<TransformErrorEventArgs> TransformError;
        public event EventHandler<DuplicateKeyEventArgs> DuplicateKeyError;
      
        
        /// <summary>
        /// Reports exceptions caught while rendering or while writing typed text into the record.
        /// With no subscriber, those exceptions are dropped.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ExceptionDetected;
        public event EventHandler<EditModeChangingEventArgs> EditModeChanging;
        public event EventHandler<EditModeChangedEventArgs> EditModeChanged;
        /// <summary>
        /// The Facs events from Open through Unlock relay the Adapl procedures' own events with the
        /// procedure, not the editor, as sender.
        /// </summary>
        public event EventHandler<FacsOpenEventArgs> Open;
        public event EventHandler<FacsReadEventArgs> Read;
        public event EventHandler<FacsWriteEventArgs> Write;
        public event EventHandler<FacsWriteEventArgs> WriteEmpty;
        public event EventHandler<FacsLockEventArgs> Lock;
        public event EventHandler<FacsLockEventArgs> Unlock;
        /// <summary>
        /// Raised with the editor as sender when a screen procedure raises its Errorm.
        /// </summary>
        public event EventHandler<StringEventArgs> Errorm;

        /// <summary>
        /// Assigning the record here does not redisplay it; DisplayRecord or LoadRecord must run
        /// afterwards.
        /// </summary>
        public IPelnemexRecord Record
        {
            get
            {
                return this.record;
            }
            set
            {
                record = value;
            }
        }
        /// <summary>
        /// Built by LoadScreen from the screen's before-screen procedure info, and run by
        /// DisplayRecord with reason BeforeDisplay. It is null when the screen has none or no
        /// record was supplied.
        /// </summary>
        public Adapl BeforeScreenProcedure
        {
            get;
            set;
        }
        /// <summary>
        /// Built by LoadScreen. It runs at field exit for fields validated by Adapl, and at Leave
        /// with reason BeforeStorage.
        /// </summary>
        public Adapl AfterScreenProcedure
        {
            get;
            set;
        }
        /// <summary>
        /// Passed to EditorScreen when LoadScreen builds it, so it must be set before LoadScreen to
        /// take effect.
        /// </summary>
        public String ImageFolder
        {
            get;
            set;
        }
        public IPelnemexDatabaseInfo DatabaseInfo
        {
            get
            {
                return databaseInfo;                
            }
        }
        public string DatabaseName
        {
            get
            {
                return databaseName;
            }
        }
        /// <summary>
        /// Setting the mode to its current value does nothing. Otherwise EditModeChanging handlers
        /// may veto the change, and EditModeChanged fires only when the new mode was applied. The
        /// mode reaches the HTML only at the next render.
        /// </summary>
        public EditorMode EditMode
        {
            get
            {
                return editMode;
            }
            set
            {
                if (value != editMode)
                {
                    bool cancel = false;
                    if (EditModeChanging != null)
                    {
                        EditModeChangingEventArgs e = new EditModeChangingEventArgs(this.editMode, value);
                        EditModeChanging(this, e);
                        cancel = e.Cancel;
                    }
                    if (!cancel)
                    {
                        this.editMode = value;
                        if (EditModeChanged != null)
                        {
                            EditModeChanged(this, new EditModeChangedEventArgs(this.editMode));
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Rebuilds the screen from the stored screen, database and record. This goes through
        /// LoadScreen, so Modified is reset to false and the browser re-renders. It does nothing
        /// until all three are set.
        /// </summary>
        private void ReloadScreen()
        {
            if (this.screenInfo != null && this.databaseInfo != null && this.Record != null)
            {
                LoadScreen(this.screenInfo, this.databaseInfo, this.databaseName, this.Record);
            }
        }
        /// <summary>
        /// Gets or sets language used in screen (user interface un screen language)
        /// </summary>
        public String Language
        {
            get
            {
                return this.language;
            }
            set
            {
                // Only a real change recomputes languageNo and triggers the full reload; setting
                // the same language again costs nothing.
                if (value != this.language)
                {
                    this.language = value;
                    languageNo = PelnemexObject.LanguageNo(value);
                    ReloadScreen();
                }
            }
        }
        public String DataLanguage
        {
            get
            {
                return dataLanguage;
            }
            set
            {
                // A change of data language reloads the screen so that multilingual fields are
                // shown in the new language.
                if (value != dataLanguage)
                {
                    dataLanguage = value;
                    ReloadScreen();
                }
            }
        }
        /// <summary>
        /// Passed to RenderHtml together with language number and edit mode.
        /// </summary>
        public String Role
        {
            get;
            set;
        }
        public event EventHandler<EventArgs> RecordModifiedChanged;
        /// <summary>
        /// Gets or sets whether the current record was modified by the user.
        /// </summary>
        public bool Modified
        {
            get
            {
                return this.modified;
            }
            set
            {
                if (value != this.modified)
                {
                    this.modified = value;
                    if (this.RecordModifiedChanged != null)
                    {
                        RecordModifiedChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Creates an Adapl procedure for the screen, forwards its error, Facs and lock events
        /// through this editor, and registers the record under the name pelnemex_lite. It returns
        /// null when either the procedure info or the record is missing, so callers test the
        /// procedure properties for null before running them.
        /// </summary>
        private Adapl LoadScreenAdapl(AdaplInfo adaplInfo, IPelnemexRecord record)
        {
            if (adaplInfo == null || record == null)
            {
                return null;
            }
            Adapl adapl = new Adapl(adaplInfo);
            adapl.Errorm += ScreenAdapl_Errorm;
            adapl.Errorf += ScreenAdapl_Errorf;
            adapl.Open += this.ScreenAdapl_Open;
            adapl.Read += this.ScreenAdapl_Read;
            adapl.Write += this.ScreenAdapl_Write;
            adapl.WriteEmpty += this.ScreenAdapl_WriteEmpty;
            adapl.Lock += this.ScreenAdapl_Lock;
            adapl.Unlock += this.ScreenAdapl_Unlock;            
            adapl.AddRecord("pelnemex_lite", record);
            return adapl;
        }

        private void ScreenAdapl_Unlock(object sender, FacsLockEventArgs e)
        {
            if (Unlock != null)
            {
                Unlock(sender, e);
            }
        }
        private void ScreenAdapl_Lock(object sender, FacsLockEventArgs e)
        {
            if (Lock != null)
            {
                Lock(sender, e);
            }
        }

        private void ScreenAdapl_WriteEmpty(object sender, FacsWriteEventArgs e)
        {
            if (WriteEmpty != null)
            {
                WriteEmpty(sender, e);
            }
        }

        private void ScreenAdapl_Write(object sender, FacsWriteEventArgs e)
        {
            if (Write != null)
            {
                Write(sender, e);
            }
        }

        private void ScreenAdapl_Read(object sender, FacsReadEventArgs e)
        {
            if (Read != null)
            {
                Read(sender, e);
            }
        }

        private void ScreenAdapl_Open(object sender, FacsOpenEventArgs e)
        {
            if (Open != null)
            {
                Open(sender, e);
            }
        }

        /// <summary>
        /// Resets Modified, rebuilds the EditorScreen and both procedures, and then blanks the
        /// browser. The blank document raises DocumentCompleted, which renders the new screen. The
        /// record is only stored here; DisplayRecord has to be called to show its data.
        /// </summary>
        public void LoadScreen(Screen newScreen, IPelnemexDatabaseInfo databaseInfo, String databaseName, IPelnemexRecord record)
        {            
            screenInfo = newScreen;
            this.databaseInfo = databaseInfo;
            this.databaseName = databaseName;
            Modified = false;
            if (newScreen != null)
            {
                screen = new EditorScreen(newScreen, databaseInfo, this.ImageFolder);
                screen.ButtonClick += Screen_ButtonClick;
                screen.TextChanged += Screen_TextChanged;
                screen.ScreenLoaded += Screen_ScreenLoaded;
                screen.Error += Screen_Error;
                screen.FunctionRequest += Screen_FunctionRequest;
                screen.FieldEnter += Screen_FieldEnter;
                screen.FieldExit += Screen_FieldExit;
                screen.TransformField += Screen_TransformField;
                screen.ZoomRecord += Screen_ZoomRecord;
                AfterScreenProcedure = LoadScreenAdapl(newScreen.AfterScreenAdaplInfo, record);
                BeforeScreenProcedure = LoadScreenAdapl(newScreen.BeforeScreenAdaplInfo, record);
            }
            // Assigning the document text starts a browser navigation. Rendering therefore happens
            // asynchronously in DocumentCompleted, not before this method returns.
            browser.DocumentText = string.Empty;
            AttachEventHandlers(record);
        }

        /// <summary>
        /// Only zoom requests raised by an Input are forwarded. The event arguments carry that
        /// input's field and occurrence together with the current record.
        /// </summary>
        private void Screen_ZoomRecord(object sender, System.EventArgs e)
        {
            Input input = sender as Input;
            if (input != null)
            {
                if (ZoomRecord != null)
                {
                    ZoomRecord(this, new LinkedFieldEventArgs(Record, input.FieldInfo, input.Occ));
                }
            }

        }

        private void RemoveEventHandlers()
        {
            var record = this.Record;
        }

        /// <summary>
        /// Stores the record after RemoveEventHandlers runs.
        /// </summary>
        private void AttachEventHandlers(IPelnemexRecord record)
        {
            RemoveEventHandlers();
            Record = record;
        }


        /// <summary>
        /// A field error from a procedure moves keyboard focus to the tag and occurrence it names.
        /// </summary>
        void ScreenAdapl_Errorf(object sender, FieldEventArgs e)
        {
            screen.Focus(e.Tag, e.Occurrence);
        }

        void ScreenAdapl_Errorm(object sender, StringEventArgs e)
        {
            if (Errorm != null)
            {
                Errorm(this, e);
            }
        }
        /// <summary>
        /// Reads the value back from the record rather than taking it from the event. Only
        /// non-empty values are rendered, mark the record modified, return focus to the current
        /// input and are forwarded as FieldChanged.
        /// </summary>
        private void Record_FieldChanged(object sender, FieldChangeEventArgs e)
        {
            if (e.FieldInfo != null)
            {
                string data = this.record[e.FieldInfo.Tag, e.Occ];
                if (!string.IsNullOrEmpty(data))
                {
                    DisplayField(data, e.FieldInfo, e.Occ);
                    Modified = true;
                    if (screen.CurrentInput != null)
                    {
                        screen.CurrentInput.Focus();
                    }                    
                    if (FieldChanged != null)
                    {
                        FieldChanged(sender, e);
                    }
                }
            }
        }
        /// <summary>
        /// Brings the screen in line after DeleteOccurrence has removed an occurrence from the
        /// record. While other occurrences remain, the screen's DeleteData is called; when none are
        /// left, ClearData is called, and in both cases the record is marked modified.
        /// </summary>
        private void Record_OccurrenceDeleted(string tag, int occ)
        {
            if (this.record.RepCountEx(tag) > 0)
            {
                screen.DeleteData(tag, occ);
            }
            else
            {
                screen.ClearData(tag , occ);
            }
            Modified = true;
        }
        /// <summary>
        /// Only AppendOccurrence is handled. It inserts below the current input and writes that
        /// input's text into the record first.
        /// </summary>
        private void Screen_FunctionRequest(object sender, EditorFunctionEventArgs e)
        {
            EditorFunction function = e.Function;
            if (function == EditorFunction.AppendOccurrence)
            {
                InsertOccurrenceBelow(true);
            }
        }

        /// <summary>
        /// Looks up the tag's field list and indexes it with occ directly. It returns null when the
        /// tag is absent or the entry is not a PelnemexField, and throws when occ is outside the
        /// list.
        /// </summary>
        private PelnemexField GetField(IPelnemexRecord pelnemexRecord, string tag, int occ)
        {
            List<IPelnemexField> fields;

            if (pelnemexRecord.Tags.TryGetValue(tag, out fields))
            {
                return fields[occ] as PelnemexField;
            }
            else
            {
                return null;
            }
        }

        public event EventHandler<ExceptionEventArgs> Error;
        /// <summary>
        /// Screen errors go to Error subscribers. With none, the exception is rethrown, so screen
        /// errors cannot pass unnoticed.
        /// </summary>
        private void Screen_Error(object sender, ExceptionEventArgs e)
        {
            if (Error != null)
            {
                Error(sender, e);
            }
            else
            {
                throw e.Exception;
            }
        }
        /// <summary>
        /// Drops the record and screen info and blanks and detaches the browser. The EditorScreen,
        /// database info and procedures stay in place, and a browser must be assigned again before
        /// the next LoadScreen.
        /// </summary>
        public void Clear()
        {
       
            RemoveEventHandlers();
            Record = null;            
            screenInfo = null;
            if (browser != null)
            {
                browser.DocumentText = string.Empty;
                Browser = null;                       
            }
                        
        }

        private void Screen_FieldEnter(object sender, FieldEnterEventArgs e)
        {
            if (FieldEnter != null)
            {
                FieldEnter(this, e);
            }
        }

        /// <summary>
        /// Validation chain run when the user leaves a field. In order it runs the duplicate check,
        /// linked-field validation for non-empty data, date transformation and, for Adapl-validated
        /// fields, the after-screen procedure. Any failure sets e.Cancel, refocuses the current
        /// input and stops before FieldExit is raised.
        /// </summary>
        private void Screen_FieldExit(object sender, FieldExitEventArgs e)
        {
            // A fresh args object: CheckDuplicateKeys sets its Cancel to true before throwing, and
            // that value is copied into e in the catch below.
            CancelEventArgs args = new CancelEventArgs();
            try
            {
                this.CheckDuplicateKeys(args);
            }
            catch (DuplicateValueException ex)
            {
                e.Cancel = args.Cancel;
                if (this.DuplicateKeyError != null)
                {
                    this.DuplicateKeyError(this, new DuplicateKeyEventArgs(ex.Field, ex.Occurrence, ex.Data));
                }
                else
                {
                    // With no DuplicateKeyError subscriber the exception propagates out of the
                    // exit handler.
                    throw;
                }
                this.ResetFocus();
                return;
            }
            if (this.screen.CurrentInput != null &&
                this.screen.CurrentInput.FieldInfo != null &&
                this.screen.CurrentInput.FieldInfo.IsLinked && !string.IsNullOrEmpty(e.Data))
            {
                // OnValidateLinkedField returns true when a ValidateLinkedField handler set
                // Cancel, which blocks leaving the field.
                if ((e.Cancel = OnValidateLinkedField(this.screen.CurrentInput)))
                {
                    this.ResetFocus();
                    return;
                }
            }
            try
            {                
                screen.TransformCurrentField();
            }
            catch (TransformException ex)
            {
                e.Cancel = true;
                if (TransformError != null)
                {
                    TransformError(this, new TransformErrorEventArgs(ex.FieldType, ex.Field, ex.Occurrence, ex.Data));
                }
                else
                {
                    throw;
                }
                ResetFocus();
                return;
            }

            // The after-screen procedure runs here only for fields whose screen validation type is
            // Adapl.
            if (this.screen.CurrentInput != null && this.screen.CurrentInput.ScreenFieldInfo.Validation == ScreenValidationType.Adapl && this.AfterScreenProcedure != null)
            {
                // Reserved tags give the procedure its context: &0 holds the record number, &1 the
                // reason code, and &4 occurrences 2 and 3 the tag and occurrence that was left.
                AfterScreenProcedure.SetReservedTag("&0", (double)record.Priref);
                AfterScreenProcedure.SetReservedTag("&1", ReasonCodes.AfterFieldEdit);
                AfterScreenProcedure.SetReservedTag("&4", 2, e.Tag);
                AfterScreenProcedure.SetReservedTag("&4", 3, e.Occurrence);
                AfterScreenProcedure.DatabaseInfo = this.databaseInfo;
                AfterScreenProcedure.FieldChanged += ScreenAdapl_FieldChanged;
                // Adapl.Language is set on the type, so it is shared by every procedure and is set
                // again before each run.
                Adapl.Language = PelnemexObject.LanguageNo(this.language);
                AfterScreenProcedure.Run(true);
                // The reason and field context are reset after the run, so a later run for another
                // purpose does not see this field's values.
                AfterScreenProcedure.SetReservedTag("&1", ReasonCodes.None);
                AfterScreenProcedure.SetReservedTag("&4", 2, string.Empty);
                AfterScreenProcedure.SetReservedTag("&4", 3, 0);

                // A procedure that leaves Selected false rejects the value. Exit is cancelled and
                // focus returns to the field.
                if (!AfterScreenProcedure.Selected)
                {
                    e.Cancel = true;
                    ResetFocus();
                    return;
                }
            }

            if (FieldExit != null)
            {
                FieldExit(this, e);
            }
        }
        // Raised when the browser fines rendering the editor.
        private void DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
               screen.RenderHtml(this.browser.Document, languageNo, this.Role, this.editMode);
            }
            catch (Exception exp)
            {
                if (ExceptionDetected != null)
                {
                    ExceptionDetected(this, new ExceptionEventArgs(exp));
                }
            }
        }
        private void Screen_ScreenLoaded(object sender, EventArgs e)
        {
            if (ScreenLoaded != null)
            {
                ScreenLoaded(this, EventArgs.Empty);
            }           
        }
        /// <summary>
        /// Writes each text change from the screen into the record and marks it modified. An
        /// unknown tag is reported as FieldNotFoundException through ExceptionDetected, and
        /// TextChanged is forwarded in every case.
        /// </summary>
        private void Screen_TextChanged(object sender, TextChangedEventArgs e)
        {
            Modified = true;
            FieldInfo info = databaseInfo.FindFieldFromDictionary(e.Tag) as FieldInfo;

            if (info != null)
            {
                // The record's processing options are widened only for this write: NoRegExForFld
                // and DontReorder always, and NoRefCheck when the field allows link forcing. The
                // finally block restores the saved options even if the assignment throws.
                RecordProcessingOptions oldOptions = record.ProcessingOptions;
                record.ProcessingOptions |= RecordProcessingOptions.NoRegExForFld | RecordProcessingOptions.DontReorder;
                if (info.LinkForcingAllowed)
                {
                    record.ProcessingOptions |= RecordProcessingOptions.NoRefCheck;
                }
                try
                {
                    if (info.IsMultiLingual && !string.IsNullOrEmpty(DataLanguage))
                    {
                        record[info.Tag, e.Occurrence, DataLanguage] = e.NewText;
                    }
                    else
                    {
                        record[info.Tag, e.Occurrence] = e.NewText;
                    }
                }
                catch (Exception exp)
                {                    
                    if (ExceptionDetected != null)
                    { 
                        ExceptionDetected(this, new ExceptionEventArgs(exp));
                    }
                }
                finally
                {
                    record.ProcessingOptions = oldOptions;
                }
                // Emptying a linked field also empties its reference field at the same occurrence.
                // That write runs after the options were restored.
                if (string.IsNullOrEmpty(e.NewText) && info.IsLinked && !string.IsNullOrEmpty(info.LinkRefTag))
                { 
                    IFieldInfo refFieldInfo = info.DatabaseInfo.FindFieldByTagOrName(info.LinkRefTag);
                    if (refFieldInfo != null) 
                    {
                        record[refFieldInfo.Tag, e.Occurrence] = string.Empty;                        
                    }
                }
            }
            else
            {
                if (ExceptionDetected != null)
                {
                    ExceptionDetected(this, new ExceptionEventArgs(new FieldNotFoundException(e.Tag, databaseInfo.BaseName)));
                }
            }
            if (TextChanged != null)
            {
                TextChanged(sender, e);
            }
        }
        private void Screen_ButtonClick(object sender, ScreenButtonClickEventArgs e)
        {
            if (ScreenButtonClick != null)
            {
                ScreenButtonClick(sender, e);
            }
        }       
        /// <summary>
        /// Runs the before-screen procedure with reason BeforeDisplay, the record number in &amp;0
        /// and the current data language, then fills the screen. With a procedure present it reads
        /// record.Priref, so a record must be set.
        /// </summary>
        public void DisplayRecord()
        {
            if (BeforeScreenProcedure != null)
            {
                BeforeScreenProcedure.DatabaseInfo = this.databaseInfo;
                this.BeforeScreenProcedure.FieldChanged += ScreenAdapl_FieldChanged;
                Adapl.Language = PelnemexObject.LanguageNo(this.language);
                BeforeScreenProcedure.SetReservedTag("&0", (double)record.Priref);
                BeforeScreenProcedure.SetReservedTag("&1", ReasonCodes.BeforeDisplay);
                BeforeScreenProcedure.DataLanguageId = this.DataLanguage;
                BeforeScreenProcedure.Run(true);
            }
            LoadRecord();
        }

        private void ScreenAdapl_FieldChanged(object sender, FieldChangedEventArgs e)
        {
        }

        /// <summary>
        /// Fills every screen field that has a tag and is found in the dictionary, one render per
        /// stored occurrence from 1 to RepCountEx. A field with no occurrences is not rendered at
        /// all. Afterwards it focuses either the first editable field or the requested one.
        /// </summary>
        private void LoadRecord(string focusTag = null, int focusOcc = 0)
        {
            if (this.record == null)
            {
                return;
            }
            foreach (ScreenFieldInfo scrField in this.screenInfo.FieldList)
            {
                if (!string.IsNullOrEmpty(scrField.Tag))
                {
                    IFieldInfo fi = databaseInfo.FindFieldFromDictionary(scrField.Tag);
                    if (fi != null)
                    {
                        for (int occ = 1; occ <= record.RepCountEx(scrField.Tag); occ++)
                        {
                            String text = fi.IsMultiLingual && !string.IsNullOrEmpty(DataLanguage) ? record[scrField.Tag, occ, DataLanguage] : record[scrField.Tag, occ];
                            DisplayField(text, fi, occ);
                        }
                    }
                }
            }
            // A missing tag or an occurrence of 0 means no specific target, which is how
            // DisplayRecord and LinkData call it.
            if (string.IsNullOrWhiteSpace(focusTag) || focusOcc == 0)
            {
                Input firstInput = screen.FindFirstEditableField() as Input;
                if (firstInput != null)
                {
                    firstInput.Focus();
                }
            }
            else
            {
                Input input = screen.FindEditableField(focusTag, focusOcc) as Input;
                if (input != null)
                {
                    // The requested input becomes CurrentInput as well as receiving focus, because
                    // the insert methods cleared CurrentInput before reloading.
                    screen.CurrentInput = input;
                    input.Focus();                
                }
            }

        }
        /// <summary>
        /// Renders with the interface language, not DataLanguage; the data language only chooses
        /// which stored text is passed in.
        /// </summary>
        private void DisplayField(String data, IFieldInfo fieldInfo, int occ)
        {
            this.screen.RenderData(fieldInfo.Tag, occ, data, this.language);
        }

        /// <summary>
        /// Acts only in Edit mode on the current input, which must exist. With a null record, the
        /// lifted comparison null &gt; 0 is false, so nothing happens. The occurrence is removed
        /// from the record, the input is emptied, and then the screen is brought in line.
        /// </summary>
        public void DeleteOccurrence()
        {
            if (editMode == EditorMode.Edit)
            {
                if (record?.RepCountEx(screen.CurrentInput.Tag) > 0)
                {
                    record.Delete(screen.CurrentInput.FieldInfo.Tag, screen.CurrentInput.Occ);
                    modified = true;
                    screen.CurrentInput.Data = string.Empty;
                    Record_OccurrenceDeleted(screen.CurrentInput.FieldInfo.Tag, screen.CurrentInput.Occ);
                }
            }
        }
        /// <summary>
        /// Inserts a new occurrence to the tag referred from the given view field.
        /// Insertion is performed without triggering validation server-side. 
        /// </summary>
        public void InsertOccurrenceBelow(bool triggerValidate = false)
        {
            // Inserts an empty occurrence.
            InsertOccurrenceBelow(string.Empty, triggerValidate);
        }

        /// <summary>
        /// Inserts data as a new occurrence directly after the current input, for example at
        /// occurrence 3 when occurrence 2 has focus, and then reloads with focus on it. With
        /// triggerValidate, the current input's text is first written into the record and
        /// CurrentInput is cleared.
        /// </summary>
        public void InsertOccurrenceBelow(string data, bool triggerValidate = false)
        {
            if (editMode == EditorMode.Edit)
            {                
                int occ = screen.CurrentInput.Occ + 1;
                // The tag is captured before CurrentInput may be cleared below, since it is needed
                // afterwards for RepIns and LoadRecord.
                string tag = screen.CurrentInput.Tag;
                if (triggerValidate)
                {
                    if (screen.CurrentInput.FieldInfo.IsMultiLingual && !string.IsNullOrEmpty(DataLanguage))
                    {
                        record[screen.CurrentInput.Tag, screen.CurrentInput.Occ, DataLanguage] = screen.CurrentInput.Data;
                    }
                    else
                    {
                        record[screen.CurrentInput.Tag, screen.CurrentInput.Occ] = screen.CurrentInput.Data;
                    }
                    screen.CurrentInput = null;                    
                }
                record.RepIns(tag, occ, data);                
                modified = true;
                LoadRecord(tag, occ);
            }            
        }
        /// <summary>
        /// Inserts a new occurrence of the tag referred from the given view field.
        /// Insertion is performed without triggering validation server-side. 
        /// </summary>
        public void AppendOccurrenceAsLast()
        {
            if (editMode == EditorMode.Edit)
            {
                // New position one past the current count, for example occurrence 4 when the tag
                // holds 3.
                int occ = System.Math.Max(1,record.RepCountEx(screen.CurrentInput.FieldInfo.Tag)) + 1;
                string tag = screen.CurrentInput.Tag;
                // The current input's text is written into the record before the insert, so
                // unsaved typing is kept when the screen reloads.
                if (screen.CurrentInput.FieldInfo.IsMultiLingual && !string.IsNullOrEmpty(DataLanguage))
                {
                    record[screen.CurrentInput.Tag, screen.CurrentInput.Occ, DataLanguage] = screen.CurrentInput.Data;
                }
                else
                {
                    record[screen.CurrentInput.Tag, screen.CurrentInput.Occ] = screen.CurrentInput.Data;
                }
                // CurrentInput is cleared so that LoadRecord can set it to the new occurrence.
                screen.CurrentInput = null;
                record.RepIns(tag, occ, string.Empty);
                modified = true;
                LoadRecord(tag, occ);
            }
           
        }

        /// <summary>
        /// Inserts a new occurrence of the tag referred from the given view field.
        /// Insertion is performed without triggering validation server-side. 
        /// </summary>
        public void InsertOccurrenceAbove()
        {
            if (editMode == EditorMode.Edit)
            {
                int occ = screen.CurrentInput.Occ;
                // The count is taken before the current text is written back. When the tag has no
                // occurrences yet, the text goes to the current occurrence and the insert moves
                // one past it, for example to 2 when occurrence 1 has focus.
                if (record.RepCountEx(screen.CurrentInput.FieldInfo.Tag) == 0)
                {
                    occ++;
                }
                string tag = screen.CurrentInput.Tag;
                if (screen.CurrentInput.FieldInfo.IsMultiLingual && !string.IsNullOrEmpty(DataLanguage))
                {
                    record[screen.CurrentInput.Tag, screen.CurrentInput.Occ, DataLanguage] = screen.CurrentInput.Data;
                }
                else
                {
                    record[screen.CurrentInput.Tag, screen.CurrentInput.Occ] = screen.CurrentInput.Data;
                }
                screen.CurrentInput = null;
                record.RepInsGrouped(tag, occ, string.Empty);
                modified = true;
                LoadRecord(tag, occ);
            }
        }

        /// <summary>
        /// In Edit mode, with a record holding occurrences of the current tag, it empties the
        /// current occurrence through record.Null and blanks the input. Unlike DeleteOccurrence, it
        /// leaves the occurrence count and the rest of the screen as they are.
        /// </summary>
        public void Clearfield()
        {
            if (editMode == EditorMode.Edit)
            {
                if (record?.RepCountEx(screen.CurrentInput.Tag) > 0)
                {
                    record.Null(screen.CurrentInput.FieldInfo.Tag, screen.CurrentInput.Occ);
                    screen.CurrentInput.Data = "";                    
                    modified = true;
                }
            }
        }

        /// <summary>
        /// Cut, Copy and Paste act on the focused input and require CurrentInput to be set.
        /// </summary>
        public void Cut()
        {
            this.screen.CurrentInput.Cut();
        }

        public void Copy()
        {
            this.screen.CurrentInput.Copy();
        }

        public void Paste()
        {
            this.screen.CurrentInput.Paste();            
        }

        /// <summary>
        /// Returns focus to the current input after a cancelled exit or leave, so the user stays on
        /// the rejected value.
        /// </summary>
        public void ResetFocus()
        {
            if (screen.CurrentInput != null)
            {
                screen.CurrentInput.Focus();
            }
        }
        #region LOAD

        /// <summary>
        /// Converts DateGeneral input to ISO form with PelnemexConverter, writing to the record
        /// only when the stored value differs. Other field types are left as typed. Any failure
        /// becomes a TransformException carrying type, tag, occurrence and raw data, the values
        /// passed on in TransformErrorEventArgs.
        /// </summary>
        private void Screen_TransformField(object sender, TransformFieldEventArgs e)
        {
            if (e.FieldInfo != null)
            {
                try
                {
                    switch (e.FieldInfo.Type)
                    {
                        case FieldTypeEnum.DateGeneral:
                            string dateIso = PelnemexConverter.ToIsoDate(e.Data, e.FieldInfo);
                            if (this.record[e.FieldInfo.Tag, e.Occurrence] != dateIso)
                            {
                                this.record[e.FieldInfo.Tag, e.Occurrence] = dateIso; 
                            }
                            break;
                        default: break;
                    }

                }                
                catch (Exception)
                {                    
                    throw new TransformException(e.FieldInfo.Type, e.FieldInfo.Tag, e.Occurrence, e.Data);
                }
            }
        }       

        
        #endregion

        /// <summary>
        /// Decides whether the user may leave the record. ReadOnly always allows it, and with no
        /// screen Cancel is left unchanged. Otherwise it validates all fields, checks duplicates,
        /// validates the linked current field, transforms all fields and runs the after-screen
        /// procedure. A failure sets Cancel, refocuses and returns, and with no subscriber for that
        /// error the exception propagates.
        /// </summary>
        public void Leave(System.ComponentModel.CancelEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("CancelEventArgs");
            }
            if (editMode == EditorMode.ReadOnly)
            {
                e.Cancel = false;
                return;
            }
            try
            {
                if (this.screen == null)
                {
                    return;
                }
                this.screen.ValidateFields();
            }
            catch (ValidationException ex)
            {
                // Cancel is set before the handler check, so it is already true when the exception
                // is rethrown.
                e.Cancel = true;
                if (ValidationError != null)
                {
                    ValidationError(this, new ScreenValidationErrorEventArgs(ex.ErrorType, ex.Field, ex.Occurrence, ex.Data));
                }
                else
                {
                    throw;
                }
                ResetFocus();
                return;
            }
            try
            {
                CheckDuplicateKeys(e);
            }
            catch (DuplicateValueException ex)
            {
                e.Cancel = true;
                if (DuplicateKeyError != null)
                {
                    DuplicateKeyError(this, new DuplicateKeyEventArgs(ex.Field, ex.Occurrence, ex.Data));
                }
                else
                {
                    throw;
                }
                ResetFocus();
                return;
            }
            if (this.screen.CurrentInput != null &&
                this.screen.CurrentInput.FieldInfo != null &&
                this.screen.CurrentInput.FieldInfo.IsLinked)
            {
                // The linked-field result is stored in Cancel without returning, so the transform
                // and procedure steps still run.
                e.Cancel = OnValidateLinkedField(this.screen.CurrentInput);
            }
            try
            {
                this.screen.TransformFields();
            }
            catch (TransformException ex)
            {
                e.Cancel = true;
                if (TransformError != null)
                {
                    TransformError(this, new TransformErrorEventArgs(ex.FieldType, ex.Field, ex.Occurrence, ex.Data));
                }
                else
                {
                    throw;
                }
                ResetFocus();
                return;
            }

            // The after-screen procedure runs with reason BeforeStorage. It can block leaving by
            // leaving Selected false.
            if (this.AfterScreenProcedure != null)
            {
                AfterScreenProcedure.DatabaseInfo = databaseInfo;
                AfterScreenProcedure.FieldChanged += ScreenAdapl_FieldChanged;
                Adapl.Language = PelnemexObject.LanguageNo(this.language);
                AfterScreenProcedure.SetReservedTag("&1", ReasonCodes.BeforeStorage);                
                AfterScreenProcedure.DataLanguageId = this.DataLanguage;
                AfterScreenProcedure.Run(true);
                if (!AfterScreenProcedure.Selected)
                {
                    e.Cancel = true;
                    ResetFocus();
                    return;
                }
            }

            // CurrentInput is cleared only once every check has passed.
            screen.CurrentInput = null;
        }

        public event EventHandler<ValidateFieldEventArgs> CheckDuplicate;
        /// <summary>
        /// Runs only when a CheckDuplicate handler and a current input exist. The handler's Cancel
        /// is copied into e, and when it is true a DuplicateValueException with tag, occurrence and
        /// data is thrown, so callers see both. When e is null the result is ignored and nothing is
        /// thrown.
        /// </summary>
        public void CheckDuplicateKeys(CancelEventArgs e)
        {
            if (this.CheckDuplicate != null && this.screen.CurrentInput != null)
            {
                ValidateFieldEventArgs ea = new ValidateFieldEventArgs(
                    this.databaseName,
                    this.screen.CurrentInput.FieldInfo,
                    this.screen.CurrentInput.Occ,
                    this.screen.CurrentInput.Data,
                    record.Priref);
                this.CheckDuplicate(this, ea);
                if (e != null)
                {
                    if ((e.Cancel = ea.Cancel))
                    {
                        throw new DuplicateValueException(
                            this.screen.CurrentInput.FieldInfo.Tag,
                            this.screen.CurrentInput.Occ,
                            this.screen.CurrentInput.Data
                            );
                    }
                }
            }
        }

               

        public event EventHandler<ValidateFieldEventArgs> ValidateLinkedField;       
        /// <summary>
        /// Returns true when a ValidateLinkedField handler sets Cancel, meaning the linked value is
        /// rejected. It returns false when there is no handler or the input is empty.
        /// </summary>
        private bool OnValidateLinkedField(Input input)
        {
            bool success = false;

            if (this.ValidateLinkedField != null && !string.IsNullOrEmpty(input.Data))
            {
                ValidateFieldEventArgs ea = new ValidateFieldEventArgs(
                    this.databaseName,
                    input.FieldInfo,
                    input.Occ,
                    input.Data,
                    record.Priref);
                this.ValidateLinkedField(this, ea);
                success = ea.Cancel;
            }

            return success;
        }

        public void Focus(string tag, int occurrence)
        {
            screen.Focus(tag, occurrence);            
        }

        public event EventHandler<LinkedFieldEventArgs> ZoomRecord;
       
        /// <summary>
        /// Requires a current input when a ZoomRecord handler is subscribed.
        /// </summary>
        public void ZoomLinkedRecord()
        {
            if (ZoomRecord != null)
            {
                ZoomRecord(this, new LinkedFieldEventArgs(this.Record, screen.CurrentInput.FieldInfo, screen.CurrentInput.Occ));
            }
        }


        public event EventHandler<LinkedFieldEventArgs> LinkScreen;
        /// <summary>
        /// Requires a current input when a LinkScreen handler is subscribed.
        /// </summary>
        public void ShowLinkScreen()
        {
            if (LinkScreen != null)
            {
                LinkScreen(this, new LinkedFieldEventArgs(this.Record, screen.CurrentInput.FieldInfo, screen.CurrentInput.Occ));
            }
        } 

        /// <summary>
        /// Writes linked values into the field starting at occurrence, one item per occurrence. For
        /// example, starting at 2 with three items on a repeated field without a reference field,
        /// the first is written to 2 and the others are inserted at 3 and 4. A non-repeated field
        /// takes only the first item. It marks the record modified if any item was used and always
        /// reloads the screen.
        /// </summary>
        public void LinkData(FieldInfo fieldInfo, int occurrence, Collection<LinkData> linkDataList)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException("FieldInfo");
            }
            if (linkDataList == null)
            {
                throw new ArgumentNullException("LinkDataList");
            }

            bool hasValue = false;
            FieldInfo refFieldInfo = null;
            if (!string.IsNullOrEmpty(fieldInfo.LinkRefTag))
            {
                refFieldInfo = databaseInfo.FindFieldByTagOrName(fieldInfo.LinkRefTag) as FieldInfo;
            }
            foreach (LinkData linkData in linkDataList)
            {
                if (!hasValue)// first value
                {
                    // With a reference field, both the field and the reference occurrence are
                    // emptied first, and the reference is then set to the record number, or to
                    // empty when the number is 0.
                    if (refFieldInfo != null)
                    {
                        /// Set data in refField. Attention: removing occurrence only, not the entire ref-field.
                        if (fieldInfo.IsMultiLingual && !string.IsNullOrEmpty(DataLanguage))
                        {
                            record[fieldInfo.Tag, occurrence, DataLanguage] = string.Empty;
                        }
                        else
                        {
                            record[fieldInfo.Tag, occurrence] = string.Empty;
                        }
                        record[refFieldInfo.Tag, occurrence] = string.Empty;
                        record[refFieldInfo.Tag, occurrence] = linkData.RecordNumber != 0 ? linkData.RecordNumber.ToString(CultureInfo.InvariantCulture) : string.Empty;
                    }
                   
                    // Strict link validation on the shared field definition and the record's
                    // processing options are relaxed only for this write, and restored in the
                    // finally block.
                    bool oldStrictValidation = fieldInfo.LinkStrictValidation;
                    fieldInfo.LinkStrictValidation = false;
                    RecordProcessingOptions oldOptions = record.ProcessingOptions;
                    record.ProcessingOptions |= RecordProcessingOptions.NoRegExForFld | RecordProcessingOptions.DontReorder | RecordProcessingOptions.NoRefCheck;
                    try
                    {
                        if (fieldInfo.IsMultiLingual && !string.IsNullOrEmpty(DataLanguage))
                        {
                            record[fieldInfo.Tag, occurrence, DataLanguage] = linkData.Data;                            
                        }
                        else
                        {
                            record[fieldInfo.Tag, occurrence] = linkData.Data;                            
                        }
                    }
                    finally
                    {
                        fieldInfo.LinkStrictValidation = oldStrictValidation;
                        record.ProcessingOptions = oldOptions;
                    }
                    hasValue = true;
                }
                else
                { 
                    // Only repeated field can have multiple values.
                    if (!fieldInfo.Repeated)
                    {
                        break; // Done.
                    }
                    else
                    {
                        // With a reference field, later items store only the record number:
                        // inserted when the reference field is grouped, assigned in place when it
                        // is not. The linked data itself is inserted only when there is no
                        // reference field.
                        if (refFieldInfo != null)
                        {
                            // If field is grouped, set repeated values for each repeated ref field.
                            if (!string.IsNullOrEmpty(refFieldInfo.GroupName))
                            {
                                record.RepIns(
                                    refFieldInfo.Tag,
                                    occurrence,
                                    linkData.RecordNumber != 0 ? linkData.RecordNumber.ToString(CultureInfo.InvariantCulture) : string.Empty);
                            }
                            else
                            {
                                record[refFieldInfo.Tag, occurrence] =
                                    linkData.RecordNumber != 0 ? linkData.RecordNumber.ToString(CultureInfo.InvariantCulture) : string.Empty;
                            }
                        }
                        else
                        {
                            record.RepIns(
                                    fieldInfo.Tag,
                                    occurrence,
                                    linkData.Data);
                        }
                    }
                }
                // Stops before occurrence + 1 would overflow.
                if (occurrence == Int32.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("occ", "occ must be smaller than Int32.MinValue");
                }
                occurrence = occurrence + 1; // Next occurrence.
            }
            if (hasValue)
            {
                modified = true;
            }
            LoadRecord();
        }

        /// <summary>
        /// Does nothing without a SaveRecord handler. When the handler does not cancel, Modified is
        /// cleared and the mode is set to ReadOnly, which EditModeChanging handlers can still veto.
        /// </summary>
        public void Save()
        {
            if (SaveRecord != null)
            {
                SaveRecordEventArgs e = new SaveRecordEventArgs(databaseInfo, databaseName, record);
                SaveRecord(this, e);
                if (!e.Cancel)
                {
                    Modified = false;
                    EditMode = EditorMode.ReadOnly;
                }
            }
        }
    }
}
