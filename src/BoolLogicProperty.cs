/*
 * Base for properties that hold one pass/fail logic statement, whose save key and default title
 * come from a derived class. The constructor installs a default evaluator built from the restore
 * data, then RestoreData may replace it with a statement built from a saved nested node. Replacing
 * the statement through the Statement setter disposes the previous one, whether the new one comes
 * from restore or from the modal editor opened by OpenStatementEditor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public abstract class BoolLogicProperty : PropertiesControlVM
    {
        #region Local Member Variables
        private readonly string PassFailStatement_Key;
        /// <summary>
        /// Called from the base constructor, so an override runs before the derived constructor
        /// body and must not rely on fields that body sets.
        /// </summary>
        protected abstract string GetPropSaveKey();
        protected ChildWindowBaseVM parentContext;
        private ILogicComponent _Statement;
        #endregion

        #region Protected Methods
        protected abstract string GetDefaultTitle();
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the Property Window Title; it is initialised with the default title.
        /// </summary>
        public string PropertyTitle { get; protected set; }

        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructs the BoolLogicProperty property class
        /// </summary>
        public BoolLogicProperty(ChildWindowBaseVM parentContext, ChildWindowSaved restoreData)
        {
            // Read once here; changing what GetPropSaveKey returns later has no effect on the key
            // used to save and restore.
            PassFailStatement_Key = GetPropSaveKey();
            PropertyTitle = GetDefaultTitle();
            this.parentContext = parentContext;

            // This default stays in place unless RestoreData finds the saved key with at least one
            // nested node.
            Statement = new PassFailDataFieldEvaluator(parentContext.TheAppContext, parentContext.ParentWorkflow, parentContext.ContainingComponent, restoreData);

            RestoreData(restoreData);
        }
        #endregion

        #region Save/Load
        /// <summary>
        /// This will load and restore the pass fail statement from the restoreData object.
        /// </summary>
        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
                return;

            ChildWindowSavedProperty prop;
            // If the key exists but has no nested nodes, the default statement from the
            // constructor is kept.
            if (restoreData.Properties.TryFindNode(PassFailStatement_Key, out prop)) //Pass Fail Statement 
            {
                if (prop.NestedProperties.Count > 0)
                {
                    // Only the first nested node is used; the setter disposes the previous
                    // statement once this one is stored.
                    Statement = LogicHelper.BuildLogicComponent(prop.NestedProperties[0], parentContext);
                    Statement.ReEval();
                }
            }
        }

        /// <summary>
        /// This will save the pass fail statement in its current form
        /// any data written outside of the saveData object will not be saved.
        /// </summary>
        public override void SaveData(ChildWindowSaved saveData)
        {
            // The statement is saved as the single nested node under the key with an empty value,
            // the same shape RestoreData reads back.
            saveData.Properties.Add(new ChildWindowSavedProperty(PassFailStatement_Key, "")
            {
                NestedProperties = new List<ChildWindowSavedProperty>()
                    {
                        Statement.GetSavedPropertyNode()
                    }
            });
        }
        #endregion

        #region Workflow Logic References
        /// <summary>
        /// Gets or sets the current pass fail statement of this property.
        /// </summary>
        public ILogicComponent Statement
        {
            get
            {
                return _Statement;
            }
            set
            {
                if (_Statement != value)
                {
                    // The old statement is disposed only after the field holds the new one, and
                    // assigning the same instance again disposes nothing.
                    ILogicComponent temp = _Statement;
                    _Statement = value;

                    if (temp != null)
                    {
                        temp.Dispose();
                    }

                    OnPropertyChanged("Statement");
                }
            }
        }

        public void OpenStatementEditor()
        {
            using (IPassFailStatementEditor editor = UI_Provider.NewPassFailStetementEditor(Statement, parentContext))
            {
                // The statement is replaced only when the dialog returns OK and yields a non-null
                // statement; the editor is disposed by the using block either way.
                if (editor.ShowDialog() == DialogResult.OK)
                {
                    ILogicComponent nStatement = editor.RetrieveFinalStatement();
                    if (nStatement != null)
                    {
                        Statement = nStatement;
                    }
                }
            }
        }
        #endregion

        #region IDisposable Members
        protected override void DisposeManaged()
        {
            // The statement and the context reference are released before the base cleanup runs.
            if (_Statement != null)
            {
                _Statement.Dispose();
            }
            _Statement = null;
            parentContext = null;

            base.DisposeManaged();
        }
        #endregion
    }
}
