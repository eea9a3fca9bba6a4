using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A logic statement that is always true or always false.
    /// </summary>
    public class ConstantLogicComponent : SimpleDependencyObject, ILogicComponent
    {
        public static readonly string ConstantLogicKey = "ConstantLogicComponent";

        public ConstantLogicComponent(bool value)
        {
            IsTrue = value;
        }

        public bool IsTrue { get; private set; }

        public bool IsDefault { get { return false; } }

        public ChildWindowSavedProperty GetSavedPropertyNode()
        {
            return new ChildWindowSavedProperty(ConstantLogicKey, IsTrue.ToString());
        }

        public void ReEval()
        {
        }

        public ILogicComponent Copy()
        {
            return new ConstantLogicComponent(IsTrue);
        }

        public override string ToString()
        {
            return "(" + IsTrue + ")";
        }
    }
}
