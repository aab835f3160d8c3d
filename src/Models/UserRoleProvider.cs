/*
 * Collects role names for an email: the roles mapped to the doctor with that email, plus Admin
 * when an admin has the same email. If neither matches, it returns an empty array.
 */
namespace SRPA.Models
{
    using System.Linq;

    public class UserRoleProvider
    {
        public string[] GetRolesForUser(string email)
        {
            using (var db = new ProjectEntities())
            {
                var roles = db.UserRoleMappings.Where(m => m.Doctor.doc_email == email).Select(m => m.Role.Rolename).ToList();
                if (db.Admins.Any(a => a.admin_email == email))
                {
                    roles.Add("Admin");
                }
                return roles.ToArray();
            }
        }
    }
}
