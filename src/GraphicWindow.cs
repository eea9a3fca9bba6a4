using System;

using CalBinding;
using CalAppPlatform;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Graphic image displayed in design window.
    /// </summary>
    public class GraphicWindow : ChildWindow
    {
        protected String filename;
        public ImageProperty ImageProp {get; private set;}


        /// <summary>
        /// Graphic window constructor. Parameters allow for the creation of the graphic window handle.
        /// </summary>
        /// <param name="newContext"> Allows access to child window properties for accesss to context generated during window design.</param>
        /// <param name="parent"> Parent workflow displayed window to manage, manage parent and children workflow functions.</param>
        /// <param name="restoreData"> Graphic window xml information. </param>
        public GraphicWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) :
            base(newContext, ChildWindowTypes.GRAPHIC, parent, restoreData, new ChartSubType[1], new RunType[] { (RunType)11 })
        {
            ImageProp = new ImageProperty(newContext);
            // Set before RestoreData so that a restored image replaces this missing-image
            // placeholder.
            ImageProp.WF_Image = newContext.ParentWorkflow.NamedImages.MISSING_IMAGE;
            ImageProp.RestoreData(restoreData);
            // Runs after the image is restored and before the property is added to the list.
            RestoreLocalData(restoreData);
            _Properties.Add(ImageProp);

            // Requests a transparent background so the image is not drawn over a filled window.
            TransparentBackground.IsRequested = true;
        }

        public override ChildWindowSaved GetXMLData()
        {
            // Adds nothing beyond the base data.
            var item =  base.GetXMLData();

            return item;
        }


        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);

            // Reapplies only BaseProps. ImageProp is not restored again here.
            RestoreLocalData(restoreData);
        }

        private void RestoreLocalData(ChildWindowSaved restoreData)
        {
            InRestore = true;

            // A null restoreData leaves BaseProps unchanged.
            if (restoreData != null)
            {
                BaseProps.RestoreData(restoreData);
            }
            

            InRestore = false;
        }

        
    }
}
