/*
 * Keeps the chart sub-type chosen from a list fixed at construction, and saves or restores it by
 * name under the SubType key. The setter refuses values outside the list. RestoreData falls back
 * to the first available sub-type when the saved name is unknown or no longer offered.
 */
using Cal.CalIO;
using System;
using System.Linq;

namespace CalMAN_Workflow
{
    public class SubTypeChartProperty : PropertiesControlVM
    {
        /// <summary>
        /// SUBTYPE_KEY is the only key this class reads or writes.
        /// </summary>
        public static readonly string SUBTYPE_KEY = "SubType";
        public static readonly string SUBTYPE_GAMUT_RINGS_KEY = "SubTypeGamutRings";
        public static readonly string SUBTYPE_USE_CUBE_DATA_KEY = "SubTypeUseCube";

        private ChartSubType _SelectedSubType;
        public ChartSubType SelectedSubType
        {
            get { return _SelectedSubType; }
            set
            {
                // A value outside AvailableSubTypes is dropped, but the notification still fires,
                // so a bound control reads back the unchanged selection.
                if (_SelectedSubType != value)
                {
                    if (AvailableSubTypes.Contains(value))
                    {
                        _SelectedSubType = value;
                    }
                    OnPropertyChanged("SelectedSubType");
                }
            }
        }

        public ChartSubType[] AvailableSubTypes { get; private set; }

        public ChildWindowBaseVM ChartChildContext { get; private set; }

        public SubTypeChartProperty(ChartSubType[] availableProperties, ChildWindowSaved restoreData)
        {
            DisplayOrder = 1;
            this.AvailableSubTypes = availableProperties;
            // The array must hold at least one entry, because the first becomes the initial
            // selection before any restore.
            this._SelectedSubType = AvailableSubTypes[0];
            if (restoreData != null)
            {
                RestoreData(restoreData);
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData != null)
            {
                ChildWindowSavedProperty saveData = restoreData.Properties.FindNode(SUBTYPE_KEY);
                // If no key was saved, the constructor's default is kept; an unparseable or
                // unavailable name selects the first sub-type.
                if (saveData != null)
                {
                    ChartSubType subType;
                    if (CalAppPlatform.AppUtility.EnumTryParse<ChartSubType>(saveData.Value, out subType))
                    {
                        if (AvailableSubTypes.Contains(subType))
                        {
                            SelectedSubType = subType;
                        }
                        else if (AvailableSubTypes.Length > 0)
                        {
                            SelectedSubType = AvailableSubTypes[0];
                        }
                    }
                    else if (AvailableSubTypes.Length > 0)
                    {
                        SelectedSubType = AvailableSubTypes[0];
                    }
                }
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            // Writes the enum name, which RestoreData parses back.
            saveData.Properties.Add(new ChildWindowSavedProperty(SUBTYPE_KEY, this.SelectedSubType.ToString()));
        }
    }
}
