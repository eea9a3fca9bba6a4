/*
 * Hosts the display matching tool window and keeps its DisplayMatchingVM in step with three
 * checkboxes. Each checkbox is registered in CheckBoxProps, restored from saved data and watched
 * for PropertyChanged. Its EffectiveCheck is copied into a matching view model flag at
 * construction and again on every change. The verification box stays private, while the gamut and
 * display wall boxes are exposed as properties.
 */
using Cal.CalIO;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public class DisplayMatchingWindow : ChildWindow, IDisplayMatchingDataContext
    {
        //Variables used to get checkbox input as well as databinding
        private CheckBoxProperty VerificationCheckBox = new CheckBoxProperty(CheckBoxTypes.VERIFICATION);
        private CheckBoxProperty _MatchGamutCheckBox = new CheckBoxProperty(CheckBoxTypes.MATCH_INCLUDES_GAMUT);
        private CheckBoxProperty _MatchUseDisplayWall = new CheckBoxProperty(CheckBoxTypes.MATCH_USE_DISPLAYWALL);

        public DisplayMatchingVM MatchingVM { get; private set; }
        public CheckBoxProperty MatchGamutCheckBox { get { return _MatchGamutCheckBox; } }
        public CheckBoxProperty MatchUseDisplayWall { get { return _MatchUseDisplayWall; } }

        public DisplayMatchingWindow(ChildWindowBaseVM childWindowVM, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(childWindowVM, ChildWindowTypes.DISPLAY_MATCHING_TOOL, parent, restoreData, new ChartSubType[] { ChartSubType.UnknownChart }, new RunType[] { 
                RunType.Unknown })
                {
                    this.CheckBoxProps.CheckBoxes.Add(VerificationCheckBox);
                    this.CheckBoxProps.CheckBoxes.Add(MatchGamutCheckBox);
                    this.CheckBoxProps.CheckBoxes.Add(MatchUseDisplayWall);
                    //Database the predefined settings to check and display
                    VerificationCheckBox.RestoreData(restoreData);
                    MatchGamutCheckBox.RestoreData(restoreData);
                    MatchUseDisplayWall.RestoreData(restoreData);
                    //Look for any databinding updates
                    MatchGamutCheckBox.PropertyChanged += MatchGamutCheckBox_PropertyChanged;
                    MatchUseDisplayWall.PropertyChanged += MatchUseDisplayWall_PropertyChanged;
                    VerificationCheckBox.PropertyChanged += VerificationCheckBox_PropertyChanged;
                    // The view model is seeded directly from EffectiveCheck because the handlers
                    // fire only on later changes, not for values already restored.
                    MatchingVM = new DisplayMatchingVM(childWindowVM.TheAppContext);
                    MatchingVM.IncludeGamut = MatchGamutCheckBox.EffectiveCheck;
                    MatchingVM.MatchUseDisplayWall = MatchUseDisplayWall.EffectiveCheck;
                    MatchingVM.VerificationOnly = VerificationCheckBox.EffectiveCheck;
                }

        /// <summary>
        /// The handlers ignore which property changed and simply recopy EffectiveCheck, so any
        /// notification from a checkbox resyncs its matching flag.
        /// </summary>
        private void MatchUseDisplayWall_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.MatchingVM.MatchUseDisplayWall = MatchUseDisplayWall.EffectiveCheck;
        }
        private void VerificationCheckBox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.MatchingVM.VerificationOnly = VerificationCheckBox.EffectiveCheck;
        }
        private void MatchGamutCheckBox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.MatchingVM.IncludeGamut = MatchGamutCheckBox.EffectiveCheck;
        }

        protected override void DisposeManaged()
        {
            // The view model is released first, then the base class runs its own disposal.
            MatchingVM.Dispose();
            base.DisposeManaged();
        }

    }
}
