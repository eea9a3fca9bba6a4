/*
 * Drives a CIE chart view: it maps the window's selected sub type to a coordinate type (xy, uv,
 * Lab or gamut ring), sets the axis ranges for that type and renders a background bitmap
 * asynchronously through GamutBounds. After each render it publishes the blackbody, outline,
 * dark-border and gamut-ring point lists that are drawn over the bitmap. The constructor
 * subscribes to window option changes and DisposeManaged removes the same subscriptions. Most
 * changes end in OnNewBackgroundRequest, which starts BackgroundAsync, while the outline and
 * blackbody toggles only recompute the overlay lists. Axis writes made here are wrapped in
 * IsChangingScale so the axis handlers skip redundant renders, and a request counter in
 * BackgroundAsync makes only the newest render visible. Target and measured scatter series are
 * rebuilt through GetSeriesByRunType, and the gamut ring type gets none.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using CalBinding;
using Cal.CalIO;
using Cal.CalIO.ColorSpace;

namespace CalMAN_Workflow
{
    public class CIEChartVM : BaseChartVM
    {
        /// <summary>
        /// Bound in the constructor to ChildCalContext.Options.GamutCoordinates on the window
        /// context. Its callback requests a new background whenever the bound gamut changes to a
        /// non-null value.
        /// </summary>
        private static SimpleDependencyProperty CurrentGamutProperty = SimpleDependencyProperty.Register("currentGamut", typeof(CalGamut), typeof(CIEChartVM),
                                                                                            new PropertyChangedCallback(CurrentGamutChagned));
        /// <summary>
        /// Bound in the constructor to ChildCalContext.Options.GammaController, so a change of
        /// gamma formula also triggers a background redraw when the new value is non-null.
        /// </summary>
        private static SimpleDependencyProperty CurrentGammaProperty = SimpleDependencyProperty.Register("currentGamma", typeof(IGammaFormula), typeof(CIEChartVM),
                                                                                            new PropertyChangedCallback(CurrentGammaChagned));

        /// <summary>
        /// Use to keep track if we are re-drawing due to a scale change
        /// </summary>
        private bool IsChangingScale = false;

        /// <summary>
        /// Casts ChartWindow with "as", so this is null for any other window type. The constructor
        /// takes a CIE_ChartWindow, which normally keeps it non-null.
        /// </summary>
        public CIE_ChartWindow WindowData => ChartWindow as CIE_ChartWindow;

        public int CurrentBackgroundSize { get; set; }
        public System.Collections.Generic.List<PointF> _BlackBodyData;
        private System.Collections.Generic.List<PointF> _GamutOutline;
        private System.Collections.Generic.List<PointF> _GamutOutlineOuter;
        private System.Collections.Generic.List<PointF> _GamutOutlineInner;
        private System.Collections.Generic.List<PointF> _DarkBorder;

        /// <summary>
        /// One point list per ring level, filled from a tesselation's gamutRings at keys 10 through
        /// 90. Key 100 is used separately as the gamut boundary.
        /// </summary>
        private System.Collections.Generic.List<PointF> _GamutRings_10;
        private System.Collections.Generic.List<PointF> _GamutRings_20;
        private System.Collections.Generic.List<PointF> _GamutRings_30;
        private System.Collections.Generic.List<PointF> _GamutRings_40;
        private System.Collections.Generic.List<PointF> _GamutRings_50;
        private System.Collections.Generic.List<PointF> _GamutRings_60;
        private System.Collections.Generic.List<PointF> _GamutRings_70;
        private System.Collections.Generic.List<PointF> _GamutRings_80;
        private System.Collections.Generic.List<PointF> _GamutRings_90;

        /// <summary>
        /// The current BlackBody Data to draw.
        /// </summary>
        public List<PointF> BlackBodyData
        {
            get => this._BlackBodyData;
            private set {
                // The check is by reference, so assigning the same list instance again raises no
                // notification. Only a different list or null refreshes the bound view. The other
                // point-list properties below follow the same rule.
                if (this._BlackBodyData != value) {
                    this._BlackBodyData = value;
                    this.OnPropertyChanged("BlackBodyData");
                }
            }
        }

        /// <summary>
        /// The current Gamut Outline to draw over the background.
        /// </summary>
        public List<PointF> GamutOutline
        {
            get => this._GamutOutline;
            private set {
                if (this._GamutOutline != value) {
                    this._GamutOutline = value;
                    this.OnPropertyChanged("GamutOutline");
                }
            }
        }

        /// <summary>
        /// The current Gamut Outline (Outer Volume) to draw over the background.
        /// </summary>
        public List<PointF> GamutOutlineOuter
        {
            get => this._GamutOutlineOuter;
            private set
            {
                if (this._GamutOutlineOuter != value)
                {
                    this._GamutOutlineOuter = value;
                    this.OnPropertyChanged("GamutOutlineOuter");
                }
            }
        }

        /// <summary>
        /// The current Gamut Outline (Inner Volume) to draw over the background.
        /// </summary>
        public List<PointF> GamutOutlineInner
        {
            get => this._GamutOutlineInner;
            private set
            {
                if (this._GamutOutlineInner != value)
                {
                    this._GamutOutlineInner = value;
                    this.OnPropertyChanged("GamutOutlineInner");
                }
            }
        }

        /// <summary>
        /// If the Glow around the outline causes the Gamut Outline to not show up, instead use the dark line around it to make the gamut stand out at high colors.
        /// We draw this line inside the outline, under the background.
        /// </summary>
        public List<PointF> DarkBorder
        {
            get => this._DarkBorder;
            private set
            {
                if (this._DarkBorder != value)
                {
                    this._DarkBorder = value;
                    this.OnPropertyChanged("DarkBorder");
                }
            }
        }

        public List<PointF> GamutRings_10
        {
            get => this._GamutRings_10;
            private set
            {
                if (this._GamutRings_10 != value)
                {
                    this._GamutRings_10 = value;
                    this.OnPropertyChanged("GamutRings_10");
                }
            }
        }

        public List<PointF> GamutRings_20
        {
            get => this._GamutRings_20;
            private set
            {
                if (this._GamutRings_20 != value)
                {
                    this._GamutRings_20 = value;
                    this.OnPropertyChanged("GamutRings_20");
                }
            }
        }

        public List<PointF> GamutRings_30
        {
            get => this._GamutRings_30;
            private set
            {
                if (this._GamutRings_30 != value)
                {
                    this._GamutRings_30 = value;
                    this.OnPropertyChanged("GamutRings_30");
                }
            }
        }

        public List<PointF> GamutRings_40
        {
            get => this._GamutRings_40;
            private set
            {
                if (this._GamutRings_40 != value)
                {
                    this._GamutRings_40 = value;
                    this.OnPropertyChanged("GamutRings_40");
                }
            }
        }

        public List<PointF> GamutRings_50
        {
            get => this._GamutRings_50;
            private set
            {
                if (this._GamutRings_50 != value)
                {
                    this._GamutRings_50 = value;
                    this.OnPropertyChanged("GamutRings_50");
                }
            }
        }

        public List<PointF> GamutRings_60
        {
            get => this._GamutRings_60;
            private set
            {
                if (this._GamutRings_60 != value)
                {
                    this._GamutRings_60 = value;
                    this.OnPropertyChanged("GamutRings_60");
                }
            }
        }

        public List<PointF> GamutRings_70
        {
            get => this._GamutRings_70;
            private set
            {
                if (this._GamutRings_70 != value)
                {
                    this._GamutRings_70 = value;
                    this.OnPropertyChanged("GamutRings_70");
                }
            }
        }

        public List<PointF> GamutRings_80
        {
            get => this._GamutRings_80;
            private set
            {
                if (this._GamutRings_80 != value)
                {
                    this._GamutRings_80 = value;
                    this.OnPropertyChanged("GamutRings_80");
                }

            }
        }

        public List<PointF> GamutRings_90
        {
            get => this._GamutRings_90;
            private set {
                if (this._GamutRings_90 != value)
                {
                    this._GamutRings_90 = value;
                    this.OnPropertyChanged("GamutRings_90");
                }
            }
        }

        /// <summary>
        /// Starts true because no drag is in progress when the chart opens.
        /// </summary>
        private bool _isNotDragging = true;

        /// <summary>
        /// Binding used since drag complete event is fired when the end of drag event is called, not when the last scroll happens,
        /// inevitably causing a global Mouse Event to be called before the Drag complete event in the CIE Graph
        /// </summary>
        public bool IsNotMoving => this.IsNotDragging && this.IsNotZooming;

        public bool IsNotDragging
        {
            get => this._isNotDragging;
            set
            {
                // Raises the notification even when the value is unchanged. IsNotMoving is also
                // raised because it is derived from this flag.
                this._isNotDragging = value;
                this.OnPropertyChanged("IsNotDragging");
                this.OnPropertyChanged("IsNotMoving");
            }
        }

        private bool _isNotZooming = true;

        public bool IsNotZooming
        {
            get => this._isNotZooming;
            set
            {
                // IsNotMoving is raised as well, since it combines this flag with IsNotDragging.
                this._isNotZooming = value;
                this.OnPropertyChanged("IsNotZooming");
                this.OnPropertyChanged("IsNotMoving");
            }
        }

        /// <summary>
        /// Defaults to xy until SetGamutType runs in the constructor and picks the type from the
        /// selected sub type.
        /// </summary>
        private CIEInfo _CurrentCIEInfo = new CIEInfo(CIEtypes_3D.XY);
        public CIEInfo CurrentCIEInfo
        {
            get => this._CurrentCIEInfo;
            set {
                // SetGamutType always assigns a new CIEInfo, so every call passes this reference
                // check and notifies. IsXY, IsUV, IsLab and IsGamutRing are raised too because
                // they are computed from CurrentCIEtype.
                if (this._CurrentCIEInfo != value)
                {
                    this._CurrentCIEInfo = value;
                    this.OnPropertyChanged("CurrentCIEInfo");
                    this.OnPropertyChanged("IsXY");
                    this.OnPropertyChanged("IsUV");
                    this.OnPropertyChanged("IsLab");
                    this.OnPropertyChanged("IsGamutRing");
                }
            }
        }

        /// <summary>
        /// Recomputes every overlay list from the current coordinate type and the Blackbody,
        /// Outline and OverlayRingPlots toggles. It runs after each background render and whenever
        /// the outline or blackbody toggle changes.
        /// </summary>
        private void ResetChartOutlines()
        {
            // First, draw the Blackbody
            if (this.WindowData.Blackbody.EffectiveCheck)
            {
                // The blackbody curve exists only for xy and uv. Lab and gamut ring charts get
                // null even when Blackbody is checked.
                if (this.IsXY)
                {
                    this.BlackBodyData = StaticBlackBody.BlackBodyData_xy;
                }
                else if (this.IsUV)
                {
                    this.BlackBodyData = StaticBlackBody.BlackBodyData_uv;
                }
                else
                {
                    this.BlackBodyData = null;
                }
            }
            else
            {
                this.BlackBodyData = null;
            }


            //// Next do drawing
            // First check if we should draw the gamut ring
            Tesselation outerTess = null;
            Tesselation innerTess = null;
            // A tesselation is kept only when its gamut exists and is not empty, so a null
            // outerTess or innerTess below means there is nothing to draw for that volume.
            var cubeData = this.ChildWindowContext.ChildCalContext.Data.CubeData;
            if (cubeData.OuterGamut != null && !cubeData.OuterGamut.Tesselation.IsEmpty)
                outerTess = cubeData.OuterGamut.Tesselation;

            if (cubeData.InnerGamut != null && !cubeData.InnerGamut.Tesselation.IsEmpty)
                innerTess = cubeData.InnerGamut.Tesselation;

            if (this.IsGamutRing)
            {
                Tesselation selectedTess = outerTess;
                // This matches CIE_ImageUpdate. With overlay off and an inner gamut present, only
                // the inner gamut is rendered, so its rings are shown. Otherwise the outer gamut's
                // rings are used.
                if (!this.WindowData.OverlayRingPlots.EffectiveCheck && innerTess != null)
                    selectedTess = innerTess;

                // If neither tesselation exists, the ring lists are not assigned here and keep
                // whatever they held before.
                if (selectedTess != null)
                {
                    this.GamutRings_10 = selectedTess.gamutRings[10];
                    this.GamutRings_20 = selectedTess.gamutRings[20];
                    this.GamutRings_30 = selectedTess.gamutRings[30];
                    this.GamutRings_40 = selectedTess.gamutRings[40];
                    this.GamutRings_50 = selectedTess.gamutRings[50];
                    this.GamutRings_60 = selectedTess.gamutRings[60];
                    this.GamutRings_70 = selectedTess.gamutRings[70];
                    this.GamutRings_80 = selectedTess.gamutRings[80];
                    this.GamutRings_90 = selectedTess.gamutRings[90];
                }
            }
            else
            {
                this.GamutRings_10 = null;
                this.GamutRings_20 = null;
                this.GamutRings_30 = null;
                this.GamutRings_40 = null;
                this.GamutRings_50 = null;
                this.GamutRings_60 = null;
                this.GamutRings_70 = null;
                this.GamutRings_80 = null;
                this.GamutRings_90 = null;
            }


            // Outlines are drawn when Outline is checked, or in gamut ring mode with overlay off,
            // even if Outline is unchecked. Every other case falls to the dark border branch.
            if (this.WindowData.Outline.EffectiveCheck || (this.IsGamutRing && !this.WindowData.OverlayRingPlots.EffectiveCheck))
            {
                this.DarkBorder = null;
                if (this.IsXY)
                {
                    this.GamutOutline = GamutBounds.Cie_xy_TopTable;
                    this.GamutOutlineInner = null;
                    this.GamutOutlineOuter = null;
                }
                else if (this.IsUV)
                {
                    this.GamutOutline = GamutBounds.Cie_uv_TopTable;
                    this.GamutOutlineInner = null;
                    this.GamutOutlineOuter = null;
                }
                else if (this.IsLab)
                {
                    this.GamutOutline = GamutBounds.AbTopTable;
                    this.GamutOutlineInner = null;
                    this.GamutOutlineOuter = null;
                }
                else if (this.IsGamutRing)
                {
                    // In ring mode the single GamutOutline is cleared and the 100% ring serves as
                    // the boundary instead. The outer boundary is drawn whenever an outer
                    // tesselation exists. The inner boundary is drawn only when Outline is
                    // checked, overlay is off and an inner tesselation exists.
                    this.GamutOutline = null;
                    // This is weird since I implemented the "OverlayRingPlots" check as basically "If I am not overlapping it is on"

                    if (outerTess != null)
                        this.GamutOutlineOuter = outerTess.gamutRings[100];
                    else
                        this.GamutOutlineOuter = null;

                    if (this.WindowData.Outline.EffectiveCheck && !this.WindowData.OverlayRingPlots.EffectiveCheck && innerTess != null)
                        this.GamutOutlineInner = innerTess.gamutRings[100];
                    else
                        this.GamutOutlineInner = null;
                }
            }
            else
            {
                // Without outlines, the same boundary tables are drawn as DarkBorder to set the
                // gamut off from the background.
                this.GamutOutline = null;
                this.GamutOutlineOuter = null;

                if (this.IsXY)
                {
                    this.DarkBorder = GamutBounds.Cie_xy_TopTable;
                }
                else if (this.IsUV)
                {
                    this.DarkBorder = GamutBounds.Cie_uv_TopTable;
                }
                else if (this.IsLab)
                {
                    this.DarkBorder = GamutBounds.AbTopTable;
                }
                else if (this.IsGamutRing && this.WindowData.OverlayRingPlots.EffectiveCheck)
                {
                    if (outerTess != null)
                        this.DarkBorder = outerTess.gamutRings[100];
                    else
                        this.DarkBorder = null;

                }
            }
        }

        /// <summary>
        /// These four flags are derived from CurrentCIEInfo and are re-notified by its setter.
        /// </summary>
        public bool IsXY { get { return this.CurrentCIEInfo.CurrentCIEtype == CIEtypes_3D.XY; } }
        public bool IsUV { get { return this.CurrentCIEInfo.CurrentCIEtype == CIEtypes_3D.UV; } }
        public bool IsLab { get { return this.CurrentCIEInfo.CurrentCIEtype == CIEtypes_3D.Lab; } }
        public bool IsGamutRing
        {
            get { return this.CurrentCIEInfo.CurrentCIEtype == CIEtypes_3D.GamutRing; }
        }

        /// <summary>
        /// Subscribes to the window's options. OverlayRingPlots shares the background handler, so
        /// it re-renders. Blackbody shares the outline handler, so it only recomputes overlays.
        /// SetGamutType already starts a render, and the BackgroundAsync at the end starts another.
        /// BackgroundAsync's request counter publishes only the newer one.
        /// </summary>
        public CIEChartVM(CIE_ChartWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            this.WindowData.CIEBackground.PropertyChanged += CIEBackground_PropertyChanged;

            this.WindowData.ShowTargetSquares.PropertyChanged += this.ShowTargetSquares_PropertyChanged;
            this.WindowData.SubTypeProps.PropertyChanged += Gamut_SubTypeProps_PropertyChanged;
            this.WindowData.RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;
            this.WindowData.Outline.PropertyChanged += Outline_PropertyChanged;
            this.WindowData.OverlayRingPlots.PropertyChanged += CIEBackground_PropertyChanged;

            this.WindowData.Blackbody.PropertyChanged += Outline_PropertyChanged;

            this.WindowData.AxisProp.X.PropertyChanged += AxisProp_PropertyChanged;
            this.WindowData.AxisProp.Y.PropertyChanged += AxisProp_PropertyChanged;

            // Subscribes through RunTypeProp.ChildContext rather than the windowContext argument.
            // DisposeManaged unsubscribes through the same path.
            this.WindowData.RunTypeProp.ChildContext.ChildCalContext.Data.CubeData.PropertyChanged += CubeData_PropertyChanged;

            this.SetGamutType();
            this.SetTargetsAndMeasured();

            // Cause redraws when this changes
            this.SetBinding(CIEChartVM.CurrentGamutProperty, new Binding("ChildCalContext.Options.GamutCoordinates") { Source = windowContext });
            this.SetBinding(CIEChartVM.CurrentGammaProperty, new Binding("ChildCalContext.Options.GammaController") { Source = windowContext });
        
            this.BackgroundAsync();
        }

        /// <summary>
        /// Cube data only affects the gamut ring background. Other sub types ignore its changes,
        /// and only the whole-cube or gamut-volume property names trigger a redraw.
        /// </summary>
        private void CubeData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.WindowData.SubTypeProps.SelectedSubType == ChartSubType.GamutRing)
            {
                if (e.PropertyName == "CubeData" || e.PropertyName == "InnerGamut" || e.PropertyName == "OuterGamut")
                {
                    this.OnNewBackgroundRequest();
                }
            }
        }

        private void RunTypeProp_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // A new run type or new gamut ring data changes what the background shows, so the
            // bitmap is re-rendered.
            if (e.PropertyName == "CurrentRunType" || e.PropertyName == "GamutRingData") {
                this.OnNewBackgroundRequest();
            }
        }

        /// <summary>
        /// Shared by the Outline and Blackbody toggles. Neither changes the bitmap, so only the
        /// overlay lists are recomputed.
        /// </summary>
        private void Outline_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "EffectiveCheck") {
                this.ResetChartOutlines();
            }
        }

        private void AxisProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MinOnly" || e.PropertyName == "MaxOnly") {
                // Skips renders while this class is writing the axes itself. The flag is reset
                // right after those writes, so it only suppresses events raised while the
                // assignments run.
                if (!this.IsChangingScale)
                    this.OnNewBackgroundRequest();
            }
        }

        /// <summary>
        /// Static callback for the bound gamut. A null new value, such as a cleared binding, does
        /// not trigger a redraw.
        /// </summary>
        private static void CurrentGamutChagned(SimpleDependencyObject propertyOwner, DependencyPropertyChangedEventArgs e)
        {
            if (propertyOwner is CIEChartVM && e.NewValue != null)
            {
                (propertyOwner as CIEChartVM).OnNewBackgroundRequest();
            }
        }

        private static void CurrentGammaChagned(SimpleDependencyObject propertyOwner, DependencyPropertyChangedEventArgs e)
        {
            if (propertyOwner is CIEChartVM && e.NewValue != null)
            {
                (propertyOwner as CIEChartVM).OnNewBackgroundRequest();
            }
        }

        /// <summary>
        /// Static, so one value is shared by every CIE chart instance. It holds the name of the
        /// last Lab custom gamut volume and is updated in CIE_ImageUpdate.
        /// </summary>
        private static string LastAbGamut = "";

        private void GammaControllerChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnNewBackgroundRequest();
        }      

        /// <summary>
        /// A user change of sub type passes forceAxisReset, so the axes snap to the new type's
        /// range even in Manual axis mode.
        /// </summary>
        private void Gamut_SubTypeProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedSubType")
            {
                this.SetGamutType(true);
            }
        }

        protected override AxisType GetXAxisType()
        {
            return AxisType.Range;
        }

        /// <summary>
        /// Maps the sub type to a coordinate type. CieXY and any unlisted sub type fall to xy. It
        /// then resets the axes and renders once. With ScaleSize s, Lab and gamut ring axes become
        /// -s..s on both sides, while xy and uv become 0..s.
        /// </summary>
        private async void SetGamutType(bool forceAxisReset = false)
        {
            //Switch the chart types for the CIESubTypes
            switch (this.WindowData.SubTypeProps.SelectedSubType)
            {
                case ChartSubType.CieUv:
                    this.CurrentCIEInfo = new CIEInfo(CIEtypes_3D.UV);
                    break;
                case ChartSubType.LuminaceAB:
                    this.CurrentCIEInfo = new CIEInfo(CIEtypes_3D.Lab);
                    break;
                case ChartSubType.GamutRing:
                    this.CurrentCIEInfo = new CIEInfo(CIEtypes_3D.GamutRing);
                    break;
                default:
                    this.CurrentCIEInfo = new CIEInfo(CIEtypes_3D.XY);
                    break;
            }

            // Whenever this is called, set X and Y axis to the new type scale
            this.IsChangingScale = true; // Don't bother recalculating the image until we've set the scale, we already have a reference
            // In Manual mode the user's range is kept, unless the caller forces a reset.
            if (this.WindowData.AxisProp.CurrentMode != AxisMode.Manual || forceAxisReset == true)
            {
                if (this.CurrentCIEInfo.CurrentCIEtype == CIEtypes_3D.Lab || this.CurrentCIEInfo.CurrentCIEtype == CIEtypes_3D.GamutRing)
                {
                    this.WindowData.AxisProp.X.Min = -this.CurrentCIEInfo.ScaleSize;
                    this.WindowData.AxisProp.Y.Min = -this.CurrentCIEInfo.ScaleSize;
                }
                else
                {
                    this.WindowData.AxisProp.X.Min = 0.0;
                    this.WindowData.AxisProp.Y.Min = 0.0;
                }

                this.WindowData.AxisProp.X.Max = this.CurrentCIEInfo.ScaleSize;
                this.WindowData.AxisProp.Y.Max = this.CurrentCIEInfo.ScaleSize;
            }
            this.IsChangingScale = false;

            // Awaiting this will stop the graph switch from appearing to hang
            // This will take a number of seconds to complete if the image is
            // drawn at pop out size.
            await this.BackgroundAsync();
        }

        /// <summary>
        /// Also handles OverlayRingPlots, because switching overlay changes which gamuts are
        /// rendered into the bitmap.
        /// </summary>
        private void CIEBackground_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
                this.OnNewBackgroundRequest();
        }

        /// <summary>
        /// Toggling target squares changes only the target series, not the background.
        /// </summary>
        private void ShowTargetSquares_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
                this.SetTargets();
        }

        /// <summary>
        /// When the requested point is changed for each child or run type, the chart view model will have
        /// the chance to update the targets via this function.
        /// </summary>
        public override void SetTargets()
        {
            // Hidden targets are represented by an empty list rather than null.
            if (!this.WindowData.ShowTargetSquares.EffectiveCheck) {
                this.TargetBindings = new List<SeriesBindingInfo>();
                return;
            }

            // columnTitle names the X data column and linkYFunction selects the matching Y value.
            // Both are passed to GetSeriesByRunType. Any sub type not tested below reaches it with
            // linkYFunction still null.
            System.Linq.Expressions.Expression<Func<MeasureDataPoint, double>> linkYFunction = null;
            string columnTitle = "";
            bool isSinglePoint = this.WindowData.SinglePoint.EffectiveCheck;

            // Check for the correct chart type and overwrite the expression
            if (this.WindowData.SubTypeProps.SelectedSubType == ChartSubType.CieUv)
            {
                columnTitle = "Target_u";
                linkYFunction = point => point.Target_v;
            }
            else if (this.ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.CieXY)
            {
                columnTitle = "Target_x";
                linkYFunction = point => point.Target_y;
            }
            else if (this.ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.LuminaceAB)
            {
                columnTitle = "Target_a";
                linkYFunction = point => point.Target_b;
            }
            else if (this.ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.GamutRing)
            {
                // Don't generate any targets for a gamut ring.
                this.TargetBindings = new List<SeriesBindingInfo>();
                return;
            }

            // Make the binding info and send it out
            this.TargetBindings = this.GetSeriesByRunType(this.ChildWindowContext, columnTitle, 
                                                          linkYFunction, isSinglePoint, style: ChartStyle.SCATTER);
        }

        /// <summary>
        /// Mirrors SetTargets but uses the measured columns (x/y, u/v, a/b). It does not depend on
        /// ShowTargetSquares, and the gamut ring gets an empty list.
        /// </summary>
        public override void SetMeasured()
        {
            System.Linq.Expressions.Expression<Func<MeasureDataPoint, double>> linkYFunction = null;
            string columnTitle = "";
            bool isSinglePoint = this.WindowData.SinglePoint.EffectiveCheck;
            if (this.ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.CieUv)
            {
                columnTitle = "u";
                linkYFunction = point => point.v;
            }
            else if (this.ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.CieXY)
            {
                columnTitle = "x";
                linkYFunction = point => point.y;
            }
            else if (this.ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.LuminaceAB)
            {
                columnTitle = "a";
                linkYFunction = point => point.b;
            }
            else if (this.ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.GamutRing)
            {
                // Don't draw measurements on a gamut ring.
                this.MeasuredBindings = new List<SeriesBindingInfo>();
                return;
            }

            this.MeasuredBindings = this.GetSeriesByRunType(this.ChildWindowContext, columnTitle, 
                                                            linkYFunction, isSinglePoint, style: ChartStyle.SCATTER);
        }

        /// <summary>
        /// Applies an explicit axis window under IsChangingScale, then renders through
        /// MoveCIEBackground, which merges rapid successive calls into fewer renders.
        /// </summary>
        public async Task SetZoom(double xMin, double xMax, double yMin, double yMax)
        {   
            this.IsChangingScale = true;
            this.WindowData.AxisProp.X.MinMaxPair = new RangeAxisMinMaxPair(xMin, xMax);
            this.WindowData.AxisProp.Y.MinMaxPair = new RangeAxisMinMaxPair(yMin, yMax);
            this.IsChangingScale = false;

            await this.MoveCIEBackground();
        }

        /// <summary>
        /// Zooms to a square window of half-width zoom centred on (x, y). For example, x 0.3, y 0.3
        /// and zoom 0.1 give 0.2..0.4 on both axes. All four axis limits must already hold values,
        /// because Nullable.Value throws when empty.
        /// </summary>
        public async Task SetZoom(double x, double y, double zoom)
        {
            this.IsChangingScale = true;
            double xMin = this.WindowData.AxisProp.X.Min.Value;
            double xMax = this.WindowData.AxisProp.X.Max.Value;
            double yMin = this.WindowData.AxisProp.Y.Min.Value;
            double yMax = this.WindowData.AxisProp.Y.Max.Value;

            this.WindowData.AxisProp.X.MinMaxPair = new RangeAxisMinMaxPair(x - zoom, x + zoom);
            this.WindowData.AxisProp.Y.MinMaxPair = new RangeAxisMinMaxPair(y - zoom, y + zoom);
            this.IsChangingScale = false;

            // Renders only when the window really moved. This call goes straight to
            // BackgroundAsync, not through MoveCIEBackground.
            if (xMin != x - zoom || xMax != x + zoom || yMin != y - zoom || yMax != y + zoom)
                await this.BackgroundAsync();
        }

        /// <summary>
        /// Restores the default range for the current type without checking axis mode: 0..ScaleSize
        /// for xy and uv, and -ScaleSize..ScaleSize for Lab and gamut ring. The redraw is started
        /// but not awaited.
        /// </summary>
        public void ResetZoom()
        {
            this.IsChangingScale = true;
            if (this.CurrentCIEInfo.CurrentCIEtype != CIEtypes_3D.Lab && this.CurrentCIEInfo.CurrentCIEtype != CIEtypes_3D.GamutRing)
            {
                this.WindowData.AxisProp.X.MinMaxPair = new RangeAxisMinMaxPair(0.0, this.CurrentCIEInfo.ScaleSize);
                this.WindowData.AxisProp.Y.MinMaxPair = new RangeAxisMinMaxPair(0.0, this.CurrentCIEInfo.ScaleSize);
            }
            else
            {
                this.WindowData.AxisProp.X.MinMaxPair = new RangeAxisMinMaxPair(-this.CurrentCIEInfo.ScaleSize, this.CurrentCIEInfo.ScaleSize);
                this.WindowData.AxisProp.Y.MinMaxPair = new RangeAxisMinMaxPair(-this.CurrentCIEInfo.ScaleSize, this.CurrentCIEInfo.ScaleSize);
            }
            this.IsChangingScale = false;

            this.OnNewBackgroundRequest();
        }

        /// <summary>
        /// The short pause lets other calls that arrive at nearly the same moment increment
        /// countEnter before this one compares ids.
        /// </summary>
        private async Task DelayRun ()
        {
            // Give me chance to add more stuff into the task system, so everything can be executed at once
            await Task.Delay(6);
        }

        /// <summary>
        /// _lastRun is the countEnter value when the latest render started, and countEnter numbers
        /// every MoveCIEBackground call. The semaphore lets one delayed call at a time decide
        /// whether to render, and _taskRun is the render most recently started here.
        /// </summary>
        private int _lastRun;
        private int countEnter = 0;
        private readonly SemaphoreSlim imageSemaphore = new SemaphoreSlim(1, 1);
        private Task _taskRun = null;
        /// <summary>
        /// Trace: call 1 finds no running task, so it renders at once and sets _lastRun to 1. Calls
        /// 2 and 3 arrive during that render, each waits briefly, then takes the semaphore in turn.
        /// Call 2 sees 2 &gt; 1, sets _lastRun to 3 and renders. Call 3 then sees 3 &gt; 3 false
        /// and returns. The latest axis state is drawn once instead of twice.
        /// </summary>
        public async Task MoveCIEBackground()
        {
            this.countEnter++;
            int id = this.countEnter;

            // Start with running a task immediately or in background if we're not currently doing anything and update last run value.
            if (this._taskRun == null || this._taskRun.IsCompleted)
            {
                this._lastRun = this.countEnter;
                this._taskRun = BackgroundAsync();
                await this._taskRun;
                return;
            }
            else // otherwise we need to arrange a delayed run, syncing it if multiple tasks are started
            {
                await DelayRun();

                await this.imageSemaphore.WaitAsync();
                try
                {
                    // Update last run and start our task.
                    if (id > this._lastRun)
                    {
                        // Uses countEnter rather than id, so calls already counted and waiting
                        // behind this one are skipped. This render reads the axes when it runs, so
                        // it already covers them.
                        this._lastRun = this.countEnter;
                        this._taskRun = BackgroundAsync();
                        await this._taskRun;
                    }
                }
                finally
                {
                    this.imageSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Incremented once per BackgroundAsync call. After a render finishes, its number is
        /// compared with this value to tell whether a newer render was started meanwhile.
        /// </summary>
        private int _backgroundRequest;
        public async Task BackgroundAsync()
        {
            // Each call gets a unique number. If request 5 is still rendering when request 6
            // starts, request 5 finds 5 != 6 when it finishes and drops its bitmap, so only
            // request 6 replaces the background.
            int request = Interlocked.Increment(ref this._backgroundRequest);
            Bitmap image = await CIE_ImageUpdate();
            if (request != this._backgroundRequest)
                return; // a later request (new zoom or type) draws the image
            // The setter also builds NativeBackgroundImage from the bitmap.
            this.BackgroundImage = image;
            this.OnPropertyChanged("BackgroundImage");
            this.OnPropertyChanged("NativeBackgroundImage");
        }

        /// <summary>
        /// Reads the axis limits, defaulting to 0..0.8 when unset. Size is the larger child
        /// dimension, so a 400 by 300 child yields a 400 pixel image. The bitmap comes from
        /// GamutBounds and the overlays are refreshed afterwards.
        /// </summary>
        private async Task<Bitmap> CIE_ImageUpdate()
        {
            double xMin = this.WindowData.AxisProp.X.Min.HasValue ? this.WindowData.AxisProp.X.Min.Value : 0.0;
            double xMax = this.WindowData.AxisProp.X.Max.HasValue ? this.WindowData.AxisProp.X.Max.Value : 0.8;
            double yMin = this.WindowData.AxisProp.Y.Min.HasValue ? this.WindowData.AxisProp.Y.Min.Value : 0.0;
            double yMax = this.WindowData.AxisProp.Y.Max.HasValue ? this.WindowData.AxisProp.Y.Max.Value : 0.8;
            double size = Math.Max(this.WindowData.BaseProps.ChildWidth, this.WindowData.BaseProps.ChildHeight);

            CIEtypes_3D cieType = this.CurrentCIEInfo.CurrentCIEtype;

            GamutVolume customAb = null;

            Bitmap returnImage;
            if (this.WindowData.SubTypeProps.SelectedSubType == ChartSubType.GamutRing)
            {
                GamutVolume innerGamut = null;
                var cubeData = this.ChildWindowContext?.ChildCalContext?.Data?.CubeData;
                // With no cube data or an empty outer gamut there is nothing to render. Overlays
                // are cleared to match and null is returned, which BackgroundAsync assigns as the
                // image if it is still the latest request.
                if (cubeData == null)
                {
                    this.ResetChartOutlines();
                    return null;
                }
                var outerGamut = cubeData.OuterGamut;
                if (outerGamut == null || outerGamut.Tesselation.IsEmpty)
                {
                    this.ResetChartOutlines();
                    return null;
                }

                // An inner gamut counts only when present and not named GamutVolume.EmptyGamut.
                if (cubeData.InnerGamut != null && cubeData.InnerGamut.GamutName != GamutVolume.EmptyGamut)
                    innerGamut = cubeData.InnerGamut;

                // Without overlay a single gamut is compared. The inner gamut, when present, takes
                // the outer slot and the inner slot is cleared, matching the ring selection in
                // ResetChartOutlines.
                if (!this.WindowData.OverlayRingPlots.EffectiveCheck)
                {
                    innerGamut = null;
                    if (cubeData.InnerGamut != null && cubeData.InnerGamut.GamutName != GamutVolume.EmptyGamut)
                        outerGamut = cubeData.InnerGamut;
                }

                // The axis limits are passed as decimals, and the image is square at the computed
                // size.
                returnImage = (Bitmap)await GamutBounds.GetCIEBackgroundCompareRings(cieType, (int)size,
                                                                                     (decimal)xMin, (decimal)xMax,
                                                                                     (decimal)yMin, (decimal)yMax,
                                                                                     outerGamut,
                                                                                     innerGamut);
            }
            else
            {
                // Lab charts use a gamut volume that matches both the window's gamut and its gamma
                // formula. A cached volume is reused when one matches, otherwise one is added from
                // the calculations, and it is passed as customAb.
                if (this.WindowData.SubTypeProps.SelectedSubType == ChartSubType.LuminaceAB)
                {
                    var gamut = this.WindowData.Gamut;
                    var formula = this.WindowData.GammaFormula;
                    var gamutVolume = GamutVolume.CalculatedGamutVolumes.FirstOrDefault(g => g.IsMatch(gamut, formula));
                    if (gamutVolume == null)
                        gamutVolume = GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, formula);

                    customAb = gamutVolume;

                    if (customAb == null) {
                        LastAbGamut = "";
                    }
                    else if (LastAbGamut != customAb.GamutName) {
                        LastAbGamut = customAb.GamutName;
                    }
                }

                // Covers xy, uv and Lab. The window's gamut and the TargetColorspace request are
                // passed along, and customAb is null except for Lab.
                returnImage = (Bitmap)await GamutBounds.GetCIEBackground(cieType, (int)size,
                                                                        (decimal)xMin, (decimal)xMax,
                                                                        (decimal)yMin, (decimal)yMax,
                                                                        this.WindowData.TargetColorspace.IsRequested,
                                                                        this.WindowData.Gamut,
                                                                        customAb);
            }

            // Overlays are recomputed after every render, including ones whose bitmap
            // BackgroundAsync will later drop.
            if (this.WindowData != null) // closed while the image was drawn
                this.ResetChartOutlines();
            return returnImage;
        }

        private Bitmap FormsBackgroundImage;
        /// <summary>
        /// The reference check means the native image is rebuilt only when a different bitmap, or
        /// null, is assigned.
        /// </summary>
        public Bitmap BackgroundImage
        {
            get => this.FormsBackgroundImage;
            set {
                if (this.FormsBackgroundImage != value) {
                    this.FormsBackgroundImage = value;
                    this.NativeBackgroundImage = UI_Provider.ConvertBitmapToNativeImage(value);
                    this.OnPropertyChanged("BackgroundImage");
                    this.OnPropertyChanged("NativeBackgroundImage");
                }
            }
        }

        /// <summary>
        /// The platform-native image made from BackgroundImage, which UI elements that cannot show
        /// a System.Drawing bitmap can bind to.
        /// </summary>
        public object NativeBackgroundImage { get; private set; }

        /// <summary>
        /// Marks the current Background image as dirty and triggers a redraw of it in the background
        /// </summary>
        public void OnNewBackgroundRequest()
        {
            // Starts the render without awaiting it, so callers return at once. If several
            // requests overlap, BackgroundAsync's counter keeps only the newest result.
            this.BackgroundAsync();
        }

        /// <summary>
        /// Performs deinitialization on UI/Business Layer Specific Componenets.
        /// </summary>
        protected override void DisposeManaged()
        {
            // Removes exactly the handlers the constructor added, including the shared
            // OverlayRingPlots and Blackbody subscriptions, before the base class disposes its own
            // parts.
            this.WindowData.CIEBackground.PropertyChanged -= this.CIEBackground_PropertyChanged;

            this.WindowData.ShowTargetSquares.PropertyChanged -= this.ShowTargetSquares_PropertyChanged;
            this.WindowData.SubTypeProps.PropertyChanged -= this.Gamut_SubTypeProps_PropertyChanged;
            this.WindowData.RunTypeProp.PropertyChanged -= this.RunTypeProp_PropertyChanged;
            this.WindowData.Outline.PropertyChanged -= this.Outline_PropertyChanged;
            this.WindowData.OverlayRingPlots.PropertyChanged -= this.CIEBackground_PropertyChanged;

            this.WindowData.Blackbody.PropertyChanged -= this.Outline_PropertyChanged;

            this.WindowData.AxisProp.X.PropertyChanged -= this.AxisProp_PropertyChanged;
            this.WindowData.AxisProp.Y.PropertyChanged -= this.AxisProp_PropertyChanged;


            // The cube data handler is removed only when Data is still set, following the same
            // RunTypeProp path used to subscribe.
            if (this.WindowData.RunTypeProp.ChildContext.ChildCalContext.Data != null)
                this.WindowData.RunTypeProp.ChildContext.ChildCalContext.Data.CubeData.PropertyChanged -= this.CubeData_PropertyChanged;

            base.DisposeManaged();
        }

        public void SetPattern (int patternIndex, ulong colorSpaceIndex)
        {
            // Passes the pattern and colour space indices unchanged to the chart window.
            this.WindowData.SetPattern(patternIndex, colorSpaceIndex);
        }
    }
}
