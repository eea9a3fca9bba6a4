namespace CalMAN_Workflow
{
    /// <summary>
    /// Columns of a data grid's pivot table that name a measurement property.
    /// </summary>
    public enum DatagridColumns { Label }
}
