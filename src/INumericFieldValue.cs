namespace CalMAN_Workflow
{
    /// <summary>
    /// A numeric data field value: the number itself and the decimals it is shown with.
    /// </summary>
    public interface INumericFieldValue : IFieldValue
    {
        double ValueAsDouble { get; }
        int Precision { get; }
    }
}
