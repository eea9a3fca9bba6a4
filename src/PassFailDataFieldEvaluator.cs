using CalBinding;
using Cal.CalIO;
using System;
using System.Globalization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Represents a logic component that can be used to evaluate a pass fail state based on a comparison of 
    /// a measured data point to a target or to another measured value. Generally measured / target comparisons
    /// use this class to compare the two values. Target values can either be pulled from a target file or manually
    /// entered into the target field.
    /// </summary>
    public class PassFailDataFieldEvaluator : SimpleDependencyObject, ILogicComponent
    {
        /// <summary>
        /// The key for this configuration block as saved in the workflow file
        /// </summary>
        public static readonly string PassFailKey = "PassFailDataFieldEvaluator";
        /// <summary>
        /// Names of the nested saved properties. Changing them breaks loading of existing workflow
        /// files.
        /// </summary>
        private static readonly string PassFail_EvalType_Key = "PassFail_EvalType_Key";
        private static readonly string PassFail_TargetVal_Key = "PassFail_TargetVal_Key";
        private static readonly string PassFail_IsUserDefined_Key = "PassFail_IsUserDefined_Key";
        private static readonly string PassFail_Margin_Key = "PassFail_Margin_Key";
        private static readonly string PassFail_MarginIsPercentage_Key = "PassFail_MarginIsPercentage_Key";
        private static readonly string PassFail_LeftSide_Key = "PassFail_LeftSide_Key";
        private static readonly string PassFail_RightSide_Key = "PassFail_RightSide_Key";

        /// <summary>
        /// Represents the property of a child window that should be used as the left hand measured value
        /// </summary>
        public DataProviderProperty LeftDataProviderProp { get; private set; }
        public ChildWindowBaseVM LeftFieldContext { get; private set; }
        public DataProviderProperty RightDataProviderProp { get; private set; }
        public ChildWindowBaseVM RightFieldContext { get; private set; }

        /// <summary>
        /// Both sides share one callback, so a change to either bound value re-runs the pass/fail
        /// comparison.
        /// </summary>
        public static SimpleDependencyProperty LeftSourceValueProperty = SimpleDependencyProperty.Register("LeftSourceValue", typeof(string), typeof(PassFailDataFieldEvaluator), new PropertyChangedCallback(SourceValChanged));
        public static SimpleDependencyProperty RightSourceValueProperty = SimpleDependencyProperty.Register("RightSourceValue", typeof(string), typeof(PassFailDataFieldEvaluator), new PropertyChangedCallback(SourceValChanged));

        private ComparisonOperators _EvalType;
        private bool _UserDefinedTarget;
        private string _TargetValue;
        private double _Margin;
        private bool _MarginIsPercentage;
        /// <summary>
        /// The text ToString gives for an untouched evaluator. IsDefault is true only when the text
        /// matches exactly.
        /// </summary>
        private String defaultValue = "(Grayscale.RGB_Triplet = Grayscale.RGB_Triplet)";
        /// <summary>
        /// Creates a new  <see cref="PassFailDataFieldEvaluator"/> object that the specified context and saved data
        /// </summary>
        /// <param name="appContext">The app context to be used by this evaluator</param>
        /// <param name="parentWorkflow">The workflow to be used by this evaluator</param>
        /// <param name="containingComponent">The workflow component to be used by this evaluator</param>
        /// <param name="savedState">The saved data to be used by this evaluator</param>
        public PassFailDataFieldEvaluator(CalAppContext appContext, WorkflowBase parentWorkflow, WorkflowComponent containingComponent, ChildWindowSaved savedState)
        {
            // Each side has its own context. Each first restores its chart source from the
            // top-level saved data, and RestoreState may then override that from the nested side
            // nodes.
            LeftFieldContext = new ChildWindowBaseVM(appContext, parentWorkflow, containingComponent);
            LeftDataProviderProp = new DataProviderProperty(LeftFieldContext);
            LeftFieldContext.ChartSourceProp.RestoreData(savedState);

            RightFieldContext = new ChildWindowBaseVM(appContext, parentWorkflow, containingComponent);
            RightDataProviderProp = new DataProviderProperty(RightFieldContext);
            RightFieldContext.ChartSourceProp.RestoreData(savedState);

            // Restore runs before the bindings are set, so SetTargetType sees the restored
            // UserDefinedTarget.
            this.RestoreState(savedState);
            // The left side is always bound to the left provider. Only the right binding is
            // switched by SetTargetType.
            SetBinding(LeftSourceValueProperty, new Binding("MyDataSource.PropertyValue.ValueAsString") { Source = this.LeftDataProviderProp });
            this.SetTargetType();
        }

        /// <summary>
        /// Get this object as a saved property node
        /// </summary>
        public ChildWindowSavedProperty GetSavedPropertyNode()
        {
            ChildWindowSaved parentNode = new ChildWindowSaved();

            // A default evaluator saves only the key, with an empty nested list.
            if (!IsDefault)
            {
                ChildWindowSaved leftNode = new ChildWindowSaved();
                ChildWindowSaved rightNode = new ChildWindowSaved();

                // Every node is stamped with the workflow's current major version, and
                // RestoreState uses the same version to read the nodes back.
                parentNode.Version = LeftFieldContext.ParentWorkflow.MajorVersion; //version always has to be current version
                leftNode.Version = LeftFieldContext.ParentWorkflow.MajorVersion;
                rightNode.Version = RightFieldContext.ParentWorkflow.MajorVersion;

                LeftDataProviderProp.SaveData(leftNode);
                LeftFieldContext.ChartSourceProp.SaveData(leftNode);
                RightDataProviderProp.SaveData(rightNode);
                RightFieldContext.ChartSourceProp.SaveData(rightNode);

                parentNode.Properties.Add(new ChildWindowSavedProperty(PassFail_LeftSide_Key, "") { NestedProperties = leftNode.Properties });
                parentNode.Properties.Add(new ChildWindowSavedProperty(PassFail_RightSide_Key, "") { NestedProperties = rightNode.Properties });
                parentNode.Properties.Add(new ChildWindowSavedProperty(PassFail_EvalType_Key, EvalType.ToString()));
                double testDouble;
                // TargetValue is parsed in the current culture and written in invariant form. For
                // example, "1,5" typed under a comma-decimal culture is saved as "1.5". Text that
                // is not a number is saved as typed.
                if (double.TryParse(TargetValue, out testDouble))
                {
                    parentNode.Properties.Add(new ChildWindowSavedProperty(PassFail_TargetVal_Key, testDouble.ToString(CultureInfo.InvariantCulture)));

                }
                else
                {
                    parentNode.Properties.Add(new ChildWindowSavedProperty(PassFail_TargetVal_Key, TargetValue));
                }
                parentNode.Properties.Add(new ChildWindowSavedProperty(PassFail_IsUserDefined_Key, UserDefinedTarget.ToString()));
                parentNode.Properties.Add(new ChildWindowSavedProperty(PassFail_Margin_Key, Margin.ToString(CultureInfo.InvariantCulture)));
                parentNode.Properties.Add(new ChildWindowSavedProperty(PassFail_MarginIsPercentage_Key, MarginIsPercentage.ToString()));
            }


            return new ChildWindowSavedProperty(PassFailKey, "") { NestedProperties = parentNode.Properties };
        }

        /// <summary>
        /// A null savedData leaves everything as set by the constructor. Each missing key keeps its
        /// current value.
        /// </summary>
        private void RestoreState(ChildWindowSaved savedData)
        {
            if (savedData != null)
            {
                ChildWindowSavedProperty propNode;
                // The version comes from the running workflow, not from the saved file.
                int version = RightFieldContext.ParentWorkflow.MajorVersion;

                //if this happens on a right-side field we can't recover from it anyways so we just let it crash
                if (savedData.Properties.TryFindNode(PassFail_LeftSide_Key, out propNode))
                {
                    // The left side is restored only when its node is present.
                    ChildWindowSaved leftNode = new ChildWindowSaved() { Properties = propNode.NestedProperties };
                    leftNode.Version = version;
                    LeftDataProviderProp.RestoreData(leftNode);
                    LeftFieldContext.ChartSourceProp.RestoreData(leftNode);
                }
                if (savedData.Properties.TryFindNode(PassFail_RightSide_Key, out propNode))
                {
                    ChildWindowSaved rightNode = new ChildWindowSaved() { Properties = propNode.NestedProperties };
                    rightNode.Version = version;
                    RightDataProviderProp.RestoreData(rightNode);
                    RightFieldContext.ChartSourceProp.RestoreData(rightNode);
                }

                if (savedData.Properties.TryFindNode(PassFail_EvalType_Key, out propNode))
                {
                    // An unrecognised operator name leaves EvalType unchanged.
                    var comparisonOpTemp = EvalType;
                    try
                    {
                        comparisonOpTemp = (ComparisonOperators)Enum.Parse(typeof(ComparisonOperators), propNode.Value);
                    }
                    catch { }
                    EvalType = comparisonOpTemp;
                }
                if (savedData.Properties.TryFindNode(PassFail_TargetVal_Key, out propNode))
                {
                    double targetDouble;
                    // An invariant number is converted to current-culture text, so the
                    // current-culture parse in DoCompare can read it. For example, "1.5" loads as
                    // "1,5" under a comma-decimal culture.
                    if (double.TryParse(propNode.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out targetDouble))
                    {
                        TargetValue = targetDouble.ToString();
                    }
                    else
                    {
                        TargetValue = propNode.Value;
                    }
                }
                if (savedData.Properties.TryFindNode(PassFail_IsUserDefined_Key, out propNode))
                {
                    bool tempUserDefined;
                    if (bool.TryParse(propNode.Value, out tempUserDefined))
                    {
                        UserDefinedTarget = tempUserDefined;
                    }
                }
                if (savedData.Properties.TryFindNode(PassFail_Margin_Key, out propNode))
                {
                    double tempMargin;
                    // Accepts the invariant form first and falls back to current-culture text.
                    if (double.TryParse(propNode.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out tempMargin) || double.TryParse(propNode.Value, out tempMargin))
                    {
                        Margin = tempMargin;
                    }
                }
                if (savedData.Properties.TryFindNode(PassFail_MarginIsPercentage_Key, out propNode))
                {
                    bool tempMarginIsPercentage;
                    if (bool.TryParse(propNode.Value, out tempMarginIsPercentage))
                    {
                        MarginIsPercentage = tempMarginIsPercentage;
                    }
                }
            }

        }

        /// <summary>
        /// window measured data binding application and its UserDefinedTarget property to give
        /// the correct bindings at any given moment using a pre-set DataProviderProperty
        /// </summary>
        public void SetTargetType()
        {

            // With a user-defined target, the right side comes from TargetValue and the right
            // binding is removed. Otherwise the right side is bound to the right provider.
            if (UserDefinedTarget)
            {
                BindingOperations.ClearBinding(this, RightSourceValueProperty);
            }
            else
            {
                this.SetBinding(RightSourceValueProperty, new Binding("MyDataSource.PropertyValue.ValueAsString") { Source = this.RightDataProviderProp });
            }
        }
        /// <summary>
        /// States whether or not this evaluator represents a unique logic statement other than the default statement.
        /// returns true if this evaluator is the default logic, false otherwise
        /// </summary>
        public bool IsDefault
        {
            // Built by comparing ToString output, so it throws when EvalType is not a known
            // operator.
            get { return this.ToString() == defaultValue; }
        }
        /// <summary>
        /// The value of the left hand side. This value will be a string to account for different data types that can be 
        /// represented as a data provider including grayscale steps, RGB tuples, gamuts, and any other field that can be 
        /// represented as a name space.
        /// </summary>
        public string LeftSourceValue
        {
            get { return (string)this.GetValue(LeftSourceValueProperty); }
            set { this.SetValue(LeftSourceValueProperty, value); }
        }
        /// <summary>
        /// The value of the right hand side. This value will be a string to account for different data types that can be 
        /// represented as a data provider including grayscale steps, RGB tuples, gamuts, and any other field that can be 
        /// represented as a name space.
        /// </summary>
        public string RightSourceValue
        {
            get { return (string)this.GetValue(RightSourceValueProperty); }
            set { this.SetValue(RightSourceValueProperty, value); }
        }

        private static void SourceValChanged(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Ignores any other type that shares these properties.
            PassFailDataFieldEvaluator evaluator = obj as PassFailDataFieldEvaluator;
            if (evaluator != null) { evaluator.UpdatePassFail(); }
        }
        /// <summary>
        /// Gets or sets the type of comparison operator that should be applied to the values to see if they should pass.
        /// </summary>
        public ComparisonOperators EvalType
        {
            get { return _EvalType; }
            set
            {
                if (_EvalType != value)
                {
                    _EvalType = value;
                    OnPropertyChanged("EvalType"); 
                    UpdatePassFail();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether this evaluator should user a user defined target to evaluate instead of another window's
        /// measured value based on what part of a workflow it was loaded from
        /// </summary>
        public bool UserDefinedTarget
        {
            get 
            { 
                return _UserDefinedTarget; 
            }
            set
            {
                if (_UserDefinedTarget != value) 
                { 
                    _UserDefinedTarget = value; 
                    OnPropertyChanged("UserDefinedTarget"); 
                    SetTargetType();
                    UpdatePassFail();
                }
            }
        }
        /// <summary>
        /// The target value that this evaluator should compare to when performing operations
        /// </summary>
        public string TargetValue
        {
            // Never returns null. A null backing field is replaced with an empty string.
            get { if (_TargetValue == null) { _TargetValue = ""; } return _TargetValue; }
            set
            {
                if (_TargetValue != value)
                {
                    _TargetValue = value;
                    OnPropertyChanged("TargetValue");
                    UpdatePassFail();
                }
            }
        }

        public double Margin
        {
            get { return _Margin; }
            set
            {
                // With MarginIsPercentage set, the value is a fraction, so 0.05 means ±5%.
                // Otherwise it is an absolute amount in the same units as the values.
                if (_Margin != value) { _Margin = value; OnPropertyChanged("Margin"); UpdatePassFail(); }
            }
        }
        public bool MarginIsPercentage
        {
            get { return _MarginIsPercentage; }
            set
            {
                if (_MarginIsPercentage != value) { _MarginIsPercentage = value; OnPropertyChanged("MarginIsPercentage"); UpdatePassFail(); }
            }
        }

        private bool _IsTrue;
        /// <summary>
        /// True if this window passes and false if it fails. User IPassFailWrapper or ILogicComponent to get refresh options
        /// available through this interface.
        /// </summary>
        public bool IsTrue
        {
            get { return _IsTrue; }
            // Raises IsTrue only when the result actually changes.
            private set
            {
                if (_IsTrue != value)
                {
                    _IsTrue = value;
                    OnPropertyChanged("IsTrue");
                }
            }
        }
        /// <summary>
        /// re-evaluate the passfail state of this window
        /// </summary>
        public void ReEval()
        {
            UpdatePassFail();
        }
        private void UpdatePassFail()
        {
            // IsDefault is derived from ToString, which depends on every setting, so it is
            // announced on every update.
            OnPropertyChanged("IsDefault");
            IsTrue = DoCompare();
        }

        private bool DoCompare()
        {
            // A left value that is still unbound always fails.
            if (this.LeftSourceValue != null)
            {
                if ((this.TargetValue != null && this.UserDefinedTarget) ||
                    (this.RightSourceValue != null && !this.UserDefinedTarget))
                {
                    double leftSumbol;
                    bool leftIsDouble = double.TryParse(this.LeftSourceValue, out leftSumbol);

                    double rightSumbol;
                    // The right side is TargetValue or the bound right value, depending on
                    // UserDefinedTarget.
                    string rightString = UserDefinedTarget ? this.TargetValue : this.RightSourceValue;
                    bool rightIsDouble = double.TryParse(rightString, out rightSumbol);

                    if (leftIsDouble)
                    {
                        if (rightIsDouble)
                        {
                            switch (EvalType)
                            {
                                case ComparisonOperators.Equal:
                                    {

                                        // A user-defined target needs exact equality, and Margin
                                        // is ignored.
                                        if (UserDefinedTarget)
                                        {
                                            return leftSumbol == rightSumbol;
                                        }
                                        else
                                        {
                                            if (MarginIsPercentage)
                                            {
                                                // Example: right 200 and Margin 0.05 pass from 190
                                                // to 210.
                                                return (leftSumbol >= (rightSumbol * (1 - Margin))) && (leftSumbol <= (rightSumbol * (1 + Margin)));
                                            }
                                            else
                                            {
                                                // Example: right 200 and Margin 2 pass from 198 to
                                                // 202.
                                                return (leftSumbol >= (rightSumbol - Margin)) && (leftSumbol <= (rightSumbol + Margin));
                                            }
                                        }
                                    }
                                case ComparisonOperators.NotEqual:
                                    {
                                        
                                        if (UserDefinedTarget)
                                        {
                                            return leftSumbol != rightSumbol;
                                        }
                                        else
                                        {
                                            if (MarginIsPercentage)
                                            {
                                                return (leftSumbol < (rightSumbol * (1 - Margin))) || (leftSumbol > (rightSumbol * (1 + Margin)));
                                            }
                                            else
                                            {
                                                return (leftSumbol < (rightSumbol - Margin)) || (leftSumbol > (rightSumbol + Margin));
                                            }
                                        }
                                    }
                                // The ordering operators ignore Margin.
                                case ComparisonOperators.GreaterThan:
                                    return leftSumbol > rightSumbol;
                                case ComparisonOperators.EqualGreaterThan:
                                    return leftSumbol >= rightSumbol;
                                case ComparisonOperators.LessThan:
                                    return leftSumbol < rightSumbol;
                                case ComparisonOperators.EqualLessThan:
                                    return leftSumbol <= rightSumbol;

                            }
                        }
                        else
                        {
                            // When either side is not numeric, only Equal and NotEqual compare, as
                            // exact text. Every other operator fails.
                            bool isTrue = false;
                            switch (EvalType)
                            {
                                case ComparisonOperators.Equal:
                                    isTrue = LeftSourceValue == rightString;
                                    break;
                                case ComparisonOperators.NotEqual:
                                    isTrue = LeftSourceValue != rightString;
                                    break;
                            }
                            return isTrue;
                        }
                    }
                    else
                    {
                        bool isTrue = false;
                        switch (EvalType)
                        {
                            case ComparisonOperators.Equal:
                                isTrue = LeftSourceValue == rightString;
                                break;
                            case ComparisonOperators.NotEqual:
                                isTrue = LeftSourceValue != rightString;
                                break;
                        }
                        return isTrue;
                    }

                    
                }
            }
            return false;
        }

        /// <summary>
        /// frees any managed resources (IDisposable objects) from this object and other managed object fields
        /// </summary>
        protected override void DisposeManaged()
        {
            // The providers and contexts are nulled after disposal. ToString then returns null
            // instead of touching them.
            LeftDataProviderProp.Dispose();
            LeftFieldContext.Dispose();
            LeftDataProviderProp = null;
            LeftFieldContext = null;
            RightDataProviderProp.Dispose();
            RightFieldContext.Dispose();
            RightDataProviderProp = null;
            RightFieldContext = null;
            BindingOperations.ClearBinding(this, LeftSourceValueProperty);
            BindingOperations.ClearBinding(this, RightSourceValueProperty);
            base.DisposeManaged();
        }

        /// <summary>
        /// copies this PassFailDataFieldEvaluator into a new PassFailDataFieldEvaluator
        /// </summary>
        public ILogicComponent Copy()
        {
            // Copies round-trip through the saved node, so only saved settings carry over. A
            // default evaluator copies as one built from empty data.
            ChildWindowSaved copyData = new ChildWindowSaved();
            ChildWindowSavedProperty thisSavedProp = this.GetSavedPropertyNode();
            copyData.Properties = thisSavedProp.NestedProperties;
            var appContext = this.LeftFieldContext.TheAppContext;
            var workflow = this.LeftFieldContext.ParentWorkflow;
            var window = this.LeftFieldContext.ContainingComponent;
            var copyLogic = new PassFailDataFieldEvaluator(appContext, workflow, window, copyData);
            return copyLogic;

        }
        /// <summary>
        /// returns this object as a string
        /// </summary>
        public override string ToString()
        {
            // Null only after disposal has cleared the providers.
            if (this.LeftDataProviderProp != null && this.RightDataProviderProp != null)
            {
                String leftFieldNameSpace = this.LeftDataProviderProp.AsNameSpaceString();
                String rightFieldNameSpace;
                String evalString;
                switch (EvalType)
                {
                    case ComparisonOperators.Equal:
                        evalString = "=";
                        break;
                    case ComparisonOperators.NotEqual:
                        evalString = "≠";
                        break;
                    case ComparisonOperators.GreaterThan:
                        evalString = ">";
                        break;
                    case ComparisonOperators.LessThan:
                        evalString = "<";
                        break;
                    case ComparisonOperators.EqualGreaterThan:
                        evalString = "≥";
                        break;
                    case ComparisonOperators.EqualLessThan:
                        evalString = "≤";
                        break;
                    default:
                        // Every operator must have a symbol here. An operator without one makes
                        // ToString and IsDefault throw.
                        throw new ArgumentOutOfRangeException("EvalType");
                }
                if (UserDefinedTarget)
                {
                    rightFieldNameSpace = TargetValue;
                }
                else
                {
                    rightFieldNameSpace = this.RightDataProviderProp.AsNameSpaceString();
                    // The margin appears only when comparing against another window's value, shown
                    // to three decimals at most.
                    if (Margin != 0)
                    { 
                        rightFieldNameSpace += "(" + rightFieldNameSpace + " ± " + Margin.ToString("0.###") + ")"; 
                    }

                }
                String retString = "(" + leftFieldNameSpace + " " + evalString + " " + rightFieldNameSpace + ")";
                return retString;

            }

            return null;
        }
    }
}
