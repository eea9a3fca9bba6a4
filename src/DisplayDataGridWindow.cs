/*
 * Data grid child window that wraps a display-control view model and offers four datagrid chart
 * subtypes. Its filtered controls list is loaded from restore data in the constructor and written
 * back by GetXMLData, so the list's settings survive a save and reload. It also owns a show-title
 * checkbox and an orientation property. Disposal releases the wrapper and the list and clears both
 * references before the base is disposed.
 */
using CalBinding;
using CalAppPlatform;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Window to display measurement data and colorimetry error data. Alshows plots
    /// and datasets.
    /// </summary>
    public class DisplayDatagridWindow : ChildWindow, I_DDC_Provider
    {
        public DisplayControlWrapper DDC_VM { get; private set; }

        public CheckBoxProperty ShowTitle { get; private set; }


        public OrientationProperty OrientationProp { get; private set; }

        public DDC_FilteredList ControlsList { get; private set; }

        public DisplayDatagridWindow(ChildWindowBaseVM theAppContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) :
            base(theAppContext, ChildWindowTypes.DISPLAY_DATAGRID, parent, restoreData,
            new ChartSubType[] { ChartSubType.DATAGRID_SPLIT_GRAY, ChartSubType.DATAGRID_SPLIT_COLOR, ChartSubType.DATAGRID_NON_SPLIT, ChartSubType.DATAGRID_SPLIT_OVERLAP },
            new RunType[] { (RunType)11 })
        {
            DDC_VM = new DisplayControlWrapper(theAppContext);

            // The filtered list is built over the wrapper, so the wrapper must exist first.
            ControlsList = new DDC_FilteredList(DDC_VM);

            ControlsList.LoadSettings(restoreData);

        

            ShowTitle = new CheckBoxProperty(CheckBoxTypes.SHOWTITLE, restoreData);

            OrientationProp = new OrientationProperty(restoreData);

       
            
            CheckBoxProps.CheckBoxes.Add(ShowTitle);
            
            _Properties.Add(OrientationProp);

       

            RestoreLocalData(restoreData);

            

        }

        public override ChildWindowSaved GetXMLData()
        {
            var result = base.GetXMLData();
            // Appends the list's settings to the base's saved data so that LoadSettings can read
            // them back.
            ControlsList.SaveSettings(result);
            return result;
        }

        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);

            RestoreLocalData(restoreData);
        }

        private void RestoreLocalData(ChildWindowSaved restoreData)
        {

            InRestore = true;
         
            
            InRestore = false;
        }

        protected override void DisposeManaged()
        {
            // The references are cleared after disposal, so later reads of DDC_VM or ControlsList
            // get null.
            DDC_VM.Dispose();
            DDC_VM = null;
            ControlsList.Dispose();
            ControlsList = null;
            base.DisposeManaged();
        }

       
    }
}
