/*
 * Defines the doctor and admin account entities, each keyed by its nid string; Doctor also tells
 * Json.NET to leave its password out of serialized output.
 */
namespace SRPA.Models
{
    using System.ComponentModel.DataAnnotations;

    public class Doctor
    {
        /// <summary>
        /// doc_nid is the key that Research.doc_nid and UserRoleMapping.UserID point to.
        /// </summary>
        [Key]
        public string doc_nid { get; set; }
        public string doc_name { get; set; }
        public string doc_phoneno { get; set; }
        public string doc_address { get; set; }
        public string doc_email { get; set; }
        public string doc_postcode { get; set; }
        public string doc_faculty { get; set; }
        public string doc_dept { get; set; }
        public string doc_pass { get; set; }
        public string sntf_degree { get; set; }
        public string doc_idpic { get; set; }

        // The password is read from requests but never written into a JSON answer.
        public bool ShouldSerializedoc_pass() { return false; }
    }

    public class Admin
    {
        /// <summary>
        /// admin_email is the field UserRoleProvider matches to grant the Admin role.
        /// </summary>
        [Key]
        public string admin_nid { get; set; }
        public string admin_name { get; set; }
        public string admin_email { get; set; }
        public string admin_pass { get; set; }
    }
}
