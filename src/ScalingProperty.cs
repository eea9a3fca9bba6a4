/*
 * Keeps a scaling mode chosen from a set of allowed modes, along with a numeric multi-line height
 * value, and stores both as ChildWindowSaved nodes. The allowed set is fixed in the constructor,
 * so the per-mode Enabled properties are plain lookups that never change afterwards. RestoreData
 * applies a saved mode only if it is still allowed, and it accepts the height in invariant or
 * current-culture format; SaveData always writes the invariant form.
 */
using System;
using System.Linq;
using System.Globalization;

namespace CalMAN_Workflow
{
    public class ScalingProperty : PropertiesControlVM
    {
        /// <summary>
        /// Node names in saved data; renaming them stops older saved values from loading.
        /// </summary>
        const string SCALING_KEY = "SCALING";
        const string LINE_FIT_KEY = "LINE_HEIGHT_FIT";

        public ScalingTypes[] AvailableScalingTypes { get; private set; }

        ScalingTypes _SelectedScaling;

        /// <summary>
        /// Initial height value, kept until a restored value or the setter replaces it.
        /// </summary>
        double _MultiLineHeightLike = 30;

        public ScalingProperty(ScalingTypes[] availableTypes, ScalingTypes selectedType)
        {
            // A null or empty list becomes a one-entry array holding the enum's default value, so
            // the Contains checks below never see null.
            if (availableTypes == null || availableTypes.Length == 0)
            {
                availableTypes = new ScalingTypes[1];
            }
            AvailableScalingTypes = availableTypes;

            // A selected type outside the allowed list is ignored, and the field keeps its default
            // value.
            if (AvailableScalingTypes.Contains(selectedType))
            {
                SelectedScaling = selectedType;
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
            {
                return;
            }

            ChildWindowSavedProperty property;
            ScalingTypes parsed;
            // A missing key, an unparseable name or a mode that is not allowed leaves
            // SelectedScaling unchanged.
            if (restoreData.Properties.TryFindNode(SCALING_KEY, out property))
            {
                if (CalAppPlatform.AppUtility.EnumTryParse(property.Value, out parsed))
                {
                    //Add a fallback in case a saved workflow or report was done with a feature not enabled
                    if (AvailableScalingTypes.Contains(parsed))
                    {
                        SelectedScaling = parsed;
                    }
                }
            }
            double hFit;
            if (restoreData.Properties.TryFindNode(LINE_FIT_KEY, out property))
            {
                // Tries invariant format first, then the current culture. "12.5" succeeds on the
                // first try; "12,5" fails it, because NumberStyles.Float allows no group
                // separator, and parses as 12.5 on the second try in a culture that uses a comma
                // as decimal separator.
                if (double.TryParse(property.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out hFit) || double.TryParse(property.Value, out hFit))
                {
                    this.MultiLineHeightLike = hFit;
                }
            }

        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            // Nothing is written when there is no target or no property collection.
            if (saveData == null)
            {
                return;
            }
            if (saveData.Properties == null)
            {
                return;
            }

            saveData.Properties.AddNode(SCALING_KEY, this.SelectedScaling.ToString());
            // Invariant formatting lets the first parse branch in RestoreData read the value back
            // regardless of culture.
            saveData.Properties.AddNode(LINE_FIT_KEY, this.MultiLineHeightLike.ToString(CultureInfo.InvariantCulture));
        }

        public ScalingTypes SelectedScaling
        {
            get
            {
                return _SelectedScaling;
            }
            set
            {
                // Compares through the getter and notifies only on a real change.
                if (SelectedScaling != value)
                {
                    _SelectedScaling = value;
                    OnPropertyChanged("SelectedScaling");
                }
            }
        }

        public double MultiLineHeightLike
        {
            get
            {
                return _MultiLineHeightLike;
            }
            set
            {
                if (value != _MultiLineHeightLike)
                {
                    _MultiLineHeightLike = value;
                    OnPropertyChanged("MultiLineHeightLike");
                }
            }
        }

        /// <summary>
        /// A plain notifying flag; nothing in this class reads it.
        /// </summary>
        bool _IsEnabled = false;
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                if (value != _IsEnabled)
                {
                    _IsEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        /// <summary>
        /// The available types never change after construction, so these lookups raise no
        /// notifications.
        /// </summary>
        public bool ShrinkToFitEnabled => AvailableScalingTypes.Contains(ScalingTypes.ShrinkToFit);

        public bool FixedSizeEnabled => AvailableScalingTypes.Contains(ScalingTypes.FixedSize);

        public bool ShrinkToHeightEnabled => AvailableScalingTypes.Contains(ScalingTypes.ShrinkToHeight);

        public bool MultiLineShrinkToHeightEnabled => this.AvailableScalingTypes.Contains(ScalingTypes.MultiLineShrinkToHeight);

        public bool ShrinkToWidthEnabled => AvailableScalingTypes.Contains(ScalingTypes.ShrinkToWidth);
    }
}
