/*
 * Builds one interactive node for each of the six primary and secondary color controls of the
 * current display's CMS. The CMS type picks the node kind: HSL and HSV types fill
 * CMS_ControlNodes, RGB and RGBCMY types fill CMS_RGB_ControlNodes, and any other type leaves both
 * lists empty. Both list properties raise PropertyChanged when their reference changes. The
 * dispose pattern releases the HSL nodes and then clears that list.
 */
using System;
using System.Collections.Generic;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class InteractiveCMS_Controls : IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// When filled, the nodes are in red, green, blue, cyan, magenta, yellow order, so index 0
        /// is red.
        /// </summary>
        List<Interactive_HSL_CMS_ControlNode> _CMS_ControlNodes;
        public List<Interactive_HSL_CMS_ControlNode> CMS_ControlNodes
        {
            get
            {
                return _CMS_ControlNodes;
            }
            set
            {
                // Raises a change only for a different list reference; adding to the existing list
                // notifies nobody.
                if (_CMS_ControlNodes != value)
                {
                    _CMS_ControlNodes = value;
                    this.NotifyPropertyChanged("CMS_ControlNodes");
                }
            }
        }

        List<Interactive_RGB_CMS_ControlNode> _CMS_RGB_ControlNodes;
        public List<Interactive_RGB_CMS_ControlNode> CMS_RGB_ControlNodes
        {
            get
            {
                return _CMS_RGB_ControlNodes;
            }
            set
            {
                if (_CMS_RGB_ControlNodes != value)
                {
                    _CMS_RGB_ControlNodes = value;
                    this.NotifyPropertyChanged("CMS_RGB_ControlNodes");
                }
            }
        }

        /// <summary>
        /// Both lists are created before the type check, so neither property is null after
        /// construction. With CMS_Type CmsRGB, CMS_RGB_ControlNodes ends up with six nodes and
        /// CMS_ControlNodes stays empty. Every node receives the same ioContext.
        /// </summary>
        public InteractiveCMS_Controls(IHardwareConsumer ioContext)
        {
            CMS_Controls cmsControls = ioContext.DisplayResponse.CMS;
            this.CMS_ControlNodes = new List<Interactive_HSL_CMS_ControlNode>();
            this.CMS_RGB_ControlNodes = new List<Interactive_RGB_CMS_ControlNode>();
            if (cmsControls.CMS_Type == CalAppPlatform.CMS_ControlTypes.CmsHSL || cmsControls.CMS_Type == CalAppPlatform.CMS_ControlTypes.CmsHSV)
            {
                Interactive_HSL_CMS_ControlNode red = new Interactive_HSL_CMS_ControlNode(cmsControls.RedControl, ioContext);
                this.CMS_ControlNodes.Add(red);

                Interactive_HSL_CMS_ControlNode green = new Interactive_HSL_CMS_ControlNode(cmsControls.GreenControl, ioContext);
                this.CMS_ControlNodes.Add(green);

                Interactive_HSL_CMS_ControlNode blue = new Interactive_HSL_CMS_ControlNode(cmsControls.BlueControl, ioContext);
                this.CMS_ControlNodes.Add(blue);

                Interactive_HSL_CMS_ControlNode cyan = new Interactive_HSL_CMS_ControlNode(cmsControls.CyanControl, ioContext);
                this.CMS_ControlNodes.Add(cyan);

                Interactive_HSL_CMS_ControlNode magenta = new Interactive_HSL_CMS_ControlNode(cmsControls.MagentaControl, ioContext);
                this.CMS_ControlNodes.Add(magenta);

                Interactive_HSL_CMS_ControlNode yellow = new Interactive_HSL_CMS_ControlNode(cmsControls.YellowControl, ioContext);
                this.CMS_ControlNodes.Add(yellow);
            }
            else if (cmsControls.CMS_Type == CalAppPlatform.CMS_ControlTypes.CmsRGB || cmsControls.CMS_Type == CalAppPlatform.CMS_ControlTypes.CmsRGBCMY)
            {
                Interactive_RGB_CMS_ControlNode red = new Interactive_RGB_CMS_ControlNode(cmsControls.RedControl, ioContext);
                this.CMS_RGB_ControlNodes.Add(red);

                Interactive_RGB_CMS_ControlNode green = new Interactive_RGB_CMS_ControlNode(cmsControls.GreenControl, ioContext);
                this.CMS_RGB_ControlNodes.Add(green);

                Interactive_RGB_CMS_ControlNode blue = new Interactive_RGB_CMS_ControlNode(cmsControls.BlueControl, ioContext);
                this.CMS_RGB_ControlNodes.Add(blue);

                Interactive_RGB_CMS_ControlNode cyan = new Interactive_RGB_CMS_ControlNode(cmsControls.CyanControl, ioContext);
                this.CMS_RGB_ControlNodes.Add(cyan);

                Interactive_RGB_CMS_ControlNode magenta = new Interactive_RGB_CMS_ControlNode(cmsControls.MagentaControl, ioContext);
                this.CMS_RGB_ControlNodes.Add(magenta);

                Interactive_RGB_CMS_ControlNode yellow = new Interactive_RGB_CMS_ControlNode(cmsControls.YellowControl, ioContext);
                this.CMS_RGB_ControlNodes.Add(yellow);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String name)
        {
            // Copies the delegate first, so a handler removed on another thread between the check
            // and the call cannot turn the invoke into a null call.
            var temp = PropertyChanged;
            if (temp != null)
            {
                temp(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }


        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// With disposing true the HSL nodes are disposed; from the finalizer other managed objects
        /// are left alone. In both cases CMS_ControlNodes becomes null, which raises
        /// PropertyChanged, so consumers must expect a null list after disposal. disposedValue
        /// makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (Interactive_HSL_CMS_ControlNode c in this.CMS_ControlNodes)
                    {
                        c.Dispose();
                    }
                }
                this.CMS_ControlNodes = null;
            }
            disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        ~InteractiveCMS_Controls()
        {
            Dispose(false);
        }
        #endregion
    }
}
