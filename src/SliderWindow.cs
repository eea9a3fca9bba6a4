/*
 * Binds a calibration data set, chosen by the current run type, to this window and mirrors that
 * set's pattern cursor and run index as SliderValue and RunValue. The constructor listens for run
 * type changes and calls ResetDataSetBinding, and each new bound set reaches DataSetChanged, which
 * moves the CursorMoved handler from the old set to the new one, seeds the cached values and
 * rebinds SliderPoints. Writing SliderValue or RunValue does not store the value: it disables the
 * slider and queues an asynchronous pattern command, whose completion callback re-reads the cursor
 * and re-enables the slider. The cached fields change only in DataSetChanged, CursorMoved and
 * ReEnableSlider.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;
    using CalBinding;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Markup;

    public class SliderWindow : ChildWindow
    {
        /// <summary>
        /// CurrentOptions and CurrentDataSet share the DataSetChanged callback; when an options
        /// change arrives, its values are not CalDataSet instances, so both casts there give null
        /// and the callback does nothing.
        /// </summary>
        public static readonly SimpleDependencyProperty CurrentOptionsProperty = SimpleDependencyProperty.Register("CurrentOptions", typeof(Cal.CalIO.IOptions), typeof(SliderWindow), new PropertyChangedCallback(DataSetChanged));
        public static readonly SimpleDependencyProperty CurrentDataSetProperty = SimpleDependencyProperty.Register("CurrentDataSet", typeof(Cal.CalIO.CalDataSet), typeof(SliderWindow), new PropertyChangedCallback(DataSetChanged));
        /// <summary>
        /// DataSetChanged rebinds this to the current data set's FilteredPoints or Measurements
        /// each time a non-null data set arrives.
        /// </summary>
        public static readonly SimpleDependencyProperty SliderPointsProperty = SimpleDependencyProperty.Register("SliderPoints", typeof(System.Collections.Generic.IEnumerable<Cal.CalIO.MeasureDataPoint>), typeof(SliderWindow), new PropertyChangedCallback(SliderPointsReset));

        private bool _IsSliderEnabled;
        /// <summary>
        /// -1 stands for no run index and is kept while the bound data set is not an
        /// IMultiRunDataSet.
        /// </summary>
        private int _RunValue = -1;
        private int _SliderValue = -1;

        /// <summary>
        /// The base receives the SLIDER window type, the single NA chart subtype and the run types
        /// this window accepts. The handler is attached before the first binding so that later run
        /// type changes rebind, and the slider starts enabled because no command is pending yet.
        /// </summary>
        public SliderWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, CalMAN_Workflow.ChildWindowSaved saveData) : base(childContext, CalMAN_Workflow.ChildWindowTypes.SLIDER, parent, saveData, new ChartSubType[] {
            ChartSubType.NA}, new Cal.CalIO.RunType[] {
            Cal.CalIO.RunType.GRAYSCALE,
            Cal.CalIO.RunType.GAMUT,
            Cal.CalIO.RunType.GAMUT_LUMINANCE,
            Cal.CalIO.RunType.GAMUT_SAT,
            Cal.CalIO.RunType.CUBE,
            Cal.CalIO.RunType.CGT,
            Cal.CalIO.RunType.SPECTRUM,
            Cal.CalIO.RunType.COLORCHECKER,
            Cal.CalIO.RunType.UNIFORMITY,
            Cal.CalIO.RunType.HISTORY})
        {
            this.RunTypeProp.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.RunTypeProp_PropertyChanged);
            this.ResetDataSetBinding();
            this.IsSliderEnabled = true;
        }

        /// <summary>
        /// Each case binds CurrentDataSetProperty to a different data set path on
        /// childWindowContext; DataSetChanged, registered as that property's change callback, then
        /// handles the swap.
        /// </summary>
        private void ResetDataSetBinding()
        {
            // reset data binding
            switch (this.RunTypeProp.CurrentRunType)
            {
                case(RunType.SPECTRUM):
                    this.SetBinding(SliderWindow.CurrentDataSetProperty, new Binding("ChildCalContext.Data.SpectrumData") { Source = this.childWindowContext });
                    break;
                case RunType.GAMUT_LUMINANCE:
                    this.SetBinding(SliderWindow.CurrentDataSetProperty, new Binding("ChildCalContext.Data.GamutLuminanceData") { Source = this.childWindowContext });
                    break;
                case RunType.GAMUT_SAT:
                    this.SetBinding(SliderWindow.CurrentDataSetProperty, new Binding("ChildCalContext.Data.GamutSaturationData") { Source = this.childWindowContext });
                    break;
                case RunType.GAMUT:
                    this.SetBinding(SliderWindow.CurrentDataSetProperty, new Binding("ChildCalContext.Data.GamutData") { Source = this.childWindowContext });
                    break;
                case RunType.COLORCHECKER:
                    this.SetBinding(SliderWindow.CurrentDataSetProperty, new Binding("ChildCalContext.Data.ColorCheckerData") { Source = this.childWindowContext });
                    break;
                case RunType.CUBE:
                    this.SetBinding(SliderWindow.CurrentDataSetProperty, new Binding("ChildCalContext.Data.CubeData") { Source = this.childWindowContext });
                    break;
                case RunType.UNIFORMITY:
                    this.SetBinding(SliderWindow.CurrentDataSetProperty, new Binding("ChildCalContext.Data.UniformityData") { Source = this.childWindowContext });
                    break;
                case RunType.CGT:
                    this.SetBinding(SliderWindow.CurrentDataSetProperty, new Binding("ChildCalContext.Data.CGTData") { Source = this.childWindowContext });
                    break;
                case RunType.HISTORY:
                    this.SetBinding(SliderWindow.CurrentDataSetProperty, new Binding("ChildCalContext.Data.HistoryData") { Source = this.childWindowContext });
                    break;
                // GRAYSCALE and any run type not listed above fall through to the grayscale data.
                default:
                    this.SetBinding(SliderWindow.CurrentDataSetProperty, new Binding("ChildCalContext.Data.GrayScaleData") { Source = this.childWindowContext });
                    break;
            }

            // always set options
            this.SetBinding(SliderWindow.CurrentOptionsProperty, new Binding("ChildCalContext.Options") { Source = this.childWindowContext });
        }

        public Cal.CalIO.IOptions CurrentOptions
        {
            get
            {
                return (Cal.CalIO.IOptions)GetValue(SliderWindow.CurrentOptionsProperty);
            }
            set
            {
                this.SetValue(SliderWindow.CurrentOptionsProperty, value);
            }
        }

        public Cal.CalIO.CalDataSet CurrentDataSet
        {
            get
            {
                return (Cal.CalIO.CalDataSet)GetValue(SliderWindow.CurrentDataSetProperty);
            }
            set
            {
                this.SetValue(SliderWindow.CurrentDataSetProperty, value);
            }
        }

        public System.Collections.Generic.IEnumerable<Cal.CalIO.MeasureDataPoint> SliderPoints
        {
            get
            {
                return (System.Collections.Generic.IEnumerable<Cal.CalIO.MeasureDataPoint>)GetValue(SliderWindow.SliderPointsProperty);
            }
            set
            {
                this.SetValue(SliderWindow.SliderPointsProperty, value);
            }
        }

        static private void SliderPointsReset(SimpleDependencyObject propertyOwner, DependencyPropertyChangedEventArgs e)
        {
            System.Collections.Generic.IEnumerable<Cal.CalIO.MeasureDataPoint> ov = e.OldValue as System.Collections.Generic.IEnumerable<Cal.CalIO.MeasureDataPoint>;
            System.Collections.Generic.IEnumerable<Cal.CalIO.MeasureDataPoint> nv = e.NewValue as System.Collections.Generic.IEnumerable<Cal.CalIO.MeasureDataPoint>;
        }

        /// <summary>
        /// Shared by both registered properties, so it acts only when the owner is a SliderWindow
        /// and the old or new value is a CalDataSet.
        /// </summary>
        static private void DataSetChanged(SimpleDependencyObject propertyOwner, DependencyPropertyChangedEventArgs e)
        {
            if (propertyOwner is SliderWindow)
            {
                Cal.CalIO.CalDataSet oldDataSet = e.OldValue as Cal.CalIO.CalDataSet;
                Cal.CalIO.CalDataSet newDataSet = e.NewValue as Cal.CalIO.CalDataSet;

                SliderWindow mySliderWindow = propertyOwner as SliderWindow;

                // change cursor moved handlers
                if (oldDataSet != null)
                {
                    // Detaching first stops a replaced set from firing CursorMoved into this
                    // window and overwriting the slider with positions from stale data.
                    oldDataSet.CursorMoved -= mySliderWindow.CursorMoved;
                }

                if (newDataSet != null)
                {
                    newDataSet.CursorMoved += mySliderWindow.CursorMoved;
                    // The fields are written directly because the public setters would send a
                    // pattern command instead of recording the value.
                    mySliderWindow._SliderValue = newDataSet.PatternCursor;
                    if (newDataSet is Cal.CalIO.IMultiRunDataSet)
                    {
                        mySliderWindow._RunValue = (newDataSet as Cal.CalIO.IMultiRunDataSet).CurrentRunIndex;
                    }
                    else
                    {
                        // A single-run set resets the run index so a value from a previous
                        // multi-run set does not linger.
                        mySliderWindow._RunValue = -1;
                    }
                    // Both notifications follow after both fields are set, so listeners read a
                    // consistent pair.
                    mySliderWindow.OnPropertyChanged("SliderValue");
                    mySliderWindow.OnPropertyChanged("RunValue");

                    // The old points binding is cleared before a new path is chosen; filterable
                    // sets expose FilteredPoints, others Measurements.
                    mySliderWindow.ClearBinding(SliderWindow.SliderPointsProperty);
                    if (mySliderWindow.CurrentDataSet is Cal.CalIO.IFilterableDataset)
                    {
                        mySliderWindow.SetBinding(SliderWindow.SliderPointsProperty, new Binding("CurrentDataSet.FilteredPoints") { Source = mySliderWindow });
                    }
                    else
                    {
                        mySliderWindow.SetBinding(SliderWindow.SliderPointsProperty, new Binding("CurrentDataSet.Measurements") { Source = mySliderWindow });
                    }
                }
            }
        }

        /// <summary>
        /// Only CurrentRunType changes trigger a rebind; other property changes on RunTypeProp are
        /// ignored.
        /// </summary>
        void RunTypeProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "CurrentRunType")
            {
                this.ResetDataSetBinding();
            }
        }

        /// <summary>
        /// The getter returns the cached index, not the last value written. Setting RunValue to 2
        /// leaves the getter unchanged until CursorMoved or DataSetChanged records the data set's
        /// CurrentRunIndex.
        /// </summary>
        public int RunValue
        { 
            get
            {
                return this._RunValue;
            }
            set
            {
                this.UpdateDataSetForRunValue(value);
            }
        }

        /// <summary>
        /// Same as RunValue: a write asks the pattern source to move, and the getter follows the
        /// data set's cursor once it reports.
        /// </summary>
        public int SliderValue
        {
            get
            {
                return this._SliderValue;
            }
            set
            {
                this.UpdateDataSetForSlideValue(value);
            }
        }

        /// <summary>
        /// If ChildCalContext is not a CalContext, nothing is sent and the slider stays enabled.
        /// Otherwise the slider is disabled before queueing so further moves cannot stack commands
        /// while one runs, and the completion delegate re-enables it.
        /// </summary>
        private void UpdateDataSetForSlideValue(int value)
        {
            Cal.CalIO.CalContext IO_Context = this.childWindowContext.ChildCalContext as Cal.CalIO.CalContext;
            if (IO_Context != null)
            {
                this.IsSliderEnabled = false;
                Cal.CalIO.ContextIOCommand cmd = new Cal.CalIO.ContextIOCommand(new Cal.CalIO.PatternSourceDirectCommand(this.RunTypeProp.CurrentRunType, value, Cal.CalIO.PatternShowTypes.HIGHLIGHT), IO_Context, delegate(object a)
                    {
                        this.ReEnableSlider();
                    }, null);
                Cal.CalIO.IOManager.Instance.ExecuteAsyncCommand(cmd);
            }
        }

        /// <summary>
        /// Sends the new run index together with the cached pattern position, so the cursor keeps
        /// its place while the run changes.
        /// </summary>
        private void UpdateDataSetForRunValue(int value)
        {
            Cal.CalIO.CalContext IO_Context = this.childWindowContext.ChildCalContext as Cal.CalIO.CalContext;
            if (IO_Context != null)
            {
                this.IsSliderEnabled = false;
                Cal.CalIO.ContextIOCommand cmd = new Cal.CalIO.ContextIOCommand(new Cal.CalIO.PatternSourceDirectCommand(this.RunTypeProp.CurrentRunType, this.SliderValue, value, Cal.CalIO.PatternShowTypes.HIGHLIGHT), IO_Context, delegate(object a)
                    {
                        this.ReEnableSlider();
                    }, null);
                Cal.CalIO.IOManager.Instance.ExecuteAsyncCommand(cmd);
            }
        }

        /// <summary>
        /// Raised by the bound data set. The run index is refreshed only for multi-run sets;
        /// otherwise it keeps the -1 set by DataSetChanged. Both notifications are raised in every
        /// case.
        /// </summary>
        void CursorMoved(object sender, Cal.CalIO.PatternCursorEventArgs e)
        {
            this._SliderValue = e.CursorPosition;
            if(this.CurrentDataSet is Cal.CalIO.IMultiRunDataSet)
            {
                this._RunValue = (this.CurrentDataSet as Cal.CalIO.IMultiRunDataSet).CurrentRunIndex;
            }
            this.OnPropertyChanged("SliderValue");
            this.OnPropertyChanged("RunValue");
        }

        /// <summary>
        /// Overload with the RunWorkerCompleted handler signature; it ignores its arguments and
        /// forwards to the parameterless version.
        /// </summary>
        void ReEnableSlider(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.ReEnableSlider();
        }

        /// <summary>
        /// Re-reads the cursor from the data set so the displayed value matches the data set's
        /// cursor after the command rather than the requested position. Only SliderValue is
        /// refreshed here; RunValue waits for CursorMoved. The slider is re-enabled even when no
        /// data set is bound.
        /// </summary>
        void ReEnableSlider()
        {
            if(this.CurrentDataSet != null)
            {
                this._SliderValue = this.CurrentDataSet.GetCursorPosition();
                this.OnPropertyChanged("SliderValue");
            }

            this.IsSliderEnabled = true;
        }

        /// <summary>
        /// The setter raises a notification only on an actual change, so the constructor's first
        /// assignment of true over the default false notifies once and repeated writes stay silent.
        /// </summary>
        public bool IsSliderEnabled
        {
            get
            {
                return this._IsSliderEnabled;
            }
            set
            {
                if (this._IsSliderEnabled != value)
                {
                    this._IsSliderEnabled = value;
                    this.OnPropertyChanged("IsSliderEnabled");
                }
            }
        }
    }
}
