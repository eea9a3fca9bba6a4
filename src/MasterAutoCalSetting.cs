using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The whole AutoCal setup shown by the AutoCal setup window for one DISPLAYACTION: the luminance, two-point
    /// (cuts and gains), 3D LUT and ICC parts. The part the action asks for is selected; ExecuteAutoCals runs the
    /// selected parts on the action's context, one after the other.
    /// </summary>
    public class MasterAutoCalSetting
    {
        private readonly IAppAction _Action;

        public MasterAutoCalSetting(IAppAction action)
        {
            _Action = action;
            CalContext context = action.IO_Context;
            Luminance_Setup = new LuminanceAutoCalSettings(context.DisplayResponse, context.Options);
            TwoPoint_Setup = new TwoPointAutoCalSettings(context.DisplayResponse, context.Options);
            Grayscale_Setup = new GrayscaleAutoCalSettings(context.DisplayResponse);
            Gamut_Setup = new GamutAutoCalSettings(context.DisplayResponse);
            CubeSetup = new CubeAutoCalSettings(context.DisplayResponse);
            ICC_Setup = new CreateICC_Settings(context.DisplayResponse, context.Options, action);

            IAutoCalSetting requested = RequestedSetting(action.Command, action.CurrentAppContext.CurrentRunType);
            if (requested != null)
            {
                requested.IsCancled = false;
            }
        }

        public LuminanceAutoCalSettings Luminance_Setup { get; private set; }
        public TwoPointAutoCalSettings TwoPoint_Setup { get; private set; }
        public GrayscaleAutoCalSettings Grayscale_Setup { get; private set; }
        public GamutAutoCalSettings Gamut_Setup { get; private set; }
        public CubeAutoCalSettings CubeSetup { get; private set; }
        public CreateICC_Settings ICC_Setup { get; private set; }

        /// <summary>
        /// No message when the AutoCal is done (the action's last parameter asks for it).
        /// </summary>
        public bool SupressFinalMessage { get; set; }

        /// <summary>
        /// The parts in the order they run: luminance first, then the grayscale (two-point, then the 1D LUT), the CMS, the cube and the profile.
        /// </summary>
        public IEnumerable<IAutoCalSetting> AllSettings
        {
            get { return new IAutoCalSetting[] { Luminance_Setup, TwoPoint_Setup, Grayscale_Setup, Gamut_Setup, CubeSetup, ICC_Setup }; }
        }

        /// <summary>
        /// The part the action names; AUTO_CAL_CURRENT and AUTO_CAL_SET take the part of the current run type.
        /// </summary>
        private IAutoCalSetting RequestedSetting(string command, RunType currentRunType)
        {
            DisplayActions displayAction;
            if (!AppUtility.EnumTryParse(command, out displayAction)) return null;
            switch (displayAction)
            {
                case DisplayActions.AUTO_CAL_CURRENT:
                case DisplayActions.AUTO_CAL_SET:
                    switch (currentRunType)
                    {
                        case RunType.GrayScale: return TwoPoint_Setup;
                        case RunType.Gamut: return Gamut_Setup;
                        case RunType.InteractivePatchset: return CubeSetup;
                        case RunType.CreateICCProfile: return ICC_Setup;
                        default: return null;
                    }
                case DisplayActions.SET_LUMINANCE: return Luminance_Setup;
                case DisplayActions.SETALLGRAYSCALE: return Grayscale_Setup;
                case DisplayActions.SETALLGAMUT:
                case DisplayActions.SETALLGAMUT_SAT: return Gamut_Setup;
                case DisplayActions.SET_CUTS_AND_GAINS: return TwoPoint_Setup;
                case DisplayActions.SETALLCUBE:
                case DisplayActions.SETALLCUBE_LIGHTING:
                case DisplayActions.SETALLCUBELIST: return CubeSetup;
                case DisplayActions.CREATE_ICC: return ICC_Setup;
                default: return null;
            }
        }

        /// <summary>
        /// Runs every selected part the hardware supports, waiting for each; returns false when a part could not start.
        /// </summary>
        public bool ExecuteAutoCals()
        {
            bool allRan = true;
            foreach (IAutoCalSetting setting in AllSettings.Where(s => !s.IsCancled && s.IsValidHardware))
            {
                ICalCommand command = setting.GetCommand(_Action.CurrentAppContext, _Action.IO_Context);
                if (command == null)
                {
                    allRan = false;
                    continue;
                }
                IOManager.Instance.EnqueueSyncCommand(command);
                command.WaitHandle.WaitOne();
            }
            if (!SupressFinalMessage && !AppUtility.IsUnitTestRunning)
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC(allRan ? "AUTOCAL_COMPLETE" : "AUTOCAL_INCOMPLETE"), "", allRan ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
            }
            return allRan;
        }
    }
}
