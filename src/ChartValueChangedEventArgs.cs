/*
 * Event data for a chart value change: the data point, its dependent path, and the new values.
 */
using System;
using Cal.CalIO;

namespace CalMAN_Workflow
{
	public class ChartValueChangedEventArgs : EventArgs
	{
		public MeasureDataPoint DataPoint { get; set; }
		public string DependentPathName { get; set; }
		public double NewDependentValue { get; set; }
		public double NewInDependentValue { get; set; }
	}
}
