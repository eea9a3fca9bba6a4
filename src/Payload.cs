/*
 * Plain data class with seven string properties, each publicly readable and writable, and no logic
 * of its own.
 */
namespace CalMAN_Workflow
{
    public class Payload
    {
        public string debugbuild { get; set; }

        public string lid { get; set; }
        public string computer_id { get; set; }
        /// <summary>
        /// Timestamp-like values are kept as strings; nothing here parses or checks their format.
        /// </summary>
        public string calib_started { get; set; }
        public string calib_ended { get; set; }
        public string calib_rep_gen { get; set; }
        public string buildcode { get; set; }
    }
}
