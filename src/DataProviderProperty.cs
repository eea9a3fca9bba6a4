/*
 * Lets a workflow element choose which kind of calibration data it shows and which field of that
 * data, and saves and restores that choice. The constructor picks the allowed provider types from
 * the license and starts on the first one. Each change of SelectedProviderType calls
 * CreateProvider, which builds a new BaseCalDataSource bound to a path on the context object. The
 * MyDataSource setter moves event wiring and precision onto the new source and disposes the old
 * one. RestoreData must set the provider type first, because the saved field key is then looked up
 * in the names of the newly built source.
 */
using CalAppPlatform;
using CalBinding;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CalMAN_Workflow
{
    public class DataProviderProperty : PropertiesControlVM
    {
        #region Keys
        // legacy keys
        const string SUBTYPE_KEY = "SubType";
        /// <summary>
        /// Unlike SubType, this key is still written by SaveData and read on every restore, so
        /// renaming it would break both old and new saved data.
        /// </summary>
        const string FIELD_KEY = "Field";

        // active keys
        const string PROVIDER_KEY = "DataProvider";
        public const string FORMATSTRING_KEY = "FormatString";
        public const string FORMATSTRING_ID = "FormatStringID";
        /// <summary>
        /// Stored as the decimal text of MyDataSource.Precision; on restore it is parsed as an int
        /// and cast back to uint.
        /// </summary>
        const string DATAFIELD_PRECISION_KEY = "DATAFIELD_PRECISION_KEY";

        /// <summary>
        /// The date format saved under this key is read in two places: inside the field restore
        /// step and again afterwards in RestoreData.
        /// </summary>
        public const string DATEFORMATSTRING_KEY = "DateFormatString";
        #endregion


        #region variables
        /// <summary>
        /// The context that supplies IsInReport and TheAppContext, and the Source object for every
        /// binding made in CreateProvider; it is set to null in DisposeManaged.
        /// </summary>
        IDataProviderPropSource _DataProviderSource;
        /// <summary>
        /// Backing field for MyDataSource; assign through the property so that event wiring,
        /// precision carry-over and disposal take place.
        /// </summary>
        BaseCalDataSource _MyDataSource;
        /// <summary>
        /// Writing this public field directly skips the change notification and the provider
        /// rebuild that the SelectedProviderType setter performs.
        /// </summary>
        public DataProviderTypes _SelectedProviderType;
        private string _DataFieldFormatString;
        string _DataFieldFormatID;
        private string _DateFieldFormatString;
        #endregion

        /// <summary>
        /// Set once in the constructor. Element 0 becomes the starting provider type, so the order
        /// of the lists below matters.
        /// </summary>
        public DataProviderTypes[] SupportedDataProviders { get; private set; }


        public DataProviderProperty(IDataProviderPropSource childContext)
        {

            #region SupportedDataProviders
            {
                // Both lists below have the same entries in the same order; the developer list
                // also has CalibratedControlsData, giving 26 entries against 25.
                if (childContext.TheAppContext.LicensedFeatures.CurrentPermissions.Features.IsDeveloperLicense)
                {
                    // GS comes first here, so a new instance starts on grayscale data.
                    SupportedDataProviders = new[] {
                        DataProviderTypes.GS,
                        DataProviderTypes.GAMUT,
                        DataProviderTypes.GamutLuminanceRamps,
                        DataProviderTypes.GamutSaturationRamps,
                        DataProviderTypes.Cube,
                        
                        DataProviderTypes.ColorChecker,
                        DataProviderTypes.Uniformity,
                        DataProviderTypes.History,
                        
                        DataProviderTypes.HARDWARE_CONNECTIONS,
                        
                        DataProviderTypes.METER,
                        DataProviderTypes.SOURCE,
                        DataProviderTypes.DISPLAY,
                        
                        DataProviderTypes.OPTION,
                        DataProviderTypes.APP_PREFRENCES,
                        
                        DataProviderTypes.COMPANY,
                        DataProviderTypes.CALIBRATOR,
                        DataProviderTypes.CUSTOMER,
                        
                        DataProviderTypes.CLIENT_LOCATION,
                        DataProviderTypes.WORKSTATION,
                        DataProviderTypes.RECORD_DISPLAY,
                        DataProviderTypes.CalibrationRecord,
                        
                        DataProviderTypes.CalibratedControlsData,
                        
                        DataProviderTypes.LICENSING,
                        
                        DataProviderTypes.DATETIME,
                        
                        DataProviderTypes.USER,

                        DataProviderTypes.AlignmentPoints,
                    };
                }
                else
                {
                    // Same as the developer list without CalibratedControlsData. CreateProvider
                    // still handles that type, so a restore can select it even when it is not
                    // offered here.
                    SupportedDataProviders = new[] {
                        DataProviderTypes.GS,
                        DataProviderTypes.GAMUT,
                        DataProviderTypes.GamutLuminanceRamps,
                        DataProviderTypes.GamutSaturationRamps,
                        DataProviderTypes.Cube,


                        DataProviderTypes.ColorChecker,
                        DataProviderTypes.Uniformity,
                        DataProviderTypes.History,
                        

                        DataProviderTypes.HARDWARE_CONNECTIONS,
                        
                        DataProviderTypes.METER,
                        DataProviderTypes.SOURCE,
                        DataProviderTypes.DISPLAY,
                        
                        DataProviderTypes.OPTION,
                        DataProviderTypes.APP_PREFRENCES,
                        
                        DataProviderTypes.COMPANY,
                        DataProviderTypes.CALIBRATOR,
                        DataProviderTypes.CUSTOMER,
                        
                        DataProviderTypes.CLIENT_LOCATION,
                        DataProviderTypes.WORKSTATION,
                        DataProviderTypes.RECORD_DISPLAY,
                        DataProviderTypes.CalibrationRecord,
                        
                        
                        DataProviderTypes.LICENSING,
                        
                        DataProviderTypes.DATETIME,
                        
                        DataProviderTypes.USER,

                        DataProviderTypes.AlignmentPoints,
                    };
                }
            }
            #endregion

            // Must be set before the provider is created, because CreateProvider uses this object
            // as the binding source and reads IsInReport.
            _DataProviderSource = childContext;

            // The setter rebuilds the provider only when the value changes. If the field's default
            // already equals this type, no provider is built here.
            SelectedProviderType = SupportedDataProviders[0];
            // Called directly so that a data source exists even when the setter above skipped the
            // rebuild. If the setter did rebuild, this replaces and disposes that first source.
            CreateProvider();
        }

        /// <summary>
        /// Passed straight through from the context. It is read again on each access, unlike the
        /// IsInReport choices that CreateProvider makes once.
        /// </summary>
        public bool IsInReport
        {
            get
            {
                return _DataProviderSource.IsInReport;
            }
        }


        /// <summary>
        /// A null restoreData leaves every current setting untouched. The steps below run in order:
        /// provider type, field, format strings, format ID, precision.
        /// </summary>
        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData != null)
            {
                // first pass need to find the provider type

                #region restore DataProvider
                {
                    // If the entry is missing or does not parse, the type falls back to the legacy
                    // SubType entry and then to GS. For example, a file with only SubType set to
                    // GAMUT restores as GAMUT, and a file with neither entry restores as GS.
                    ChildWindowSavedProperty tempProperty = restoreData.Properties.FindNode(PROVIDER_KEY);
                    DataProviderTypes restoredType = DataProviderTypes.GS;

                    // populate the provider selector
                    if (tempProperty != null)
                    {
                        // restoredType is reset to GS explicitly because a failed parse may leave
                        // the out value set to something else.
                        if (!tempProperty.Value.EnumTryParse(out restoredType))
                        {
                            restoredType = DataProviderTypes.GS;
                        }
                    }
                    else
                    {
                        // legacy support
                        tempProperty = restoreData.Properties.FindNode(SUBTYPE_KEY);
                        // The short-circuit means a missing SubType node never reaches the parse
                        // and goes straight to GS.
                        if (tempProperty == null || !tempProperty.Value.EnumTryParse(out restoredType))
                        {
                            restoredType = DataProviderTypes.GS;
                        }
                    }

                    // update for Company/Cal db changes.
                    bool translateOldDB_Names, translateOldCompany_Names, translateOldCalibrator_Names;
                    // Assigning SelectedProviderType here rebuilds MyDataSource when the type
                    // differs. The field lookup in the next step therefore searches the new
                    // source's names and not those of the type set in the constructor.
                    SelectedProviderType = HandleUpdateToNewDB_Restore(restoreData, restoredType, out translateOldDB_Names, out translateOldCompany_Names, out translateOldCalibrator_Names);
                    #endregion

                    #region restore DataFields

                    // Reselects the saved field in the source that was just built and, for old
                    // files, maps old field names to current keys by way of the three flags.
                    tempProperty = HandleUpdateToNewDB_FieldKey(restoreData, translateOldDB_Names, translateOldCompany_Names, translateOldCalibrator_Names);
                    #endregion

                    #region restore Format String
                    // The format string is replaced only when the key is present, so files without
                    // it keep the current value; a present key with a null value clears it.
                    if (restoreData.Properties.TryFindNode(FORMATSTRING_KEY, out tempProperty))
                    {
                        this.DataFieldFormatString = tempProperty?.Value;
                    }
                    #endregion

                    #region restore Date Format String
                    // This write also updates the static DateTimeSource._CutomSavedFormat through
                    // the property setter.
                    if (restoreData.Properties.TryFindNode(DATEFORMATSTRING_KEY, out tempProperty))
                    {
                        this.DateFieldFormatString = tempProperty?.Value;
                    }
                    #endregion

                    #region restore ID and try to get new string
                    // restore ID
                    // check the WorkFlowComponent for a localized name
                    // also, the string will be "global key"
                    // we must load the global key strings.
                    if (restoreData.Properties.TryFindNode(FORMATSTRING_ID, out tempProperty))
                    {
                        this.DataFieldFormatID = tempProperty?.Value;

                        // The lookup runs only when the context's runtime type is exactly
                        // ChildWindowBaseVM. The GetType comparison excludes subclasses, which
                        // take no localized string here.
                        if (!string.IsNullOrEmpty(DataFieldFormatID) && string.IsNullOrEmpty(DataFieldFormatString)
                            && _DataProviderSource.GetType() == typeof(ChildWindowBaseVM))
                        {
                            var parentWorkflow = ((ChildWindowBaseVM)_DataProviderSource).ParentWorkflow;
                            if (parentWorkflow != null)
                            {
                                // IsInReport is passed along so the parent workflow can resolve
                                // the ID for either the report or the workflow context.
                                this.DataFieldFormatString = parentWorkflow.GetLocalizedString(DataFieldFormatID, IsInReport);
                            }
                        }
                    }
                    #endregion

                    #region restore precision or CustomPrecision
                    // Applied last, to the source built for the restored type. Because the
                    // MyDataSource setter copies precision onto each new source, this value
                    // survives later provider changes. Text that does not parse as an int leaves
                    // the precision unchanged.
                    if (restoreData.Properties.TryFindNode(DATAFIELD_PRECISION_KEY, out tempProperty) &&
                        int.TryParse(tempProperty.Value, out int newPrecision))
                    {
                        MyDataSource.Precision = (uint)newPrecision;
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Never changes the type: it returns restoredType as given and sets only one flag.
        /// COMPANY, CALIBRATOR and CUSTOMER each raise their own flag; every other type leaves all
        /// three false.
        /// </summary>
        private DataProviderTypes HandleUpdateToNewDB_Restore(ChildWindowSaved restoreData, DataProviderTypes restoredType,
            out bool translateOldDB_Names, out bool translateOldCompany_Names, out bool translateOldCalibrator_Names)
        {
            translateOldDB_Names = false;
            translateOldCompany_Names = false;
            translateOldCalibrator_Names = false;
            #region update for Company/Cal db changes.
            switch (restoredType)
            {
                case DataProviderTypes.COMPANY:
                    translateOldCompany_Names = true;
                    break;
                case DataProviderTypes.CALIBRATOR:
                    translateOldCalibrator_Names = true;
                    break;
                case DataProviderTypes.CUSTOMER:
                    translateOldDB_Names = true;
                    break;
            }
            return restoredType;
            #endregion
        }

        /// <summary>
        /// Returns the Field node, or null when the saved data has none. Nothing is selected from
        /// saved data unless the node, its value and the source's PropertyNames are all non-null.
        /// </summary>
        private ChildWindowSavedProperty HandleUpdateToNewDB_FieldKey(ChildWindowSaved restoreData,
            bool translateOldDB_Names, bool translateOldCompany_Names, bool translateOldCalibrator_Names)
        {
            #region update for Company/Cal db changes.
            ChildWindowSavedProperty tempProperty = restoreData.Properties.FindNode(FIELD_KEY);
            if (tempProperty != null &&
                MyDataSource.PropertyNames != null && tempProperty.Value != null)
            {
                // PropertyNames holds key/value string pairs. FirstOrDefault yields a pair with a
                // null Key when nothing matches, so the next line tests Key and not the pair
                // itself.
                var foundNode = MyDataSource.PropertyNames.FirstOrDefault(tempNode => tempNode.Key == tempProperty.Value);
                if (foundNode.Key != null)
                {
                    // The static load flag stays raised while the date format and the selected
                    // field are applied, and it is lowered right after. This puts the saved date
                    // format in place before CurrentPropertyName changes.
                    DateTimeSource._IsWorkFlowLoad = true;

                    ChildWindowSavedProperty tempProperty2;
                    if (restoreData.Properties.TryFindNode(DATEFORMATSTRING_KEY, out tempProperty2))
                    {
                        this.DateFieldFormatString = tempProperty2?.Value;
                    }

                    MyDataSource.CurrentPropertyName = foundNode;
                    DateTimeSource._IsWorkFlowLoad = false;
                }
                else
                {
                    // The unmatched saved key is kept on the source as RestoreKey. The selection
                    // then falls back to the first available name, or to an empty pair when there
                    // are no names.
                    MyDataSource.RestoreKey = tempProperty.Value;


                    if (MyDataSource.PropertyNames.Count > 0)
                    {
                        MyDataSource.CurrentPropertyName = MyDataSource.PropertyNames[0];
                    }
                    else
                    {
                        MyDataSource.CurrentPropertyName = default(KeyValuePair<string, string>);
                    }

                    // update for Company/Cal db changes.
                    if (tempProperty.Value != null)
                    {
                        // The grayscale map is always tried first, and then the map for the
                        // provider's flag. Each hit overwrites the selection, so a later map wins.
                        // For example, a CUSTOMER field saved as "FullName" is not in the
                        // grayscale map, but oldDB_Names maps it to "Client_Name", which is
                        // selected if the source offers that key.
                        TranslateOldName(tempProperty.Value, oldGrayscale_Names);
                        if (translateOldDB_Names)
                        {
                            TranslateOldName(tempProperty.Value, oldDB_Names);
                        }
                        if (translateOldCompany_Names)
                        {
                            TranslateOldName(tempProperty.Value, oldCompany_Names);
                        }
                        if (translateOldCalibrator_Names)
                        {
                            TranslateOldName(tempProperty.Value, oldCalibrator_Names);
                        }
                    }
                }
            }
            #endregion
            // The node found under FIELD_KEY is returned whether or not it matched a current
            // field.
            return tempProperty;
        }

        /// <summary>
        /// Selects the current key that an old name maps to. Nothing changes if the old name is not
        /// in the map or if the source does not offer the mapped key. The match is case-sensitive,
        /// so "de76" maps to "dE76_LUV" but "DE76" does not.
        /// </summary>
        private void TranslateOldName(string oldName, Dictionary<string, string> oldPairs)
        {
            if (oldPairs.ContainsKey(oldName))
            {
                var currentKey = oldPairs[oldName];
                var foundNode = MyDataSource.PropertyNames.FirstOrDefault(tempNode => tempNode.Key == currentKey);
                if (foundNode.Key != null)
                {
                    MyDataSource.CurrentPropertyName = foundNode;
                }
            }
        }

        /// <summary>
        /// The five core entries are always written, even when their values are null, such as a
        /// Field key when no field is selected. The format ID is written only when it is non-empty,
        /// which matches RestoreData, where a missing ID node skips the localized lookup.
        /// </summary>
        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.Add(new ChildWindowSavedProperty(PROVIDER_KEY, SelectedProviderType.ToString()));
            saveData.Properties.Add(new ChildWindowSavedProperty(FIELD_KEY, MyDataSource.CurrentPropertyName.Key));
            saveData.Properties.Add(new ChildWindowSavedProperty(FORMATSTRING_KEY, DataFieldFormatString));
            saveData.Properties.Add(new ChildWindowSavedProperty(DATAFIELD_PRECISION_KEY, MyDataSource.Precision.ToString()));

            saveData.Properties.Add(new ChildWindowSavedProperty(DATEFORMATSTRING_KEY, DateFieldFormatString));

            if (!string.IsNullOrEmpty(DataFieldFormatID))
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(FORMATSTRING_ID, DataFieldFormatID));
            }
        }

        /// <summary>
        /// Opens the user field editor on the same object that the USER provider binds its
        /// UserFieldSource from: the reports manager inside a report, otherwise the current
        /// workflow.
        /// </summary>
        public void PromptUserFields()
        {
            var editVM = UI_Provider.NewUserFieldEditor();

            if (_DataProviderSource.IsInReport)
            {
                editVM.DataContext = _DataProviderSource.TheAppContext.CurrentWorkflow.ReportsManager;
            }
            else
            {
                editVM.DataContext = _DataProviderSource.TheAppContext.CurrentWorkflow;
            }

            editVM.ShowDialog();
        }

        /// <summary>
        /// Setting a new source subscribes to its changes, copies the old source's precision onto
        /// it, and raises MyDataSource. Only then is the old source unsubscribed and disposed.
        /// Setting null, as DisposeManaged does, disposes the current source and subscribes to
        /// nothing.
        /// </summary>
        public BaseCalDataSource MyDataSource
        {
            get
            {
                return _MyDataSource;
            }
            private set
            {
                if (_MyDataSource != value)
                {
                    var oldValue = _MyDataSource;
                    _MyDataSource = value;
                    if (_MyDataSource != null)
                    {
                        // Every source property change goes through
                        // UpdateDataFieldsFromDataSource, so a new list of names can reset the
                        // selected field.
                        _MyDataSource.PropertyChanged += UpdateDataFieldsFromDataSource;

                        if (oldValue != null)
                        {
                            // Carries the precision over when switching types. For example, a
                            // precision of 3 on a GS source is still 3 after switching to GAMUT.
                            _MyDataSource.Precision = oldValue.Precision;
                        }
                    }
                    // Listeners hear about the new source while the old one is still subscribed
                    // and not yet disposed.
                    OnPropertyChanged("MyDataSource");

                    if (oldValue != null)
                    {
                        oldValue.PropertyChanged -= UpdateDataFieldsFromDataSource;
                        // Disposal follows unsubscription, so the old source's final events no
                        // longer reach this object.
                        oldValue.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Changing the value rebuilds MyDataSource, and with it the field list and the selected
        /// field. Assigning the same value does nothing.
        /// </summary>
        public DataProviderTypes SelectedProviderType
        {
            get
            {
                return _SelectedProviderType;
            }
            set
            {
                if (_SelectedProviderType != value)
                {
                    _SelectedProviderType = value;
                    OnPropertyChanged("SelectedProviderType");

                    CreateProvider();
                }
            }
        }



        /// <summary>
        /// Each case builds a source class suited to the data and binds its
        /// CalDataSourceProviderProperty to a path on _DataProviderSource. The new source is
        /// assigned before the bindings are set, so they target it and not the source being
        /// replaced. Types with no case get an unbound GenericCalDataSource.
        /// </summary>
        void CreateProvider()
        {
            Binding providerBinding = null;
            switch (SelectedProviderType)
            {
                // The six database cases from here through CalibrationRecord also bind the
                // localizer. They differ only in which member of CalibrationSessionInfo they use.
                case DataProviderTypes.COMPANY:
                    {
                        MyDataSource = new CalibrationsDB_CalDataSource();
                        providerBinding = new Binding("CalibrationSessionInfo.Identity");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);

                        BindingOperations.SetBinding(MyDataSource, CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer")
                        {
                            Source = _DataProviderSource
                        });
                    }
                    break;

                case DataProviderTypes.CALIBRATOR:
                    {
                        MyDataSource = new CalibrationsDB_CalDataSource();
                        providerBinding = new Binding("CalibrationSessionInfo.Calibrator");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                        BindingOperations.SetBinding(MyDataSource, CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer")
                        {
                            Source = _DataProviderSource
                        });
                    }
                    break;

                case DataProviderTypes.CUSTOMER:
                    {
                        MyDataSource = new CalibrationsDB_CalDataSource();
                        providerBinding = new Binding("CalibrationSessionInfo.Client");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                        BindingOperations.SetBinding(MyDataSource, CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer")
                        {
                            Source = _DataProviderSource
                        });
                    }
                    break;


                case DataProviderTypes.CLIENT_LOCATION:
                    {
                        MyDataSource = new CalibrationsDB_CalDataSource();
                        providerBinding = new Binding("CalibrationSessionInfo.Location");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                        BindingOperations.SetBinding(MyDataSource, CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer")
                        {
                            Source = _DataProviderSource
                        });
                    }
                    break;

                case DataProviderTypes.WORKSTATION:
                    {
                        MyDataSource = new CalibrationsDB_CalDataSource();
                        providerBinding = new Binding("CalibrationSessionInfo.Workstation");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);

                        BindingOperations.SetBinding(MyDataSource, CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer")
                        {
                            Source = _DataProviderSource
                        });
                    }
                    break;

                case DataProviderTypes.RECORD_DISPLAY:
                    {
                        MyDataSource = new CalibrationsDB_CalDataSource();
                        providerBinding = new Binding("CalibrationSessionInfo.Display");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                        BindingOperations.SetBinding(MyDataSource, CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer")
                        {
                            Source = _DataProviderSource
                        });
                    }
                    break;

                // Binds the whole CalibrationSessionInfo object, not one of its members.
                case DataProviderTypes.CalibrationRecord:
                    {
                        MyDataSource = new CalibrationsDB_CalDataSource();
                        providerBinding = new Binding("CalibrationSessionInfo");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                        BindingOperations.SetBinding(MyDataSource, CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer")
                        {
                            Source = _DataProviderSource
                        });
                    }
                    break;

                // Reachable from the selector only on a developer license, but a restore can
                // select it on any license.
                case DataProviderTypes.CalibratedControlsData:
                    {
                        MyDataSource = new GenericCalDataSource();
                        providerBinding = new Binding("CalibratedControlsData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;

                // The report or workflow path is chosen once, from IsInReport at creation time. A
                // later change of IsInReport has no effect until the provider is rebuilt.
                case DataProviderTypes.DATETIME:
                    {
                        MyDataSource = new GenericNoisyCalDataSource();

                        if (_DataProviderSource.IsInReport)
                        {
                            providerBinding = new Binding("TheAppContext.CurrentWorkflow.ReportsManager.ReportTime");
                            providerBinding.Source = _DataProviderSource;
                            BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                        }
                        else
                        {
                            providerBinding = new Binding("TheAppContext.CurrentWorkflow.OpenDateTime");
                            providerBinding.Source = _DataProviderSource;
                            BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                        }
                    }
                    break;
                case DataProviderTypes.DISPLAY:
                    {
                        MyDataSource = new GenericCalDataSource();

                        providerBinding = new Binding("ChildCalContext.DisplayData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;

                case DataProviderTypes.LICENSING:
                    {
                        MyDataSource = new GenericCalDataSource();

                        providerBinding = new Binding("TheAppContext.LicensedFeatures.CurrentPermissions");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                case DataProviderTypes.HARDWARE_CONNECTIONS:
                    {
                        MyDataSource = new GenericCalDataSource();

                        providerBinding = new Binding("TheAppContext.TheContextManager");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                case DataProviderTypes.METER:
                    {
                        MyDataSource = new GenericCalDataSource();

                        providerBinding = new Binding("ChildCalContext.MeterData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;

                case DataProviderTypes.OPTION:
                    {
                        // OPTION and APP_PREFRENCES pass the application context to the
                        // constructor as well as binding to a path.
                        MyDataSource = new OptionsCalDataSource(_DataProviderSource.TheAppContext);

                        providerBinding = new Binding("ChildCalContext.Options");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                case DataProviderTypes.APP_PREFRENCES:
                    {
                        MyDataSource = new CalUIPerfsDataSource(_DataProviderSource.TheAppContext);

                        providerBinding = new Binding("ChildCalContext.Options.UI_Options");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;


                case DataProviderTypes.SOURCE:
                    {
                        MyDataSource = new GenericCalDataSource();

                        providerBinding = new Binding("ChildCalContext.SourceData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;

                // The report or workflow user field source is chosen at creation time, as in
                // DATETIME. PromptUserFields makes the same choice each time it runs.
                case DataProviderTypes.USER:
                    {
                        MyDataSource = new GenericCalDataSource();

                        if (_DataProviderSource.IsInReport)
                        {
                            providerBinding = new Binding("TheAppContext.CurrentWorkflow.ReportsManager.UserFieldSource");
                            providerBinding.Source = _DataProviderSource;
                            BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                        }
                        else
                        {
                            providerBinding = new Binding("TheAppContext.CurrentWorkflow.UserFieldSource");
                            providerBinding.Source = _DataProviderSource;
                            BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                        }
                    }
                    break;
                case DataProviderTypes.GAMUT:
                    {
                        MyDataSource = new CalDataSetDataSource();

                        providerBinding = new Binding("ChildCalContext.Data.GamutData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                case DataProviderTypes.GS:
                    {
                        MyDataSource = new CalDataSetDataSource();

                        providerBinding = new Binding("ChildCalContext.Data.GrayScaleData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                // Binds the same grayscale data path as GS but reads it through a different source
                // class.
                case DataProviderTypes.AlignmentPoints:
                    {
                        MyDataSource = new AlignmentPointsDataSource();

                        providerBinding = new Binding("ChildCalContext.Data.GrayScaleData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                case DataProviderTypes.GamutLuminanceRamps:
                    {
                        MyDataSource = new CalDataSetDataSource();

                        providerBinding = new Binding("ChildCalContext.Data.GamutLuminanceData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                case DataProviderTypes.GamutSaturationRamps:
                    {
                        MyDataSource = new CalDataSetDataSource();

                        providerBinding = new Binding("ChildCalContext.Data.GamutSaturationData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                case DataProviderTypes.Cube:
                    {
                        MyDataSource = new CalDataSetDataSource();

                        providerBinding = new Binding("ChildCalContext.Data.CubeData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                case DataProviderTypes.ColorChecker:
                    {
                        MyDataSource = new CalDataSetDataSource();

                        providerBinding = new Binding("ChildCalContext.Data.ColorCheckerData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                case DataProviderTypes.Uniformity:
                    {
                        MyDataSource = new CalDataSetDataSource();

                        providerBinding = new Binding("ChildCalContext.Data.UniformityData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                case DataProviderTypes.History:
                    {
                        MyDataSource = new CalDataSetDataSource();

                        providerBinding = new Binding("ChildCalContext.Data.HistoryData");
                        providerBinding.Source = _DataProviderSource;
                        BindingOperations.SetBinding(MyDataSource, BaseCalDataSource.CalDataSourceProviderProperty, providerBinding);
                    }
                    break;
                // No binding is set here, so the source has no provider object to read from.
                default:
                    MyDataSource = new GenericCalDataSource();
                    break;
            }

            // Raised after every rebuild so that views listing the fields requery them, followed
            // by a check of the selected field against the new source's names.
            OnPropertyChanged("DataFields");
            ResetCurrentPropName();
        }

        /// <summary>
        /// Runs for every property change on the source. DataFields is raised only for
        /// PropertyNames changes, but the selected field is checked after any change.
        /// </summary>
        private void UpdateDataFieldsFromDataSource(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PropertyNames")
            {
                OnPropertyChanged("DataFields");
            }
            ResetCurrentPropName();
        }

        private void ResetCurrentPropName()
        {
            // if the property set is not valid it is the best policy to reset to the first value
            var tempPropNames = _MyDataSource.PropertyNames;
            // Nothing happens while the source has no names list. The selection is reset only when
            // the current key is not in the list and either the element is outside a report or no
            // key is selected. For example, with names [A, B] and current key C, a workflow
            // element resets to A, while a report element keeps C. A report element with no key
            // also moves to A.
            if (tempPropNames != null)
            {
                if ((!_DataProviderSource.IsInReport || MyDataSource.CurrentPropertyName.Key == null) && !tempPropNames.Any(propName => propName.Key == MyDataSource.CurrentPropertyName.Key))
                {
                    // when the reports are loaded, because we can't serialize the data sources
                    // we need the items to not reset their names (discoverd from data sources)

                    if (tempPropNames.Count > 0)
                    {
                        MyDataSource.CurrentPropertyName = tempPropNames[0];
                    }
                    else
                    {
                        MyDataSource.CurrentPropertyName = default(KeyValuePair<string, string>);
                    }
                }
            }
        }

        /// <summary>
        /// A plain notifying property; setting the same string raises nothing.
        /// </summary>
        public string DataFieldFormatString
        {
            get { return _DataFieldFormatString; }
            set
            {
                if (_DataFieldFormatString != value)
                {
                    _DataFieldFormatString = value;
                    OnPropertyChanged("DataFieldFormatString");
                }
            }
        }

        /// <summary>
        /// A key used by RestoreData to look up a localized format string when no literal format
        /// string was restored.
        /// </summary>
        public string DataFieldFormatID
        {
            get { return _DataFieldFormatID; }
            set
            {
                if (_DataFieldFormatID != value)
                {
                    _DataFieldFormatID = value;
                    OnPropertyChanged("DataFieldFormatID");
                }
            }
        }

        #region DateFieldFormatString
        /// <summary>
        /// The new format is also written to a static member of DateTimeSource. All instances share
        /// that member, so the last instance to set a different value decides it.
        /// </summary>
        public string DateFieldFormatString
        {
            get { return _DateFieldFormatString; }
            set
            {
                if (_DateFieldFormatString != value)
                {
                    _DateFieldFormatString = value;
                    DateTimeSource._CutomSavedFormat = _DateFieldFormatString;
                    OnPropertyChanged("DateFieldFormatString");
                }
            }
        }
        #endregion

        /// <summary>
        /// Clearing MyDataSource first unsubscribes from the source and disposes it through the
        /// property setter; the context reference is dropped afterwards.
        /// </summary>
        protected override void DisposeManaged()
        {
            MyDataSource = null;
            _DataProviderSource = null;
            base.DisposeManaged();
        }

        #region Old Company/CAL DB field names take the keys of the old name
        // and returns the new key in the db
        static readonly Dictionary<string, string> oldGrayscale_Names = new Dictionary<string, string>
        {
            {"X_", "X" },
            {"Y_", "Y" },
            {"Z_", "Z" },

            {"Y", "Y" },
            {"Yabsolute", "Y_Absolute" },
            {"Target__Y", "Target_Yn" },

            {"de76", "dE76_LUV" },
            {"de94", "dE94" },
            {"de2000", "dE2000" },
            {"deUV", "dEuv" },

            {"Gamma", "GammaPoint" },
            {"GammaRed", "GammaPointRed" },
            {"GammaGreen", "GammaPointGreen" },
            {"GammaBlue", "GammaPointBlue" },
            {"TargetGamma", "Target_GammaPoint" },


            {"Red_Yn", "Linear_Red" },
            {"Green_Yn", "Linear_Green" },
            {"Blue_Yn", "Linear_Blue" },
            {"RedPercent", "Percent_Red" },
            {"GreenPercent", "Percent_Green" },
            {"BluePercent", "Percent_Blue" },

        };
        /// <summary>
        /// Used only for CUSTOMER fields. Several old names map to the same current key, for
        /// example FullName, LastName and FirstName all map to Client_Name, so the mapping cannot
        /// be reversed.
        /// </summary>
        static readonly Dictionary<string, string> oldDB_Names = new Dictionary<string, string>
        {
            {"FullName", "Client_Name" },
            {"LastName", "Client_Name" },
            {"FirstName", "Client_Name" },

            {"PhoneNumber1", "Client_Phone1" },
            {"PhoneNumber2", "Client_Phone2" },
            {"EmailAddress", "Client_Phone1" },

            {"StreetAddress", "Client_AddressLine1" },

            {"City", "Client_City" },
            {"State", "Client_State" },
            {"Zip", "Client_Zip" },
            {"CityStateZip", "Client_CityStateZip" },
        };
        /// <summary>
        /// Used only for COMPANY fields, after the grayscale map has been tried.
        /// </summary>
        static readonly Dictionary<string, string> oldCompany_Names = new Dictionary<string, string>
        {
            {"CompanyName", "Identity_Name" },
            {"AddressLine1", "Identity_AddressLine1" },
            {"AddressLine2", "Identity_AddressLine2" },
            {"AddressLine3", "Identity_CityStateZip" },
            {"WebAddress", "Identity_URL" },
            {"EmailAddress", "Identity_Email" },
            {"CompanyPhone", "Identity_Phone1" },
            {"CompanyAltPhone", "Identity_Phone2" },
            {"CompanyNote", "Identity_Notes" },
        };
        /// <summary>
        /// Used only for CALIBRATOR fields. FirstName, LastName and FullName collapse into
        /// Calibrator_Name, and CellPhone and AltPhone both collapse into Calibrator_Phone.
        /// </summary>
        static readonly Dictionary<string, string> oldCalibrator_Names = new Dictionary<string, string>
        {
            {"FirstName", "Calibrator_Name" },
            {"LastName", "Calibrator_Name" },
            {"FullName", "Calibrator_Name" },
            {"CellPhone", "Calibrator_Phone" },
            {"AltPhone", "Calibrator_Phone" },
            {"IndividualEmail", "Calibrator_Email" },
            {"CalibratorNote", "Calibrator_Notes" },
        };
        #endregion


        /// <summary>
        /// Joins the localized provider type name and the display value of the selected field with
        /// a dot. When no field is selected the value is null and the result ends in a bare dot,
        /// for example "X.".
        /// </summary>
        public string AsNameSpaceString()
        {
            return Localizer.LOC(SelectedProviderType.ToString()) + "." + MyDataSource.CurrentPropertyName.Value;
        }
    }
}
