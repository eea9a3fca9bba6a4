using System;

using CalBinding;
using CalAppPlatform;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Workflow label displayed in design. Lable is updated after
    /// tables are loaded by functions in the class.
    /// </summary>
    public class LabelWindow : ChildWindow, IChangeVisualsRequest
    {
        public event EventHandler UpdateVisualsRequest;

        public TextContentProperty ContentProp { get; private set; }
        public TextAlignmentProperty TextAlignmentProp { get; private set; }

        /// <summary>
        /// Label window constructor. Parameters allow for the creation of the label.
        /// </summary>
        /// <param name="newContext"> Allows access to child window properties for accesss to context generated during window design.</param>
        /// <param name="parent"> Parent workflow displayed window to manage, manage parent and children workflow functions.</param>
        /// <param name="restoreData"> Label window saved information. </param>
        public LabelWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) :
            base(newContext, ChildWindowTypes.LABEL, parent, restoreData,
            new ChartSubType[1], new RunType[] { (RunType)11 })
        {
            // The content property is given this window as its owner.
            ContentProp = new TextContentProperty(this, Localizer.LOC("LABEL_CONTENT"));
            ContentProp.RestoreData(restoreData);
            _Properties.Add(ContentProp);

            TextAlignmentProp = new TextAlignmentProperty();
            TextAlignmentProp.RestoreData(restoreData);
            _Properties.Add(TextAlignmentProp);

            // Raised once after content and alignment are restored. The null check in
            // OnVisualsRequest makes this harmless when nothing is subscribed.
            OnVisualsRequest();
        }

        private void OnVisualsRequest()
        {
            if (UpdateVisualsRequest != null)
            {
                UpdateVisualsRequest(this, new EventArgs());
            }
        }
    }
}
