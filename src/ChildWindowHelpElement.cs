/*
 * A help element tagged with the chart subtype it applies to. The parameterless form builds empty
 * string content with the default subtype, as a fallback entry.
 */
using Cal.CalIO;
using System;

namespace CalMAN_Workflow
{
    public class ChildWindowHelpElement : HelpContentBase
    {
        public ChartSubType SubType { get; private set; }
        public ChildWindowHelpElement(ChildWindowHelpElement_XML xmlData) : base(xmlData)
        {
            this.SubType = xmlData.SubType;
        }

        public ChildWindowHelpElement() : base(new HelpContent_ElementBase_XML() {ContentType = HelpContentType.String, StringContent = "" })
        {
            this.SubType = default(ChartSubType);
        }
    }
}
