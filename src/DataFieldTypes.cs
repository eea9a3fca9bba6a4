namespace CalMAN_Workflow
{
    // Value type of a workflow user field (saved by name in XML_UserFields.FieldType).
    public enum DataFieldTypes
    {
        STRING,
        NUMBER,
        BOOL,
        MULTIVALUE,
        MultiValue = MULTIVALUE
    }
}
