/*
 * Describes brush settings as objects that report changes. A solid brush keeps one Color in a
 * registered dependency property. A linear gradient holds a collection of stops plus start and end
 * points, each stored in a plain field that raises a change event when it is set to a different
 * value. A gradient stop is a solid brush with an added Offset. Each class reports its fixed kind
 * through BrushType.
 */
using CalBinding;
using System.Drawing;

namespace CalMAN_Workflow
{
    public class SolidBrushInfo : SimpleDependencyObject, IBrushInfo, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// This is virtual, but GradientStopInfo does not override it, so a gradient stop also
        /// reports Solid.
        /// </summary>
        public virtual BrushTypes BrushType
        {
            get { return BrushTypes.Solid; }
        }

        public SolidBrushInfo() { }

        /// <summary>
        /// Chains to the parameterless constructor first, then assigns through the Color property
        /// so the value goes into the property store.
        /// </summary>
        public SolidBrushInfo(Color color) : this()
        {
            this.Color = color;
        }

        public Color Color
        {
            // The value lives in the base object's property store under ColorProperty, not in a
            // field. That lets bindings drive it, such as the LegendColor binding that
            // LegendBoundColor sets on this property.
            get { return (Color)this.GetValue(SolidBrushInfo.ColorProperty); }
            set { this.SetValue(SolidBrushInfo.ColorProperty, value); }
        }
        /// <summary>
        /// Identifies the Color dependency property.
        /// </summary>
        public static readonly SimpleDependencyProperty ColorProperty =
            SimpleDependencyProperty.Register("Color", typeof(Color), typeof(SolidBrushInfo));
    }

    public class LinearGradientBrushInfo : SimpleDependencyObject, IBrushInfo, System.ComponentModel.INotifyPropertyChanged
    {
        public BrushTypes BrushType
        {
            get { return BrushTypes.Gradient; }
        }

        /// <summary>
        /// Created once and exposed read-only, so callers edit the stops in place and listeners can
        /// follow changes to the collection itself.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<GradientStopInfo> _GradientStopInfos = new System.Collections.ObjectModel.ObservableCollection<GradientStopInfo>();
        public System.Collections.ObjectModel.ObservableCollection<GradientStopInfo> GradientStopInfos
        {
            get { return this._GradientStopInfos; }
        }

        private Point _StartPoint;
        public Point StartPoint
        {
            get
            {
                return this._StartPoint;
            }
            set
            {
                // Assigning the same point again raises no notification, which avoids redundant
                // redraws or update loops.
                if (this._StartPoint != value)
                {
                    this._StartPoint = value;
                    // The string must match the property name exactly, or listeners bound to
                    // StartPoint never see the change.
                    this.OnPropertyChanged("StartPoint");
                }
            }
        }

        private Point _EndPoint;
        public Point EndPoint
        {
            get
            {
                return this._EndPoint;
            }
            set
            {
                if (this._EndPoint != value)
                {
                    this._EndPoint = value;
                    this.OnPropertyChanged("EndPoint");
                }
            }
        }

        public LinearGradientBrushInfo() { }
    }

    /// <summary>
    /// Inherits Color and its dependency property from SolidBrushInfo and adds a registered double
    /// Offset for the stop's position.
    /// </summary>
    public class GradientStopInfo : SolidBrushInfo
    {
        /// <summary>
        /// Identifies the Offset dependency property.
        /// </summary>
        public static readonly SimpleDependencyProperty OffsetProperty =
            SimpleDependencyProperty.Register("Offset", typeof(double), typeof(GradientStopInfo));

        public double Offset
        {
            // The cast to double matches the type registered for OffsetProperty.
            get { return (double)this.GetValue(GradientStopInfo.OffsetProperty); }
            set { this.SetValue(GradientStopInfo.OffsetProperty, value); }
        }

        public GradientStopInfo() { }
    }
}
