using CalBinding;
using System.Collections.Generic;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A default component that always evaluates to true
    /// </summary>
    public class DefaultLogic : SimpleDependencyObject, ILogicComponent
    {
        /// <summary>
        /// always true
        /// </summary>
        public bool IsTrue { get { return true; } }
        /// <summary>
        /// always true
        /// </summary>
        public bool IsDefault { get { return true; } }
        /// <summary>
        /// copies this default logic component exactly
        /// </summary>
        public ILogicComponent Copy()
        {
            return new DefaultLogic();
        }
        /// <summary>
        /// returns this object as a string
        /// </summary>
        public override string ToString()
        {
            return "(True)";
        }
        /// <summary>
        /// Get this object as a saved property node
        /// </summary>
        public ChildWindowSavedProperty GetSavedPropertyNode()
        {
            return new ChildWindowSavedProperty(PassFailDataFieldEvaluator.PassFailKey, "") { NestedProperties = new List<ChildWindowSavedProperty>() };
        }
        /// <summary>
        /// For default logic nothing should happen
        /// </summary>
        public void ReEval()
        {

        }

    }
}
