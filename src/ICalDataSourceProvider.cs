namespace CalMAN_Workflow
{
    /// <summary>
    /// An object that lists its own data field names and gives their values (user fields, hardware responses,
    /// date/time); the data sources of DataProviderProperty use it instead of reflection.
    /// </summary>
    public interface ICalDataSourceProvider
    {
        string[] PropertyNames { get; }
        IFieldValue GetPropertyValue(string propertyName);
    }
}
