/*
 * Abstract base for chart child windows: it restores the show-title, single-point and axis
 * settings from saved data, builds the chart view model through a subclass factory, and selects a
 * data set from the current run type. Changes to the run type, subtype, axis mode or data source,
 * and events raised by the selected data set, lead either to re-selecting the data set or to
 * calling the subclass's SetScale, sometimes after rebuilding the view model's targets and
 * measured values. DisposeManaged removes every subscription made here.
 */
using System;
using Cal.CalIO;
using System.ComponentModel;
using CalAppPlatform;
using CalWinCOM;
using System.Windows;

namespace CalMAN_Workflow
{
	public abstract class BaseChartWindow : ChildWindow, IBaseChartWindow
	{
		/// <summary>
		/// This initializer gives a default axis, but the constructor replaces it with the axis the
		/// subclass passes in.
		/// </summary>
		readonly AxisProperty _AxisProp = new AxisProperty(true, true, new ZeroRootedAxis(1));
		CheckBoxProperty _ShowTitle = new CheckBoxProperty(CheckBoxTypes.SHOWTITLE);
		CheckBoxProperty _SinglePoint = new CheckBoxProperty(CheckBoxTypes.SINGLEPOINT);

		public BaseChartWindow(ChildWindowBaseVM newChildWindowContext, ChildWindowTypes WindowType, DataHistoryReportPageBase parent, ChildWindowSaved restoreData, AxisProperty axisProp, ChartSubType[] chartSubTypes, RunType[] chartRunTypes)
			: base(newChildWindowContext, WindowType, parent, restoreData, chartSubTypes, chartRunTypes)
		{
			childWindowContext.ChartSourceProp.MultiModeEnabled = true;

			ShowTitle.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(ShowTitle);

			SinglePoint.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(SinglePoint);

			_AxisProp = axisProp;
			// The handler is attached before RestoreData, so a restored axis mode can raise
			// CurrentMode while CurrentChartVM is still null; the handler's null check skips
			// SetScale in that case.
			AxisProp.PropertyChanged += AxisProp_PropertyChanged;
			AxisProp.RestoreData(restoreData);
			_Properties.Add(AxisProp);

			// This virtual call runs inside the base constructor, so the subclass factory runs
			// before any subclass constructor body and can rely only on subclass field
			// initializers.
			CurrentChartVM = GetChartVMObj();

			SubTypeProps.PropertyChanged += SubTypeProps_PropertyChanged;

			RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;

			childWindowContext.PropertyChanged += DataSourceProp_PropertyChanged;

			// This runs after CurrentChartVM is set, because the data-set handlers attached here
			// call into the view model.
			InitDataSet();
		}

		protected abstract BaseChartVM GetChartVMObj();

		void AxisProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentMode" && CurrentChartVM != null)
			{
				SetScale();
			}
		}

		void SubTypeProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedSubType")
			{
				SetScale();
			}
		}

		void DataSourceProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ChildCalContext")
			{
				//Update the Data link
				base.OnPropertyChanged("Data");

				// The context was replaced, so the data set is re-selected from the new context's
				// data, with InRestore raised only for the duration of that re-selection.
				InRestore = true;
				InitDataSet();
				InRestore = false;

				SetScale();
			}
		}
		void RunTypeProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentRunType")
			{
				InitDataSet();
			}
		}

		void AutoScale_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "EffectiveCheck")
			{
				SetScale();
			}
		}

		protected abstract void SetScale();

		private CalDataSet _CurrentDataset;
		public CalDataSet CurrentDataset
		{
			get
			{
				return _CurrentDataset;
			}

			set
			{
				// A change is raised only when the reference differs, so re-selecting the same
				// data set does not notify.
				if (_CurrentDataset != value)
				{
					_CurrentDataset = value;
					OnPropertyChanged("CurrentDataset");
				}
			}
		}

		protected virtual string theIndependentValue
		{
			get
			{
				return "Label";
			}
		}

		public BaseChartVM CurrentChartVM { get; private set; }

		public AxisProperty AxisProp
		{
			get
			{
				return _AxisProp;
			}
		}

		public CheckBoxProperty ShowTitle
		{
			get
			{
				return _ShowTitle;
			}
		}

		public CheckBoxProperty SinglePoint
		{
			get
			{
				return _SinglePoint;
			}
		}

		public CalData Data
		{
			get
			{
				// This reads through the current context on every access, which is why a
				// ChildCalContext change raises a "Data" notification.
				return childWindowContext.ChildCalContext.Data;
			}
		}

		protected void InitDataSet()
		{
			// The previous data set is unhooked first. Without this, a replaced set would keep
			// calling into this window, and re-selecting the same set would attach every handler
			// twice.
			if (CurrentDataset != null)
			{
				CurrentDataset.CursorMoved -= DataCursorMoved;
				CurrentDataset.DataChanged -= DataChanged;
				CurrentDataset.DataPointsUpdated -= DataPointsUpdated;
				if (CurrentDataset is GamutDataSet)
				{
					(CurrentDataset as GamutDataSet).TargetGamutChanged -= GamutUpdated;
				}
			}

			// Run types without a case here, such as RunType.CUSTOM, fall through to default and
			// select GrayScaleData.
			switch (RunTypeProp.CurrentRunType)
			{
				default:
				case RunType.GRAYSCALE:
					CurrentDataset = childWindowContext.ChildCalContext.Data.GrayScaleData;
					break;
				case RunType.GAMUT:
					// Only the gamut set has TargetGamutChanged attached, which matches the type
					// check used when unhooking.
					CurrentDataset = childWindowContext.ChildCalContext.Data.GamutData;
					(CurrentDataset as GamutDataSet).TargetGamutChanged += GamutUpdated;
					break;
				case RunType.GAMUT_SAT:
					CurrentDataset = childWindowContext.ChildCalContext.Data.GamutSaturationData;
					break;
				case RunType.GAMUT_LUM:
					CurrentDataset = childWindowContext.ChildCalContext.Data.GamutLuminanceData;
					break;
				case RunType.CUBE:
					CurrentDataset = childWindowContext.ChildCalContext.Data.CubeData;
					break;
				case RunType.COLOR_CHECKER:
					CurrentDataset = childWindowContext.ChildCalContext.Data.ColorCheckerData;
					break;
				case RunType.UNIFORMITY:
					CurrentDataset = childWindowContext.ChildCalContext.Data.UniformityData;
					break;
				case RunType.HISTORY:
					CurrentDataset = childWindowContext.ChildCalContext.Data.HistoryData;
					break;
				case RunType.SPECTRUM:
					CurrentDataset = childWindowContext.ChildCalContext.Data.SpectrumData;
					break;
				case RunType.CGT_COLOR_CHECKER:
					CurrentDataset = childWindowContext.ChildCalContext.Data.CGTData;
					break;
			}

			CurrentDataset.CursorMoved += DataCursorMoved;
			CurrentDataset.DataChanged += DataChanged;
			CurrentDataset.DataPointsUpdated += DataPointsUpdated;
		}

		protected virtual void GamutUpdated(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// When points are added or replaced, the view model's targets and measured values are
		/// rebuilt before the scale is recomputed from them.
		/// </summary>
		protected virtual void DataPointsUpdated(object sender, EventArgs e)
		{
			ResetChartBindings();
			SetScale();
		}

		protected virtual void DataChanged(object sender, EventArgs e)
		{
			SetScale();
		}

		/// <summary>
		/// Cursor moves rebuild the bindings and rescale only while the single-point box is
		/// effectively checked; otherwise they are ignored.
		/// </summary>
		protected virtual void DataCursorMoved(object sender, PatternCursorEventArgs e)
		{
			if (SinglePoint.EffectiveCheck)
			{
				ResetChartBindings();
				SetScale();
			}
		}

		void ResetChartBindings()
		{
			CurrentChartVM.SetTargetsAndMeasured();
		}


		public override void RestoreChildWindow2(ChildWindowSaved restoreData)
		{
			base.RestoreChildWindow2(restoreData);
		}

		/// <summary>
		/// The data-set handlers must be removed before CurrentDataset is set to null, because
		/// after that the reference needed to unhook them is gone.
		/// </summary>
		protected override void DisposeManaged()
		{
			if (RunTypeProp != null)
			{
				RunTypeProp.PropertyChanged -= RunTypeProp_PropertyChanged;
			}

			if (SubTypeProps != null)
			{
				SubTypeProps.PropertyChanged -= SubTypeProps_PropertyChanged;
			}

			if (childWindowContext != null)
			{
				childWindowContext.PropertyChanged -= DataSourceProp_PropertyChanged;
			}

			if (CurrentDataset != null)
			{
				CurrentDataset.CursorMoved -= DataCursorMoved;
				CurrentDataset.DataChanged -= DataChanged;
				CurrentDataset.DataPointsUpdated -= DataPointsUpdated;
				if (CurrentDataset is GamutDataSet)
				{
					(CurrentDataset as GamutDataSet).TargetGamutChanged -= GamutUpdated;
				}
			}

			if (AxisProp != null)
			{
				AxisProp.PropertyChanged -= AxisProp_PropertyChanged;
			}

			CurrentDataset = null;
			CurrentChartVM.Dispose();
			CurrentChartVM = null;

			base.DisposeManaged();
		}
	}
}
