using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Chooses whether a chart shows values relative to their target/white or as absolute values.
    /// </summary>
    public class AbsoluteRelProperty : PropertiesControlVM
    {
        const string REFERENCE_KEY = "AbsoluteRelReference";

        private Reference _SelectedRefType = Reference.Relative;

        public AbsoluteRelProperty(ChildWindowSaved restoreData)
        {
            RestoreData(restoreData);
        }

        public Reference SelectedRefType
        {
            get { return _SelectedRefType; }
            set
            {
                if (_SelectedRefType != value)
                {
                    _SelectedRefType = value;
                    OnPropertyChanged("SelectedRefType");
                }
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty prop;
            if (restoreData != null && restoreData.Properties.TryFindNode(REFERENCE_KEY, out prop) && Enum.TryParse(prop.Value, out Reference restored))
            {
                SelectedRefType = restored;
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.Add(new ChildWindowSavedProperty(REFERENCE_KEY, SelectedRefType.ToString()));
        }
    }
}
