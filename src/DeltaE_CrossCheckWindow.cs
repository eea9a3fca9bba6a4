/*
 * Child window that compares every measurement of the selected data set against every other one,
 * in a square grid of PointComparision objects. InitDataSet picks the data set from the current
 * run type and moves the DataPointsUpdated subscription from the old set to the new one.
 * UpdateBindings then rebuilds the grid, and the ComparisionArray setter disposes the previous
 * grid. Both constructors run InitDataSet and then UpdateBindings, as do a change of
 * CurrentRunType and a change of the context's ChildCalContext. The second constructor lets
 * subclasses pass their own window type while keeping the same chart subtypes and run types.
 */
namespace CalMAN_Workflow
{
    using System;
    using System.Media;
    using System.Windows.Forms;
    using System.Xml.Schema;
    using Cal.CalIO;
    using CalAppPlatform;
    using CalBinding;

    public class DeltaE_CrossCheckWindow : ChildWindow
    {
        public DeltaE_CrossCheckWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) 
          : base(
                newContext,
                ChildWindowTypes.dE_CrossCheck,
                parent,
                restoreData,
                new[]
          {
              ChartSubType.RGB, ChartSubType.CIExy, ChartSubType.Luminance, ChartSubType.Gamma, ChartSubType.CCT,
              ChartSubType.Red, ChartSubType.Green, ChartSubType.Blue, ChartSubType.Yellow, ChartSubType.Magenta, ChartSubType
                  .Cyan
          }, new[] { RunType.GrayScale, RunType.ColorCheck }
                )
        {
            // The handlers are attached first so that later run-type or context changes reload the
            // set. InitDataSet must come before UpdateBindings because the grid is built from
            // CurrentDataset.
            RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;
            childWindowContext.PropertyChanged += DataSourceProp_PropertyChanged;
            this.InitDataSet();
            this.UpdateBindings();
        }

        #region Delta Common Members

        /// <summary>
        /// Used by subclasses such as ECDIS_CheckWindow to supply their own window type. Apart from
        /// that it matches the public constructor.
        /// </summary>
        public DeltaE_CrossCheckWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData, ChildWindowTypes windowType) 
          : base(
                  newContext,
                  windowType,
                  parent,
                  restoreData,
                  new[]
            {
                ChartSubType.RGB, ChartSubType.CIExy, ChartSubType.Luminance, ChartSubType.Gamma, ChartSubType.CCT,
                ChartSubType.Red, ChartSubType.Green, ChartSubType.Blue, ChartSubType.Yellow, ChartSubType.Magenta,
                ChartSubType.Cyan
            }, new[] { RunType.GrayScale, RunType.ColorCheck }
                  )
        {
            RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;
            childWindowContext.PropertyChanged += DataSourceProp_PropertyChanged;
            this.InitDataSet();     
            this.UpdateBindings();
        }

        /// <summary>
        /// Only a change of CurrentRunType reloads the data set and rebuilds the grid. Other
        /// property names are ignored.
        /// </summary>
        private void RunTypeProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentRunType":
                this.InitDataSet();     
                this.UpdateBindings();
                break;
            }
        }

        /// <summary>
        /// Attached to CurrentDataset.DataPointsUpdated in InitDataSet. It rebuilds the whole grid,
        /// because the grid's size comes from the current point count.
        /// </summary>
        private void DataPointsUpdated(object sender, EventArgs e)
        {
            UpdateBindings();
        }

        private void SubTypeProps_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private void DataSourceProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ChildCalContext":
                InRestore = true; // don't save while we are reloading
                InitDataSet(); // redoes all the references
                InRestore = false;
                // UpdateBindings runs after InRestore is cleared, so the rebuilt grid is not
                // treated as part of the restore.
                UpdateBindings();
                break;
            }
        }

        /// <summary>
        /// Builds a count×count grid in which cell [row, col] compares measurement row with
        /// measurement col, including the diagonal where a point meets itself; 3 measurements give
        /// 9 comparisons. Each entry is cast directly to MeasureDataPoint, so the set must hold
        /// only that type. Every cell shares the context's Options for its color space.
        /// </summary>
        private void UpdateBindings()
        {
            // An empty set gives a 0×0 grid, and the old grid is still replaced and disposed.
            var count = CurrentDataset.Measurements.Count;
            var tempArray = new PointComparision[count, count];
            for (var row = 0; row < count; row++)
            {
                for (var col = 0; col < count; col++)
                {
                    tempArray[row, col] = new PointComparision(
                        (MeasureDataPoint)CurrentDataset.Measurements[row],
                        (MeasureDataPoint)CurrentDataset.Measurements[col], this.childWindowContext.ChildCalContext.Options);
                }
            }
              
            this.ComparisionArray = tempArray;
        }

        private CalDataSet _CurrentDataset;
        /// <summary>
        /// Set only by InitDataSet. It raises a notification only when the reference actually
        /// changes.
        /// </summary>
        public CalDataSet CurrentDataset
        {
            get { return _CurrentDataset; }
            set
            {
                if (this._CurrentDataset != value)
                {
                    this._CurrentDataset = value;
                    OnPropertyChanged("CurrentDataset");
                    
                }
            }
        }

        private PointComparision[,] _ComparisionArray;

        /// <summary>
        /// The new grid is stored and announced first, and the old grid is disposed only after
        /// that. Assigning the same array again does nothing.
        /// </summary>
        public PointComparision[,] ComparisionArray
        {
            get { return _ComparisionArray; }
            set
            {
                if (value != _ComparisionArray)
                {
                    var oldArray = _ComparisionArray;
                    _ComparisionArray = value;
                    this.OnPropertyChanged("ComparisionArray");
                    disposeOldArray(oldArray);
                }
            }
        }

        /// <summary>
        /// Calls Dispose on every cell of the old grid. A null array, as on the first assignment,
        /// is skipped.
        /// </summary>
        private static void disposeOldArray(PointComparision[,] array)
        {
            if (array != null)
            {
                for (var i = 0; i < array.GetLength(0); i++)
                {
                    for (var j = 0; j < array.GetLength(1); j++)
                    {
                        array[i,j].Dispose();
                    }
                }
            }

        }

        /// <summary>
        /// Picks the set for the current run type from ChildCalContext.Data. Run types without a
        /// case, ANSI for example, fall back to the gray scale set. The handler is detached from
        /// the previous set first, so a replaced set stops notifying this window. If the same set
        /// is chosen again, it ends up subscribed once, not twice.
        /// </summary>
        protected void InitDataSet()
        {
            if (CurrentDataset != null)
            {
                CurrentDataset.DataPointsUpdated-= DataPointsUpdated;

            }
            switch (RunTypeProp.CurrentRunType)
            {
                case RunType.GrayScale:
                    {
                        CurrentDataset = childWindowContext.ChildCalContext.Data.GrayScaleData;
                        break;
                    }
                case RunType.Gamut:
                    {
                        CurrentDataset = childWindowContext.ChildCalContext.Data.GamutData;
                        break;
                    }
                case RunType.GamutLuminance:
                    {
                        CurrentDataset = childWindowContext.ChildCalContext.Data.GamutLuminanceData;
                        break;
                    }
                case RunType.GamutSaturation:
                    {
                        CurrentDataset = childWindowContext.ChildCalContext.Data.GamutSaturationData;
                        break;
                    }
                case RunType.ColorCheck:
                    {
                        CurrentDataset = childWindowContext.ChildCalContext.Data.ColorCheckerData;
                        break;
                    }
                case RunType.Cube:
                    {
                        CurrentDataset = childWindowContext.ChildCalContext.Data.CubeData;
                        break;
                    }
                case RunType.Spectrum:
                    {
                        CurrentDataset = childWindowContext.ChildCalContext.Data.SpectrumData;
                        break;
                    }
                case RunType.CGT:
                    {
                        CurrentDataset = childWindowContext.ChildCalContext.Data.CGTData;
                        break;
                    }
                default:
                    CurrentDataset = childWindowContext.ChildCalContext.Data.GrayScaleData;
                    break;
            }
            // Precondition: the selected set must be non-null, or subscribing here throws.
            CurrentDataset.DataPointsUpdated += DataPointsUpdated;
        }
        #endregion

    }
}
