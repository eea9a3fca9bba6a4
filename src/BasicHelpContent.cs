/*
 * Help content built entirely by HelpContentBase from a single XML element, with no behaviour of
 * its own.
 */
namespace CalMAN_Workflow
{
    public class BasicHelpContent : HelpContentBase, IHelpContent
    {
        #region Constructors
        public BasicHelpContent(HelpContent_ElementBase_XML xmlData)
            : base(xmlData)
		{
		}
        #endregion
    }

}
