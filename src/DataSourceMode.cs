/*
 * Says whether a data source is single, layout-based or multiple.
 */
namespace CalMAN_Workflow
{
    using System;

    public enum DataSourceMode
    {
        Single,
        Layout,
        Multiple
    }
}
