/*
 * Check window that fixes the run type to ColorCheck and grades the color checker measurements
 * against pass limits. It removes RunTypeProp from the base's _Properties collection and reruns
 * CheckAllErrors on each DataChanged of the current set. CheckAllErrors fills three message lists
 * (color error, luminance error and pairs measured too close) using the comparison grid built by
 * the base class. It also sets AllSet and Passed. A list with no findings holds the single entry
 * "none".
 */
namespace CalMAN_Workflow
{
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using Cal.CalIO;
    using System;
    using CalAppPlatform;


    public class ECDIS_CheckWindow : DeltaE_CrossCheckWindow
    {
        public ECDIS_CheckWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) 
          : base(
                newContext,
                parent,
                restoreData,
                ChildWindowTypes.ECDIS_Check)
        {
            // If this changes the run type, the base handler reloads CurrentDataset as the color
            // checker set and rebuilds the grid before the subscription and first check below.
            RunTypeProp.CurrentRunType = RunType.ColorCheck;
            this._Properties.Remove(this.RunTypeProp);
            // DisposeManaged detaches this handler from CurrentDataset.
            CurrentDataset.DataChanged += CurrentDataset_DataChanged;
            CheckAllErrors();
        }

        void CurrentDataset_DataChanged(object sender, System.EventArgs e)
        {
            CheckAllErrors();
        }

        /// <summary>
        /// Unset points only clear AllSet. For each set point, a luminance-compensated dE76 above 8
        /// is a color error. For the point labelled black (in any letter case), Y above 0.52 is a
        /// luminance error. For any other point, a relative Yn error above 20% is a luminance
        /// error. Each point is also checked against earlier points for pairs that are too close.
        /// </summary>
        private void CheckAllErrors()
        {
            var deErrs = new List<string>();
            var dlErrs = new List<string>();
            var deCrossErrs = new List<string>();
            bool allSet = true;
            for (var i=0; i < CurrentDataset.Measurements.Count; i++)
            {
                var point = CurrentDataset.Measurements[i] as MeasureDataPoint;
                if (point.IsSet)
                {
                    if (point.dE76_Lab_LuminanceCompensated > 8)
                    {
                        deErrs.Add(point.Label + " - dC " + point.dE76_Lab_LuminanceCompensated.ToString("0.0"));
                    }

                    if (string.Equals(point.Label, "black", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (point.Y > .52)
                        {
                            dlErrs.Add(point.Label + " - " + point.Y + " " + Localizer.LOC("CDM"));
                        }
                    }
                    else
                    {
                        // Example: Target_Yn 0.50 and Yn 0.38 give |−0.12| / 0.50 = 0.24, which is
                        // above 0.20, so the point is listed with the ratio formatted as a
                        // percentage to one decimal.
                        var ratio = Math.Abs(point.Target_Yn - point.Yn) / point.Target_Yn;
                        if (ratio > .20)
                        {
                            dlErrs.Add(point.Label + " - " + ratio.ToString("P1"));
                        }
                    }
                    // Cell [j, i] pairs earlier point j (Point1) with point i (Point2), for j from
                    // 1 to i−1, so index 0 is never a partner. The break keeps at most one
                    // cross-check message per point.
                    for (var j = 1; j < i; j++)
                    {
                        if (ComparisionArray[j,i].Point2.IsSet)
                        {
                            // Pairs whose targets are more than 20 dE76 apart must measure at
                            // least 10 apart. Example: target 25 and measured 8 is an error. A
                            // minimum of 0 can never be undercut by a dE76 distance.
                            var deMin = deMinTarget(j, i);
                            if (ComparisionArray[j,i].dE.dE76_Lab < deMin)
                            {
                                deCrossErrs.Add(ComparisionArray[j,i].Point1.Label + " - " + ComparisionArray[j,i].Point2.Label +
                                                " dE " + ComparisionArray[j,i].dE.dE76_Lab);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    allSet = false;
                }
            }
            AllSet = allSet;
            // Passed is computed before the "none" placeholders are added, because those would
            // make the counts non-zero.
            Passed = allSet && deErrs.Count == 0 && dlErrs.Count == 0 && deCrossErrs.Count == 0;
            if (deErrs.Count == 0)
            {
                deErrs.Add("none");
            }
            if (dlErrs.Count == 0)
            {
                dlErrs.Add("none");
            }
            if (deCrossErrs.Count == 0)
            {
                deCrossErrs.Add("none");
            }
            // New collections are created on every run, so each setter's reference check always
            // sees a change and raises a notification.
            DeRangeList = new ReadOnlyCollection<string>(deErrs);
            LuminanceRangeList = new ReadOnlyCollection<string>(dlErrs);
            CrossCheckList = new ReadOnlyCollection<string>(deCrossErrs);

        }

        private double deMinTarget(int row, int col)
        {
            if (ComparisionArray[row,col].Target_dE.dE76_Lab > 20)
            {
                return 10;
            }
            return 0;
        }
        private bool MatchLabels(PointComparision comp, string label1, string label2)
        {
            return (comp.Point1.Label == label1 && comp.Point2.Label == label2) || (comp.Point2.Label == label1 && comp.Point1.Label == label2);
        }


        #region Properties
        /// <summary>
        /// Empty until the constructor's first CheckAllErrors call replaces it.
        /// </summary>
        private ReadOnlyCollection<string> _DeRange=new ReadOnlyCollection<string>(new string[0]);

        public ReadOnlyCollection<string> DeRangeList
        {
            get { return _DeRange; }
            set
            {
                if (value != _DeRange)
                {
                    _DeRange = value;
                    this.OnPropertyChanged("DeRangeList");
                }
            }
        }

        private ReadOnlyCollection<string> _LuminanceRange = new ReadOnlyCollection<string>(new string[0]);

        public ReadOnlyCollection<string> LuminanceRangeList
        {
            get { return _LuminanceRange; }
            set
            {
                if (value != _LuminanceRange)
                {
                    _LuminanceRange = value;
                    this.OnPropertyChanged("LuminanceRangeList");
                }
            }
        }

        private ReadOnlyCollection<string> _CrossCheck= new ReadOnlyCollection<string>(new string[0]);

        public ReadOnlyCollection<string> CrossCheckList
        {
            get { return _CrossCheck; }
            set
            {
                if (value != _CrossCheck)
                {
                    _CrossCheck = value;
                    this.OnPropertyChanged("CrossCheckList");
                }
            }
        }

        private bool _AllSet;

        public bool AllSet
        {
            get
            {
                return _AllSet;
            }
            set
            {
                if (value != _AllSet)
                {
                    _AllSet = value;
                    this.OnPropertyChanged("AllSet");
                }
            }
        }

        private bool _Passed;

        public bool  Passed
        {
            get
            {
                return _Passed;
            }
            set
            {
                if (value != _Passed)
                {
                    _Passed = value;
                    this.OnPropertyChanged("Passed");
                }
            }
        }
        #endregion
        /// <summary>
        /// RunTypeProp is disposed here directly, and the DataChanged handler is removed before
        /// base disposal.
        /// </summary>
        protected override void DisposeManaged()
        {
            RunTypeProp.Dispose();
            CurrentDataset.DataChanged -= CurrentDataset_DataChanged;
            base.DisposeManaged();
        }
    }
}
