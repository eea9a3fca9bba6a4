using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A fixed, read-only field value: a value written through an optional composite format string.
    /// </summary>
    public class StringFieldValue : FieldValueBase
    {
        private readonly string _Text;

        public StringFieldValue(object value, string formatString, string toolTip) : base(null, null, true)
        {
            try
            {
                _Text = string.IsNullOrEmpty(formatString) ? value?.ToString() : string.Format(formatString, value);
            }
            catch (FormatException)
            {
                _Text = value?.ToString();
                toolTip = toolTip ?? formatString;
            }
            FieldToolTip = toolTip;
        }

        public override string ValueAsString
        {
            get { return _Text; }
            set { }
        }
    }
}
