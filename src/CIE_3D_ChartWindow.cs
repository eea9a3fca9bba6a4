using Cal.CalIO;
using CalAppPlatform;
using System.Collections.Generic;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Chart window for the 3D CIE and gamut-standard views. It offers the seven subtypes and seven
    /// run types passed to the base constructor, and adds outline and camera properties to the base
    /// set.
    /// </summary>
    public class CIE_3D_ChartWindow : BaseChartWindow
    {
        /// <summary>
        /// Outline holds data associated with the ouliine
        /// </summary>
        public Gamut_3D_OutlineProperty OutlineProp { get; private set;}
        /// <summary>
        /// Camera manages the 3D camera positioning
        /// </summary>
        public Gamut_3D_CameraProperty CameraProp { get; private set; }

         /// <summary>
        /// Returns the ExecutionContext that will be used by this ChildWindow. Provides access to
        /// Data repositories and other common and familar CalCmdl constructs
        /// </summary>
        public ChildWindowBaseVM ChildWindowContext { get; private set; }

        public CIE_3D_ChartWindow(ChildWindowBaseVM newContext,DataHistoryReportPageBase parent,ChildWindowSaved restoreData)
            : base(newContext, ChildWindowTypes.GAMUT_CIE_3D, parent, restoreData,
                  new AxisProperty(true, true, new FixedAxis()),
                  new ChartSubType[] { ChartSubType.CIE_XY, ChartSubType.CIE_UV, ChartSubType.CIE_LAB,
                  ChartSubType.ADOBE_RGB_3D, ChartSubType.NTSC_3D, ChartSubType.DCI_3D, ChartSubType.HDTV_3D },
                  new RunType[] { RunType.GRAY_SCALE, RunType.COLOR_GAMUT_LUM_2DLUT, RunType.COLOR_GAMUT_SAT_3DLUT,
                  RunType.COLOR_GAMUT_1DLUT, RunType.COLOR_GAMUT_SWEEP, RunType.COLORCHECKER, RunType.HISTORY })
        {
            // The outline and camera are restored from restoreData before they are added to
            // _Properties, so they join the list already holding their saved state.
            var outlineCB = new Gamut_3D_OutlineProperty();
            this.OutlineProp = outlineCB;
            outlineCB.RestoreData(restoreData);
            this._Properties.Add(outlineCB);

            // The cast needs CurrentChartVM to be the CIE_3D_ChartVM returned by GetChartVMObj.
            // Any other view model type makes it throw InvalidCastException.
            var camera = new Gamut_3D_CameraProperty(this, (CIE_3D_ChartVM)this.CurrentChartVM);
            this.CameraProp = camera;
            camera.RestoreData(restoreData);
            this._Properties.Add(camera);
            // Remove Irrelavent CheckBoxes
            this._Properties.Remove(this.AxisProp);
            this.CheckBoxProps.CheckBoxes.Remove(this.SinglePoint);
            // Sets the title for the restored or default subtype. Later subtype changes go through
            // the override below.
            this.ChartTitle = GetTitleOnSubTypeChange(this.SubTypeProps.SelectedSubType);
            this.ChildWindowContext = childWindowContext;
        }
        protected override string GetTitleOnSubTypeChange(ChartSubType newSubType)
        {
            if (newSubType == ChartSubType.CIE_UV)
            {
                return Localizer.LOC("CIE_UV");
            }
            if (newSubType == ChartSubType.CIE_XY)
            {
                return Localizer.LOC("CIE_XY");
            }
            if (newSubType == ChartSubType.CIE_LAB)
            {
                // The LAB subtype uses the "CIE_AB" localization key, not a "CIE_LAB" key.
                return Localizer.LOC("CIE_AB");
            }
            // The gamut-standard subtypes (ADOBE_RGB_3D, NTSC_3D, DCI_3D, HDTV_3D) get an empty
            // title.
            return "";
        }
        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
            this.RestoreLocalData(restoreData);
        }
        private void RestoreLocalData(ChildWindowSaved restoreData)
        {
            this.InRestore = true;
            this.InRestore = false;
        }
        protected override BaseChartVM GetChartVMObj()
        {
            return new CIE_3D_ChartVM(this, this.childWindowContext);
        }
        protected override void SetScale()
        {
        }
        /// <summary>
        /// Need to implement DisposeManaged for any members that contain unmanaged resources or
        /// event handlers. It is suggestted to always implement this call and clean up the Properties members
        /// where neccesary. Clean up any members that you know you'll need to clean up when we get 
        /// to this item list. This should save us all the time to have to go back an figure out where
        /// we forgot to clean something up.
        /// At the end of this method always call the base class, to continue to clean up the base members.
        /// </summary>
        protected override void DisposeManaged()
        {
            // AxisProp was removed from _Properties in the constructor, so it is disposed here
            // directly, before the base cleanup runs last.
            this.AxisProp.Dispose();
            base.DisposeManaged();
        }
    }
}
