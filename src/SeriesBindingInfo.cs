/*
 * Resolves and describes one chart series: where its data list lives on a source object, which
 * property gives each point's x position, and how each point's y value is computed. A constructor
 * stores the source, the dot-separated data path and the colour info through BasicSetup. When the
 * y value comes from a lambda expression, the constructor also compiles it and records the
 * selected property's name as DependentPath. GetCurrentBoundObject walks DataPath by reflection to
 * reach the current list. GetMinMax_ then applies whichever compiled evaluator fits that list's
 * element type to produce a y range. Equality and hashing use the source and the three paths, so
 * series can be matched against each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Cal.CalIO;
using CalBinding;

namespace CalMAN_Workflow
{
    public class SeriesBindingInfo
    {
        #region Full Set of Members Used to resolve values from
        /// <summary>
        /// Each expression-based constructor compiles exactly one of these four evaluators. The
        /// string-path constructors leave all four null. GetMinMax_ chooses among them by the
        /// element type of the bound list.
        /// </summary>
        private Func<MeasureDataPoint, double> EvaluateDataPointFuncMeasure;
        private Func<WaveLengthData, double> EvaluateDataFuncWaveLength;
        private Func<SpectrumXYZ, double> EvaluateDataFuncSpectrumXYZ;
        private Func<LuminanceMeasurementDataPoint, double> EvalutateLuminanceDataPointFunc;
        #endregion
        /// <summary>
        /// Root object that every DataPath walk starts from. It also takes part in equality and the
        /// hash code.
        /// </summary>
        private object _Source;
        public Binding DataBinding { get; private set; }

        public Binding DependentPathBinding { get; private set; }
        public Binding IndependentPathBinding { get; private set; }
        /// <summary>
        /// With an expression constructor this is the Name of the PropertyInfo that
        /// Utility.GetPropertyInfo returns for the expression. With a string constructor it is
        /// stored exactly as given. GetMinMax_ reads it by reflection only for CompositeDataPoint
        /// lists.
        /// </summary>
        public string DependentPath { get; private set; }
        public string IndependentPath { get; private set; }

        public string DataPath { get; private set; }
        public bool Dashed { get; private set; }
        /// <summary>
        /// BasicSetup sets this from StaticChartInfo.ChartDataTrasitionTimeMS, read as
        /// milliseconds. Callers may overwrite it afterwards.
        /// </summary>
        public TimeSpan TransitionDuration { get; set; }
        public ISeriesColorBindInfo SeriesColorInfo { get; private set; }
        public ChartStyle SeriesDisplayType { get; set; }
        public IEnumerable<MeasureDataPoint> FilteredPoints { get; set; }
        /// <summary>
        /// Compared by reference in operator ==, but left out of GetHashCode.
        /// </summary>
        public object NativeChartSeries { get; set; }


        #region Constructors

        /// <summary>
        /// When no colour is given, a SeriesColorByMeasuredPointColor is created with LightGray.
        /// </summary>
        public SeriesBindingInfo(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<MeasureDataPoint, double>> dependentFunc)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, new SeriesColorByMeasuredPointColor(System.Drawing.Color.LightGray));
        }
        public SeriesBindingInfo(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<MeasureDataPoint, double>> dependentFunc, System.Drawing.Color color)
        {
            ISeriesColorBindInfo pointColorInfo = new SeriesColorByMeasuredPointColor(color);
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, pointColorInfo);
        }
        public SeriesBindingInfo(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<MeasureDataPoint, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, seriesColorInfo);
        }
        private void SetupSeriesBinding(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<MeasureDataPoint, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            BasicSetup(source, dataPath, independentPath, seriesColorInfo);
            ReflectionSetupMeasureDataPoint(dependentFunc);
        }
        /// <summary>
        /// No evaluator is compiled on this path. Only the reflection-based CompositeDataPoint
        /// branch of GetMinMax_ can use this instance's DependentPath.
        /// </summary>
        public SeriesBindingInfo(INotifyPropertyChanged source, string dataPath, string independentPath, string dependentPath, System.Drawing.Color color, bool dashed)
        {
            ISeriesColorBindInfo pointColorInfo = new SeriesColorByMeasuredPointColor(color);
            BasicSetup(source, dataPath, independentPath, pointColorInfo);
            this.DependentPath = dependentPath;
            this.Dashed = dashed;
        }

        public SeriesBindingInfo(INotifyPropertyChanged source, string dataPath, string independentPath, string dependentPath, ISeriesColorBindInfo cbi, bool dashed = false)
        {
            BasicSetup(source, dataPath, independentPath, cbi);
            this.DependentPath = dependentPath;
            this.Dashed = dashed;
        }

        public SeriesBindingInfo(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<WaveLengthData, double>> dependentFunc)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, new SeriesColorByMeasuredPointColor(System.Drawing.Color.LightGray));
        }
        public SeriesBindingInfo(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<WaveLengthData, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, seriesColorInfo);
        }

        private void SetupSeriesBinding(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<WaveLengthData, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            BasicSetup(source, dataPath, independentPath, seriesColorInfo);
            ReflectionSetupWaveLengthData(dependentFunc);
        }


        public SeriesBindingInfo(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<SpectrumXYZ, double>> dependentFunc)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, new SeriesColorByMeasuredPointColor(System.Drawing.Color.LightGray));
        }
        public SeriesBindingInfo(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<SpectrumXYZ, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, seriesColorInfo);
        }
        private void SetupSeriesBinding(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<SpectrumXYZ, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            BasicSetup(source, dataPath, independentPath, seriesColorInfo);
            ReflectionSetupSpectrumXYZ(dependentFunc);
        }

        public SeriesBindingInfo(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<LuminanceMeasurementDataPoint, double>> dependentFunc)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, new SeriesColorByMeasuredPointColor(System.Drawing.Color.LightGray));
        }
        public SeriesBindingInfo(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<LuminanceMeasurementDataPoint, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, seriesColorInfo);
        }
        private void SetupSeriesBinding(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<LuminanceMeasurementDataPoint, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            BasicSetup(source, dataPath, independentPath, seriesColorInfo);
            ReflectionSetupLuminanceDataPoint(dependentFunc);
        }

        /// <summary>
        /// Shared first step of every constructor. It stores the source, both paths and the colour
        /// info, and builds DataBinding from dataPath with the source attached.
        /// </summary>
        private void BasicSetup(INotifyPropertyChanged source, string dataPath, string independentPath, ISeriesColorBindInfo seriesColorInfo)
        {
            this._Source = source;
            // A null or empty dataPath throws here. By then _Source is already assigned, but no
            // path has been stored.
            if (string.IsNullOrEmpty(dataPath))
            {
                throw new Exception("dataPath cannot be null or empty");
            }
            this.DataPath = dataPath;
            this.IndependentPath = independentPath;
            this.TransitionDuration = TimeSpan.FromMilliseconds(StaticChartInfo.ChartDataTrasitionTimeMS);
            this.DataBinding = new Binding(dataPath)
            {
                Source = source
            };
            this.SeriesColorInfo = seriesColorInfo;
        }
        /// <summary>
        /// Compiling the expression once lets GetMinMax_ call it per point without re-evaluating
        /// the expression tree.
        /// </summary>
        private void ReflectionSetupMeasureDataPoint(Expression<Func<MeasureDataPoint, double>> dependentFunc)
        {
            var propInfo = (PropertyInfo)null;
            propInfo = Utility.GetPropertyInfo<MeasureDataPoint, double>(null, dependentFunc);
            this.EvaluateDataPointFuncMeasure = dependentFunc.Compile();
            this.DependentPath = propInfo.Name;
        }
        private void ReflectionSetupWaveLengthData(Expression<Func<WaveLengthData, double>> dependentFunc)
        {
            var propInfo = Utility.GetPropertyInfo<WaveLengthData, double>(null, dependentFunc);
            this.EvaluateDataFuncWaveLength = dependentFunc.Compile();
            this.DependentPath = propInfo.Name;
        }
        private void ReflectionSetupSpectrumXYZ(Expression<Func<SpectrumXYZ, double>> dependentFunc)
        {
            var propInfo = Utility.GetPropertyInfo<SpectrumXYZ, double>(null, dependentFunc);
            this.EvaluateDataFuncSpectrumXYZ = dependentFunc.Compile();
            this.DependentPath = propInfo.Name;
        }
        private void ReflectionSetupLuminanceDataPoint(Expression<Func<LuminanceMeasurementDataPoint, double>> dependentFunc)
        {
            var propInfo = Utility.GetPropertyInfo<LuminanceMeasurementDataPoint, double>(null, dependentFunc);
            this.EvalutateLuminanceDataPointFunc = dependentFunc.Compile();
            this.DependentPath = propInfo.Name;
        }
        #endregion


        #region Equals/hash overrides
        /// <summary>
        /// Two instances are equal when NativeChartSeries and _Source are the same references and
        /// DataPath, DependentPath and IndependentPath match as strings. Dashed, colour and display
        /// type are ignored. Two nulls are equal; null against non-null is not.
        /// </summary>
        public static bool operator ==(SeriesBindingInfo lhObj, SeriesBindingInfo rhObj)
        {
            if (ReferenceEquals(lhObj, null) || ReferenceEquals(rhObj, null))
                return ReferenceEquals(lhObj, rhObj);
            // Both sides are typed object, so this is a reference comparison, not a value
            // comparison.
            if (lhObj.NativeChartSeries != rhObj.NativeChartSeries)
                return false;
            if (lhObj._Source != rhObj._Source)
                return false;
            // String operators compare by value, so equal path text counts as a match even when
            // the string instances differ.
            if (lhObj.DataPath != rhObj.DataPath)
                return false;
            if (lhObj.DependentPath != rhObj.DependentPath)
                return false;
            if (lhObj.IndependentPath != rhObj.IndependentPath)
                return false;
            return true;

        }
        public static bool operator !=(SeriesBindingInfo lhObj, SeriesBindingInfo rhObj)
        {
            return !(lhObj == rhObj);
        }
        /// <summary>
        /// XORs the source's hash with the hash of each non-null path. Since every field used here
        /// is also compared in ==, equal instances produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = _Source.GetHashCode();
            if (DataPath != null)
            {
                hash = hash ^ DataPath.GetHashCode();
            }
            if (DependentPath != null)
            {
                hash = hash ^ DependentPath.GetHashCode();
            }
            if (IndependentPath != null)
            {
                hash = hash ^ IndependentPath.GetHashCode();
            }
            return hash;
        }
        /// <summary>
        /// Any non-SeriesBindingInfo argument, null included, returns false. Otherwise it defers to
        /// operator ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SeriesBindingInfo))
            {
                return false;
            }
            var asSeriesInfo = obj as SeriesBindingInfo;
            return asSeriesInfo == this;
        }
        #endregion

        #region Data Binding Helper Functions
        /// <summary>
        /// Starts at _Source and follows each dot-separated segment of DataPath through a public
        /// property of that name. A segment such as "Reads[2]" also indexes into an IList. For
        /// example,
        /// "ChildCalContext.Data.GrayScaleData.CurrentSingleMeasure.SpectralData.ChartingReads"
        /// takes six property hops. The object reached at the end is returned. A missing property
        /// or a null value along the way ends in an exception instead of a null result.
        /// </summary>
        public object GetCurrentBoundObject()
        {
            var current = _Source;
            // Stays null while the walk succeeds. It becomes true when no property matches a
            // segment, and false when a property's value is null.
            bool? foundNull = null;
            PropertyInfo prop = null;
            var dataPathSegmentList = this.DataPath.Split('.');
            if (dataPathSegmentList != null)
            {
                foreach (var aPathSegment in dataPathSegmentList)
                {
                    string rawPropName;
                    int indexValue;
                    var isCollectionItemIndexed = IsPropNameIndexed(aPathSegment, out rawPropName, out indexValue);
                    // Matches by exact, case-sensitive name against the public properties of the
                    // current object's runtime type.
                    prop = current.GetType().GetProperties().FirstOrDefault(tempProp => { return tempProp.Name == rawPropName; });
                    if (prop != null)
                    {
                        var tempResult = prop.GetValue(current, new object[] { });

                        // An indexed segment whose value is not an IList throws. An index outside
                        // the list is left to the IList indexer to reject.
                        if (isCollectionItemIndexed)
                        {
                            // Grab the indexed item
                            if (tempResult is IList)
                            {
                                tempResult = (tempResult as IList)[indexValue];
                            }
                            else
                            {
                                throw new Exception($"Indexed path {aPathSegment} found but property is of type {tempResult.GetType()?.ToString()}.");
                            }
                        }

                        // A null here stops the walk, because the next segment could not be
                        // resolved on it.
                        if (tempResult == null)
                        {
                            foundNull = false;
                            break;
                        }
                        current = tempResult;
                    }
                    else
                    {
                        foundNull = true;
                        break;
                    }
                }
            }
            // Null means every segment resolved, so current holds the final object.
            if (foundNull == null)
            {
                return current;
            }
            if (foundNull == true)
            {

                throw new Exception(string.Format("Bound Object does not resolve. Last object Type '{0}', Last property name {1} ", current.GetType(), prop.Name));
            }
            throw new Exception(string.Format("Bound object does not resolve. Prop '{0}' resolved to null on object type '{1}'", prop.Name, current.GetType()));
        }
        /// <summary>
        /// Checks for the presence of []'s in the path segment
        /// </summary>
        private bool IsPropNameIndexed(string rawSegment, out string propName, out int index)
        {
            // Takes the text between the first '[' and the first ']' as the index. For example,
            // "Points[2]" gives openIndex 6 and closeIndex 8, so Substring(7, 1) is "2", propName
            // is "Points" and index is 2. A segment without both brackets returns false with index
            // -1.
            index = -1;
            if (rawSegment.Contains('[') && rawSegment.Contains(']'))
            {
                var openIndex = rawSegment.IndexOf('[');
                var closeIndex = rawSegment.IndexOf(']');
                var aIndex = rawSegment.Substring(openIndex + 1, closeIndex - (openIndex + 1));
                propName = rawSegment.Substring(0, openIndex);
                // int.Parse throws on text that is not an integer, such as "Points[x]".
                index = int.Parse(aIndex);
                return true;
            }
            else
            {
                propName = rawSegment;
                return false;
            }
        }
        #endregion

        #region MinMax Helper Function
        /// <summary>
        /// Re-resolves the bound object on every call, then scans it as whichever of the four known
        /// list types it is. The result is true when at least one value was counted. When nothing
        /// is counted, Min stays double.MaxValue and Max stays double.MinValue. For example, y
        /// values 3, NaN and 7 in a MeasureDataPoint list give Min 3, Max 7 and a return of true.
        /// </summary>
        public bool GetMinMax_(out double Min, out double Max, bool UseOnlyMeasuredMin)
        {
            var tempMin = double.MaxValue;
            var tempMax = double.MinValue;
            var someDataFound = false;
            var currentObject = this.GetCurrentBoundObject();
            if (currentObject is IList<MeasureDataPoint>)
            {
                var currentValueList = currentObject as IList<MeasureDataPoint>;
                foreach (var aDataPoint in currentValueList)
                {
                    double resultVal = double.NaN;
                    // The luminance evaluator is used only when the point really is a
                    // LuminanceMeasurementDataPoint and that evaluator was compiled. Every other
                    // point goes to the MeasureDataPoint evaluator.
                    if (aDataPoint is LuminanceMeasurementDataPoint && this.EvalutateLuminanceDataPointFunc != null)
                    {
                        resultVal = this.EvalutateLuminanceDataPointFunc((aDataPoint as LuminanceMeasurementDataPoint));
                    }
                    else
                    {
                        resultVal = this.EvaluateDataPointFuncMeasure(aDataPoint);
                    }

                    if (!double.IsNaN(resultVal))
                    {
                        // With UseOnlyMeasuredMin true, points whose IsSet is false are skipped.
                        // With it false, every non-NaN value counts.
                        if ((UseOnlyMeasuredMin && aDataPoint.IsSet) || !UseOnlyMeasuredMin)
                        {
                            tempMin = Math.Min(tempMin, resultVal);
                            tempMax = Math.Max(tempMax, resultVal);
                            someDataFound = true;
                        }
                    }
                }
            }
            // Each list-type check below is a separate as-cast on the same object, so only the
            // branch that matches the list's element type does any work.
            var currentValueList_Comp = currentObject as IList<CompositeDataPoint>;
            if (currentValueList_Comp != null)
            {
                foreach (var aDataPoint in currentValueList_Comp)
                {
                    // Reads the property named DependentPath by reflection and casts it to double.
                    // This branch works for the string-path constructors, which compile no
                    // evaluator.
                    var currentVal = (double)aDataPoint.GetType().GetProperty(this.DependentPath).GetValue(aDataPoint);
                    if (!double.IsNaN(currentVal))
                    {
                        tempMin = Math.Min(tempMin, currentVal);
                        tempMax = Math.Max(tempMax, currentVal);
                        someDataFound = true;
                    }
                }
            }
            // In this branch and the SpectrumXYZ one, every item is counted without a NaN or IsSet
            // check.
            var currentValueList_WL = currentObject as IList<WaveLengthData>;
            if (currentValueList_WL != null)
            {
                foreach (var aDataPoint in currentValueList_WL)
                {
                    var currentVal = this.EvaluateDataFuncWaveLength(aDataPoint);
                    tempMin = Math.Min(tempMin, currentVal);
                    tempMax = Math.Max(tempMax, currentVal);
                    someDataFound = true;
                }
            }
            var currentValueList_XYZ = currentObject as IList<SpectrumXYZ>;
            if (currentValueList_XYZ != null)
            {
                foreach (var aDataPoint in currentValueList_XYZ)
                {
                    var currentVal = this.EvaluateDataFuncSpectrumXYZ(aDataPoint);
                    tempMin = Math.Min(tempMin, currentVal);
                    tempMax = Math.Max(tempMax, currentVal);
                    someDataFound = true;
                }
            }
            Max = tempMax;
            Min = tempMin;
            return someDataFound;
        }
        #endregion
    }
}
