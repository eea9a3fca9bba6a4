/*
 * Drives a pivoted measurement grid: it binds a CollectionPivotTable to the data collection that
 * matches the provider's current run type and source flags, and keeps a separate row order and
 * hidden set for each such source. Row states live in lists keyed by run-type key, and
 * SetFilterAndOrder applies the current list by swapping DataRow contents into place and building
 * a DataView RowFilter. Layout settings are clamped, saved and restored through named properties,
 * and shared with other grids of the same named group. Run-type, PivotTable and row-state changes
 * re-run binding or filtering.
 */
using Cal.CalIO;
using CalAppPlatform;
using CalBinding;
using QRCoder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Color = System.Drawing.Color;
using Colors = System.Drawing.Color;
using static System.Linq.Enumerable;

namespace CalMAN_Workflow
{
    public class DataGridProperty : PropertiesControlVM
    {
        /// <summary>
        /// Supplies RunTypeProp, whose current run type, data-source flags and supported run types
        /// decide which collection is bound and which saved row lists exist.
        /// </summary>
        private IRunTypeProvider RunTypeProvider;
        /// <summary>
        /// Window view model used as the binding source for every measurement path in SetDataSet,
        /// and through ContainingComponent to find sibling grids for group settings.
        /// </summary>
        private ChildWindowBaseVM windowContext;
        /// <summary>
        /// Maps a specific color name to its hex string; OnSpecificColorChanged falls back to
        /// orange for a blank name or any name not listed here.
        /// </summary>
        private static Dictionary<string, string> StatusBarColorDictionary = new Dictionary<string, string>()
        {
            {"Red","#FF0000" },
            {"Green","#00FF00" },
            {"Blue","#0000FF" },
            {"Cyan","#00FFFF" },
            {"Magenta","#FF00FF" },
            {"Yellow","#FFFF00" },
            {"White","#FFFFFF" }
        };


        /// <summary>
        /// Maps row keys written by older saves to the current row keys. RestoreData searches it by
        /// value, so a current key such as Target_Unit_Y, which two old keys map to, is retried
        /// under only one of them.
        /// </summary>
        private static Dictionary<string, string> OldGridLookup = new Dictionary<string, string>()
        {
            { "%", "UnitStimulusPercent"},
            { "Y_", "Unit_Y" },
            { "YAbsolute", "Y_Absolute" },
            { "target_x", "Target_x" },
            { "target_y", "Target_y" },
            { "target_Y_", "Target_Unit_Y" },
            { "target_Gamma_Point", "Target_Yn" },
            { "target_u", "Target_u" },
            { "target_v", "Target_v" },
            { "OffsetY", "Target_Unit_Y" },
            { "RedPercent", "Percent_Red" },
            { "GreenPercent", "Percent_Green" },
            { "BluePercent", "Percent_Blue" },
            { "dE76", "dE76_LUV" },
            { "de94_L", "dE94_L" },
            { "de94_C", "dE94_C" },
            { "de94_H", "dE94_H" },
            { "dEmax", "dEMax" },
            { "TargetGammaPoint", "Target_GammaPoint" },
            { "Red", "Linear_Red" },
            { "Green", "Linear_Green" },
            { "Blue", "Linear_Blue" }
        };

        /// <summary>
        /// Names of the top-level saved properties; SaveData writes and RestoreData reads under the
        /// same names, so changing one makes values saved under the old name be ignored on restore.
        /// </summary>
        private const string Decimals_Key = "GRID_DECIMALS";
        private const string Grid_Group_Key = "GRID_GROUP";
        private const string Min_Width_Key = "GRID_MIN_WIDTH";
        private const string Max_Width_Key = "GRID_MAX_WIDTH";
        private const string Row_Title_Width_Key = "GRID_ROW_TITLE_WIDTH";
        private const string Alignment_Key = "LEFT_ALIGNMENT";
        private const string ScaleSize_Vert_Key = "GRID_Vert_SCALESIZE";
        private const string ScaleSize_Horz_Key = "GRID_Horz_SCALESIZE";

        /// <summary>
        /// Column name handed to the CollectionPivotTable at construction; only readable from
        /// outside.
        /// </summary>
        public string PivotColumnName { get; private set; }
        /// <summary>
        /// True while RestoreData runs; UpdateRows and the RowTitleMinWidth and LeftAlignment
        /// setters skip reordering and table rebuilds while it is set, and RestoreData clears it
        /// before its closing SetDataSet call.
        /// </summary>
        private bool inRestore = false;
        /// <summary>
        /// Order matters: the table manager and its handler exist before SetDataSet binds data, and
        /// SetDataSet runs before RestoreData so the current run type's row list, including a
        /// suffixed key such as Cube-GamutRingData, already exists when saved rows are matched by
        /// key.
        /// </summary>
        public DataGridProperty(IRunTypeProvider runTypeProvider, ChildWindowBaseVM windowContext, ChildWindowSaved saveData, string pivotColumnName) : base()
        {
            PivotColumnName = pivotColumnName;
            this.windowContext = windowContext;
            this.RunTypeProvider = runTypeProvider;
            TableManager = new CollectionPivotTable(pivotColumnName);
            TableManager.PropertyChanged += TableManager_PropertyChanged;

            //Trigger binding of data table last
            this.SetDataSet(this.RunTypeProvider.RunTypeProp);
            this.RunTypeProvider.RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;
            this.RestoreData(saveData);
        }

        /// <summary>
        /// Reapplies row order and filter when the table manager reports a PivotTable change,
        /// because both are written into the PivotTable's rows and its DefaultView.
        /// </summary>
        private void TableManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PivotTable")
            {
                this.SetFilterAndOrder();
            }
        }

        /// <summary>
        /// Rebinds only for a run type change or the cube gamut-ring toggle; other RunTypeProp
        /// changes, such as the selected color or composite flags, do not rebind from here.
        /// </summary>
        private void RunTypeProp_PropertyChanged(object sender, PropertyChangedEventArgs e )
        {
            if (e.PropertyName== "CurrentRunType" || e.PropertyName == "GamutRingData")
            {
                SetDataSet(RunTypeProvider.RunTypeProp);
            }

        }

        /// <summary>
        /// Row order and visibility per run-type key, from GetRunTypeKey or a plain run-type name
        /// created during restore. CurrentRowsAndPositions points at one of these lists, so edits
        /// made through it are kept when the run type changes and later comes back.
        /// </summary>
        private Dictionary<string, List<DataTableRowState>> allRunTypeStates = new Dictionary<string, List<DataTableRowState>>();

        #region CommonSave/Restore

        /// <summary>
        /// Applies saved settings first, then row states. Each setting is applied only when its
        /// node exists and parses, and goes through the clamping setter. A null argument leaves
        /// everything unchanged.
        /// </summary>
        public override void RestoreData(ChildWindowSaved restoreData)
        {
            int orginalIndex;
            if (restoreData == null)
                return;
            inRestore = true;

            ChildWindowSavedProperty property;
            ChildWindowSavedProperty subProperty;

            #region Data settings (Decimals)
            if (restoreData.Properties.TryFindNode(Decimals_Key, out property))
            {
                if (uint.TryParse(property.Value, out uint decimals))
                    this.Decimals = (uint)decimals;
            }
            #endregion

            #region Grid group
            if (restoreData.Properties.TryFindNode(Grid_Group_Key, out ChildWindowSavedProperty gridGroup))
            {
                if (!string.IsNullOrWhiteSpace(gridGroup.Value))
                    GridGroup = gridGroup.Value;
            }
            #endregion

            #region Min and max width settings
            if (restoreData.Properties.TryFindNode(Min_Width_Key, out property))
            {
                // Widths and scales are parsed with the invariant culture, matching how SaveData
                // writes them, so a saved 12.5 reads the same on a machine whose decimal separator
                // is a comma.
                if (Double.TryParse(property.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out double dval))
                    this.MinWidth = (double)dval;
            }

            if (restoreData.Properties.TryFindNode(Max_Width_Key, out property))
            {
                if (Double.TryParse(property.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out double dval))
                    this.MaxWidth = (double)dval;
            }

            if (restoreData.Properties.TryFindNode(Row_Title_Width_Key, out property))
            {
                if (Double.TryParse(property.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out double dval))
                    this.RowTitleMinWidth = (double)dval;
            }
            #endregion

            #region Scale
            if (restoreData.Properties.TryFindNode(ScaleSize_Vert_Key, out property))
            {
                if (Double.TryParse(property.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out double dval))
                    this.VertScaleSize = (double)dval;
            }
            if (restoreData.Properties.TryFindNode(ScaleSize_Horz_Key, out property))
            {
                if (Double.TryParse(property.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out double dval))
                    this.HorzScaleSize = (double)dval;
            }
            #endregion

            #region Alignment
            if (restoreData.Properties.TryFindNode(Alignment_Key, out property))
            {
                if (bool.TryParse(property.Value, out bool leftAlighn))
                    this.LeftAlignment = leftAlighn;
            }
            #endregion


            // Creates row lists for plain run-type names that have saved data but no list yet.
            // InitRunType fills each from the rows of the pivot table currently loaded and points
            // CurrentRowsAndPositions at it; the closing SetDataSet resets that to the current run
            // type.
            foreach (var runType in RunTypeProvider.RunTypeProp.SupportedRunTypes)
            {
                string keyname = runType.ToString();
                if (!allRunTypeStates.Keys.Contains(keyname))
                {
                    //Skip checking if no data was saved 
                    ChildWindowSavedProperty rowData = restoreData.Properties.FindNode(keyname);
                    if (rowData != null)
                    {
                        InitRunType(keyname);
                    }
                }
            }

            // For every known list that has a saved node, each row is looked up under its current
            // key, then under an old key from OldGridLookup.
            foreach (var modeItem in allRunTypeStates.Keys)
            {
                ChildWindowSavedProperty modeSaveData = restoreData.Properties.FindNode(modeItem);
                if (modeSaveData != null)
                {

                    foreach (var row in allRunTypeStates[modeItem])
                    {
                        bool originalRowNodeFound = modeSaveData.NestedProperties.TryFindNode(row.RowKey, out ChildWindowSavedProperty rowNode);
                        //Old lookup if not found
                        if (!originalRowNodeFound)
                        {
                            if (OldGridLookup.Values.Contains(row.RowKey))
                            {
                                string oldKeyValue = OldGridLookup.FirstOrDefault(keypair => keypair.Value == row.RowKey).Key;
                                originalRowNodeFound = modeSaveData.NestedProperties.TryFindNode(oldKeyValue, out rowNode);
                            }
                        }


                        // A found node with no nested properties leaves the row's index and
                        // visibility unchanged.
                        if (originalRowNodeFound)
                        {
                            if (rowNode.NestedProperties != null)
                            {
                                // The saved index is applied by swapping with the row that
                                // currently holds it, so indices stay a permutation: if row A sits
                                // at 0 and was saved at 2 while row C sits at 2, A gets 2 and C
                                // gets 0. A saved index no row holds is ignored.
                                if (rowNode.NestedProperties.TryFindNode("Index", out subProperty) &&
                                        int.TryParse(subProperty.Value, out orginalIndex))
                                {
                                    DataTableRowState swapRow = allRunTypeStates[modeItem].FirstOrDefault(b => b.RowIndex == orginalIndex);
                                    if (swapRow != null)
                                    {
                                        int oldValue = row.RowIndex;
                                        row.RowIndex = orginalIndex;
                                        swapRow.RowIndex = oldValue;
                                    }
                                }

                                if (rowNode.NestedProperties.TryFindNode("Filtered", out subProperty) &&
                                    bool.TryParse(subProperty.Value, out bool filter))
                                {
                                    row.Filtered = filter;
                                }
                            }
                        }
                        else
                        {/* Not Found, Hide row by default */
                            row.Filtered = true;
                        }
                    }
                }
            }
            //Done restoring
            inRestore = false;
            //Trigger data refresh
            SetDataSet(RunTypeProvider.RunTypeProp);
        }

        /// <summary>
        /// Writes row states only for the current run-type key, not for the other lists in
        /// allRunTypeStates. Each row becomes a node named by its key holding Key, Index and
        /// Filtered, which RestoreData reads back by name.
        /// </summary>
        public override void SaveData(ChildWindowSaved saveData)
        {
            ChildWindowSavedProperty RunTypeNode;
            ChildWindowSavedProperty ItemNode;

            string keyName = GetRunTypeKey(RunTypeProvider.RunTypeProp);
            if (allRunTypeStates.Keys.Contains(keyName))
            {
                RunTypeNode = new ChildWindowSavedProperty();
                RunTypeNode.Name = keyName.ToString();
                RunTypeNode.NestedProperties = new List<ChildWindowSavedProperty>();

                foreach (var row in allRunTypeStates[keyName])
                {
                    ItemNode = new ChildWindowSavedProperty();
                    ItemNode.Name = row.RowKey;
                    ItemNode.NestedProperties = new List<ChildWindowSavedProperty>();
                    ItemNode.NestedProperties.AddNode("Key", row.RowKey);
                    ItemNode.NestedProperties.AddNode("Index", row.RowIndex.ToString());
                    ItemNode.NestedProperties.AddNode("Filtered", row.Filtered.ToString());
                    RunTypeNode.NestedProperties.Add(ItemNode);
                }
                saveData.Properties.Add(RunTypeNode);
            }


            #region Datadecimals
            // Decimals is a uint, so its plain ToString has no culture-dependent separator; the
            // doubles below use the invariant culture to match RestoreData, and bools are written
            // as True or False, which bool.TryParse accepts.
            saveData.Properties.Add(new ChildWindowSavedProperty(Decimals_Key, Decimals.ToString()));
            #endregion

            #region Grid Group
            // A blank group is not written, so on restore GridGroup keeps whatever value it
            // already has.
            if (!string.IsNullOrWhiteSpace(GridGroup))
                saveData.Properties.Add(new ChildWindowSavedProperty(Grid_Group_Key, GridGroup.ToString(CultureInfo.InvariantCulture)));
            #endregion

            #region MinMax
            saveData.Properties.Add(new ChildWindowSavedProperty(Min_Width_Key, MinWidth.ToString(CultureInfo.InvariantCulture)));
            saveData.Properties.Add(new ChildWindowSavedProperty(Max_Width_Key, MaxWidth.ToString(CultureInfo.InvariantCulture)));
            saveData.Properties.Add(new ChildWindowSavedProperty(Row_Title_Width_Key, RowTitleMinWidth.ToString(CultureInfo.InvariantCulture)));
            #endregion
            #region Alignment
            saveData.Properties.Add(new ChildWindowSavedProperty(Alignment_Key, LeftAlignment.ToString(CultureInfo.InvariantCulture)));
            #endregion
            #region Scale
            saveData.Properties.Add(new ChildWindowSavedProperty(ScaleSize_Vert_Key, VertScaleSize.ToString(CultureInfo.InvariantCulture)));
            saveData.Properties.Add(new ChildWindowSavedProperty(ScaleSize_Horz_Key, HorzScaleSize.ToString(CultureInfo.InvariantCulture)));
            #endregion

        }

        #endregion

        #region Specific Mode


        /// <summary>
        /// Adds a state for each pivot-table row whose key (first column) is not yet in the list,
        /// with the label from the second column, the next free index, and visible. Existing states
        /// keep their index and visibility. When PivotTable is null the lifted comparison is false
        /// and no rows are added, but the list is still created and made current.
        /// </summary>
        private void InitRunType(string newRunType)
        {
            if (!allRunTypeStates.Keys.Contains(newRunType))
                allRunTypeStates[newRunType] = new List<DataTableRowState>();
            for (int i = 0; i < TableManager.PivotTable?.Rows.Count; i++)
            {
                string rowKey = TableManager.PivotTable.Rows[i][0].ToString(); //First column
                if (allRunTypeStates[newRunType].FirstOrDefault(tempRow => tempRow.RowKey == rowKey) == null)
                {
                    //Not found, init new
                    int newPostion = allRunTypeStates[newRunType].Count > 0 ? allRunTypeStates[newRunType].Max(tempRow => tempRow.RowIndex) : -1;
                    var newRow = new DataTableRowState(rowKey, TableManager.PivotTable.Rows[i][1].ToString(), newPostion + 1, false);
                    // A change reported by any row state reorders and refilters the grid through
                    // UpdateRows.
                    newRow.PropertyChanged += RowStateUpdated;
                    allRunTypeStates[newRunType].Add(newRow);
                }
            }
            this.CurrentRowsAndPositions = allRunTypeStates[newRunType];
        }

        private void RowStateUpdated(object sender, PropertyChangedEventArgs e)
        {
            UpdateRows();
        }
        /// <summary>
        /// Outside a restore, reapplies order and filter, then toggles Focusable so anything bound
        /// to it sees a change.
        /// </summary>
        private void UpdateRows() {
            if (!inRestore)
            {
                SetFilterAndOrder();
                TriggerAutoResizeColumnsViaFocusable();
            }
        }
        #endregion

        #region CollectionPivotTable
        public CollectionPivotTable TableManager { get; set; }

        /// <summary>
        /// Overload for the provider's current RunTypeProp.
        /// </summary>
        private void SetDataSet()
        {
            SetDataSet(RunTypeProvider.RunTypeProp);
        }

        /// <summary>
        /// Binds the table manager's Measurements to the collection for the current run type, then
        /// rebuilds the current row list and reapplies order and filter. The specific color is
        /// cleared first so that only the branches binding a per-color collection set it again.
        /// </summary>
        private void SetDataSet(RunTypeProperty runTypeProp)
        {
            _specificColorText = "";
            CurrentRowsAndPositions = new List<DataTableRowState>(); // the old run type's rows do not order the new table

            switch (runTypeProp.CurrentRunType)
            {
                case RunType.Gamut:
                    TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.GamutData.Measurements") { Source = this.windowContext });
                    break;
                case RunType.Luminance:
                    // Luminance sources are chosen in this order: selected-color filtered points,
                    // composite points, then the collection named after the specific color.
                    if (runTypeProp.UseSelectedColor)
                        TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.GamutLuminanceData.FilteredPoints") { Source = this.windowContext });
                    else if (runTypeProp.UseCompositeData)
                        TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.GamutLuminanceData.CompositeData.CompositePoints") { Source = this.windowContext });
                    else
                    {
                        _specificColorText = runTypeProp.SpecificColor;
                        // The path is built from the color name, so a SpecificColor of Red binds
                        // ChildCalContext.Data.GamutLuminanceData.RedMeasurementCollection.
                        TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding($"ChildCalContext.Data.GamutLuminanceData.{_specificColorText}MeasurementCollection") { Source = this.windowContext });
                    }
                    break;
                case RunType.Saturation:
                    if (runTypeProp.UseSelectedColor)
                        TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.GamutSaturationData.FilteredPoints") { Source = this.windowContext });
                    else
                    {
                        _specificColorText = runTypeProp.SpecificColor;
                        TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding($"ChildCalContext.Data.GamutSaturationData.{_specificColorText}MeasurementCollection") { Source = this.windowContext });
                    }
                    break;
                case RunType.Cube:
                    // Cube shows either the gamut ring volumes or the filtered points; the same
                    // flag gives the Cube-GamutRingData key, so each choice keeps its own row
                    // layout.
                    if (runTypeProp.GamutRingData)
                        TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.CubeData.GamutRingVolumes") { Source = this.windowContext });
                    else
                        TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.CubeData.FilteredPoints") { Source = this.windowContext });
                    break;
                case RunType.ColorChecker:
                    if (runTypeProp.UseCompositeData)
                        TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.ColorCheckerData.CC_CompositeData.CompositePoints") { Source = this.windowContext });
                    else
                        TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.ColorCheckerData.FilteredPoints") { Source = this.windowContext });
                    break;
                case RunType.CgtRun:
                    TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.CGTData.Measurements") { Source = this.windowContext });
                    break;
                case RunType.History:
                    TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.HistoryData.FilteredPoints") { Source = this.windowContext });
                    break;
                case RunType.Uniformity:
                    TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.UniformityData.Measurements") { Source = this.windowContext });
                    break;
                // Grayscale and any run type without its own case bind the grayscale measurements.
                case RunType.Grayscale:
                default:
                    TableManager.SetBinding(CollectionPivotTable.MeasurementsProperty, new Binding("ChildCalContext.Data.GrayScaleData.Measurements") { Source = this.windowContext });
                    break;
            }

            // Runs after the switch so the status color reflects whatever the chosen branch left
            // in _specificColorText.
            this.OnSpecificColorChanged();

            // The key and InitRunType come after the binding so new row states are read from the
            // pivot table as it stands after binding.
            string keyName = GetRunTypeKey(runTypeProp);

            InitRunType(keyName);
           
            this.SetFilterAndOrder();
        }

        /// <summary>
        /// Builds the dictionary key that separates row layouts for the same run type with
        /// different data sources. Composite data wins over gamut rings: ColorChecker with
        /// composite shown and used gives ColorChecker-CompositeDate, Cube with ring data gives
        /// Cube-GamutRingData. The key is also the saved node name, so changing the suffix text
        /// makes saved layouts unreachable.
        /// </summary>
        private string GetRunTypeKey(RunTypeProperty runTypeProperty)
        {
            string keyName = runTypeProperty.CurrentRunType.ToString();
            if (runTypeProperty.ShowCompositeDataSourceOption && runTypeProperty.UseCompositeData)
                keyName += "-CompositeDate";
            else if (runTypeProperty.CurrentRunType == RunType.Cube && runTypeProperty.GamutRingData)
                keyName += "-GamutRingData";
            return keyName;
        }

        /// <summary>
        /// Name of the color whose collection is bound; empty whenever the current source is not a
        /// per-color collection.
        /// </summary>
        private string _specificColorText = "";

        /// <summary>
        /// Status-bar color; black only until the constructor's SetDataSet calls
        /// OnSpecificColorChanged.
        /// </summary>
        private Color _sColor = Colors.Black;
        /// <summary>
        /// Example: Cyan maps to #00FFFF and becomes that color, while an empty or unknown name
        /// gives orange. The three notifications cover every property derived from
        /// _specificColorText.
        /// </summary>
        private void OnSpecificColorChanged()
        {
            if (string.IsNullOrWhiteSpace(_specificColorText) || !DataGridProperty.StatusBarColorDictionary.ContainsKey(_specificColorText))
                _sColor = Colors.Orange;
            else
                _sColor = System.Drawing.ColorTranslator.FromHtml(DataGridProperty.StatusBarColorDictionary[_specificColorText]);
            OnPropertyChanged(nameof(SpecificColorText));
            OnPropertyChanged(nameof(SpecificColor));
            OnPropertyChanged(nameof(UseSpecificColor));
        }

        /// <summary>
        /// True only when SetDataSet bound a per-color collection with a non-blank name.
        /// </summary>
        public bool UseSpecificColor
        {
            get
            {
                return !string.IsNullOrWhiteSpace(_specificColorText);
            }
        }

        public string SpecificColorText
        {
            get
            {
                return _specificColorText;
            }
        }

        public Color SpecificColor
        {
            get
            {
                return _sColor;
            }
        }

        private bool _focusable = true;
        /// <summary>
        /// Notifies only on a real change, which TriggerAutoResizeColumnsViaFocusable relies on.
        /// </summary>
        public bool Focusable
        {
            get
            {
                return _focusable;
            }
            set
            {
                if (_focusable != value)
                {
                    _focusable = value;
                    OnPropertyChanged(nameof(Focusable));
                }
            }
        }

        /// <summary>
        /// Sets false then true so two change notifications fire even though the value ends where
        /// it started; a single set to true would raise nothing.
        /// </summary>
        private void TriggerAutoResizeColumnsViaFocusable()
        {
            Focusable = false;
            Focusable = true;
        }
        private bool _showDesignOptions = true;
        /// <summary>
        /// Unlike most setters here, notifies on every assignment, even of the same value.
        /// </summary>
        public bool ShowDesignOptions
        {
            get
            {
                return _showDesignOptions;
            }
            set
            {
                _showDesignOptions = value;
                OnPropertyChanged(nameof(ShowDesignOptions));
            }
        }
        private List<DataTableRowState> _CurrentRowsAndPositions = new List<DataTableRowState>();
        /// <summary>
        /// Compared by reference: assigning the same list raises nothing, and adding to or editing
        /// the list in place raises nothing either.
        /// </summary>
        public List<DataTableRowState> CurrentRowsAndPositions
        {
            get
            {
                return _CurrentRowsAndPositions;
            }
            set
            {
                if (_CurrentRowsAndPositions != value)
                {
                    _CurrentRowsAndPositions = value;
                    OnPropertyChanged(nameof(CurrentRowsAndPositions));

                }
            }
        }

        /// <summary>
        /// Stored on the table manager. Values above 15 are clamped to 15; the change check runs
        /// before clamping, so setting 20 while the value is already 15 still raises a
        /// notification.
        /// </summary>
        public uint Decimals
        {
            get
            {
                return TableManager.Decimals;
            }
            set
            {
                if (Decimals != value)
                {
                    if (value < 0)
                        value = 0;
                    if (value > 15)
                        value = 15;
                    TableManager.Decimals = (uint)value;
                    OnPropertyChanged(nameof(Decimals));
                }
            }
        }

        private string _gridGroup = "";
        /// <summary>
        /// Trimmed before comparing and storing, so " A " and "A" are the same group. Joining a
        /// non-blank group first copies layout from another member of that group.
        /// </summary>
        public string GridGroup
        {
            get { return _gridGroup; }
            set
            {
                if (value.Trim() != _gridGroup)
                {
                    _gridGroup = value.Trim();
                    OnPropertyChanged(nameof(GridGroup));
                    MatchGroupSettings(addedToGroup: true);
                }
            }
        }

        /// <summary>
        /// Only grids with ElementName Datagrid on a DataHistoryReportPageBase parent take part;
        /// any other parent stops here. When joining, this grid copies the first other member found
        /// and stops; otherwise its layout is pushed to every other member. A Datagrid child that
        /// is not a DatagridWindow ends the whole loop.
        /// </summary>
        private void MatchGroupSettings(bool addedToGroup = false)
        {
            if (!string.IsNullOrWhiteSpace(GridGroup))
            {
                var parentWin = windowContext.ContainingComponent as DataHistoryReportPageBase;
                if (parentWin == null)
                    return;
                foreach (var child in parentWin.ChildWindows.Where(c => c.ElementName == "Datagrid"))
                {
                    var dgChild = child as DatagridWindow;
                    if (dgChild == null)
                        return;
                    DataGridProperty tmpDg = dgChild.DataGridProp;
                    if (tmpDg != this && tmpDg.GridGroup == this.GridGroup)
                    {
                        if (addedToGroup)
                        {
                            MatchGridGroupProperties(tmpDg, this);
                            return;
                        }
                        MatchGridGroupProperties(this, tmpDg);
                    }
                }
            }
        }

        /// <summary>
        /// Writes backing fields directly instead of using the setters, so the copy neither
        /// reclamps nor calls MatchGroupSettings again, which would push settings back and forth
        /// between members. The source already keeps min at or below max, so the copy does too.
        /// </summary>
        private void MatchGridGroupProperties(DataGridProperty dgStart,DataGridProperty dgSet)
        {
            dgSet._minWidth = dgStart.MinWidth;
            dgSet._maxWidth = dgStart.MaxWidth;
            dgSet._rowTitleMinWidth = dgStart.RowTitleMinWidth;
            dgSet._horzScaleSize = dgStart.HorzScaleSize;
            dgSet._vertScaleSize = dgStart.VertScaleSize;
            dgSet._leftAlignment = dgStart.LeftAlignment;
            dgSet.NotifyAndRebuild();
        }

        /// <summary>
        /// Raises the notifications the direct field writes skipped, then rebuilds the table once.
        /// </summary>
        private void NotifyAndRebuild()
        {
            OnPropertyChanged(nameof(MinWidth));
            OnPropertyChanged(nameof(MaxWidth));
            OnPropertyChanged(nameof(RowTitleMinWidth));
            OnPropertyChanged(nameof(HorzScaleSize));
            OnPropertyChanged(nameof(VertScaleSize));
            OnPropertyChanged(nameof(LeftAlignment));
            TableManager.SetDataTable();
        }

        private double _minWidth = 20;
        public double MinWidth
        {
            get
            {
                return _minWidth;
            }
            // Clamped to 0 to 800; raising MinWidth above MaxWidth drags MaxWidth up, so with max
            // 200, setting min to 300 makes both 300. Neither width setter rebuilds the table.
            set
            {
                if (value != _minWidth)
                {
                    if (value < 0)
                        value = 0;
                    if (value > 800)
                        value = 800;
                    _minWidth = value;
                    if (_minWidth > _maxWidth)
                        _maxWidth = _minWidth;
                    OnPropertyChanged(nameof(MaxWidth));
                    OnPropertyChanged(nameof(MinWidth));
                    MatchGroupSettings(addedToGroup: false);
                    return;
                }
            }
        }

        private double _maxWidth = 200;
        public double MaxWidth
        {
            get
            {
                return _maxWidth;
            }
            // Mirror of MinWidth: with min 20, setting max to 10 lowers min to 10, so min never
            // exceeds max.
            set
            {
                if (value != _maxWidth)
                {
                    if (value < 0)
                        value = 0;
                    if (value > 800)
                        value = 800;

                    _maxWidth = value;
                    if (_maxWidth < _minWidth)
                        _minWidth = _maxWidth;
                    OnPropertyChanged(nameof(MinWidth));
                    OnPropertyChanged(nameof(MaxWidth));
                    MatchGroupSettings(addedToGroup: false);
                }
            }
        }

        private double _rowTitleMinWidth = 50;
        public double RowTitleMinWidth
        {
            get
            {
                return _rowTitleMinWidth;
            }
            // Clamped to 0 to 800 and, unlike the other widths, rebuilds the table at once except
            // during a restore.
            set
            {
                if (value != _rowTitleMinWidth)
                {
                    if (value < 0)
                        value = 0;
                    if (value > 800)
                        value = 800;
                    _rowTitleMinWidth = value;
                    OnPropertyChanged(nameof(RowTitleMinWidth));
                    MatchGroupSettings(addedToGroup: false);
                    if (!inRestore)
                        TableManager.SetDataTable();
                }
            }
        }


        private double _vertScaleSize = 1;
        public double VertScaleSize
        {
            get { return _vertScaleSize; }
            // Both scales are clamped to 0.2 to 5, so a saved 0 restores as 0.2. Scale changes are
            // shared with the group but do not rebuild the table.
            set
            {
                if (value != _vertScaleSize)
                {
                    if (value < 0.2)
                        value = 0.2;
                    if (value > 5)
                        value = 5;

                    _vertScaleSize = value;
                    OnPropertyChanged(nameof(VertScaleSize));
                    MatchGroupSettings(addedToGroup: false);
                }
            }
        }

        private double _horzScaleSize = 1;
        public double HorzScaleSize
        {
            get { return _horzScaleSize; }
            set
            {
                if (value != _horzScaleSize)
                {
                    if (value < 0.2)
                        value = 0.2;
                    if (value > 5)
                        value = 5;
                    _horzScaleSize = value;
                    OnPropertyChanged(nameof(HorzScaleSize));
                    MatchGroupSettings(addedToGroup: false);
                }
            }
        }

        private bool _leftAlignment = true;
        public bool LeftAlignment
        {
            get
            {
                return _leftAlignment;
            }
            // Rebuilds the table on change except during a restore, when the closing SetDataSet
            // refreshes instead.
            set
            {
                if (_leftAlignment != value)
                {
                    _leftAlignment = value;
                    OnPropertyChanged(nameof(LeftAlignment));
                    MatchGroupSettings(addedToGroup: false);
                    if (!inRestore)
                        TableManager.SetDataTable();
                }
            }
        }

        #region Filter and Order incoming data

        /// <summary>
        /// Makes a hidden row visible again and reapplies the filter; null is ignored.
        /// </summary>
        private void ReAddFilteredItem(DataTableRowState row)
        {
            if (row != null)
            {
                row.Filtered = false;
                this.SetFilterAndOrder();
            }
        }

        /// <summary>
        /// Reorders the pivot table's rows to match each state's RowIndex and hides filtered rows
        /// through the default view's RowFilter. The lock serialises calls on this instance, which
        /// several event handlers reach. Any exception, for example a RowIndex beyond the table's
        /// row count, is logged, and the filter from that pass is not applied.
        /// </summary>
        public void SetFilterAndOrder()
        {
            lock (this)
            {
                try
                {
                    if (TableManager.PivotTable == null)
                        return;
                    StringBuilder filter = new StringBuilder();
                    string firstCol = TableManager.PivotTable.Columns[0].ColumnName;
                    foreach (var item in CurrentRowsAndPositions)
                    {
                        // Rows are located by key on every step because earlier swaps move
                        // contents; as long as RowIndex values are distinct, a row placed by an
                        // earlier step is not moved by a later one. States with no row in the
                        // table are skipped.
                        int rowID = FindRowID(item.RowKey);
                        if (rowID != -1)
                        {
                            //position
                            if (rowID != item.RowIndex)
                                SwapRows(TableManager.PivotTable.Rows[rowID], TableManager.PivotTable.Rows[item.RowIndex]);
                            //filter out
                            if (item.Filtered)
                            {
                                if (filter.Length != 0)
                                    filter.Append(" And ");
                                // Builds a DataView expression with single quotes doubled, so
                                // hidden keys A and B's give: Col <> 'A' And Col <> 'B''s'. With
                                // nothing hidden the filter is empty and every row shows.
                                filter.Append($"{firstCol} <> '{item.RowKey?.Replace("'", "''")}'");
                            }
                        }
                    }
                    CalUISync.Instance.DoSendSync_(a => TableManager.PivotTable.DefaultView.RowFilter = filter.ToString());
                }
                catch (Exception ex)
                {
                    AppLogger.WriteExceptionMessage(ex);
                }
            }
        }

        #region Manipulate Rows

        /// <summary>
        /// Moves a row past its nearest visible neighbour in the chosen direction, skipping hidden
        /// rows, by shifting RowIndex values through ReOrder; the key comes from the view row's
        /// first value through FindKeyByLabel. With no visible neighbour the target is the row
        /// itself and nothing moves.
        /// </summary>
        public void MoveRow(DataRowView rowToFilter, bool raiseRow)
        {
            string rowKey = FindKeyByLabel(rowToFilter[0].ToString());
            var foundEntry = CurrentRowsAndPositions.FirstOrDefault(tempRow => tempRow.RowKey == rowKey);
            if (foundEntry != null)
            {
                var betterMatchRow = raiseRow ? FindNextActiveRow(foundEntry) : FindPevActiveRow(foundEntry);
                ReOrder(foundEntry.RowIndex, betterMatchRow.RowIndex);
            }
        }

        /// <summary>
        /// Searches toward lower indices, which MoveRow uses when raiseRow is true. It indexes the
        /// sorted array by RowIndex, which assumes indices run from 0 to n-1 without gaps. Example:
        /// with row 1 visible and row 2 hidden, moving row 3 returns row 1.
        /// </summary>
        private DataTableRowState FindNextActiveRow(DataTableRowState baseRow)
        {
            DataTableRowState betterMatchRow = baseRow;
            int currRow = baseRow.RowIndex;
            var rowAry = CurrentRowsAndPositions.OrderBy(row => row.RowIndex).ToArray();
            for (int i = currRow - 1; i >= 0; i--)
            {
                if (rowAry[i].Filtered == false)
                {
                    betterMatchRow = rowAry[i];
                    break;
                }
            }
            return betterMatchRow;
        }

        /// <summary>
        /// Searches toward higher indices for the first visible row and returns baseRow when there
        /// is none, as when the last row is moved down.
        /// </summary>
        private DataTableRowState FindPevActiveRow(DataTableRowState baseRow)
        {
            DataTableRowState betterMatchRow = baseRow;
            int currRow = baseRow.RowIndex;
            var rowAry = CurrentRowsAndPositions.OrderBy(row => row.RowIndex).ToArray();
            for (int i = currRow + 1; i < rowAry.Length; i++)
            {
                if (rowAry[i].Filtered == false)
                {
                    betterMatchRow = rowAry[i];
                    break;
                }
            }
            return betterMatchRow;

        }

        /// <summary>
        /// Delete row requires forcing a filter update.  Ideally you could batch delete and update at the end, but for the 
        /// purpose of the UI, can default to end with a special case.
        /// </summary>
        /// <param name="rowToFilter"></param>
        /// <param name="ImmediateUpdate"></param>
        public void DeleteRow(DataRowView rowToFilter, bool ImmediateUpdate)
        {
            string rowKey = FindKeyByLabel(rowToFilter[0].ToString());
            var foundEntry = CurrentRowsAndPositions.FirstOrDefault(tempRow => tempRow.RowKey == rowKey);
            if (foundEntry != null)
            {
                // Hiding only flags the row state; the table row is kept, so ReAddFilteredItem or
                // a restore can show it again.
                foundEntry.Filtered = true;
                if (ImmediateUpdate)
                    this.SetFilterAndOrder();
            }
        }

        ///Low level re-ordering that does not filter at all
        public void ReOrder(int oldIndex, int newIndex)
        {
            // Shifts the rows between the two positions by one and drops the moved row into the
            // gap. Moving up from 4 to 1, rows at 1, 2 and 3 become 2, 3 and 4 and the row from 4
            // becomes 1; moving down, rows after oldIndex up to newIndex shift down by one.
            // oldIndex must belong to a row state, since that row is set after the shifting.
            DataTableRowState itmToMove = CurrentRowsAndPositions.FirstOrDefault(row => row.RowIndex == oldIndex);
            if (oldIndex == newIndex)
                return;
            if (oldIndex > newIndex)
            {
                var reOrderRows = CurrentRowsAndPositions.Where(item => item.RowIndex < oldIndex && item.RowIndex >= newIndex).ToList();
                for (int i = 0; i < reOrderRows.Count; i++)
                {
                    reOrderRows[i].RowIndex = reOrderRows[i].RowIndex + 1;
                }
                itmToMove.RowIndex = newIndex;
            }
            else
            {
                var reOrderRows = CurrentRowsAndPositions.Where(item => item.RowIndex > oldIndex && item.RowIndex <= newIndex).ToList();
                for (int i = 0; i < reOrderRows.Count; i++)
                {
                    reOrderRows[i].RowIndex = reOrderRows[i].RowIndex - 1;
                }
                itmToMove.RowIndex = newIndex;
            }
        }

        /// <summary>
        /// Position of the view row's underlying DataRow in the pivot table; IndexOf gives -1 when
        /// the row is not in the table.
        /// </summary>
        public int FindIndex(DataRowView rowToFind)
        {
            return TableManager.PivotTable.Rows.IndexOf(rowToFind.Row);
        }

        #endregion

        #region Extension Methods

        /// <summary>
        /// Returns the first-column key of the first row whose second column equals the label, or
        /// null when none does, in which case MoveRow and DeleteRow find no state and do nothing.
        /// </summary>
        private string FindKeyByLabel(string labelValue)
        {
            for (int i = 0; i < TableManager.PivotTable.Rows.Count; i++)
            {
                if ((string)TableManager.PivotTable.Rows[i][1] == labelValue)
                    return TableManager.PivotTable.Rows[i][0].ToString();
            }
            return null;
        }

        /// <summary>
        /// Returns the position of the row whose first column is the given key string, or -1; a
        /// first-column value that is not a string never matches.
        /// </summary>
        private int FindRowID(string rowKeyName)
        {
            for (int i = 0; i < TableManager.PivotTable.Rows.Count; i++)
            {
                if (TableManager.PivotTable.Rows[i][0] as string == rowKeyName)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Swaps the two rows' values column by column. The primary key is removed during the swap
        /// because halfway through both rows hold the same key, which the key's unique constraint
        /// would reject; it is put back afterwards.
        /// </summary>
        private void SwapRows(DataRow firstRow, DataRow secondRow)
        {
            object itmTwo;
            //Fonky swap
            DataColumn[] tempPK = TableManager.PivotTable.PrimaryKey;
            TableManager.PivotTable.PrimaryKey = null;
            for (int i = 0; i < TableManager.PivotTable.Columns.Count; i++)
            {
                itmTwo = firstRow[i];
                firstRow[i] = secondRow[i];
                secondRow[i] = itmTwo;
            }
            TableManager.PivotTable.PrimaryKey = tempPK;
        }
        #endregion
        #endregion

        /// <summary>
        /// Unhooks both handlers first so no event reaches this instance during or after disposal
        /// of the table manager.
        /// </summary>
        protected override void DisposeManaged()
        {
            TableManager.PropertyChanged -= TableManager_PropertyChanged;
            RunTypeProvider.RunTypeProp.PropertyChanged -= RunTypeProp_PropertyChanged;
            base.DisposeManaged();
            TableManager.Dispose();
        }
    }
}
#endregion
