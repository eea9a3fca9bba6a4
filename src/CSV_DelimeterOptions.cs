/*
 * Delimiters offered for CSV output, with Other for a custom character.
 */
namespace CalMAN_Workflow
{
    public enum CSV_DelimeterOptions
    {
        Comma,
        Tab,
        SemiColon,
        Other
    }
}
