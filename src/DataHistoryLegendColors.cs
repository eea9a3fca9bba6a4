/*
 * Hands out legend colors from a fixed cycle of twelve, shared by every caller through one static
 * index.
 */
namespace CalMAN_Workflow
{
    public static class DataHistoryLegendColors
    {
        static private object lockObj = new object();
        private static int index = 0;
        private static System.Drawing.Color[] chartColors = new System.Drawing.Color[]{
            System.Drawing.Color.Red,System.Drawing.Color.Blue,System.Drawing.Color.LightGray
            ,System.Drawing.Color.Green,System.Drawing.Color.Purple,System.Drawing.Color.Cyan
            ,System.Drawing.Color.LightPink,System.Drawing.Color.Tan,System.Drawing.Color.MediumVioletRed
            ,System.Drawing.Color.DarkSeaGreen,System.Drawing.Color.Goldenrod,System.Drawing.Color.LightCoral
        };
        /// <summary>
        /// The lock stops concurrent callers from reading and advancing the index at the same time.
        /// After twelve calls the index wraps, so the thirteenth call returns Red again.
        /// </summary>
        public static System.Drawing.Color GetNextColor()
        {
            System.Drawing.Color toReturn;
            lock ( lockObj )
            {
                if ( index >= chartColors.Length )
                    index = 0;
                toReturn = chartColors[index];
                index += 1;
            }
            return toReturn;
        }
    }
}
