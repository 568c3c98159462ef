using Newtonsoft.Json;

namespace InstantClientLogic.Model
{
    public class iLField : iLBase
    {
        /// <summary>
        /// Foreignkey
        /// </summary>
        public string _EventId { get; set; }
        /// <summary>
        /// Unique name for this field
        /// </summary>
        public string Name { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// New fields start at 5 minutes unless a caller assigns another value.
        /// </summary>
        public int IntervalMinutes { get; set; } = 5;
    }
}
