using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One colour of the interactive CMS control: edits the display's hue, saturation and luminance adjustments (HSL/HSV CMS) for that colour.
    /// </summary>
    public class Interactive_HSL_CMS_ControlNode : CMS_ControlNodeBase
    {
        public Interactive_HSL_CMS_ControlNode(CMS_ColorControl control, IHardwareConsumer hardware)
            : base(control, hardware)
        {
        }

        public double Hue
        {
            get { return _Control.Hue; }
            set { _Control.Hue = value; }
        }

        public double Saturation
        {
            get { return _Control.Saturation; }
            set { _Control.Saturation = value; }
        }

        public double Luminance
        {
            get { return _Control.Luminance; }
            set { _Control.Luminance = value; }
        }
    }
}
