/*
 * Format of help content: none, plain string, RTF or a flow document.
 */
namespace CalMAN_Workflow
{
    using System;

    public enum HelpContentType
    {
        None,
        String,
        RTF,
        FlowDoc
    }
}
