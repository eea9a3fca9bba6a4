using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One colour of the interactive CMS control: edits the display's red, green and blue mix (RGB/RGBCMY CMS) for that colour.
    /// </summary>
    public class Interactive_RGB_CMS_ControlNode : CMS_ControlNodeBase
    {
        public Interactive_RGB_CMS_ControlNode(CMS_ColorControl control, IHardwareConsumer hardware)
            : base(control, hardware)
        {
        }

        public double Red
        {
            get { return _Control.Red; }
            set { _Control.Red = value; }
        }

        public double Green
        {
            get { return _Control.Green; }
            set { _Control.Green = value; }
        }

        public double Blue
        {
            get { return _Control.Blue; }
            set { _Control.Blue = value; }
        }
    }
}
