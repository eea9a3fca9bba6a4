/*
 * Comparison operators, including the inclusive greater-than and less-than forms.
 */
namespace CalMAN_Workflow
{
    public enum ComparisonOperators {Equal, NotEqual, GreaterThan, LessThan, EqualGreaterThan, EqualLessThan}
}
