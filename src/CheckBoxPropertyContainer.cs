/*
 * Groups checkboxes so they save, restore and dispose together, passing each one the same
 * ChildWindowSaved record. Checkboxes registered through DisposedByOther are skipped on dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace CalMAN_Workflow
{
    public class CheckBoxPropertyContainer : PropertiesControlVM
    {
        #region Properties
        public ObservableCollection<CheckBoxProperty> CheckBoxes { get; private set; }
        #endregion

        #region Constructor
        public CheckBoxPropertyContainer()
        {
            DisplayOrder = 99;
            CheckBoxes = new ObservableCollection<CheckBoxProperty>();
        }
        #endregion

        #region Save/Load
        public override void RestoreData(ChildWindowSaved restoreData)
        {
            foreach (CheckBoxProperty checkbox in CheckBoxes)
            {
                checkbox.RestoreData(restoreData);
            }
        }

        /// <summary>
        /// Boxes listed here belong to another owner, so DisposeManaged leaves them undisposed even
        /// though they sit in CheckBoxes.
        /// </summary>
        private List<CheckBoxProperty> ownedByOthers = new List<CheckBoxProperty>();
        public void DisposedByOther(CheckBoxProperty checkBox)
        {
            ownedByOthers.Add(checkBox);
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            foreach (CheckBoxProperty checkBox in CheckBoxes)
            {
                if (checkBox != null)
                {
                    checkBox.SaveData(saveData);
                }
            }
        }

        protected override void DisposeManaged()
        {
            // Every box not registered through DisposedByOther is disposed before the base cleanup
            // runs.
            foreach (CheckBoxProperty cbox in CheckBoxes)
            {
                if (!ownedByOthers.Contains(cbox))
                {
                    cbox.Dispose();
                }
            }
            base.DisposeManaged();
        }
        #endregion
    }
}
