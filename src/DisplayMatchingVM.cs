/*
 * Keeps one row per display of a workstation (or per display-wall segment), measures each
 * display's black level, peak white and primaries through a private calibration context, and works
 * out shared matching targets that are stored in a totals row. The row list is rebuilt whenever
 * either bound source collection changes, when MatchUseDisplayWall flips or when the uniformity
 * read direction option changes. The totals row is always put back last. The intended order is
 * MeasureDisplay for each display, then CalcTargets, which only uses measured rows and fills the
 * totals row, then SaveTargets, which copies the totals row into the active workstation and
 * workflow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;
using Cal.CalIO;
using CalBinding;
using System.Reflection;
using System.Collections.ObjectModel;
using Cal.CalDB;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Threading;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Main ViewModel of <see cref="DisplayMatchingView"/>
    /// </summary>
    public class DisplayMatchingVM : PrivateContextVM_Base
    {
        #region Private fields

        /// <summary>
        /// Sub total display info
        /// </summary>
        private readonly WorkstationDisplayInfo TotalsRow = new WorkstationDisplayInfo(Localizer.LOC("TOTALS_ROW"));

        /// <summary>
        /// backing variable
        /// </summary>
        private readonly ObservableRangeCollection<WorkstationDisplayInfo> _DisplaysInfo = new ObservableRangeCollection<WorkstationDisplayInfo>();

        /// <summary>
        /// The <see cref="CalAppContext"/> that was used as construction parameter.
        /// </summary>
        private CalAppContext _TheAppContext;

        /// <summary>
        /// Backing field of <see cref="VerificationOnly"/>
        /// </summary>
        private bool _VerificationOnly = false;

        /// <summary>
        /// Backing field for <see cref="IncludeGamut"/>
        /// </summary>
        private bool _IncludeGamut = false;

        /// <summary>
        /// Backing field for <see cref="MatchUseDisplayWall"/>
        /// </summary>
        private bool _MatchUseDisplayWall = false;

        /// <summary>
        /// Backing field for <see cref="AdvancedMode"/>
        /// </summary>
        private bool _AdvancedMode = false;

        #endregion Private fields

        #region Public Fields

        /// <summary>
        /// <see cref="DependencyProperty"/> that holds a list of all available display wall segments.
        /// </summary>
        public static readonly SimpleDependencyProperty AvailableDisplayWallProperty = SimpleDependencyProperty.Register("AvailableDisplayWall", typeof(IEnumerable<DisplayWallSegment>), typeof(DisplayMatchingVM), new PropertyChangedCallback(UpdateDisplaysList), null);

        /// <summary>
        /// <see cref="DependencyProperty"/> that holds a list of all available displays.
        /// </summary>
        public static readonly SimpleDependencyProperty AvailableDisplaysProperty = SimpleDependencyProperty.Register("AvailableDisplays", typeof(IEnumerable<IDisplays>), typeof(DisplayMatchingVM), new PropertyChangedCallback(UpdateDisplaysList));

        #endregion Public Fields

        #region Public Properties

        /// <summary>
        /// The context used for matching the gamut to. It can hold unchecked changes to Rec709 or P3.
        /// </summary>
        public CalContext MatchingContext { get; private set; }

        /// <summary>
        /// List of all displays in a workstation that are found to be available from the data base.
        /// With their meaurements if they are found in the dependency property list.
        /// </summary>
        public ObservableRangeCollection<WorkstationDisplayInfo> DisplaysInfo { get { return _DisplaysInfo; } }

        /// <summary>
        /// The <see cref="CalAppContext"/> that was used as construction parameter.
        /// </summary>
        public CalAppContext TheAppContext { get { return _TheAppContext; } }

        /// <summary>
        /// Get or set if only a verification should be done.
        /// </summary>
        public bool VerificationOnly
        {
            get { return _VerificationOnly; }
            set
            {
                // PropertyChanged is raised only when the value really changes, so assigning the
                // current value again notifies nothing; the other flags below follow the same
                // pattern.
                if (value != _VerificationOnly)
                {
                    _VerificationOnly = value;
                    OnPropertyChanged("VerificationOnly");
                }
            }
        }

        /// <summary>
        /// Get or set if a a common colorspace should be genereated or if only the super colors of the display should be used.
        /// </summary>
        public bool IncludeGamut
        {
            get
            {
                return _IncludeGamut;
            }

            set
            {
                if (value != _IncludeGamut)
                {
                    _IncludeGamut = value;
                    OnPropertyChanged("IncludeGamut");
                }
            }
        }

        /// <summary>
        /// <see langword="true"/> if the workstation should be created from a display wall,
        /// <see langword="false"/> if the workstaion should be created from available displays.
        /// </summary>
        public bool MatchUseDisplayWall
        {
            get => _MatchUseDisplayWall;

            set
            {
                if (value != _MatchUseDisplayWall)
                {
                    _MatchUseDisplayWall = value;
                    OnPropertyChanged("MatchUseDisplayWall");
                    // Unlike the other flags, this one also rebuilds the rows at once from the
                    // newly chosen source, so rows that are not in that source are dropped.
                    UpdateDisplaysInfo();
                }
            }
        }

        /// <summary>
        /// Get or set if the advanced mode is active.
        /// </summary>
        public bool AdvancedMode
        {
            get => _AdvancedMode;

            set
            {
                if (value != _AdvancedMode)
                {
                    _AdvancedMode = value;
                    OnPropertyChanged("AdvancedMode");
                }
            }
        }

        /// <summary>
        /// Get display available to the workflow defined by the <see cref="AvailableDisplayWallProperty"/>
        /// </summary>
        public IEnumerable<DisplayWallSegment> AvailableDisplayWall { get => (IEnumerable<DisplayWallSegment>)GetValue(AvailableDisplayWallProperty); set => SetValue(AvailableDisplayWallProperty, value); }

        /// <summary>
        /// Get display available to the workflow defined by the <see cref="AvailableDisplaysProperty"/>
        /// </summary>
        public IEnumerable<IDisplays> AvailableDisplays { get => (IEnumerable<IDisplays>)GetValue(AvailableDisplaysProperty); set => SetValue(AvailableDisplaysProperty, value); }

        /// <summary>
        /// The number of columns in the set up display grid.
        /// </summary>
        public int Cols
        {
            get
            {
                return _Cols;
            }

            set
            {
                if (value != _Cols)
                {
                    _Cols = value;
                    OnPropertyChanged("Cols");
                }
            }
        }

        /// <summary>
        /// The number of rows in the set up display grid.
        /// </summary>
        public int Rows
        {
            get
            {
                return _Rows;
            }

            set
            {
                if (value != _Rows)
                {
                    _Rows = value;
                    OnPropertyChanged("Rows");
                }
            }
        }

        /// <summary>
        /// The grid starts as a single cell, one row by one column.
        /// </summary>
        private int _Cols = 1;
        private int _Rows = 1;

        #endregion Public Properties

        #region Constructor 

        /// <summary>
        /// I initialize a light weight, main memory backed, context that can be changed without the need to save to the database.
        /// </summary>
        /// <param name="appContext"> The app context.</param>
        public DisplayMatchingVM(CalAppContext appContext) : base(appContext)
        {

            _TheAppContext = appContext;
            // Each time the bound display collection changes, the property callback
            // UpdateDisplaysList rebuilds the rows. Until the path resolves, AvailableDisplays is
            // null, which the rebuild treats as an empty list.
            BindingOperations.SetBinding(this, AvailableDisplaysProperty, new CalBinding.Binding("ActiveCalibrationSession.Workstation.Displays") { Source = appContext });
            // The wall list comes from the global hardware display response, while MeasureDisplay
            // looks up segments in CurrentIOContext.DisplayResponse, a different path.
            BindingOperations.SetBinding(this, AvailableDisplayWallProperty, new CalBinding.Binding("GlobalHardware.DisplayResponse.WallSegments") { Source = appContext });
            // displayProps is a static field, so it is already initialized here even though it is
            // declared further down; the local option parent exposes only those option properties.
            IOptionParent matchingOptionParants = MasterOptions.GetChildOptions("Display Matching Local", displayProps, WorkflowColorspaceProperties.IsolateLevelsOptions);
            // Every meter command in this class runs against MatchingContext, so its grayscale and
            // gamut data sets hold the latest readings that the command callbacks read back.
            MatchingContext = TheAppContext.TheContextManager.GetNewContext(matchingOptionParants);
            // First throws if no available level family has the key "Black_Only", and in that case
            // construction fails.
            MatchingContext.Options.SelectedGrayscaleLevels = MatchingContext.Options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "Black_Only");
            MatchingContext.Options.GamutUseNativeGamma = false;
            appContext.CurrentIOContext.Options.UI_Options.PropertyChanged += UI_Options_PropertyChanged;
        }

        private void UI_Options_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of read direction matters here, because it changes the sort order of
            // the rows; every other option name is ignored.
            if (e.PropertyName == "UniformityReadDirection")
            {
                UpdateDisplaysInfo();
            }
        }
        #endregion Constructor

        #region DependencyProperty and UpdateList method

        /// <summary>
        /// The option properties that the "Display Matching Local" option parent is built from in
        /// the constructor.
        /// </summary>
        private static readonly ReadOnlyCollection<PropertyInfo> displayProps = new ReadOnlyCollection<PropertyInfo>(
            new PropertyInfo[]
            {
                BaseOptions.GamutCoordinatesProp,
                BaseOptions.SelectedGrayscaleLevelsProp,
                BaseOptions.GamutLevelProp,
                BaseOptions.GamutBitProp,
                BaseOptions.GamutUseNativeGammaProp
            });

        /// <summary>
        /// Event handler for <see cref="AvailableDisplaysProperty"/> and <see cref="AvailableDisplayWallProperty"/> changed.
        /// </summary>
        /// <param name="sender"> The view model.</param>
        /// <param name="e"> Not used.</param>
        private static void UpdateDisplaysList(SimpleDependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by both dependency properties, so it gets the
            // instance from sender and does nothing for any other sender type.
            if (sender is DisplayMatchingVM viewModel)
            {
                viewModel.UpdateDisplaysInfo();
            }
        }
        private void UpdateDisplaysInfo()
        {
            if (MatchUseDisplayWall)
            {
                UpdateDisplaysFromWall();
            }
            else
            {
                UpdateDisplaysInfoFromDB();
            }
        }

        /// <summary>
        /// updates the internal info about the available displays.
        /// </summary>
        private void UpdateDisplaysInfoFromDB()
        {
            // The totals row is taken out first, so the matching loop only sees display rows and
            // the totals row can be appended again after sorting.
            DisplaysInfo.Remove(TotalsRow); // Totals row will be placed last in the view.
            var displaysToAdd = new List<IDisplays>();
            // A null source leaves displaysToAdd empty, so every existing row is removed below.
            if (AvailableDisplays != null ) 
            {
                displaysToAdd = AvailableDisplays.ToList();
            }

            // Removals are collected first and applied after the loop, because removing from
            // DisplaysInfo while enumerating it would throw.
            var removeList = new List<WorkstationDisplayInfo>();

            foreach (var item in DisplaysInfo)
            {
                // Any other row still flagged as a total row is dropped as well, so only TotalsRow
                // is re-added at the end.
                if (item.IsTotalRow)
                {
                    removeList.Add(item);
                    continue;
                }

                // A row whose display is still available is kept with its measurements, and that
                // display is struck from the to-add list. Example: rows for A and B with available
                // displays B and C gives A removed, B kept and C added as a fresh, unmeasured row.
                // Contains and Remove rely on the displays' Equals.
                if (displaysToAdd.Contains(item.DisplayInfo))
                {
                    displaysToAdd.Remove(item.DisplayInfo);
                }
                else
                {
                    removeList.Add(item);
                }
            }

            foreach (var remove in removeList)
            {
                DisplaysInfo.Remove(remove);
            }

            foreach (var element in displaysToAdd)
            {
                DisplaysInfo.Add(new WorkstationDisplayInfo(element));
            }

            // Sort according to UI_Options
            List<WorkstationDisplayInfo> temp;
            // Col direction orders by Row, then Col; any other direction orders by Col, then Row.
            // Example: cells (r1,c2), (r2,c1), (r1,c1) become (r1,c1), (r1,c2), (r2,c1) for Col,
            // and (r1,c1), (r2,c1), (r1,c2) otherwise.
            if (appContext.CurrentIOContext.Options.UI_Options.UniformityReadDirection == UniformityReadDirections.Col)
            {
                temp = DisplaysInfo.OrderBy(displayInfo => displayInfo.Row).ThenBy(displayInfo => displayInfo.Col).ToList();
            }
            else
            {
                temp = DisplaysInfo.OrderBy(displayInfo => displayInfo.Col).ThenBy(displayInfo => displayInfo.Row).ToList();
            }

            // temp is a materialized copy made before Clear, so the rows survive the clear and are
            // added back in sorted order.
            DisplaysInfo.Clear();
            temp.ForEach(item => { DisplaysInfo.Add(item); });
            DisplaysInfo.Add(TotalsRow); // Totals row will always be placed last in the list.
        }

        private void UpdateDisplaysFromWall()
        {
            // Mirrors UpdateDisplaysInfoFromDB step for step, but matches rows by SegmentInfo
            // against the wall segment list.
            DisplaysInfo.Remove(TotalsRow); // Totals row will be placed last in the view.
            var displaysToAdd = new List<DisplayWallSegment>();
            if (AvailableDisplayWall != null)
            {
                displaysToAdd = AvailableDisplayWall.ToList();
            }

            var removeList = new List<WorkstationDisplayInfo>();

            foreach (var item in DisplaysInfo)
            {
                if (item.IsTotalRow)
                {
                    removeList.Add(item);
                    continue;
                }

                // A row is kept only if its segment is still in the wall list, and that segment is
                // then struck from the to-add list so it is not given a second row.
                if (displaysToAdd.Contains(item.SegmentInfo))
                {
                    displaysToAdd.Remove(item.SegmentInfo);
                }
                else
                {
                    removeList.Add(item);
                }
            }

            foreach (var remove in removeList)
            {
                DisplaysInfo.Remove(remove);
            }

            foreach (var element in displaysToAdd)
            {
                DisplaysInfo.Add(new WorkstationDisplayInfo(element));
            }

            // Sort according to UI_Options
            List<WorkstationDisplayInfo> temp;
            // Uses the same ordering rule as the database path, so both sources list their rows in
            // the same order for a given read direction.
            if (appContext.CurrentIOContext.Options.UI_Options.UniformityReadDirection == UniformityReadDirections.Col)
            {
                temp = DisplaysInfo.OrderBy(displayInfo => displayInfo.Row).ThenBy(displayInfo => displayInfo.Col).ToList();
            }
            else
            {
                temp = DisplaysInfo.OrderBy(displayInfo => displayInfo.Col).ThenBy(displayInfo => displayInfo.Row).ToList();
            }

            DisplaysInfo.Clear();
            temp.ForEach(item => { DisplaysInfo.Add(item); });
            DisplaysInfo.Add(TotalsRow); // Totals row will always be placed last in the list.
        }

        #endregion DependencyProperty and UpdateList method

        #region Misc. methods

        /// <summary>
        /// Measures the display and updates the <see cref="WorkstationDisplayInfo.MinY"/>, the peak reading and the red, green and blue primaries of the display.
        /// </summary>
        /// <param name="display"> The display to measure.</param>
        /// <param name="nextCommand"> Called after the measurement is done.</param>
        public void MeasureDisplay(WorkstationDisplayInfo display, VoidDelegate nextCommand)
        {
            int maxFinalRow = DisplaysInfo.Max(tempD => tempD.Row);
            int maxFinalCol = DisplaysInfo.Max(tempD => tempD.Col);
            // Position defaults to the row's own Row and Col, but a database display's own
            // position takes precedence. Both are treated as one-based, since the lookups below
            // subtract 1.
            int row = display.Row;
            int col = display.Col;
            if (display.DisplayInfo != null)
            {
                row = display.DisplayInfo.Row;
                col = display.DisplayInfo.Col;
            }

            string message = string.Format(Localizer.LOC("CALIBRATE_WALL_SEGMENT"), col, row);

            // CurrentCol is moved only when some uniformity collection uses that zero-based
            // column; otherwise it stays unchanged. Example: col 3 sets CurrentCol to 2 only if a
            // collection with Col 2 exists.
            if (TheAppContext.CurrentIOContext.Data.UniformityData.UniformityCollections.Count(v => v.Col == col - 1) > 0)
            {
                TheAppContext.CurrentIOContext.Data.UniformityData.CurrentCol = col - 1;
            }
            if (TheAppContext.CurrentIOContext.Data.UniformityData.UniformityCollections.Count(v => v.Row == row - 1) > 0)
            {
                TheAppContext.CurrentIOContext.Data.UniformityData.CurrentRow = row - 1;
            }

            // Converts to zero-based indexes to find the wall segment. If no segment matches, this
            // is null and the monitor selection below is left alone.
            DisplayWallSegment displayWallSegment = TheAppContext.CurrentIOContext.DisplayResponse.WallSegments.FirstOrDefault(seg => seg.ZeroIndexCol == col-1 && seg.ZeroIndexRow == row-1);

            var monitorPostionControl = TheAppContext.CurrentIOContext.DisplayResponse.AvailableControls.FirstOrDefault(prop => prop.Key == CalDisplay.MonitorID_Key);

            var showIDControl = TheAppContext.CurrentIOContext.DisplayResponse.AvailableControls.FirstOrDefault(prop => prop.Key == CalDisplay.ShowID_Key);
            if(showIDControl != null)
            {
                // The ID display is switched on only while the prompt is shown, and is switched
                // off again right after the prompt whichever button is pressed.
                showIDControl.Value = 1;
            }

            if (monitorPostionControl != null && displayWallSegment != null)
            {
                // Routes output to the segment's monitor; the one-second Sleep blocks the calling
                // thread before the prompt appears.
                monitorPostionControl.Value = displayWallSegment.MonitorID.Value;
                Thread.Sleep(1000); // Wait for graphcard to adjust
            }

            // The prompt is modal, so nothing is measured until the user answers.
            DialogResult userResponse = UI_IUserInteraction.GetUserResponse(message, "", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            
            if (showIDControl != null)
            {
                showIDControl.Value = 0;
            }

            if (userResponse == DialogResult.Cancel)
            {
                // On Cancel no meter command is queued, the row keeps its old values and
                // IsMeasured state, and cleanup runs with no continuation.
                MeasureDisplayCleanup(null);
                return;
            }

            // Reads 0% gray, converted to a code value for the matching context's bit depth and
            // level range; the callback stores the Y of the current single reading as the
            // display's black level.
            var commandBlack = new ContextIOCommand(new MeterCommand(RunType.Read, MeterCommandTypes.Grayscale, Utility.GetBitFromPercent(0, MatchingContext.Options.Is8Bit, MatchingContext.Options.IsVideoLevels)), MatchingContext, (state) =>
            {
                MeasureDataPoint measurement = ((CalDataSet)MatchingContext.Data.GrayScaleData).GetCurrentSingleMeasure();
                display.MinY = measurement.Y;
            });

            // Read black level on grayscale meter.
            IOManager.Instance.EnqueueSyncCommand(commandBlack);

            // White is read together with the three primaries so that the peak reading and the
            // chromaticities come from one series; ForceBlackAfterRead is set on the series
            // command.
            GamutColor[] colors = new GamutColor[] { GamutColor.White, GamutColor.Red, GamutColor.Green, GamutColor.Blue};
            var commandGamut = new ContextIOCommand(new MeterCommand(RunType.ReadSeries, colors) { ForceBlackAfterRead = true }, MatchingContext, (state) =>
            {
                // Read gamut on gamut meter
                MeasureDataPoint supWhite = ((CalDataSet)MatchingContext.Data.GamutData).Measurements.First(point => (point as GamutMeasureDataPoint).Color == GamutColor.White);
                // First throws if the series produced no point for a color, and the assignments to
                // display after that point are then not reached.
                MeasureDataPoint supRed = ((CalDataSet)MatchingContext.Data.GamutData).Measurements.First(point => (point as GamutMeasureDataPoint).Color == GamutColor.Red);
                MeasureDataPoint supGreen = ((CalDataSet)MatchingContext.Data.GamutData).Measurements.First(point => (point as GamutMeasureDataPoint).Color == GamutColor.Green);
                MeasureDataPoint supBlue = ((CalDataSet)MatchingContext.Data.GamutData).Measurements.First(point => (point as GamutMeasureDataPoint).Color == GamutColor.Blue);

                // A scratch gamut is built from the measured chromaticities only so that
                // ProcessGamutUpdate, with CalculateYn set, can derive each primary's relative
                // luminance Yn; just those Yn values are copied back.
                CalGamut tempGamut = new CalGamut("temp", true, true, null, true);
                tempGamut.White.x = supWhite.x;
                tempGamut.White.y = supWhite.y;
                tempGamut.Red.x = supRed.x;
                tempGamut.Red.y = supRed.y;
                tempGamut.Green.x = supGreen.x;
                tempGamut.Green.y = supGreen.y;
                tempGamut.Blue.x = supBlue.x;
                tempGamut.Blue.y = supBlue.y;
                tempGamut.CalculateYn = true;
                tempGamut.ProcessGamutUpdate();

                // The full XYZ of measured white is kept; CalcTargets later uses it with the
                // primaries to find the luminance reachable at the target white point.
                display.PeakReading = supWhite.XYZ;
                
                display.Red.x = supRed.x;
                display.Red.y = supRed.y;
                display.Red.Yn = tempGamut.Red.Yn;
                

                display.Green.x = supGreen.x;
                display.Green.y = supGreen.y;
                display.Green.Yn = tempGamut.Green.Yn;

                display.Blue.x = supBlue.x;
                display.Blue.y = supBlue.y;
                display.Blue.Yn = tempGamut.Blue.Yn;

                // Set only after all values are filled, because CalcTargets skips rows that are
                // not flagged as measured; nextCommand runs last, inside the completion callback.
                display.IsMeasured = true;
                
                if (nextCommand != null)
                {
                    nextCommand();
                }
            });

            IOManager.Instance.EnqueueSyncCommand(commandGamut);
        }

        public void MeasureDisplayCleanup(VoidDelegate nextCommand)
        {
            // Resets the monitor controls for this view model's context and queues the closing
            // series on MatchingContext.
            MeasureDisplayCleanup(TheAppContext, this.MatchingContext, nextCommand);
        }

        /// <summary>
        /// Static so that it can be called with any app and calibration context. It switches the ID
        /// display off, resets the monitor selection to DisplayWallSegment.NotSet when those
        /// controls exist, and then queues a series command with no colors and ForceBlackAfterRead,
        /// whose completion callback runs nextCommand.
        /// </summary>
        public static void MeasureDisplayCleanup(CalAppContext appContext, CalContext calContext, VoidDelegate nextCommand)
        {
            var monitorPostionControl = appContext.CurrentIOContext.DisplayResponse.AvailableControls.FirstOrDefault(prop => prop.Key == CalDisplay.MonitorID_Key);

            var showIDControl = appContext.CurrentIOContext.DisplayResponse.AvailableControls.FirstOrDefault(prop => prop.Key == CalDisplay.ShowID_Key);
            if (showIDControl != null)
            {
                showIDControl.Value = 0;
            }

            if (monitorPostionControl != null)
            {
                monitorPostionControl.Value = DisplayWallSegment.NotSet.Value;
            }

            var command = new ContextIOCommand(new MeterCommand(RunType.ReadSeries, MeterCommandTypes.None) { ForceBlackAfterRead = true }, calContext, (state) =>
            {
                if (nextCommand != null)
                {
                    nextCommand();
                }
            });

            IOManager.Instance.EnqueueSyncCommand(command);
        }

        /// <summary>
        /// Save and activate the workstation to the utalised in the workflow.
        /// </summary>
        public void SaveTargets()
        {
            // InUpdate brackets all writes to the targets, and IsDirty is cleared only after the
            // targets have also been applied to the workflow.
            TotalsRow.InUpdate = true;
            FullColorspaceTargets colorspaceTargets = TheAppContext.ActiveCalibrationSession.Workstation.AuxData.Targets; 

            CalGamut customGamut = TheAppContext.ActiveCalibrationSession.Workstation.AuxData.Targets.Gamut;

            customGamut.GamutName = TheAppContext.ActiveCalibrationSession.Workstation.Name + " Gamut";
            // The primaries come from the totals row, so they are either the common triangle or
            // the standard coordinates, depending on IncludeGamut when CalcTargets ran. White
            // always comes from the matching options, and Yn is then recomputed from these
            // chromaticities.
            customGamut.Red.x = TotalsRow.Red.x; customGamut.Red.y = TotalsRow.Red.y;
            customGamut.Green.x = TotalsRow.Green.x; customGamut.Green.y = TotalsRow.Green.y;
            customGamut.Blue.x = TotalsRow.Blue.x; customGamut.Blue.y = TotalsRow.Blue.y;
            customGamut.White.x = MatchingContext.Options.GamutCoordinates.White.x; customGamut.White.y = MatchingContext.Options.GamutCoordinates.White.y;
            customGamut.CalculateYn = true;
            customGamut.ProcessGamutUpdate();
            
            // Calculated parts
            colorspaceTargets.MinY = TotalsRow.MinY;
            colorspaceTargets.MaxY = TotalsRow.MaxY;
            colorspaceTargets.Gamut.GammaFormula = MatchingContext.Options.GammaFormula;
            // For a non-custom formula, the exponent is copied only when the gamma controller is
            // an IGammaExponent; for the custom formula, only the custom gamma data is copied.
            if (MatchingContext.Options.GammaFormula != GammaFormulas.Custom)
            {
                if (MatchingContext.Options.GammaController is IGammaExponent)
                {
                    colorspaceTargets.Gamut.GammaExp = MatchingContext.Options.Gamma;
                }
            }
            else
            {
                colorspaceTargets.Gamut.CustomGammaData = MatchingContext.Options.CustomGamma;
            }
            // The workstation is saved before the workflow's colorspace options are set from the
            // same targets.
            TheAppContext.ActiveCalibrationSession.Workstation.SaveChanges();

            TheAppContext.CurrentWorkflow.ColorspaceOptions.SetFromTargets(colorspaceTargets);
            TotalsRow.IsDirty = false;
            TotalsRow.InUpdate = false;
        }

        /// <summary>
        /// Calculate display matching color spaces.
        /// </summary>
        /// <param name="verifyOnly"><see langword="true"/> if verify warning levels</param>
        public void CalcTargets(bool verifyOnly)
        {
            try
            {
                // Black and white move in opposite directions: minYtarget rises to the highest
                // black level and maxYTarget falls to the lowest reachable white, so the target
                // range is one that every display can reach. Example: black 0.05 and 0.08 with
                // white 250 and 300 gives 0.08 to 250.
                double minYtarget = double.MinValue;
                double maxYTarget = double.MaxValue;
                double averageMaxY = 0;
                double averageMinY = 0;
                int listCount = 0;
                PointD whitePoint = new PointD(MatchingContext.Options.GamutCoordinates.White.x, MatchingContext.Options.GamutCoordinates.White.y);

                // make sure white point is present in each display, otherwise it wont work.
                GamutTriangle bestGamutTraingle = new GamutTriangle(MatchingContext.Options.GamutCoordinates);
                // Only measured display rows count. The common triangle starts at the matching
                // context's target coordinates and is narrowed by each display whose triangle
                // contains the white point.
                foreach (var display in DisplaysInfo)
                {
                    if (!display.IsTotalRow && display.IsMeasured)
                    {
                        GamutTriangle displayTraingle = new GamutTriangle(display.Red, display.Green, display.Blue);
                        if (displayTraingle.VerifyContainsWhite(whitePoint) && IncludeGamut)
                        {
                            bestGamutTraingle = GamutCondenser.CommonTriangle(bestGamutTraingle, displayTraingle);
                        }
                        else if (IncludeGamut)
                        {
                            // When IncludeGamut is on and a display's triangle lacks the white
                            // point, that display is left out of the common triangle, but its
                            // luminances are still counted below.
                            UI_IUserInteraction.ShowUserMessage(string.Format(Localizer.LOC("DISPLAY_MATCING_PERF"), display.Name, display.Col, display.Row), "", MessageBoxIcon.Asterisk);
                        }

                        double redX, redY, redZ;
                        Formulas.xyz(display.PeakReading.X, display.PeakReading.Y, display.PeakReading.Z, out redX, out redY, out redZ);

                        double whiteYn;

                        // Get the peak white for white with the white point passed in, not from the Display, since the white point is the one from the Y_W (WhiteWithBitDepth)
                        if (!GamutPeakWhiteCalculator.TryCalculateReferenceY(whitePoint, 1, display, out whiteYn))
                        {
                            // Should not be possible since the position is inside the gamut
                            whiteYn = display.MaxY;
                        }
                        
                        // The tighter limits use the white luminance at the target white point,
                        // while the averages use each display's MaxY.
                        minYtarget = Math.Max(minYtarget, display.MinY);
                        maxYTarget = Math.Min(maxYTarget, whiteYn);
                        averageMaxY += display.MaxY;
                        averageMinY += display.MinY;
                        ++listCount;
                    }
                }

                bool allDisplaysDeliverTarget = true;
                // Verification uses a 5% tolerance and calculation a 20% tolerance, applied as
                // scale factors in the checks below.
                double minYReadScale = verifyOnly ? 0.95 : 0.8;
                double maxYReadScale = verifyOnly ? 1.05 : 1.2;
                foreach (var display in DisplaysInfo)
                {
                    if (!display.IsTotalRow && display.IsMeasured)
                    {
                        // This is the mean of all the other displays, leaving this one out.
                        // Example with MaxY values 100, 100 and 70 when calculating: for the 70
                        // display, (270 - 70) / 2 = 100 and 70 * 1.2 = 84 < 100, so it is flagged
                        // low. With a single measured display this is 0/0, which is NaN, and no
                        // comparison with NaN is true.
                        double tempMaxAverage = (averageMaxY - display.MaxY) / (listCount - 1);
                        display.MaxY_Low = display.MaxY * maxYReadScale < tempMaxAverage;

                        double tempMinAverage = (averageMinY - display.MinY) / (listCount - 1);
                        // Black is only judged above a MinY of 1. Example when calculating: MinY
                        // 1.5 against an average of 0.5 for the others gives 1.5 * 0.8 = 1.2 >
                        // 0.5, so it is flagged high.
                        display.MinY_High = display.MinY > 1 && 
                            display.MinY * minYReadScale > tempMinAverage;

                        if (display.MaxY_Low || display.MinY_High)
                        {
                            allDisplaysDeliverTarget = false;
                            UI_IUserInteraction.ShowUserMessage(string.Format(Localizer.LOC("DISPLAY_MATCING_PERF"), display.Name, display.Col, display.Row), "", MessageBoxIcon.Asterisk);
                        }
                    }
                }

                // Verification only reports results: the success message appears when no display
                // was flagged, and the totals row is never changed.
                if (verifyOnly)
                {
                    if (allDisplaysDeliverTarget)
                    {
                        UI_IUserInteraction.ShowUserMessage(Localizer.LOC("DISPLAY_MATCING_VERIFIED"), "", MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    if (listCount > 0)
                    {
                        bool setGamutTarget = true;
                        // The user is asked whether to continue when the shared range gives a
                        // contrast below 5:1. Example: black 0.5 and white 2 gives 2 < 2.5, so the
                        // question is shown. With no measured display, nothing here runs.
                        if (maxYTarget < (minYtarget * 5))
                        {
                            setGamutTarget = UI_IUserInteraction.GetUserResponse(Localizer.LOC("DISPLAY_MATCHING_BAD_CR"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes;
                        }

                        if (setGamutTarget)
                        {
                            TotalsRow.MinY = minYtarget;
                            // The peak is placed at the target white chromaticity with a luminance
                            // of 98% of the lowest reachable white. Example: 250 gives 245.
                            var peakReading = new XYZ(MatchingContext.Options.GamutCoordinates.White, maxYTarget * 0.98);
                            TotalsRow.PeakReading = peakReading;
                            // With IncludeGamut the common triangle is used; otherwise the
                            // standard coordinates are used, even if some displays cannot reach
                            // them.
                            if (IncludeGamut)
                            {
                                TotalsRow.Red.x = bestGamutTraingle.Red.X; TotalsRow.Red.y = bestGamutTraingle.Red.Y;
                                TotalsRow.Green.x = bestGamutTraingle.Green.X; TotalsRow.Green.y = bestGamutTraingle.Green.Y;
                                TotalsRow.Blue.x = bestGamutTraingle.Blue.X; TotalsRow.Blue.y = bestGamutTraingle.Blue.Y;
                            }
                            else
                            {
                                TotalsRow.Red.x = MatchingContext.Options.GamutCoordinates.Red.x; TotalsRow.Red.y = MatchingContext.Options.GamutCoordinates.Red.y;
                                TotalsRow.Green.x = MatchingContext.Options.GamutCoordinates.Green.x; TotalsRow.Green.y = MatchingContext.Options.GamutCoordinates.Green.y;
                                TotalsRow.Blue.x = MatchingContext.Options.GamutCoordinates.Blue.x; TotalsRow.Blue.y = MatchingContext.Options.GamutCoordinates.Blue.y;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and a generic error is shown, and values already written
                // to rows or to the totals row before the exception stay as they are.
                AppLogger.WriteExceptionMessage(ex);
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("ERROR"), "", MessageBoxIcon.Asterisk);
            }
        }
        #endregion
    }
}
