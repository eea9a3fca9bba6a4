/*
 * Builds a Delta E chart that plots one error value per measured point against its label, with
 * optional coloured threshold lines. The window's subtype, its Signed box and its
 * IncludeLuminanceError box choose, through SubTypeToDataFieldKey, which MeasureDataPoint property
 * supplies Y. SetMeasured hands that expression and the window's chart style to the base class's
 * GetSeriesByRunType. Changes to those checkboxes rerun SetMeasured or SetTrendLines, and
 * DisposeManaged detaches the three handlers the constructor adds. The target series list is kept
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq.Expressions;

using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class DeltaEVM : BaseChartVM, IBarLineColumnVM
    {

        #region Content 
        /// <summary>
        /// Casts to the base line-chart window so SetMeasured can read ChartStyleProp; the as cast
        /// means the owner must derive from BaseLineChartWindow.
        /// </summary>
        public IBaseLineChartWindow LineChartWindow { get { return ChartWindow as BaseLineChartWindow; } }
        public DeltaEWindow WindowData { get { return ChartWindow as DeltaEWindow; } }
        /// <summary>
        /// Starts as an empty read-only wrapper. Nothing in this class reassigns it, so
        /// FilteredInteractive returns an empty collection unless a derived class replaces it.
        /// </summary>
        protected ReadOnlyCollection<MeasureDataPoint> _FilteredInteractive = new ReadOnlyCollection<MeasureDataPoint>(new List<MeasureDataPoint>());




        #endregion



        #region Constructor
        public DeltaEVM(DeltaEWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            // Each subscription here is matched by a removal in DisposeManaged; the signed box and
            // luminance box both affect which Y field SubTypeToDataFieldKey picks.
            WindowData.SignedDeBox.PropertyChanged += SignedDeBox_PropertyChanged;
            WindowData.ShowColoredLines.PropertyChanged += ShowColoredLines_PropertyChanged;
            WindowData.IncludeLuminanceError.PropertyChanged += IncludeLuminanceError_PropertyChanged;
            // Trend lines are set before the measured series so both are in place once
            // construction finishes.
            SetTrendLines();
            SetMeasured();
        }

        /// <summary>
        /// Unlike the other two handlers, this one does not filter on PropertyName, so every
        /// notification from this checkbox rebuilds the measured series.
        /// </summary>
        private void IncludeLuminanceError_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetMeasured();
        }

        private void ShowColoredLines_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                SetTrendLines();
            }
        }

        /// <summary>
        /// Checked gives six horizontal lines set symmetrically at ±1 (green), ±3 (yellow) and ±10
        /// (red); the negative ones matter for signed values. Unchecked gives an empty list rather
        /// than null.
        /// </summary>
        private void SetTrendLines()
        {
            if (WindowData.ShowColoredLines.EffectiveCheck)
            {
                TrendLines = new List<TrendLineInfo>() { new TrendLineInfo(-1.0, Color.Green ), new TrendLineInfo(-3.0, Color.Yellow), new TrendLineInfo(-10.0, Color.Red), new TrendLineInfo(1.0, Color.Green), new TrendLineInfo(3.0, Color.Yellow), new TrendLineInfo(10.0, Color.Red) };
            }
            else
            {
                TrendLines = new List<TrendLineInfo> ();
            }
        }

        private void SignedDeBox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName=="EffectiveCheck")
            {
                SetMeasured();
            }
        }
        /// <summary>
        /// Category fits because each X value is a point's label rather than a number.
        /// </summary>
        protected override AxisType GetXAxisType()
        {
            return AxisType.Category;
        }
        #endregion

        #region Target Data & Bindings
        public override void SetTargets()
        {
            // The target series list is set to an empty list rather than null.
            TargetBindings = new List<SeriesBindingInfo>();

        }


        #endregion
        #region Measured Data & Bindings

        /// <summary>
        /// The Override Function for resetting the Measured Data Set.
        /// </summary>

        public override void SetMeasured()
        {
            Expression<Func<MeasureDataPoint, Double>> _YValueFieldKey;
            String _XKey;


            // Both branches use "Label", so the X key is the same whether or not the run type is
            // COLOR_ACCURACY_DATA.
            if (ChartWindow.RunTypeProp.CurrentRunType == RunType.COLOR_ACCURACY_DATA )
            {
                _XKey = "Label";
            }
            else
            {
               _XKey = "Label";
            }

            var _CheckSinglePoint = WindowData.SinglePoint.EffectiveCheck;

            var _IntializePathKey = GetRunTypeDataPath(_CheckSinglePoint);

            ISeriesColorBindInfo _MeasurePointsColorInfo ;

            // The IncludeLuminanceError box decides between the full error and its
            // LuminanceCompensated variant. The colour info returned through out is not passed on
            // in this method.
            _YValueFieldKey = SubTypeToDataFieldKey(WindowData.SubTypeProps.SelectedSubType,WindowData.IncludeLuminanceError.EffectiveCheck ,out _MeasurePointsColorInfo);

            // The Y expression is null for any subtype SubTypeToDataFieldKey does not map, and the
            // chart style comes from the window's own selection.
            MeasuredBindings = GetSeriesByRunType(ChildWindowContext, _XKey, _YValueFieldKey, _CheckSinglePoint, null, LineChartWindow.ChartStyleProp.SelectedChartStyle);
        }
        #endregion

        #region Interactive Data & Bindings

        public void SetInteractive()
        {


        }

        /// <summary>
        /// Maps a Delta E subtype to the MeasureDataPoint field plotted on Y. Most metrics offer a
        /// full value when includesLuminance is true and a LuminanceCompensated value otherwise.
        /// For the CIE94 C, H and L parts, the Signed box also switches to signed fields. colorInfo
        /// defaults to light grey by measured point colour and changes only for those signed parts.
        /// </summary>
        public Expression<Func<MeasureDataPoint, Double>> SubTypeToDataFieldKey(ChartSubType st , Boolean includesLuminance , out ISeriesColorBindInfo colorInfo)
        {

            colorInfo = new SeriesColorByMeasuredPointColor(Color.LightGray);
            var allProps = typeof(MeasureDataPoint).GetProperties();
            Expression<Func<MeasureDataPoint, Double>> _YValueFieldKey = null;

            // Replaces Property_Default with the configured Delta E default option. For example,
            // if that option is Property_CIEDE2000, the switch then picks dE2000 or
            // dE2000_LuminanceCompensated.
            while (st == ChartSubType.Property_Default)
            {
                st = BaseOptions.UI_OptionsSource.ChartDeltaESubTypeDefault;
            }

            switch (st)
            {
                case ChartSubType.Property_CIELUV:




                    if (includesLuminance)
                    {
                        _YValueFieldKey = point => point.dE76_LUV;
                    }
                    else
                    {
                        _YValueFieldKey = point => point.dE76_LUV_LuminanceCompensated;
                    }

                    break;

                case ChartSubType.Property_CIELAB:


                    if (includesLuminance)
                    {
                        _YValueFieldKey = point => point.dE76_Lab;
                    }
                    else
                    {
                        _YValueFieldKey = point => point.dE76_Lab_LuminanceCompensated;
                    }

                    break;
                case ChartSubType.Property_CIE94:


                    if (includesLuminance)
                    {
                        _YValueFieldKey = point => point.dE94;
                    }
                    else
                    {
                        _YValueFieldKey = point => point.dE94_LuminanceCompensated;
                    }
                    break;
                case ChartSubType.Property_CIEDE2000:


                    if (includesLuminance)
                    {
                        _YValueFieldKey = point => point.dE2000;
                    }
                    else
                    {
                        _YValueFieldKey = point => point.dE2000_LuminanceCompensated;
                    }
                    break;

                    case ChartSubType.Property_CIETURE_ICtCp:


                    if (includesLuminance)
                    {
                        _YValueFieldKey = point => point.dE_ICtCp_240;
                    }
                    else
                    {
                        _YValueFieldKey = point => point.dE_ICtCp_240_LuminanceCompensated;
                    }
                    break;


                case ChartSubType.Property_ITP:


                    if (includesLuminance)
                    {
                        _YValueFieldKey = point => point.dEITP;
                    }
                    else
                    {
                        _YValueFieldKey = point => point.dEITP_LuminanceCompensated;
                    }
                    break;


                case ChartSubType.Property_CIE94_C:


                    if (WindowData.SignedDeBox.EffectiveCheck)
                    {
                        if (includesLuminance)
                        {
                            _YValueFieldKey = point => point.Signed_dE94_C;
                        }
                        else
                        {
                            _YValueFieldKey = point => point.Signed_dE94_C_LuminanceCompensated;
                        }
                        // The colour binding pairs a lower and a higher colour with the field name
                        // "Signed_dE94_C". That name stays the same even when Y uses the
                        // luminance-compensated signed field.
                        colorInfo = new BindingDataPointColor("Lower_C_Color", "Higher_C_Color", "Signed_dE94_C");
                    }
                    else
                    {
                        if (includesLuminance)
                        {
                            _YValueFieldKey = point => point.dE94_C;
                        }
                        else
                        {
                            _YValueFieldKey = point => point.dE94_C_LuminanceCompensated;
                        }
                    }
                    break;

                case ChartSubType.Property_CIE94_H:


                    if (WindowData.SignedDeBox.EffectiveCheck)
                    {
                        if (includesLuminance)
                        {
                            _YValueFieldKey = point => point.Signed_dE94_H;
                        }
                        else
                        {
                            _YValueFieldKey = point => point.Signed_dE94_H_LuminanceCompensated;
                        }
                        colorInfo = new BindingDataPointColor("Lower_H_Color", "Higher_H_Color", "Signed_dE94_H");
                    }
                    else
                    {
                        if (includesLuminance)
                        {
                            _YValueFieldKey = point => point.dE94_H;
                        }
                        else
                        {
                            _YValueFieldKey = point => point.dE94_H_LuminanceCompensated;
                        }
                    }
                    break;

                case ChartSubType.Property_CIE94_L:


                    if (WindowData.SignedDeBox.EffectiveCheck)
                    {
                        if (includesLuminance)
                        {
                            _YValueFieldKey = point => point.Signed_dE94_L;
                        }
                        else
                        {
                            _YValueFieldKey = point => point.Signed_dE94_L_LuminanceCompensated;
                        }
                        colorInfo = new BindingDataPointColor("Lower_L_Color", "Higher_L_Color", "Signed_dE94_L");
                    }
                    else
                    {
                        if (includesLuminance)
                        {
                            _YValueFieldKey = point => point.dE94_L;
                        }
                        else
                        {
                            _YValueFieldKey = point => point.dE94_L_LuminanceCompensated;
                        }
                    }
                    break;
                // Max and UVg ignore both includesLuminance and the Signed box, and keep the
                // default grey colour info.
                case ChartSubType.Property_Max:


                    _YValueFieldKey = point => point.dEMax;

                    break;
                case ChartSubType.Property_UVg:


                    _YValueFieldKey = point => point.dEuv;

                    break;
                case ChartSubType.Property_JND:


                    // JND follows the Signed box but ignores includesLuminance, and unlike the
                    // CIE94 parts it keeps the grey colour info when signed.
                    if (WindowData.SignedDeBox.EffectiveCheck)
                    {
                        _YValueFieldKey = point => point.Signed_dE_JND;
                    }
                    else
                    {
                        _YValueFieldKey = point => point.dE_JND;
                    }
                    break;
                // Unmapped subtypes leave the expression null, and it is returned as is.
                default:
                    break;

            }
                        
            


            return _YValueFieldKey;
        }


        #endregion

        public ReadOnlyCollection<MeasureDataPoint> FilteredInteractive
        {
            get
            {
                return _FilteredInteractive;
            }

        }
        protected override void DisposeManaged()
        {
            // Detaches all three handlers the constructor attached before base disposal.
            WindowData.SignedDeBox.PropertyChanged -= SignedDeBox_PropertyChanged;
            WindowData.ShowColoredLines.PropertyChanged -= ShowColoredLines_PropertyChanged;
            WindowData.IncludeLuminanceError.PropertyChanged -= IncludeLuminanceError_PropertyChanged;
            base.DisposeManaged();
        }
    }
}
