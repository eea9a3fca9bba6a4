/*
 * Holds which chart style, out of a fixed array of allowed styles, a chart uses, and persists it
 * as the enum's name. Both constructors share one initializer that selects the first allowed style
 * and, when restore data is given, applies the saved choice. Restoring tolerates unknown or
 * invalid values by falling back to the first allowed style, and maps a saved bar style with
 * vertical orientation to the column style.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace CalMAN_Workflow
{
    public class ChartStyleProperty : PropertiesControlVM
    {
        #region Constants
        private const string CHARTSTYLE_KEY = "ChartStyle";
        private const string CHARTORIENTATION_KEY = "ChartOrientation";
        #endregion

        #region Local Properties
        public ChartStyle[] AvailableChartStyle { get; private set; }
        #endregion

        #region Constructor
        public ChartStyleProperty(ChartStyle[] availableProperties)
        {
            ActualConstrutor(availableProperties, null);
        }

        public ChartStyleProperty(ChartStyle[] availableProperties, ChildWindowSaved restoreData)
        {
            ActualConstrutor(availableProperties, restoreData);
        }

        /// <summary>
        /// The array must hold at least one style, because index 0 becomes the initial selection.
        /// </summary>
        private void ActualConstrutor(ChartStyle[] availableProperties, ChildWindowSaved restoreData)
        {
            DisplayOrder = 1;
            AvailableChartStyle = availableProperties;
            _SelectedChartStyle = AvailableChartStyle[0];
            if (restoreData != null)
            {
                RestoreData(restoreData);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// restoreData must not be null here; the constructors call this only when it is non-null.
        /// </summary>
        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty prop = restoreData.Properties.FindNode(CHARTSTYLE_KEY);
            if (prop != null)
            {
                try
                {
                    // The "DEFAULTSTYLE" entry leaves the initial selection, the first allowed
                    // style, in place.
                    if (prop.Value != "DEFAULTSTYLE")
                    {
                        ChartStyle result = (ChartStyle)Enum.Parse(typeof(ChartStyle), prop.Value);
                        if (AvailableChartStyle.Contains(result))
                        {
                            // Example: a saved "BAR" with orientation "Vertical" is turned into
                            // COLUMN; with "Horizontal" or no orientation entry it stays BAR.
                            if (result == ChartStyle.BAR) //We need to check our orientation.
                            {
                                ChildWindowSavedProperty orientationProp = restoreData.Properties.FindNode(CHARTORIENTATION_KEY);
                                if (orientationProp != null)
                                {
                                    Orientation orientation = (Orientation)Enum.Parse(typeof(Orientation), orientationProp.Value);
                                    if (orientation == Orientation.Vertical)
                                    {
                                        result = ChartStyle.COLUMN;
                                    }
                                }
                            }
                            // If COLUMN was substituted but is not in the allowed array, the
                            // setter leaves the previous selection in place.
                            SelectedChartStyle = result;
                        }
                        else if (AvailableChartStyle.Length > 0)
                        {
                            SelectedChartStyle = AvailableChartStyle[0];
                        }
                    }
                }
                catch
                {
                    // Enum.Parse throws for a name that is not a member, which lands here and
                    // selects the first allowed style.
                    if (AvailableChartStyle.Length > 0)
                    {
                        SelectedChartStyle = AvailableChartStyle[0];
                    }
                }
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            // Only the style name is written; no orientation entry is saved.
            saveData.Properties.Add(new ChildWindowSavedProperty(CHARTSTYLE_KEY, SelectedChartStyle.ToString()));
        }
        #endregion

        #region Local Properties
        private ChartStyle _SelectedChartStyle;
        public ChartStyle SelectedChartStyle
        {
            get
            {
                return _SelectedChartStyle;
            }
            set
            {
                if (_SelectedChartStyle != value)
                {
                    // A value outside AvailableChartStyle leaves the field unchanged, yet the
                    // change notification below is raised either way.
                    if (AvailableChartStyle.Contains(value))
                    {
                        _SelectedChartStyle = value;
                    }

                    OnPropertyChanged("SelectedChartStyle");
                }
            }
        }
        #endregion
    }
}
