/*
 * Data field child window that displays a value taken from a chosen data provider. The constructor
 * creates and restores its read-only, field-chooser, enable-logic, scaling, alignment, tab-stop
 * and conditional-action properties and registers them with the base collections. It then binds
 * two dependency properties to the chooser's data source: the selected field name and the field's
 * current value. Changes to read-only, to the selected scaling, to the format string, or a
 * non-null new field value raise UpdateVisualsRequest so a listening view can redraw. A change of
 * field name rewrites a format string that is still in the default "name: {0}" form.
 */
using System;
using System.Collections.Generic;

using CalBinding;
using CalAppPlatform;
using Cal.CalIO;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Datafield text displayed in design window.
    /// </summary>
    public class DataFieldWindow : ChildWindow, IChangeVisualsRequest
    {
        public TabStopProperty TabStopProp { get; private set; }
        public DataProviderProperty FieldChooserProp { get; private set; }
        public ScalingProperty ScalingProp { get; private set; }
        public TextAlignmentProperty TextAlignmentProp { get; private set; }
        public CheckBoxProperty ReadOnlyCheckBoxProp { get; private set; }
        public PostActionProperty ConditionalActionProperty { get; private set; }
        public GenericBoolLogicProperty EnableLogic { get; private set; }

        /// <summary>
        /// Datafield window constructor. Parameters allow for the creation of the datafield window handle.
        /// </summary>
        /// <param name="newContext"> Allows access to child window properties for accesss to context generated during window design.</param>
        /// <param name="parent"> Parent workflow displayed window to manage, manage parent and children workflow functions.</param>
        /// <param name="restoreData"> Datafield window xml information. </param>
        public DataFieldWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) :
            base(newContext, ChildWindowTypes.DATAFIELD, parent, restoreData, new ChartSubType[1], new RunType[] { (RunType)11 })
        {
            // Read-only option, restored and then added to the base checkbox list.
            ReadOnlyCheckBoxProp = new CheckBoxProperty(CheckBoxTypes.ReadOnly);
            ReadOnlyCheckBoxProp.RestoreData(restoreData);
            CheckBoxProps.CheckBoxes.Add(ReadOnlyCheckBoxProp);

            // Toggling read-only changes how the field is drawn, so any change to this checkbox
            // raises a visuals request.
            ReadOnlyCheckBoxProp.PropertyChanged += ReadOnlyCheckBoxProp_PropertyChanged; ;

            
           
            // create get location of the source for the data field text
            FieldChooserProp = new DataProviderProperty(childWindowContext);
            // Restored before its handler is attached, so notifications raised during this restore
            // do not reach FieldChooserPropertyChanged.
            FieldChooserProp.RestoreData(restoreData);
            FieldChooserProp.PropertyChanged += FieldChooserPropertyChanged;
            _Properties.Add(FieldChooserProp);



            EnableLogic = new GenericBoolLogicProperty(newContext, restoreData, Localizer.LOC("ENABLED_CONDITION"));
            _Properties.Add(EnableLogic);

            // Four scaling modes are offered, with ShrinkToHeight as the default before restored
            // data is applied.
            ScalingProp = 
                new ScalingProperty(new ScalingTypes[] 
                { 
                    ScalingTypes.ShrinkToFit, 
                    ScalingTypes.FixedSize ,
                    ScalingTypes.ShrinkToHeight ,
                    ScalingTypes.MultiLineShrinkToHeight
                }, ScalingTypes.ShrinkToHeight);

            ScalingProp.RestoreData(restoreData);
            // Only a change of SelectedScaling raises a visuals request.
            ScalingProp.PropertyChanged += ScalingProp_PropertyChanged;
            _Properties.Add(ScalingProp);

          


            TextAlignmentProp = new TextAlignmentProperty();
            TextAlignmentProp.RestoreData(restoreData);
            _Properties.Add(TextAlignmentProp);

            TabStopProp = new TabStopProperty();
            TabStopProp.RestoreData(restoreData);
            _Properties.Add(TabStopProp);

            ConditionalActionProperty = new PostActionProperty(newContext.TheAppContext, newContext.ParentWorkflow, newContext.ContainingComponent);
            ConditionalActionProperty.RestoreData(restoreData);
            _Properties.Add(ConditionalActionProperty);


            // The path runs through this window's own FieldChooserProp, so a change of data source
            // or of its selected property name both update SourceFieldName and fire
            // CurrentFieldNameChanged.
            SetBinding(CurrentFieldNameProperty, new Binding("FieldChooserProp.MyDataSource.CurrentPropertyName") { Source = this });
            // Keeps CurrentDataField equal to the source's current value, and each new non-null
            // value fires FieldChanged.
            SetBinding(CurrentDataFieldProperty, new Binding("MyDataSource.PropertyValue") { Source = FieldChooserProp });

            OnVisualsRequest();
        }

        private void ReadOnlyCheckBoxProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           
            OnVisualsRequest();

        }

        /// <summary>
        /// Raised by OnVisualsRequest whenever the displayed text needs redrawing.
        /// </summary>
        public event EventHandler UpdateVisualsRequest;

        public IFieldValue CurrentDataField
        {
            get { return (IFieldValue)GetValue(CurrentDataFieldProperty);  }
            set { SetValue(CurrentDataFieldProperty, value); }
        }
        
        /// <summary>
        /// Registered with FieldChanged, so every value pushed through the binding above reaches
        /// the window.
        /// </summary>
        public static readonly SimpleDependencyProperty CurrentDataFieldProperty =
            SimpleDependencyProperty.Register("CurrentDataField", typeof(IFieldValue), typeof(DataFieldWindow), 
            new PropertyChangedCallback(FieldChanged));

        private static void FieldChanged(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var window = obj as DataFieldWindow;
            if (window != null)
            {
                // A null value from the source raises no visuals request.
                if (e.NewValue != null)
                {
                    window.OnVisualsRequest();
                }
            }
        }

        private void ScalingProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedScaling")
            {
                OnVisualsRequest();
            }
        }

        void FieldChooserPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only format-string changes matter here; other chooser notifications are ignored.
            if (e.PropertyName == "DataFieldFormatString")        
            {
                OnVisualsRequest();
            }
        }

        private string _DataFieldContent;
        public string DataFieldContent
        {
            get { return _DataFieldContent; }
            set
            {
                // A null assignment leaves the stored text unchanged but still raises the
                // notification; for example, with "A" stored, setting null keeps "A" and raises
                // DataFieldContent.
                if (_DataFieldContent != value)
                {
                    if (value != null)
                    {
                        _DataFieldContent = value;
                    }
                    OnPropertyChanged("DataFieldContent");
                }
            }
           
        }
      

        protected string SourceFieldName
        {
            get { return (string)GetValue(CurrentFieldNameProperty); }
            set { SetValue(CurrentFieldNameProperty, value); }
        }
        
        /// <summary>
        /// The callback treats both old and new values as string key/value pairs.
        /// </summary>
        protected static SimpleDependencyProperty CurrentFieldNameProperty =
            SimpleDependencyProperty.Register("SourceFieldName", typeof(KeyValuePair<string, string>),
            typeof(DataFieldWindow), new PropertyChangedCallback(CurrentFieldNameChanged));

        protected static void CurrentFieldNameChanged(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback does nothing for objects that are not DataFieldWindow instances.
            if (d is DataFieldWindow)
            {
                (d as DataFieldWindow).UpdateFieldFormat(e);
            }
        }

        protected void UpdateFieldFormat(DependencyPropertyChangedEventArgs e)
        {
            var old = (KeyValuePair<string, string>)e.OldValue;
            var newKey = (KeyValuePair<string, string>)e.NewValue;

            // Only a default-shaped format is rewritten; for example, "Temp: {0}" with old value
            // "Temp" and new value "Gain" becomes "Gain: {0}", while a custom format is left as it
            // is.
            if (FieldChooserProp.DataFieldFormatString == String.Format("{0}: {1}", old.Value, @"{0}"))
            {
                FieldChooserProp.DataFieldFormatString = String.Format("{0}: {1}", newKey.Value, @"{0}");
            }

            // Choosing the "Custom Date" key loads the saved custom format from DateTimeSource
            // into the chooser's date format.
            if (newKey.Key == "Custom Date")
            {
                FieldChooserProp.DateFieldFormatString = DateTimeSource._CutomSavedFormat;
            }
           
        }

        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            // The base restores first, then the local properties, and EnableLogic last.
            base.RestoreChildWindow2(restoreData);
            RestoreLocalData(restoreData);

            EnableLogic.RestoreData(restoreData);
        }

        private void RestoreLocalData(ChildWindowSaved restoreData)
        {
            // InRestore brackets the re-reading of the chooser, scaling and conditional action;
            // alignment and tab stop are not re-read here.
            InRestore = true;

            FieldChooserProp.RestoreData(restoreData);
            ScalingProp.RestoreData(restoreData);
            ConditionalActionProperty.RestoreData(restoreData);

            InRestore = false;
        }

        protected override void DisposeManaged()
        {
            // Needed to prevent access to context during shutdown.
            FieldChooserProp.PropertyChanged -= FieldChooserPropertyChanged;
            // Each handler attached in the constructor is removed, and EnableLogic is disposed
            // before the base.
            ScalingProp.PropertyChanged -= ScalingProp_PropertyChanged;
            ReadOnlyCheckBoxProp.PropertyChanged -= ReadOnlyCheckBoxProp_PropertyChanged;
            EnableLogic.Dispose();
            base.DisposeManaged();
        }

        private void OnVisualsRequest()
        {
            // With no subscribers this does nothing.
            if (UpdateVisualsRequest != null)
            {
                UpdateVisualsRequest(this, new EventArgs());
            }
        }
    }
}
