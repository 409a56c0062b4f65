/*
 * Table of received notifications with a title, body and seen flag. Time is indexed and, like
 * ReceivedOn, not nullable.
 */
using System;
using SQLite;

namespace CRM.Repositories
{
    [Table("Notifications")]
    public class Notification : BaseEntity
    {
        [Indexed]
        public DateTime Time { get; set; }
        public DateTime ReceivedOn { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public bool IsSeen { get; set; }
    }
}
