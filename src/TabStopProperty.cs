/*
 * Keeps a tab-stop flag and a tab index with change notification and stores them as text nodes in
 * ChildWindowSaved; by default the element is a tab stop at index 50.
 */
namespace CalMAN_Workflow
{
    public class TabStopProperty : PropertiesControlVM
    {
        readonly string IsTabStopKey = "IsTabStopKey";
        readonly string TabIdexKey = "TabIdexKey";

        private bool _IsTabStop = true;
        public bool IsTabStop
        {
            get
            {
                return _IsTabStop;
            }
            set
            {
                if (value != _IsTabStop)
                {
                    _IsTabStop = value;
                    OnPropertyChanged(nameof(IsTabStop));
                }
            }
        }

        private int _TabIndex = 50;
        public int TabIndex
        {
            get
            {
                return _TabIndex;
            }
            set
            {
                if (value != _TabIndex)
                {
                    _TabIndex = value;
                    OnPropertyChanged(nameof(TabIndex));
                }
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty valProperty;
            bool val;
            // restoreData must not be null. Each value is applied only when its key exists and
            // parses, so a missing or malformed entry keeps the current value.
            if (restoreData.Properties.TryFindNode(this.IsTabStopKey, out valProperty))
            {
                if (bool.TryParse(valProperty.Value, out val))
                {
                    this.IsTabStop = val;
                }
            }

            int index;
            if (restoreData.Properties.TryFindNode(this.TabIdexKey, out valProperty))
            {
                if (int.TryParse(valProperty.Value, out index))
                {
                    this.TabIndex = index;
                }
            }

        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            // bool.ToString writes True or False, which bool.TryParse reads back.
            saveData.Properties.Add(new ChildWindowSavedProperty(this.IsTabStopKey, this.IsTabStop.ToString()));
            saveData.Properties.Add(new ChildWindowSavedProperty(this.TabIdexKey, this.TabIndex.ToString()));
        }
    }
}
