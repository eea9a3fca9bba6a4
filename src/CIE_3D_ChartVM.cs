/*
 * Builds a CIE gamut chart that can be shown in three dimensions. The window's selected subtype
 * picks a CIE_Type_Config, and from that config six PropertyInfo values name which
 * MeasureDataPoint properties feed the target and measured X, Y and Z axes. The constructor
 * subscribes to the subtype props, applies the current subtype, then builds the target and
 * measured series. Each later SelectedSubType change reruns SetGamutType, which sets
 * CurrentCIEInfo and then Reset_XYZ_Bindings. SetTargets and SetMeasured separately choose a flat
 * X key and Y expression for scatter series built by the base class, and DisposeManaged removes
 * the subscription the constructor added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;


using Cal.CalIO;



namespace CalMAN_Workflow
{
    public class CIE_3D_ChartVM : BaseChartVM, I3D_PropProvider
    {


        #region Window Types
        /// <summary>
        /// The as cast gives null unless the owner window is a CIE_3D_ChartWindow, and the members
        /// below use WindowData directly, so that window type is a precondition.
        /// </summary>
        public CIE_3D_ChartWindow WindowData { get { return ChartWindow as CIE_3D_ChartWindow; } }
        #endregion
        #region Constructor
        public CIE_3D_ChartVM(CIE_3D_ChartWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow,windowContext)
        {
            // The handler stays attached for the life of this view model and is detached in
            // DisposeManaged; a subscription added elsewhere must be removed there too.
            WindowData.SubTypeProps.PropertyChanged += Gamut_SubTypeProps_PropertyChanged;
            // Applies the subtype selected at construction, so CurrentCIEInfo and the six axis
            // properties match the window from the start instead of staying at the field's xy
            // default and null.
            SetGamutType();

            SetTargetsAndMeasured();
        }

        private void Gamut_SubTypeProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedSubType changes remap the axes; other notifications from the same props
            // object are ignored, and this handler does not rebuild the target or measured series.
            if (e.PropertyName == "SelectedSubType")
            {
                SetGamutType();
            }
        }



        #endregion
        /// <summary>
        /// Range makes the X axis numeric, which suits plotting colour coordinates as scatter
        /// points.
        /// </summary>
        protected override AxisType GetXAxisType()
        {
            return AxisType.Range;
        }
        #region Configuration

        /// <summary>
        /// Maps the subtype to a config; any subtype not listed, such as Property_CIEXYZ_xy, falls
        /// to xy_Config.
        /// </summary>
        private void SetGamutType()
        {

            switch (WindowData.SubTypeProps.SelectedSubType)
            {
                case ChartSubType.Property_CIELUVuv:
                    CurrentCIEInfo = CIE_Type_Config.uv_Config;
                    break;
                case ChartSubType.Property_CIELAB_a_b_:
                    CurrentCIEInfo = CIE_Type_Config.Lab_Config;
                    break;
                case ChartSubType.Property_CIELUV__U_V_:
                    CurrentCIEInfo = CIE_Type_Config.LUV_Config;
                    break;
                case ChartSubType.Property_CIEXYZ_XnZn:
                    CurrentCIEInfo = CIE_Type_Config.XYZ_Config;
                    break;

                case ChartSubType.Property_RGBLinearness_r_b_:
                    CurrentCIEInfo = CIE_Type_Config.RGB_Linear_Config;
                    break;

                case ChartSubType.Property_StimulusPercent_r_b_:
                    CurrentCIEInfo = CIE_Type_Config.RGB_Stimulus_Config;
                    break;
                default:
                    CurrentCIEInfo = CIE_Type_Config.xy_Config;
                    break;
            }
            // Must run after CurrentCIEInfo is assigned, because Reset_XYZ_Bindings switches on
            // CurrentCIEInfo.ConfigType to choose the axis properties.
            Reset_XYZ_Bindings();
        }
        #endregion


        #region Target Data & Bindings
        /// <summary>
        /// X is named by a property string and Y by an expression over MeasureDataPoint. For
        /// example, Property_CIELAB_a_b_ gives X "Target_a" and Y Target_b. Subtypes with no case
        /// here, including both RGB subtypes, plot Target_x against Target_y.
        /// </summary>
        public override void SetTargets()
        {
            Expression<Func<MeasureDataPoint, Double>> _YValueFieldKey = null;

            String _XKey = "";

            // The single-point option is passed into GetSeriesByRunType so the series follow the
            // same choice.
            var _CheckSinglePoint = WindowData.SinglePoint.EffectiveCheck;
            var _IntializePathKey = GetRunTypeDataPath(_CheckSinglePoint);

            switch (WindowData.SubTypeProps.SelectedSubType)
            {

                case ChartSubType.Property_CIELUVuv:
                    _XKey = "Target_u";
                    _YValueFieldKey = point => point.Target_v;
                    break;

                case ChartSubType.Property_CIELUV__U_V_:
                    _XKey = "Target_U";
                    _YValueFieldKey = point => point.Target_V;
                    break;

                case ChartSubType.Property_CIELAB_a_b_:
                    _XKey = "Target_a";
                    _YValueFieldKey = point => point.Target_b;
                    break;

                case ChartSubType.Property_CIEXYZ_XnZn:
                    _XKey = "Target_Xn";
                    _YValueFieldKey = point => point.Target_Zn;
                    break;

                default:
                    _XKey = "Target_x";
                    _YValueFieldKey = point => point.Target_y;

                    break;
            }

            // Targets are drawn as a scatter series; the null argument is passed through to the
            // base helper unchanged.
            TargetBindings = GetSeriesByRunType(ChildWindowContext, _XKey, _YValueFieldKey, _CheckSinglePoint, null, ChartStyle.SCATTER );




        }

        #endregion
        #region Measured Data & Bindings
        /// <summary>
        /// Chooses the measured X key and Y field with an if chain. Any subtype not matched,
        /// including Lab and both RGB subtypes, plots a against b; for example Property_CIELUVuv
        /// gives X "u" and Y v.
        /// </summary>
        public override void SetMeasured()
        {
            Expression<Func<MeasureDataPoint, Double>> _YValueFieldKey = null;

            String _XKey = "";

            var _CheckSinglePoint = WindowData.SinglePoint.EffectiveCheck;
            var _IntializePathKey = GetRunTypeDataPath(_CheckSinglePoint);

            if (ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.Property_CIELUVuv)
            {
                _XKey = "u";
                _YValueFieldKey = point => point.v;
            }
            else if (ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.Property_CIEXYZ_xy)

            {
                _XKey = "x";
                _YValueFieldKey = point => point.y;
            }
            else if (ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.Property_CIELUV__U_V_)
            {
                _XKey = "U";
                _YValueFieldKey = point => point.V;
            }
            else if (ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.Property_CIEXYZ_XnZn)
            {
                _XKey = "Xn";
                _YValueFieldKey = point => point.Zn;
            }
            else
            {
                _XKey = "a";
                _YValueFieldKey = point => point.b;
            }

            // Measured points use the same scatter style as the targets, so the two sets are drawn
            // in the same way.
            MeasuredBindings = GetSeriesByRunType(ChildWindowContext, _XKey, _YValueFieldKey, _CheckSinglePoint, null, ChartStyle.SCATTER);


        }

        #endregion

        /// <summary>
        /// Starts at xy_Config, the same config SetGamutType uses for its default case.
        /// </summary>
        private CIE_Type_Config _CurrentCIEInfo = CIE_Type_Config.xy_Config;
        public CIE_Type_Config CurrentCIEInfo
        {
            get { return _CurrentCIEInfo; }
            set
            {
                // PropertyChanged is raised only when the new value differs by !=, so assigning
                // the same config again notifies no one.
                if (_CurrentCIEInfo != value)
                {
                    _CurrentCIEInfo = value;
                    OnPropertyChanged("CurrentCIEInfo");
                }

            }
        }

        #region Dictionary Init

        /// <summary>
        /// Each of the six axis PropertyInfo properties below raises PropertyChanged under its own
        /// name when it changes, so listeners can re-read which MeasureDataPoint property feeds
        /// that axis.
        /// </summary>
        private PropertyInfo _Target_X_Prop;
        public PropertyInfo Target_X_Prop
        {
            get { return _Target_X_Prop; }
            set
            {
                if (value != _Target_X_Prop)
                {
                    _Target_X_Prop = value;
                    OnPropertyChanged("Target_X_Prop");
                }

            }
        }
        private PropertyInfo _Target_Y_Prop;

        public PropertyInfo Target_Y_Prop
        {
            get { return _Target_Y_Prop; }
            set
            {
                if (value != _Target_Y_Prop)
                {
                    _Target_Y_Prop = value;
                    OnPropertyChanged("Target_Y_Prop");
                }

            }
        }

        private PropertyInfo _Target_Z_Prop;

        public PropertyInfo Target_Z_Prop
        {
            get { return _Target_Z_Prop; }
            set {
                if (value != _Target_Z_Prop)
                {
                    _Target_Z_Prop = value;
                    OnPropertyChanged("Target_Z_Prop");
                }
            }
        }

        private PropertyInfo _X_Prop;
        public PropertyInfo X_Prop
        {
            get { return _X_Prop; }
            set
            {
                if (value != _X_Prop)
                {
                    _X_Prop = value;
                    OnPropertyChanged("X_Prop");
                }

            }
        }
        private PropertyInfo _Y_Prop;

        public PropertyInfo Y_Prop
        {
            get { return _Y_Prop; }
            set
            {
                if (value != _Y_Prop)
                {
                    _Y_Prop = value;
                    OnPropertyChanged("Y_Prop");
                }

            }
        }

        private PropertyInfo _Z_Prop;

        public PropertyInfo Z_Prop
        {
            get { return _Z_Prop; }
            set
            {
                if (value != _Z_Prop)
                {
                    _Z_Prop = value;
                    OnPropertyChanged("Z_Prop");
                }
            }
        }


        /// <summary>
        /// Sets the target and measured triplets together so both always describe the same colour
        /// space. In most cases X and Y are the chromatic pair and Z is the lightness or luminance
        /// value (Yn for xy, uv and XYZ; L for Lab and LUV).
        /// </summary>
        public void Reset_XYZ_Bindings()
        {


            switch (CurrentCIEInfo.ConfigType)
            {
                case CIEtypes_3D.uv:
                    Target_X_Prop = MeasureDataPoint.Target_u_Prop;
                    Target_Y_Prop = MeasureDataPoint.Target_v_Prop;
                    Target_Z_Prop = MeasureDataPoint.Target_Yn_Prop;

                    X_Prop = MeasureDataPoint.u_Prop;
                    Y_Prop = MeasureDataPoint.v_Prop;
                    Z_Prop = MeasureDataPoint.Yn_Prop;
                    break;
                case CIEtypes_3D.Lab:
                    Target_X_Prop = MeasureDataPoint.Target_a_Prop;
                    Target_Y_Prop = MeasureDataPoint.Target_b_Prop;
                    Target_Z_Prop = MeasureDataPoint.Target_L_Prop;

                    X_Prop = MeasureDataPoint.a_Prop;
                    Y_Prop = MeasureDataPoint.b_Prop;
                    Z_Prop = MeasureDataPoint.L_Prop;
                    break;
                case CIEtypes_3D.LUV:
                    Target_X_Prop = MeasureDataPoint.Target_U_Prop;
                    Target_Y_Prop = MeasureDataPoint.Target_V_Prop;
                    Target_Z_Prop = MeasureDataPoint.Target_L_Prop;

                    X_Prop = MeasureDataPoint.U_Prop;
                    Y_Prop = MeasureDataPoint.V_Prop;
                    Z_Prop = MeasureDataPoint.L_Prop;
                    break;
                // In the XYZ case the Y axis carries Zn and the Z axis carries Yn, so luminance
                // stays on Z as in the other colour spaces.
                case CIEtypes_3D.XYZ:
                    Target_X_Prop = MeasureDataPoint.Target_Xn_Prop;
                    Target_Y_Prop = MeasureDataPoint.Target_Zn_Prop;
                    Target_Z_Prop = MeasureDataPoint.Target_Yn_Prop;

                    X_Prop = MeasureDataPoint.Xn_Prop;
                    Y_Prop = MeasureDataPoint.Zn_Prop;
                    Z_Prop = MeasureDataPoint.Yn_Prop;
                    break;
                // RGB axes put red on X, blue on Y and green on Z for both the target and measured
                // values.
                case CIEtypes_3D.RGB_Linear:
                    Target_X_Prop = MeasureDataPoint.Target_Linear_Red_Prop;
                    Target_Y_Prop = MeasureDataPoint.Target_Linear_Blue_Prop;
                    Target_Z_Prop = MeasureDataPoint.Target_Linear_Green_Prop;

                    X_Prop = MeasureDataPoint.Linear_Red_Prop;
                    Y_Prop = MeasureDataPoint.Linear_Blue_Prop;
                    Z_Prop = MeasureDataPoint.Linear_Green_Prop;
                    break;
                // Targets here read the StimulusPercent properties, while the measured values read
                // the Measured_*_Stimulus properties.
                case CIEtypes_3D.RGB_Stimulus:
                    Target_X_Prop = MeasureDataPoint.Red_StimulusPercent_Prop;
                    Target_Y_Prop = MeasureDataPoint.Blue_StimulusPercent_Prop;
                    Target_Z_Prop = MeasureDataPoint.Green_StimulusPercent_Prop;

                    X_Prop = MeasureDataPoint.Measured_Red_Stimulus_Prop;
                    Y_Prop = MeasureDataPoint.Measured_Blue_Stimulus_Prop;
                    Z_Prop = MeasureDataPoint.Measured_Green_Stimulus_Prop;
                    break;
                // Covers xy and any ConfigType without its own case.
                default:
                    Target_X_Prop = MeasureDataPoint.Target_x_Prop;
                    Target_Y_Prop = MeasureDataPoint.Target_y_Prop;
                    Target_Z_Prop = MeasureDataPoint.Target_Yn_Prop;

                    X_Prop = MeasureDataPoint.x_Prop;
                    Y_Prop = MeasureDataPoint.y_Prop;
                    Z_Prop = MeasureDataPoint.Yn_Prop;
                    break;

            }



        }

        #endregion
        protected override void DisposeManaged()
        {
            // Detaches the handler the constructor added before the base class disposes.
            WindowData.SubTypeProps.PropertyChanged -= Gamut_SubTypeProps_PropertyChanged;

            base.DisposeManaged();
        }

    }
}
