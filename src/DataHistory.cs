/*
 * Implements a data-history page that owns its own measurement context, a fixed row of ten action
 * buttons and a history slider. The constructors create the context from the parent layout's
 * colorspace options and give it the next legend color. They then either build the buttons at once
 * or queue saved child windows for later restoration. GetSaveData writes each button's settings
 * under the keys Button1 to Button10, and RestoreButtonState reads them back through restoreData.
 * The context's name follows the parent and page titles through title-change handlers, which
 * ManagedDispose unhooks before disposing every child and button and removing the context from the
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.ComponentModel;
using Cal.CalIO;
using Newtonsoft.Json;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    [JsonObject( MemberSerialization.OptIn )]
    public class DataHistory : DataHistoryReportPageBase
    {
        /// <summary>
        /// Saved page data kept so that RestoreButtonState can find per-button properties; null for
        /// a freshly created page.
        /// </summary>
        private XML_DataHistory restoreData;
        /// <summary>
        /// Stays null when the restoring constructor runs under a parent that is not a Workflow;
        /// SetupContext, AttachToContext and DetachContext check for that.
        /// </summary>
        private CalContext _calContext = null;

        public ActionButtonWindow Button1 { get; private set; }
        public ActionButtonWindow Button2 { get; private set; }
        public ActionButtonWindow Button3 { get; private set; }
        public ActionButtonWindow Button4 { get; private set; }
        public ActionButtonWindow Button5 { get; private set; }
        public ActionButtonWindow Button6 { get; private set; }
        public ActionButtonWindow Button7 { get; private set; }
        public ActionButtonWindow Button8 { get; private set; }
        public ActionButtonWindow Button9 { get; private set; }
        public ActionButtonWindow Button10 { get; private set; }
        public SliderWindow HistorySlider { get; private set; }

        /// <summary>
        /// The context is created and named before BuildActionButtons runs. Since restoreData is
        /// still null, the buttons keep their built-in actions and tool tips.
        /// </summary>
        public DataHistory( CalAppContext mainAppContext, WorkflowComponent parent )
                : base( mainAppContext, parent )
        {
            _calContext = GetCalContext( mainAppContext.TheContextManager, ((Layout)parent).LayoutColorspaceOptions );
            this._calContext.LegendColor = DataHistoryLegendColors.GetNextColor();
            SetupContext();
            InitContextComponents( null );
            BuildActionButtons();
        }

        public DataHistory( XML_DataHistory saveData, CalAppContext mainAppContext, WorkflowComponent parent, WorkflowSaveRestoreTypes restoreType )
                : base( mainAppContext, parent, saveData )
        {
            // Copy-and-paste restores charts immediately through AddChartsRange. restoreData is
            // assigned before DoLocalInit so that the rebuilt buttons pick up their saved
            // settings.
            if ( restoreType == WorkflowSaveRestoreTypes.WorkflowCopyPate )
            {
                this.restoreData = saveData;
                var parentOptions = ((Layout)parent).LayoutColorspaceOptions;
                _calContext = GetCalContext( mainAppContext.TheContextManager, ((Layout)parent).LayoutColorspaceOptions );
                this._calContext.LegendColor = DataHistoryLegendColors.GetNextColor();
                AddChartsRange( saveData.LayoutItems );
                DoLocalInit();
            }
            else
            {
                // Only a Workflow parent gets a context here; otherwise _calContext stays null.
                // Serialized measurement data is restored only for a WorkflowAndData restore that
                // actually contains context data.
                if ( ParentWorkflow is Workflow )
                {
                    _calContext = GetCalContext( mainAppContext.TheContextManager, ((Layout)parent).LayoutColorspaceOptions );
                    this._calContext.LegendColor = DataHistoryLegendColors.GetNextColor();

                    if ( restoreType == WorkflowSaveRestoreTypes.WorkflowAndData
                        && saveData.saveData.ContextData != null )
                        _calContext.RestoreSerializedData( saveData.saveData, restoreProgress: -1 );
                }

                // Saved windows are queued rather than built now, each tagged with the workflow's
                // internationalization flag and major version. The lock guards the queue while it
                // is being filled.
                lock ( this.ChildsToRestore )
                {
                    foreach ( ChildWindowSaved cws in saveData.LayoutItems )
                    {
                        cws.IsInternationalized = ParentWorkflow.IsInternationalized;
                        cws.Version = ParentWorkflow.MajorVersion;
                        this.ChildsToRestore.Enqueue( cws );
                    }
                }

                this.restoreData = saveData;
            }
            // Runs on both paths after the context, if any, exists, so its name and data-change
            // handler can be set.
            SetupContext();
            InitContextComponents( saveData );
        }

        /// <summary>
        /// Example: a page titled "History 1" asks the parent for child options named "Data history
        /// tab History 1" using the data-history colorspace and isolate-level settings. It then
        /// gets a new context built on those options from the manager.
        /// </summary>
        private CalContext GetCalContext( ContextManager manager, IOptionParent parentOptions )
        {
            var context = parentOptions.GetChildOptions(
                 "Data history tab " + TitleProp.Title,
                  WorkflowColorspaceProperties.DataHistoryTabColorspaceOptions,
                  WorkflowColorspaceProperties.DataHistoryTabIsolateLevelsOptions );

            return manager.GetNewContext( context );
        }

        public override void DoPostRestoreWork( IWorkflowStatusSplash splash )
        {
            base.DoPostRestoreWork( splash );
        }

        /// <summary>
        /// With forceReload false the buttons are built only on the first call. The default of true
        /// rebuilds them, replacing all ten button properties.
        /// </summary>
        public override void DoLocalInit( bool forceReload = true )
        {
            if ( forceReload || !this.isInitialized )
            {
                BuildActionButtons();
                this.isInitialized = true;
            }
        }

        private void BuildActionButtons()
        {
            // One saved record and its two property objects are reused for all ten buttons. Only
            // their Value fields change before each factory call, so each button is built from the
            // values set just before its call.
            ChildWindowSaved cws = new ChildWindowSaved() { ItemType = ChildWindowTypes.ACTIONBUTTON };
            var action = new ChildWindowSavedProperty( ButtonProperty.ACTION_KEY, "METER.STOP" );
            var toolTip = new ChildWindowSavedProperty( "BUTTON_TOOL_TIP", Localizer.LOC( "BUTTON_STOP" ) );
            cws.Properties.Add( action );
            cws.Properties.Add( toolTip );

            action.Value = ( "METER.STOP" );
            toolTip.Value = (  Localizer.LOC( "BUTTON_STOP" ) );
            Button1 = (ActionButtonWindow)ChildWindowFactory.RestoreChildWindowSaved( cws, this, MainAppContext );

            action.Value = ( "METER.READSINGLE" );
            toolTip.Value = ( Localizer.LOC( "BUTTON_READ_ONE" ) );
            Button2 = (ActionButtonWindow)ChildWindowFactory.RestoreChildWindowSaved( cws, this, MainAppContext );

            action.Value = ( "METER.READALL" );
            toolTip.Value = (  Localizer.LOC( "BUTTON_READ_SERIES") );
            Button3 = (ActionButtonWindow)ChildWindowFactory.RestoreChildWindowSaved( cws, this, MainAppContext );

            action.Value = ( "METER.READCONTINUOUS" );
            toolTip.Value = (  Localizer.LOC( "BUTTON_READ_CONTINUOUS" ) );
            Button4 = (ActionButtonWindow)ChildWindowFactory.RestoreChildWindowSaved( cws, this, MainAppContext );

            action.Value = ( "DISPLAYACTION.AUTO_CAL_CURRENT" );
            toolTip.Value = (  Localizer.LOC( "BUTTON_AUTOCAL" ) );
            Button5 = (ActionButtonWindow)ChildWindowFactory.RestoreChildWindowSaved( cws, this, MainAppContext );

            action.Value = ( "DISPLAYACTION.COMMITDISPLAYCONTROLS" );
            toolTip.Value = (  Localizer.LOC( "BUTTON_DISPLAY_COMMIT" ) );
            Button6 = (ActionButtonWindow)ChildWindowFactory.RestoreChildWindowSaved( cws, this, MainAppContext );

            action.Value = ( "WORKFLOW.PREVIOUS" );
            toolTip.Value = (  Localizer.LOC( "BUTTON_PREV" ) );
            Button7 = (ActionButtonWindow)ChildWindowFactory.RestoreChildWindowSaved( cws, this, MainAppContext );

            // Buttons 8 and 9 get no action and no tool tip, and below they are given the NO_IMAGE
            // image.
            action.Value =  ""  ;
            toolTip.Value =  "";
            Button8 = (ActionButtonWindow)ChildWindowFactory.RestoreChildWindowSaved( cws, this, MainAppContext );
            Button8.ButtonProps.StaticButtonDescription.WF_Image = ParentWorkflow.NamedImages.NO_IMAGE;

            action.Value =  ""  ;
            toolTip.Value =  "";
            Button9 = (ActionButtonWindow)ChildWindowFactory.RestoreChildWindowSaved( cws, this, MainAppContext );
            Button9.ButtonProps.StaticButtonDescription.WF_Image = ParentWorkflow.NamedImages.NO_IMAGE;

            action.Value = ( "WORKFLOW.NEXT" );
            toolTip.Value = (  Localizer.LOC( "BUTTON_NEXT" ) );
            Button10 = (ActionButtonWindow)ChildWindowFactory.RestoreChildWindowSaved( cws, this, MainAppContext );

            // Saved settings are applied only after all buttons exist. These names must match the
            // ones GetSaveData writes through GetButtonProps.
            RestoreButtonState( Button1, "Button1" );
            RestoreButtonState( Button2, "Button2" );
            RestoreButtonState( Button3, "Button3" );
            RestoreButtonState( Button4, "Button4" );
            RestoreButtonState( Button5, "Button5" );
            RestoreButtonState( Button6, "Button6" );
            RestoreButtonState( Button7, "Button7" );
            RestoreButtonState( Button8, "Button8" );
            RestoreButtonState( Button9, "Button9" );
            RestoreButtonState( Button10, "Button10" );

            // Raised after restoring so that bindings read the final button instances.
            OnPropertyChanged( "Button1" );
            OnPropertyChanged( "Button2" );
            OnPropertyChanged( "Button3" );
            OnPropertyChanged( "Button4" );
            OnPropertyChanged( "Button5" );
            OnPropertyChanged( "Button6" );
            OnPropertyChanged( "Button7" );
            OnPropertyChanged( "Button8" );
            OnPropertyChanged( "Button9" );
            OnPropertyChanged( "Button10" );
        }

        /// <summary>
        /// Does nothing unless restoreData holds a property named after the button. If it does,
        /// that property's nested properties become the Properties of a new ACTIONBUTTON record
        /// passed to RestoreChildWindow2. The list is assigned by reference, not copied.
        /// </summary>
        private void RestoreButtonState( ActionButtonWindow button, string buttonName )
        {
            var cws = new ChildWindowSaved() { ItemType = ChildWindowTypes.ACTIONBUTTON };
            
            cws.IsInternationalized = ParentWorkflow.IsInternationalized;

            if ( restoreData != null )
            {
                var prop = restoreData.Properties.FirstOrDefault( prop1 => prop1.Name == buttonName );

                if ( prop != null )
                {
                    cws.Properties = prop.NestedProperties;
                    button.RestoreChildWindow2( cws );
                }
            }
        }

        private void SetupContext()
        {
            // Both titles feed the context name, so a change to either one triggers UpdateTitle.
            // Example: a parent titled "Workflow A" and a page titled "History 1" give the name
            // "Workflow A-History 1".
            this.TitleProp.PropertyChanged += UpdateTitle;
            Parent.TitleProp.PropertyChanged += UpdateTitle;
            if ( this._calContext != null )
                this._calContext.Name = Parent.TitleProp.Title + "-" + this.TitleProp.Title;
            AttachToContext();
        }

        private void UpdateTitle( object sender, PropertyChangedEventArgs e )
        {
            if ( this._calContext != null )
                this._calContext.Name = Parent.TitleProp.Title + "-" + this.TitleProp.Title;
        }

        private void GetContextFromWorkflow()
        {
        }

        /// <summary>
        /// Both branches serialize the context. For any save type other than WorkflowAndData,
        /// ContextData is set to null, so only the rest of the serialized context is saved.
        /// </summary>
        public XML_DataHistory GetSaveData( WorkflowSaveRestoreTypes saveType )
        {
            XML_DataHistory dataToReturn = new XML_DataHistory();
            dataToReturn.Type = XML_DataHistoryType.DataHistory;

            if ( saveType == WorkflowSaveRestoreTypes.WorkflowAndData )
                dataToReturn.saveData = this._calContext.GetSerializedData();
            else
            {
                dataToReturn.saveData = this._calContext.GetSerializedData();
                dataToReturn.saveData.ContextData = null;
            }
            // Freeze the restore Queue so the x is not removed as it is being saved. 
            ParentWorkflow.RestoreQueue.FreezeRestoreAndCheckState( out var elementToRestore, out var windowSaveData );
            // While the queue is frozen, the saved layout collects the live windows and the
            // windows still waiting in ChildsToRestore. If the restore queue is currently handling
            // this page, it also collects the window record the queue holds, so no window is lost
            // mid-restore.
            foreach ( var window in this._ChildWindows )
                dataToReturn.LayoutItems.Add( window.GetXMLData() );
            foreach ( var child in this.ChildsToRestore )
                dataToReturn.LayoutItems.Add( child );
            if ( elementToRestore == this && windowSaveData != null )
                dataToReturn.LayoutItems.Add( windowSaveData );

            // Thaw the restore thread
            ParentWorkflow.RestoreQueue.ThawRestore();

            // Each button's saved properties are nested under its name, matching the keys
            // RestoreButtonState looks up.
            dataToReturn.Properties.Add( GetButtonProps( Button1, "Button1" ) );
            dataToReturn.Properties.Add( GetButtonProps( Button2, "Button2" ) );
            dataToReturn.Properties.Add( GetButtonProps( Button3, "Button3" ) );
            dataToReturn.Properties.Add( GetButtonProps( Button4, "Button4" ) );
            dataToReturn.Properties.Add( GetButtonProps( Button5, "Button5" ) );
            dataToReturn.Properties.Add( GetButtonProps( Button6, "Button6" ) );
            dataToReturn.Properties.Add( GetButtonProps( Button7, "Button7" ) );
            dataToReturn.Properties.Add( GetButtonProps( Button8, "Button8" ) );
            dataToReturn.Properties.Add( GetButtonProps( Button9, "Button9" ) );
            dataToReturn.Properties.Add( GetButtonProps( Button10, "Button10" ) );

            SaveBaseComponentData( dataToReturn );

            return dataToReturn;
        }

        /// <summary>
        /// The value is left empty, and the button's data lives in NestedProperties, which is the
        /// same list GetXMLData returned rather than a copy.
        /// </summary>
        private ChildWindowSavedProperty GetButtonProps( ActionButtonWindow button, string buttonName )
        {
            ChildWindowSaved cwd = button.GetXMLData();
            return new ChildWindowSavedProperty( buttonName, "" ) { NestedProperties = cwd.Properties };
        }


        public override void ParentSelectedChanged( object sender, WorkflowElementSelctionChangedEventArgs e )
        {
            // When IsHotPath is true, this page's context becomes the application's current IO
            // context before the base class handles the selection.
            if ( IsHotPath() )
            {
                MainAppContext.CurrentIOContext = this._calContext;
            }
            base.ParentSelectedChanged( sender, e );
        }

        private void AttachToContext()
        {
            // DetachContext removes this handler during disposal, so the context stops calling
            // into a disposed page.
            if ( _calContext != null )
                this._calContext.Data.ChildDataChanged += this.ChildDataUpdated;
        }

        private void DetachContext()
        {
            if ( _calContext != null && _calContext.Data != null )
                this._calContext.Data.ChildDataChanged -= this.ChildDataUpdated;
        }

        public override Cal.CalIO.IContextInfo calContext
        {
            get
            {
                return this._calContext;
            }
        }

        public override void OnWorkflowReordred()
        {
            base.OnWorkflowReordred();
            // disposedValue is set at the start of ManagedDispose, so a reorder during or after
            // disposal skips the index lookup.
            if ( !disposedValue )
            {
                WorkflowContextIndex wci;
                // PathString is updated only when the parent is a Workflow that finds this page's
                // context; otherwise the old value stays.
                if ( ParentWorkflow is Workflow wf && wf.TryFindIndex( _calContext, out wci ) )
                    PathString = wci.ToString();
            }
        }

        public override void ClearData()
        {
            // Clears through the public calContext property, which returns the same _calContext
            // field.
            this.calContext.ClearData();
        }

        protected override void DoEnterComponent( bool loadComplete, bool inDesignMode )
        {
            base.DoEnterComponent( loadComplete, inDesignMode );
            if ( !disposedValue )
            {
                // The slider is created once and kept across visits. Each entry rebinds its run
                // type to MainAppContext's CurrentRunType, and DoExitComponent clears that
                // binding.
                if ( HistorySlider == null )
                {
                    HistorySlider = (SliderWindow)ChildWindowFactory.RestoreChildWindowSaved(
                        new ChildWindowSaved() { ItemType = ChildWindowTypes.SLIDER }, this, this.MainAppContext );
                }

                CalBinding.BindingOperations.SetBinding( HistorySlider.RunTypeProp, RunTypeProperty.CurrentRunTypeProperty,
                    new CalBinding.Binding( "CurrentRunType", MainAppContext ) );
            }
        }

        protected override void DoExitComponent( bool loadComplete, bool inDesignMode )
        {
            base.DoExitComponent( loadComplete, inDesignMode );
            if ( HistorySlider != null )
                HistorySlider.RunTypeProp.ClearBinding( RunTypeProperty.CurrentRunTypeProperty );
        }

        protected override void ManagedDispose()
        {
            ChildWindow[] children = null;

            // Set first so that OnWorkflowReordred and DoEnterComponent stop doing work while
            // teardown proceeds.
            disposedValue = true;

            // The children are copied out and the lists cleared under the add/remove lock; the
            // children themselves are disposed afterwards, outside the lock.
            lock ( ChildWindowAddRemoveLocker )
            {
                children = ChildWindows.ToArray();
                this._ChildWindows = null;
                this.ChildsToRestore.Clear();
            }

            if ( this.TitleProp != null )
                this.TitleProp.PropertyChanged -= UpdateTitle;
            if ( Parent != null && Parent.TitleProp != null )
                Parent.TitleProp.PropertyChanged -= UpdateTitle;

            DetachContext();

            foreach ( var item in children )
            {
                item.PropertyChanged -= this.ChildWindowPropertyChanged;
                item.Dispose();
            }

            if ( Button1 != null )
                Button1.Dispose();
            if ( Button2 != null )
                Button2.Dispose();
            if ( Button3 != null )
                Button3.Dispose();
            if ( Button4 != null )
                Button4.Dispose();
            if ( Button5 != null )
                Button5.Dispose();
            if ( Button6 != null )
                Button6.Dispose();
            if ( Button7 != null )
                Button7.Dispose();
            if ( Button8 != null )
                Button8.Dispose();
            if ( Button9 != null )
                Button9.Dispose();
            if ( Button10 != null )
                Button10.Dispose();
            if ( HistorySlider != null )
                HistorySlider.Dispose();

            Button1 = null;
            Button2 = null;
            Button3 = null;
            Button4 = null;
            Button5 = null;
            Button6 = null;
            Button7 = null;
            Button8 = null;
            Button9 = null;
            Button10 = null;
            HistorySlider = null;

            this.ChildWindows = null;
            // The context is removed from the manager that created it, then dropped together with
            // restoreData before the base class finishes disposal.
            this.MainAppContext.TheContextManager.RemoveContext(_calContext);
            _calContext = null;
            this.restoreData = null;
            base.ManagedDispose();
        }

        /// <summary>
        /// Template for a new page: its title is the localized HISTORY text plus " 1", with no
        /// layout items and empty context data.
        /// </summary>
        public static XML_DataHistory GetEmptyDataHistory()
        {
            return new XML_DataHistory()
            {
                Title = Localizer.LOC( "HISTORY" ) + " " + 1.ToString(),
                Type = XML_DataHistoryType.DataHistory,
                LayoutItems = new List<ChildWindowSaved>(),
                saveData = new XML_ContextData()
            };
        }

        /// <summary>
        /// Returns null whenever _calContext is null, such as after disposal.
        /// </summary>
        public override CalContext GetSelectedContext()
        {
            return _calContext;
        }
    }
}
