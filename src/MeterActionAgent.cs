/*
 * Maps a workflow action's command text to a MeterActions value and runs the matching meter
 * operation against the action's CalContext. Most cases set the application run type and then call
 * a DoMeterIO overload. DoMeterIO builds a MeterCommand through BuildReadCommand, enqueues it on
 * IOManager as a synchronous command and blocks on its wait handle until it completes. Continuous
 * reads are the one path that runs asynchronously and returns at once. Other cases build
 * specialised commands (ANSI, cube volume, Dolby update, warm-up) that are submitted the same way,
 * or show file and folder dialogs through CalUISync. The IOCancled flag on the context is polled
 * by the timed waits and the multi-read loop, so a cancel ends them early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace CalMAN_Workflow
{
    public class MeterActionAgent : ActionBase
    {
        /// <summary>
        /// Decodes the command and its parameters once, dispatches on the resulting MeterActions
        /// value, and logs before and after. Unless a continuous read was started, the calling
        /// thread is normally held until the meter work finishes.
        /// </summary>
        public static void ExecuteMeterCommand(IAppAction action)
        {
            // Starts at NOACTION; the value after EnumTryParse picks the switch case, and NOACTION
            // and the default case both do nothing.
            MeterActions curAction = MeterActions.NOACTION;

            AppUtility.EnumTryParse(action.Command, out curAction);

            CalAppContext appContext = action.CurrentAppContext;
            CalContext IO_Context = action.IO_Context;

            // Eliment is the shared text argument: a read-type selector for the luminance and
            // saturation cases, and the position source for the single reads.
            string Eliment = "";
            bool SuppressPattern = false;
            if(action.Parameters.Length == 0)
            {
                Eliment = "";
            }
            else
            {
                Eliment = action.Parameters[0];
                // The last parameter is tried as a bool, so a trailing "true" or "false" sets
                // SuppressPattern whatever else is passed; for ["5","true"] Eliment is "5" and
                // SuppressPattern is true.
                bool bolOk = bool.TryParse(action.Parameters[action.Parameters.Length-1], out SuppressPattern);
                // A lone boolean parameter is a flag, not an element: ["true"] leaves Eliment
                // empty, while ["RGB"] fails the bool parse and keeps Eliment as "RGB".
                if (action.Parameters.Length == 1 & bolOk) { Eliment = ""; }
            }                            

            AppLogger.LogMessage(LoggingCategory.CommandSet, string.Format("MeterActionAgent Executing {0}",curAction));

            switch (curAction)
            {
                // Uses the context's current DataTypeOnlyRunType and does not call SetRunType, so
                // the read follows whatever run type an earlier action selected.
                case MeterActions.READALL:                    
                    DoMeterIO(action, appContext.DataTypeOnlyRunType, MeterCommandTypes.READDATA, IO_Context);
                    break;
                case MeterActions.READGRAYSCALE:
                    appContext.SetRunType(RunType.GRAYSCALE);
                    DoMeterIO(action, RunType.GRAYSCALE, MeterCommandTypes.READDATA, IO_Context);
                    break;
                case MeterActions.GrayScaleAnchorSearch:
                    appContext.SetRunType(RunType.GRAYSCALE);
                    DoMeterIO(action, RunType.GRAYSCALE, MeterCommandTypes.GrayScaleAnchorSearch, IO_Context);
                    break;
                case MeterActions.AnchorSearch:
                    appContext.SetRunType(RunType.GRAYSCALE);
                    DoMeterIO(action, RunType.GRAYSCALE, MeterCommandTypes.AnchorSearch, IO_Context);
                    break;
                case MeterActions.GrayScalePeakSearch:
                    appContext.SetRunType(RunType.GRAYSCALE);
                    DoMeterIO(action, RunType.GRAYSCALE, MeterCommandTypes.GrayScalePeakSearch, IO_Context);
                    break;
                case MeterActions.PeakSearch:
                    appContext.SetRunType(RunType.GRAYSCALE);
                    DoMeterIO(action, RunType.GRAYSCALE, MeterCommandTypes.PeakSearch, IO_Context);
                    break;
                case MeterActions.READGAMUT:
                    appContext.SetRunType(RunType.GAMUT);
                    DoMeterIO(action, RunType.GAMUT, MeterCommandTypes.READDATA, IO_Context);
                    break;
                case MeterActions.READGAMUTLUMINANCE:
                    appContext.SetRunType(RunType.LUMINANCE);
                    // Eliment can narrow the read: "rgb" becomes READONLYRGB, while an empty or
                    // unrecognised value keeps READDATA.
                    MeterCommandTypes lumRTS = GetReadTypeFromParam(Eliment, MeterCommandTypes.READDATA);
                    DoMeterIO(action, RunType.LUMINANCE, lumRTS, IO_Context);
                    break;
                case MeterActions.READGAMUTLUMINANCEPRIMARIES:
                    appContext.SetRunType(RunType.LUMINANCE);
                    MeterCommandTypes priRTS = GetReadTypeFromParam(Eliment, MeterCommandTypes.READPRIMARIESONLY);
                    DoMeterIO(action, RunType.LUMINANCE, priRTS, IO_Context);                    
                    break;
                case MeterActions.READGAMUTLUMINANCESECONDARIES:
                    appContext.SetRunType(RunType.LUMINANCE);
                    MeterCommandTypes secRTS = GetReadTypeFromParam(Eliment, MeterCommandTypes.READSECONDARIESONLY);
                    DoMeterIO(action,RunType.LUMINANCE, secRTS, IO_Context);
                    break;
                case MeterActions.READGAMUTSATURATION:
                    appContext.SetRunType(RunType.SATURATION);
                    MeterCommandTypes satRTS = GetReadTypeFromParam(Eliment, MeterCommandTypes.READDATA);
                    DoMeterIO(action, RunType.SATURATION, satRTS, IO_Context);
                    break;
                case MeterActions.READCOLORCHECKER:
                    appContext.SetRunType(RunType.COLORCHECKER);
                    DoMeterIO(action, RunType.COLORCHECKER, MeterCommandTypes.READDATA, IO_Context);
                    break;
                case MeterActions.READSINGLE:
                    // The result of GetPosition on Eliment becomes the cursor position, which
                    // routes through the positioned DoMeterIO overload and carries SuppressPattern
                    // into the command.
                    DoMeterIO(action, appContext.DataTypeOnlyRunType, MeterCommandTypes.READSINGLE, GetPosition(Eliment, appContext, IO_Context), IO_Context,SuppressPattern);
                    break;
                case MeterActions.READSINGLEGRAYSCALE:
                    appContext.SetRunType(RunType.GRAYSCALE);
                    DoMeterIO(action, RunType.GRAYSCALE, MeterCommandTypes.READSINGLE, GetPosition(Eliment, appContext, IO_Context), IO_Context, SuppressPattern);
                    break;
                case MeterActions.READSINGLEGAMUT:
                    appContext.SetRunType(RunType.GAMUT);
                    // Unlike the other single reads, this case passes false and ignores any
                    // SuppressPattern flag.
                    DoMeterIO(action, RunType.GAMUT, MeterCommandTypes.READSINGLE, GetPosition(Eliment, appContext, IO_Context), IO_Context, false);
                    break;
                case MeterActions.READGAMUTLUMINANCESINGLE:
                    appContext.SetRunType(RunType.LUMINANCE);
                    DoMeterIO(action, RunType.LUMINANCE, MeterCommandTypes.READSINGLE, GetPosition(Eliment, appContext, IO_Context), IO_Context, SuppressPattern);
                    break;
                case MeterActions.READGAMUTSATURATIONSINGLE:
                    appContext.SetRunType(RunType.SATURATION);
                    // No position is supplied, so BuildReadCommand gets -1 and uses the
                    // constructor without a position.
                    DoMeterIO(action, RunType.SATURATION, MeterCommandTypes.READSINGLE, IO_Context);
                    break;
                case MeterActions.READCOLORCHECKERSINGLE:
                    appContext.SetRunType(RunType.COLORCHECKER);
                    DoMeterIO(action, RunType.COLORCHECKER, MeterCommandTypes.READSINGLE, IO_Context);
                    break;
                case MeterActions.READCONTINUOUS:
                    // READSINGLE_CONT is the one read DoMeterIO starts asynchronously, so this
                    // case returns while the continuous read is still running.
                    DoMeterIO(action, appContext.DataTypeOnlyRunType, MeterCommandTypes.READSINGLE_CONT, GetPosition(Eliment, appContext, IO_Context), IO_Context);
                    break;
                case MeterActions.READAMBIENT_Y_ONLY:
                    // The ambient and native-whitepoint reads pass GRAYSCALE as the command's run
                    // type but leave the application run type as it was.
                    DoMeterIO(action, RunType.GRAYSCALE, MeterCommandTypes.READAMBIENT_YONLY, IO_Context);
                    break;
                case MeterActions.READAMBIENT:
                    DoMeterIO(action, RunType.GRAYSCALE, MeterCommandTypes.READAMBIENT, IO_Context);
                    break;
                case MeterActions.ReadNativeWhitepoint:
                    DoMeterIO(action, RunType.GRAYSCALE, MeterCommandTypes.ReadNativeWhitepoint, IO_Context);
                    break;

                // Cube Commands
                case MeterActions.READCUBEALL:
                    appContext.SetRunType(RunType.CUBE);
                    DoMeterIO(action, RunType.CUBE, MeterCommandTypes.READDATA, IO_Context);
                    break;
                case MeterActions.READCUBERAMP:
                    {
                    appContext.SetRunType(RunType.CUBE);

                    // Builds a cube command directly from the pattern indices of the currently
                    // filtered cube points, in their existing order, instead of using a
                    // MeterCommandTypes value.
                    MeterCommand cmd = new MeterCommand(RunType.CUBE,
                        IO_Context.Data.CubeData.FilteredPoints.Select((point) => point.PatternIndex).ToArray());

                    DoMeterIO(action, cmd, IO_Context);
                    break;
                    }
                case MeterActions.READCUBESINGLE:
                    appContext.SetRunType(RunType.CUBE);
                    DoMeterIO(action, RunType.CUBE, MeterCommandTypes.READSINGLE, IO_Context);
                    break;
                case MeterActions.READ_CUBE_VOLUME_SHELL:                    
                    // ReadCubeVol does nothing unless the first parameter parses as an integer.
                    ReadCubeVol(action, IO_Context, ColorVolReadType.CUBE_SHELL);
                    break;
                case MeterActions.READ_CUBE_VOLUME_RAMPS:
                    ReadCubeVol(action, IO_Context, ColorVolReadType.RAMPS);
                    break;
                case MeterActions.READ_CUBE_FILE:
                    ReadFileCubeVol(action, IO_Context, ColorVolReadType.FILE);
                    break;
                case MeterActions.READ_DOLBY_UPDATE:
                    ReadDolbyUpdate(action, IO_Context);
                    break;

                // Uniformity commands
                case MeterActions.READUNIFORMITYALL:
                    appContext.SetRunType(RunType.UNIFORMITY);
                    DoMeterIO(action, RunType.UNIFORMITY, MeterCommandTypes.READDATA, IO_Context);
                    break;
                case MeterActions.ReadUniformityQuadrant:
                    appContext.SetRunType(RunType.UNIFORMITY);
                    DoMeterIO(action, RunType.UNIFORMITY, MeterCommandTypes.ReadUniformityQuadrant, IO_Context);
                    break;
                case MeterActions.READ_ANSI_ALL:
                    {
                        appContext.SetRunType(RunType.UNIFORMITY);
                        // The first parameter lists positions as "col-row" pairs separated by '|';
                        // "1-2|3-x|4" keeps only (1,2), because a failed parse or a missing '-'
                        // (index out of range) is caught and the entry skipped.
                        List<Tuple<int, int>> posList = new List<Tuple<int, int>>();
                        if (action.Parameters.Length > 0)
                        {
                            foreach (string onePos in action.Parameters[0].Split('|'))
                            {
                                string[] vals = onePos.Split('-');
                                int col = 0;
                                int row = 0;
                                bool res = false;
                                try
                                {
                                    col = int.Parse(vals[0]);
                                    row = int.Parse(vals[1]);
                                    res = true;
                                }
                                catch
                                {
                                    res = false;
                                }
                                if(res) { posList.Add(new Tuple<int, int>(col, row)); }
                                
                            }
                        }

                        MeterANSICommand cmnd = null;
                        // With no valid positions, for example no parameter at all, the
                        // parameterless MeterANSICommand constructor is used.
                        if (posList.Count > 0)
                        {
                            cmnd = new MeterANSICommand(posList);
                        }
                        else
                        {
                            cmnd = new MeterANSICommand();
                        }

                        // The ANSI command is enqueued directly instead of through DoMeterIO, so
                        // the ClearDataOnSeries step is not applied; the thread still blocks until
                        // it completes.
                        ContextIOCommand cmd = new ContextIOCommand(cmnd, IO_Context);
                        IOManager.Instance.EnqueueSyncCommand(cmd);
                        cmd.WaitHandle.WaitOne();
                        break;
                    }
                case MeterActions.READ_ANSI_Quadrant:
                    {
                        // Reads only the uniformity cell the data currently points at (CurrentCol,
                        // CurrentRow), and unlike READ_ANSI_ALL it does not change the run type.
                        List<Tuple<int,int>> posList = new List<Tuple<int, int>>();
                        posList.Add(new Tuple<int, int>(
                            IO_Context.Data.UniformityData.CurrentCol,
                            IO_Context.Data.UniformityData.CurrentRow));
                        ContextIOCommand cmd = new ContextIOCommand(new MeterANSICommand(posList), IO_Context);
                        IOManager.Instance.EnqueueSyncCommand(cmd);
                        cmd.WaitHandle.WaitOne();
                        break;
                    }
                case MeterActions.READUNIFORMITYSINGLE:
                    appContext.SetRunType(RunType.UNIFORMITY);
                    DoMeterIO(action, RunType.UNIFORMITY, MeterCommandTypes.READSINGLE, IO_Context);
                    break;
                case MeterActions.READLUMINANCE:
                    DoMeterIO(action, RunType.GRAYSCALE, MeterCommandTypes.READWHITE, IO_Context);
                    break;
                case MeterActions.SETGAMUT:
                    {
                        // SETGAMUT and SETGRAYSCALE only switch the application run type and send
                        // nothing to the meter.
                        appContext.SetRunType(RunType.GAMUT);
                        break;
                    }
                case MeterActions.SETGRAYSCALE:
                    {
                        appContext.SetRunType(RunType.GRAYSCALE);
                        break;
                    }
                case MeterActions.STOP:
                    {
                        // Cancels pending work for this context through AppActionQueue; it does
                        // not wait for anything.
                        AppActionQueue.AppCancelPending(IO_Context);
                        break;
                    }
                case MeterActions.BLACKREAD:
                    {
                        IO_Context.MeterResponse.Meter.DoDarkCalibration(true,true);
                        break;
                    }
                case MeterActions.READSPECTRUM:
                    {

                        DoMeterIO(action, RunType.SPECTRUM, MeterCommandTypes.READDATA, IO_Context);

                        break;
                    }
                case MeterActions.READSINGLESPECTRUM:
                    {

                        DoMeterIO(action, RunType.SPECTRUM, MeterCommandTypes.READSINGLE, IO_Context);

                        break;
                    }
                case MeterActions.SetProperty:
                    {
                        // Needs at least a property name and value; an optional third parameter is
                        // passed as the support string, otherwise string.Empty is used.
                        if (action.Parameters.Length > 1)
                        {
                            string support = string.Empty;
                            if (action.Parameters.Length > 2)
                            {
                                support = action.Parameters[2];
                            }
                            IO_Context.MeterResponse.TrySetProperty(action.Parameters[0], action.Parameters[1], support);
                        }
                        break;
                    }
                case MeterActions.DisconnectAll:
                    {
                        // Iterates a ToList copy so RemoveMeter can change the connected-meter
                        // collection during the loop.
                        foreach (MeterHardwareResponse meter in appContext.TheContextManager.ConnectedMeterResponses.ToList())
                        {
                            appContext.TheContextManager.RemoveMeter(meter);
                        }
                        break;
                    }
                case MeterActions.WAIT:
                    {
                        if (action.Parameters.Length > 0)
                        {
                            int seconds = 0;
                            string data;
                            // The parameter is resolved through the data-field lookup before
                            // parsing, so it can name a field as well as give a number; an
                            // unparsable result leaves seconds at 0 and the wait returns
                            // immediately.
                            ActionBase.TryGetDataFieldValueAsString(new BasicDataFieldProviderSource(appContext, IO_Context), action.Parameters[0], out data);
                            int.TryParse(data, out seconds);
                            WaitSeconds(IO_Context, seconds);
                        }
                        break;
                    }
                case MeterActions.READMULTIPLE_Minutes:
                    {
                        if (action.Parameters.Length > 1)
                        {
                            int count = 0;
                            double seconds = 0;
                            string data = "";
                            // The first parameter is the read count and the second is a time in
                            // minutes, converted below; 1.5 becomes (int)(1.5 * 60) = 90 seconds,
                            // and 0.01 truncates to 0.
                            ActionBase.TryGetDataFieldValueAsString(new BasicDataFieldProviderSource(appContext, IO_Context), action.Parameters[0], out data);
                            int.TryParse(data, out count);
                            ActionBase.TryGetDataFieldValueAsString(new BasicDataFieldProviderSource(appContext, IO_Context), action.Parameters[1], out data);
                            double.TryParse(data, out seconds);
                            DoMulitpleRead(action, appContext, IO_Context,SuppressPattern, count, (int)(seconds * 60));
                        }
                        break;
                    }
                case MeterActions.READ_WARMUP:
                    {
                        // Defaults are 60 seconds and a 0.0075 maximum deviation. TryParse sets
                        // its output to 0 on failure, so each default is reassigned when parsing
                        // fails.
                        int seconds = 60;
                        double maxDev = 0.0075;
                        if(action.Parameters.Length > 0)
                        {
                            if(!int.TryParse(action.Parameters[0],out seconds))
                            { seconds = 60; }
                        }
                        if(action.Parameters.Length > 1)
                        {
                            if(!double.TryParse(action.Parameters[1],out maxDev))
                            { maxDev = 0.0075; }
                        }
                        WarmUpMeasurements warmupCmd = new WarmUpMeasurements(seconds, maxDev);
                        ContextIOCommand cmd = new ContextIOCommand(warmupCmd, IO_Context);
                        // Blocks until the warm-up command finishes, so the IsWarmedUp, WarmUpTime
                        // and WarmUpMaxDev values read below are final.
                        IOManager.Instance.EnqueueSyncCommand(cmd);
                        cmd.WaitHandle.WaitOne();
                        // Each result field is looked up by both key and type and created if
                        // absent. A field with the same key but a different type is not matched,
                        // so a second field with that key is added.
                        BoolUserField warmedField = appContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault(
                            (field) => field.Key == "WarmUp" && field is BoolUserField) as BoolUserField;
                        if(warmedField == null)
                        {
                            warmedField = new BoolUserField("WarmUp");
                            appContext.CurrentWorkflow.UserFieldSource.UserFields.Add(warmedField);
                        }
                        NumericUserField warmUpTimeField = appContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault(
                            (field) => field.Key == "WarmUpTime" && field is NumericUserField) as NumericUserField;
                        if(warmUpTimeField == null)
                        {
                            warmUpTimeField = new NumericUserField("WarmUpTime");
                            appContext.CurrentWorkflow.UserFieldSource.UserFields.Add(warmUpTimeField);
                        }
                        NumericUserField warmUpMaxDevField = appContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault(
                            (field) => field.Key == "WarmUpMaxDev" && field is NumericUserField) as NumericUserField;
                        if (warmUpMaxDevField == null)
                        {
                            warmUpMaxDevField = new NumericUserField("WarmUpMaxDev");
                            appContext.CurrentWorkflow.UserFieldSource.UserFields.Add(warmUpMaxDevField);
                        }
                        // The time is stored in minutes and the deviation multiplied by 100, so
                        // 0.0075 is written as 0.75.
                        warmedField.BoolValue = warmupCmd.IsWarmedUp;
                        warmUpTimeField.NumericValue = warmupCmd.WarmUpTime.TotalMinutes;
                        warmUpMaxDevField.NumericValue = warmupCmd.WarmUpMaxDev * 100;
                        break;
                    }                   
                case MeterActions.NOACTION:
                    break;
                default:
                    break;
            }

            // Logged for every command, including NOACTION and unrecognised ones.
            AppLogger.LogMessage(LoggingCategory.CommandSet, string.Format("...MeterActionAgent Finished {0}", curAction));
        }

        /// <summary>
        /// Requires an integer maxCombos as the first parameter. A second parameter that parses as
        /// a double is passed as pctIRE; otherwise the two-argument constructor is used, and a bad
        /// first parameter means no command is sent.
        /// </summary>
        private static void ReadCubeVol(IAppAction action, CalContext IO_Context, ColorVolReadType readType)
        {
            int maxCombos;
            double pctIRE = double.NaN;
            if (action.Parameters.Length > 0)
            {
                if (int.TryParse(action.Parameters[0], out maxCombos))
                {
                    MeterCommand cmd;
                    if (action.Parameters.Length > 1 && double.TryParse(action.Parameters[1], out pctIRE))
                    {
                        cmd = new ReadCubeColorVolumeCommand(readType, maxCombos, pctIRE);
                    }
                    else
                    {
                        cmd = new ReadCubeColorVolumeCommand(readType, maxCombos);
                    }
                    DoMeterIO(action, cmd, IO_Context);
                }
            }
        }

        /// <summary>
        /// An unparsable or absent first parameter leaves pctIRE as NaN. The command is sent only
        /// after the user picks a file and it parses into indices.
        /// </summary>
        private static void ReadFileCubeVol(IAppAction action, CalContext IO_Context, ColorVolReadType readType)
        {
            double pctIRE = double.NaN;
            if (action.Parameters.Length > 0)
            {
                if (!double.TryParse(action.Parameters[0], out pctIRE))
                {
                    pctIRE = double.NaN;
                }
            }
            OpenFileDialog ofd = null;
            DialogResult dr = System.Windows.Forms.DialogResult.Cancel;
            // The dialog is created and shown inside the delegate passed to DoSendSync_, and ofd
            // and dr are written back through the closure; dr starts as Cancel, so if the delegate
            // never sets it, nothing is read.
            CalUISync.Instance.DoSendSync_(
                (a) =>
                {
                    ofd = new OpenFileDialog();
                    ofd.Filter = Localizer.LOC("TEXT_FILTER"); 
                    dr = ofd.ShowDialog();
                }
                );
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                List<ulong> idxs_ = null;
                try
                {
                    // The triplet file is parsed at 8 or 10 bits depending on the context's Is8Bit
                    // option.
                    idxs_ = FileToTripletParser.ParseFileToIndex(ofd.FileName, IO_Context.Options.Is8Bit ? 8 : 10);
                }
                catch (Exception ex)
                {
                    // A parse failure is logged and reported to the user, then the method returns
                    // without any meter I/O.
                    AppLogger.WriteExceptionMessage(ex);
                    UI_IUserInteraction.ShowUserMessage(Localizer.LOC("UNABLE_TO_PARSE_TRIPLET_FILE"), "", MessageBoxIcon.Asterisk);
                    return;
                }

                MeterCommand cmd = new ReadCubeColorVolumeCommand(idxs_, pctIRE);
                DoMeterIO(action, cmd, IO_Context);
            }
        }

        /// <summary>
        /// Parameter 0 (bool) skips the folder prompt and uses the temp path; parameter 1 (bool)
        /// hides the completion message. An unparsable parameter counts as false.
        /// </summary>
        private static void ReadDolbyUpdate(IAppAction action, CalContext IO_Context)
        {
            string fileLoc = "Unspecified";
            bool sys_PreFolderSetup = false;
            bool supressMessagebox = false;
            if (action.Parameters.Length > 0)
            {
                bool.TryParse(action.Parameters[0], out sys_PreFolderSetup);
                if (action.Parameters.Length > 1)
                {
                    bool.TryParse(action.Parameters[1], out supressMessagebox);
                }                
            }

            DialogResult dr = System.Windows.Forms.DialogResult.Cancel;

            // The temp path is the output folder only when the prompt is skipped; otherwise it is
            // replaced by the folder the user selects.
            string resultFileSaveLocation = Path.GetTempPath();

            if (!sys_PreFolderSetup)
            {
                FolderBrowserDialog sfd = null;

                CalUISync.Instance.DoSendSync_(
                    (a) =>
                    {                        
                        sfd = new FolderBrowserDialog();
                        sfd.Description = Localizer.LOC("DOLBY_UPDATE_FILE_LOCATION");
                        dr = sfd.ShowDialog();
                    }
                    );

                resultFileSaveLocation = sfd.SelectedPath;
            }
            // When the prompt is skipped, dr stays Cancel, so the sys_PreFolderSetup term is what
            // lets the command run; with the prompt, any result other than Cancel proceeds.
            if (dr != System.Windows.Forms.DialogResult.Cancel || sys_PreFolderSetup)
            {
                
                ReadWriteDolbyUpdate cmd = new ReadWriteDolbyUpdate(resultFileSaveLocation, fileLoc);
                DoMeterIO(action, cmd, IO_Context);
                // The message reports cmd.FileLocation as read after the synchronous command
                // returns; it is not shown if the user suppressed it or the I/O was cancelled.
                if (!supressMessagebox && !IO_Context.IOCancled)
                {
                    UI_IUserInteraction.ShowUserMessage(Localizer.LOC("FILE_WRITTEN").Replace("{0}", cmd.FileLocation), "", MessageBoxIcon.Asterisk);
                }
                
            }
        } 

        /// <summary>
        /// Takes the given number of single reads. After each one it shows a fixed grey RGB pattern
        /// and then, except after the last read, waits the given seconds. reads of 0 or less does
        /// nothing.
        /// </summary>
        private static void DoMulitpleRead(IAppAction action, CalAppContext appContext, CalContext IO_Context, bool SupressPattern, int reads, int seconds)
        {
            // The grey level is the 30 percent code value for the context's bit depth and
            // video-level settings, computed once and reused for every iteration.
            int initPattern = Utility.GetBitFromPercent(30.0, IO_Context.Options.Is8Bit, IO_Context.Options.IsVideoLevels);

            PatternSourceSpecialtyRGBCommand custCmd = new PatternSourceSpecialtyRGBCommand(new RGB_SourcePattern()
            {
                RedLevel = initPattern,
                GreenLevel = initPattern,
                BlueLevel = initPattern,
                CommandWindowSize = 100,
                Is8Bit = IO_Context.Options.Is8Bit,
                IsVideoLevel = IO_Context.Options.IsVideoLevels
            }, PatternShowTypes.NoLimit);

            for (int x = 0; x < reads; x++)
            {
                DoMeterIO(action, appContext.DataTypeOnlyRunType, MeterCommandTypes.READSINGLE, GetPosition("", appContext, IO_Context), IO_Context, SupressPattern);
                ICalCommand cmd = new ContextIOCommand(custCmd, IO_Context);
                // The pattern command runs through ExecuteAsyncCommand but is awaited at once, so
                // reads and patterns stay strictly alternating.
                IOManager.Instance.ExecuteAsyncCommand(cmd);
                cmd.WaitHandle.WaitOne();
                // The wait and the cancel check happen only between reads: three reads give two
                // waits, and a cancel during the last read does not end the loop early.
                if ((x + 1) < reads)
                {
                    WaitSeconds(IO_Context, seconds);
                    if (IO_Context.IOCancled)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sleeps in 100 ms slices, seconds * 10 of them, so a cancel is noticed within about 100
        /// ms; 3 seconds gives 30 slices, and zero or negative seconds returns at once.
        /// </summary>
        private static void WaitSeconds(CalContext IO_Context, int seconds)
        {
            for(int x = 0; x < seconds *10;x++)
            {
                Thread.Sleep(100);
                if (IO_Context.IOCancled)
                {
                    break;
                }
            }
        }

        internal static void DoMeterIO(IAppAction action, RunType rt, MeterCommandTypes c, CalContext IO_Context)
        {
            // -1 is the sentinel that makes BuildReadCommand build a command without a cursor
            // position.
            MeterCommand cmd = BuildReadCommand(rt, c, -1);
            DoMeterIO(action, cmd, IO_Context);
        }

        private static void DoMeterIO(IAppAction action, RunType rt, MeterCommandTypes c, int cursorPosition, CalContext IO_Context, bool suppressPattern = false)
        {
            MeterCommand cmd = BuildReadCommand(rt, c, cursorPosition);
            // Only this positioned overload sets SupressPatternUpdate; the other overload leaves
            // the command's own default.
            cmd.SupressPatternUpdate = suppressPattern;
            DoMeterIO(action, cmd, IO_Context);
        }

        private static void DoMeterIO(IAppAction action, MeterCommand myReadCommand, CalContext IO_Context)
        {
            // With no I/O context the call returns without doing anything, so callers cannot rely
            // on a read having happened.
            if (IO_Context == null)
            {
                return;
            }
            ContextIOCommand cmd = null;
            if (myReadCommand.ReadCommand == MeterCommandTypes.READSINGLE_CONT)
            {
                // A continuous read takes the action's callback from CopyAndClearCallback and is
                // started without waiting, so this path returns before the read has finished.
                cmd = new ContextIOCommand(myReadCommand, IO_Context, action.CopyAndClearCallback(), null);
                IOManager.Instance.ExecuteAsyncCommand(cmd);
                return;
            }
            else if (myReadCommand.ReadCommand == MeterCommandTypes.READDATA)
            {
                // For a full READDATA series, the existing data set for the run type is cleared
                // first when the ClearDataOnSeries option is set and a data set exists.
                CalDataSet dataSet = CalData.GetDataSets(IO_Context.Data,myReadCommand.RunType);
                if(dataSet != null && BaseOptions.UI_OptionsSource.ClearDataOnSeries)
                {
                    dataSet.ClearData();
                }
            }

            cmd = new ContextIOCommand(myReadCommand, IO_Context);
            // Every other command is queued as a synchronous command, and the caller blocks on its
            // wait handle until it has run.
            IOManager.Instance.EnqueueSyncCommand(cmd);
            cmd.WaitHandle.WaitOne();
        }

        /// <summary>
        /// Chooses the MeterCommand constructor by the position sentinel: -1 builds one without a
        /// position, and any other value, including other negatives, is passed through as the
        /// cursor position.
        /// </summary>
        private static MeterCommand BuildReadCommand(RunType rt, MeterCommandTypes c, int pos)
        {
            MeterCommand myReadCommand;
            if(pos == -1)
            {
                myReadCommand = new MeterCommand(rt, c);
            }
            else
            {
                myReadCommand = new MeterCommand(rt, c, pos);
            }
            return myReadCommand;
        }

        /// <summary>
        /// Compares case-insensitively after ToUpper, so "wcmy" gives READWCMYONLY. Any unmatched
        /// text, including an empty string, returns the caller's default, which differs per
        /// luminance and saturation case.
        /// </summary>
        private static MeterCommandTypes GetReadTypeFromParam(string unvalidatedString, MeterCommandTypes defaultValue)
        {
            switch (unvalidatedString.ToUpper())
            {
                case "RGB":
                    return MeterCommandTypes.READONLYRGB;
                case "WRGB":
                    return MeterCommandTypes.READONLYWRGB;
                case "CMY":
                    return MeterCommandTypes.READCMYONLY;
                case "WCMY":
                    return MeterCommandTypes.READWCMYONLY;
                default:
                    return defaultValue;
            }
        }
    }
}
