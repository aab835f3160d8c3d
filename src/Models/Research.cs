/*
 * Entity classes for research entries, their parts, roles and user-to-role links, connected
 * through virtual navigation properties. Constructors fill collection navigations with empty
 * HashSets, so a new object can take related items before it is saved.
 */
namespace SRPA.Models
{
    using System;
    using System.Collections.Generic;
    
    public class Research
    {
        public Research()
        {
            this.Log_History = new HashSet<Log_History>();
            Notifications = new HashSet<Notification>();
        }
    
        public int res_id { get; set; }
        public string doc_nid { get; set; }
        public System.DateTime res_pubdate { get; set; }
        public string res_name { get; set; }
        public string res_location { get; set; }
        public string res_url { get; set; }
        public string res_jourlname { get; set; }
        public decimal res_ifactor { get; set; }
        public string res_issn { get; set; }
        public string res_percentage { get; set; }
        /// <summary>
        /// Null means no prize is recorded. The doctorapi controller only lists and edits
        /// researches whose res_prize is null.
        /// </summary>
        public Nullable<int> res_prize { get; set; }
        public decimal res_q { get; set; }
        public System.DateTime res_time { get; set; }
        public string res_reason { get; set; }
        public string res_pdf { get; set; }
    
        public virtual Doctor Doctor { get; set; }
        public virtual ICollection<Log_History> Log_History { get; set; }
        public virtual ICollection<Notification> Notifications { get; set; }
        public virtual Res_parts Res_parts { get; set; }
    }


    public class Res_parts
    {
        public string res_partsname { get; set; }
        public string res_partname { get; set; }
        public string res_partjobrank { get; set; }
        /// <summary>
        /// Links each part row to its Research through res_id.
        /// </summary>
        public int res_id { get; set; }

        public virtual Research Research { get; set; }
    }

    // Class Definitions for Role and UserRoleMapping
    public class Role
    {
        public Role()
        {
            this.UserRoleMappings = new HashSet<UserRoleMapping>();
        }

        public int RoleId { get; set; }
        public string Rolename { get; set; }

        public virtual ICollection<UserRoleMapping> UserRoleMappings { get; set; }
    }

    public class UserRoleMapping
    {
        public int Id { get; set; }
        /// <summary>
        /// addusr fills UserID with the doctor's doc_nid and sets RoleID to 1.
        /// </summary>
        public string UserID { get; set; }
        public int RoleID { get; set; }

        public virtual Doctor Doctor { get; set; }
        public virtual Role Role { get; set; }
    }

}
