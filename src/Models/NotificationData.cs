using System.Collections.Generic;

namespace ZenroTix.Models
{
    /// <summary>
    /// Data is not initialized here and starts out null.
    /// </summary>
    public class NotificationData
    {
        public string PageName {get; set;}
        public Dictionary<string, string> Data { get; set; }
    }
}
