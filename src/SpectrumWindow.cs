/*
 * Configures a spectrum chart window that always shows one measurement and scales its Y axis to
 * the peak spectral intensity. The constructor fixes the X range, restores axis and checkbox state
 * from saved data, and hides the single-point checkbox after forcing it on. SetScale runs at
 * construction and on every data cursor move; it finds the brightest measurement and feeds its
 * highest intensity to the zero-rooted Y axis.
 */
using Cal.CalIO;

using CalAppPlatform;

using Newtonsoft.Json;

using System.Collections.Generic;
using System.Linq;

namespace CalMAN_Workflow
{
	public class SpectrumWindow : BaseChartWindow
	{
		#region Properties

		public CheckBoxProperty ShowBackground { get; private set; }

		public CheckBoxProperty ShowObserverCurve { get { return _ShowObserverCurve; } }

		public CheckBoxProperty ShowSPD_XYZ { get { return _ShowSPD_XYZ; } }

		#endregion

		#region Fields

		private CheckBoxProperty _ShowObserverCurve = new CheckBoxProperty(CheckBoxTypes.OBSERVER_CURVES);
		private CheckBoxProperty _ShowSPD_XYZ = new CheckBoxProperty(CheckBoxTypes.SPD_XYZ);

		#endregion

		#region Constructors

		/// <summary>
		/// The Y axis steps down through stepVals. The X range is set before AxisProp.RestoreData,
		/// so saved axis state may replace it.
		/// </summary>
		public SpectrumWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
			: base(newContext, ChildWindowTypes.SPECTRUM, parent, restoreData, new AxisProperty(true, true, new ZeroRootedAxis(1) { StepDownValues = stepVals }), new ChartSubType[1], new[] { RunType.SPECTRUM, RunType.LINEAR, RunType.RED, RunType.GREEN, RunType.BLUE, RunType.GAMMA, RunType.LOG, RunType.TRACKING_GAMMA })
		{
			AxisProp.X.MinMaxPair = new RangeAxisMinMaxPair(360, 830);
			AxisProp.CurrentMode = AxisMode.Auto;
			AxisProp.RestoreData(restoreData);
			ShowBackground = new CheckBoxProperty(CheckBoxTypes.BACKGROUND, restoreData);
			ShowObserverCurve.RestoreData(restoreData);
			ShowSPD_XYZ.RestoreData(restoreData);

			CheckBoxProps.CheckBoxes.Add(ShowBackground);
			CheckBoxProps.CheckBoxes.Add(ShowObserverCurve);
			CheckBoxProps.CheckBoxes.Add(ShowSPD_XYZ);

			//This chart only ever shows a sample size of one.
			SinglePoint.IsRequested = true;
			// The checkbox stays requested but is removed from the list, so the user cannot turn
			// it off.
			CheckBoxProps.CheckBoxes.Remove(SinglePoint);
			SetScale();
		}

		#endregion

		#region Utilities

		protected override string GetTitleOnSubTypeChange(ChartSubType newSubType) => Localizer.LOC("SPECTRUM");

		protected override BaseChartVM GetChartVMObj() => new SpectrumVM(this, childWindowContext);

		protected override void SetScale()
		{
			double maxY = 0;

			double maxBrightMetricY = 0;
			MeasureDataPoint maxBrigthMetric = null;
			// The brightest point is the one with the largest Y; ties keep the first, and if no Y
			// exceeds 0 no point is chosen.
			foreach (MeasureDataPoint dp in CurrentDataset.Measurements)
			{
				if (dp.Y > maxBrightMetricY)
				{
					maxBrightMetricY = dp.Y;
					maxBrigthMetric = dp;
				}
			}

			if (maxBrigthMetric?.SpectralData != null)
			{
				// Example: readings with intensities 1.2, 4.0 and 3.1 set maxY to 4.0.
				maxY = maxBrigthMetric.SpectralData.Readings.Max(waveData => waveData.Intensity);
			}
			else
			{
				// Falls back to the current single measurement, giving 0 when there is none, it
				// has no spectral data, or it has no readings.
				maxY = CurrentDataset.CurrentSingleMeasure?.SpectralData?.Readings.Select(waveData => waveData.Intensity).DefaultIfEmpty(0).Max() ?? 0; // nothing read with a spectrum yet
			}

			((AxisProp.YAxisLogic as ZeroRootedAxis)).SetMeasuredMinMax(0.0, maxY);
		}

		protected override void DataCursorMoved(object sender, PatternCursorEventArgs e)
		{
			//Note that spectrum charts don't actually use the inherited data cursors for anything, but still receive updates to maintain state.  Scaling and the information table readouts are the two most important so far.
			SetScale();
		}
		#endregion

		#region Static Axis Info

		/// <summary>
		/// Static because the constructor's base call uses it, and arguments to a base call cannot
		/// reference instance members.
		/// </summary>
		protected static double[] stepVals = new double[] { 50, 20, 15, 10, 5, 3, 1, 0.5, 0.3, 0.1, 0.05, 0.03, 0.01, 0.005, 0.003, 0.001, 0.0005, 0.0003, 0.0001, 0.00005, 0.00003, 0.00001 };

		#endregion
	}
}
