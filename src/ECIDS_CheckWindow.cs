using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    public class ECIDS_CheckWindow : DeltaE_CrossCheckWindow
    {
        private bool _AllSet;
        private bool _Passed;

        private ReadOnlyCollection<string> _DeRange = new ReadOnlyCollection<string>(new string[] { });

        private ReadOnlyCollection<string> _LuminanceRange = new ReadOnlyCollection<string>(new string[] { });

        private ReadOnlyCollection<string> _CrossCheck = new ReadOnlyCollection<string>(new string[] { });

        public ECIDS_CheckWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext, parent, restoreData, ChildWindowTypes.ECIDS_Check)
        {
            RunTypeProp.CurrentRunType = RunType.ECIDS_Check;
            _Properties.Remove(RunTypeProp);

            CurrentDataset.DataChanged += CurrentDataset_DataChanged;
            CheckAllErrors();
        }

        private void CurrentDataset_DataChanged(object sender, EventArgs e)
        {
            CheckAllErrors();
        }

        private void CheckAllErrors()
        {
            List<string> DeErrors = new List<string>();
            List<string> LumErrors = new List<string>();
            List<string> CrossErrors = new List<string>();

            bool MeasurementsComplete = true;
            for (int i = 0; i < CurrentDataset.Measurements.Count; i++)
            {
                MeasureDataPoint mp = CurrentDataset.Measurements[i] as MeasureDataPoint;
                if (mp.IsSet == true)
                {
                    //Check Internal errors
                    if (mp.dE76_Lab_LuminanceCompensated > 8.0)
                    {
                        DeErrors.Add(mp.Label + " - dC " + mp.dE76_Lab_LuminanceCompensated.ToString("0.0"));
                    }

                    // Black should be < .52 Actual CDM 
                    // Others should be +- 20% of Target
                    if (string.Equals(mp.Label, "black", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (mp.Y > 0.52)
                        {
                            LumErrors.Add(mp.Label + " - " + mp.Y + " " + Localizer.LOC("CDM"));
                        }
                    }
                    else
                    {
                        double Error = System.Math.Abs(mp.Target_Yn - mp.Yn) / mp.Target_Yn;
                        if (Error > 0.20)
                        {
                            LumErrors.Add(mp.Label + " - " + Error.ToString("P1"));
                        }
                    }

                    //Check Cross Row Error
                    for (int j = 1; j < i; j++)
                    {
                        if (ComparisionArray[j, i].Point2.IsSet == true)
                        {
                            double minTarget = deMinTarget(j, i);
                            if (ComparisionArray[j, i].dE.dE76_Lab < minTarget)
                            {
                                CrossErrors.Add(ComparisionArray[j, i].Point1.Label + " - " + ComparisionArray[j, i].Point2.Label + " dE " + ComparisionArray[j, i].dE.dE76_Lab);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    MeasurementsComplete = false;
                }
            }
            AllSet = MeasurementsComplete;
            Passed = MeasurementsComplete && (DeErrors.Count == 0) && (LumErrors.Count == 0) && (CrossErrors.Count == 0);

            if (DeErrors.Count == 0) { DeErrors.Add("none"); }
            if (LumErrors.Count == 0) { LumErrors.Add("none"); }
            if (CrossErrors.Count == 0) { CrossErrors.Add("none"); }

            DeRangeList = new ReadOnlyCollection<string>(DeErrors);
            LuminanceRangeList = new ReadOnlyCollection<string>(LumErrors);
            CrossCheckList = new ReadOnlyCollection<string>(CrossErrors);
        }

        private double deMinTarget(int row, int col)
        {
            if (ComparisionArray[row, col].Target_dE.dE76_Lab > 20.0)
            {
                return 10.0;
            }
            return 0.0;
        }

        private bool MatchLabels(PointComparision comp, string label1, string label2)
        {
            return ((comp.Point1.Label == label1 && comp.Point2.Label == label2) || (comp.Point2.Label == label1 && comp.Point1.Label == label2));
        }

        public ReadOnlyCollection<string> DeRangeList
        {
            get
            {
                return _DeRange;
            }
            set
            {
                if (value != _DeRange)
                {
                    _DeRange = value;
                    OnPropertyChanged("DeRangeList");
                }
            }
        }

        public ReadOnlyCollection<string> LuminanceRangeList
        {
            get
            {
                return _LuminanceRange;
            }
            set
            {
                if (value != _LuminanceRange)
                {
                    _LuminanceRange = value;
                    OnPropertyChanged("LuminanceRangeList");
                }
            }
        }

        public ReadOnlyCollection<string> CrossCheckList
        {
            get
            {
                return _CrossCheck;
            }
            set
            {
                if (value != _CrossCheck)
                {
                    _CrossCheck = value;
                    OnPropertyChanged("CrossCheckList");
                }
            }
        }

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
                    OnPropertyChanged("AllSet");
                }
            }
        }
        public bool Passed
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
                    OnPropertyChanged("Passed");
                }
            }
        }

        #region IDisposable Support
        protected override void DisposeManaged()
        {
            RunTypeProp.Dispose();

            CurrentDataset.DataChanged -= CurrentDataset_DataChanged;
            base.DisposeManaged();
        }
        #endregion
    }

}
