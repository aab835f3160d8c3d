/*
 * Notification and log entities, each tied to a research by res_id; the context requires each one
 * to belong to an existing Research.
 */
namespace SRPA.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class Notification
    {
        [Key]
        public int notif_id { get; set; }
        public int res_id { get; set; }
        public string res_notification { get; set; }
        public DateTime notif_time { get; set; }

        public virtual Research Research { get; set; }
    }

    public class Log_History
    {
        [Key]
        public int log_id { get; set; }
        public int res_id { get; set; }
    }
}
