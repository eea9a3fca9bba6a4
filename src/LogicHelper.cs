using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A class that helps with performing operations on or building
    /// logic components
    /// </summary>
    public static class LogicHelper
    {
        /// <summary>
        /// Builds a logic component from the saved data object and a data context
        /// </summary>
        public static ILogicComponent BuildLogicComponent(ChildWindowSavedProperty logicNode, ChildWindowBaseVM dataContext)
        {

            // Wraps the nested properties as a ChildWindowSaved so the components can use their
            // normal restore paths.
            ChildWindowSaved nestedSavedData = new ChildWindowSaved();
            nestedSavedData.Properties = logicNode.NestedProperties;

            // Stays null when the node name matches none of the known keys.
            ILogicComponent logic = null;
            if (logicNode.Name == LogicComparision.LogicComparisionKey)
            {
                logic = new LogicComparision(dataContext);
                ((LogicComparision)logic).Restore(nestedSavedData);
            }
            else if (logicNode.Name == PassFailDataFieldEvaluator.PassFailKey)
            {

                logic = new PassFailDataFieldEvaluator(dataContext.TheAppContext, dataContext.ParentWorkflow, dataContext.ContainingComponent, nestedSavedData);
            }
            else if (logicNode.Name == ConstantLogicComponent.ConstantLogicKey)
            {
                bool constVal = false;
                // A value that is missing or cannot be parsed gives a false constant.
                Boolean.TryParse(logicNode.Value, out constVal);
                logic = new ConstantLogicComponent(constVal);
            }
            return logic;
        }

        /// <summary>
        /// Attempts to find a parent logic comparer in a logic component tree. This is the LogicComparision node that is the parent of the specified
        /// target node in the source node hierarchy. Returns true if the comparison node was found and assigns foundNode to the found node.
        /// Returns false if a LogicComparision node that is the parent for the targte node was not found or if the source tree does not contain an
        /// instance of the target node.
        /// </summary>
        public static bool TryFindParentComparer(ILogicComponent SourceTree, ILogicComponent Target, out LogicComparision foundNode)
        {
            foundNode = null;
            // Only LogicComparision nodes have children, so any other root ends the search.
            if (SourceTree is LogicComparision)
            {
                if (((LogicComparision)SourceTree).LeftObj == Target)
                {
                    foundNode = SourceTree as LogicComparision;
                    return true;
                }
                else if (((LogicComparision)SourceTree).RightObj == Target)
                {
                    foundNode = SourceTree as LogicComparision;
                    return true;
                }
                // Direct children are checked first. Then the search goes depth first, left before
                // right, and only into LogicComparision children. The first match wins.
                if (((LogicComparision)SourceTree).LeftObj is LogicComparision)
                {
                    if (TryFindParentComparer(((LogicComparision)SourceTree).LeftObj, Target, out foundNode)) return true;
                }
                if (((LogicComparision)SourceTree).RightObj is LogicComparision)
                {
                    if (TryFindParentComparer(((LogicComparision)SourceTree).RightObj, Target, out foundNode)) return true;
                }
            }
            return false;
        }
    }
}
