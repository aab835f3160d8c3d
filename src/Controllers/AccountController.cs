using SRPA.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Threading.Tasks;

namespace SRPA.Controllers
{
    /// <summary>
    /// Every action not marked AllowAnonymous, including ValidatePassword and Logout, requires a
    /// signed-in user.
    /// </summary>
    [Authorize]
    public class AccountController : Controller
    {
        private ProjectEntities db = new ProjectEntities();

        [AllowAnonymous]
        public ActionResult Register()
        {
            // No-cache and no-store keep this page out of browser and proxy caches, so going Back
            // after sign-out fetches it again.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetNoStore();
            Doctor viewmodel = new Doctor();
            return View(viewmodel);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [AllowAnonymous]
        public ActionResult Register(Doctor doc)
        {
            if (!ModelState.IsValid)
            {
                return View(doc);
            }
            // The filter catches only when a doctor with this NID is already stored, and the view
            // then shows addusr's message. Any other failure, including a failed save for a new
            // NID, leaves the action as an exception.
            try
            {
                addusr(doc);
            }
            catch (Exception ex) when (DoctorExists(doc.doc_nid))
            {
                ModelState.AddModelError("", ex.Message);
                return View(doc);
            }
            return RedirectToAction("Login", "Account");
        }

        [AllowAnonymous]
        public ActionResult Login()
        {
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetNoStore();
            LoginViewModel viewmodel = new LoginViewModel();
            return View(viewmodel);
        }


        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public ActionResult Login(LoginViewModel viewmodel, string returnUrl)
        {
            if (!ModelState.IsValid)
            {

                return View(viewmodel);
            }
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetNoStore();

            // Check if the credentials belong to a Doctor
            bool isDoctor = db.Doctors.Any(x => x.doc_email == viewmodel.Email && x.doc_pass == viewmodel.Password);

            // Check if the credentials belong to an Admin
            bool isAdmin = db.Admins.Any(x => x.admin_email == viewmodel.Email && x.admin_pass == viewmodel.Password);

            // Handle Doctor logic
            if (isDoctor)
            {
                var obj = db.Doctors.FirstOrDefault(x => x.doc_email == viewmodel.Email && x.doc_pass == viewmodel.Password);
                if (obj != null)
                {
                    SignInUser(obj.doc_email, isPersistent: false); // This will also add the UserData cookie for doctor
                    Session["userid"] = obj.doc_nid;  // Storing doctor's user ID in session
                    Session["name"] = obj.doc_name;
                    Session.Timeout = 30;
                    // long.Parse throws FormatException or OverflowException when doc_nid is not a
                    // whole number within long range, after the cookie and session values are
                    // already set.
                    return RedirectToAction("Docresearchpage", "Home", new { id = long.Parse(obj.doc_nid) });
                }
            }
            // Handle Admin logic
            else if (isAdmin)
            {
                // Reached only when no doctor matched, so an email and password present in both
                // tables always sign in on the doctor path.
                var obj = db.Admins.FirstOrDefault(x => x.admin_email == viewmodel.Email && x.admin_pass == viewmodel.Password);
                if (obj != null)
                {
                    SignInUser(obj.admin_email, isPersistent: false); // This will also add the UserData cookie for admin
                    Session["userid"] = obj.admin_nid;  // Storing admin's user ID in session
                    Session["name"] = obj.admin_name;
                    Session.Timeout = 30;
                    return RedirectToAction("welcome", "Home");
                }
            }

            // If the login fails for both Doctor and Admin
            ModelState.AddModelError("", "Username or Password are incorrect");
            return View(viewmodel);
        }


        /// <summary>
        /// Builds the forms-auth cookie by hand so the user's roles can travel in the ticket's
        /// UserData.
        /// </summary>
        private void SignInUser(string email, bool isPersistent)
        {
            // Retrieve roles for the user
            var roleProvider = new UserRoleProvider();
            // Roles are joined with commas, e.g. ["Doctor","Admin"] is stored as "Doctor,Admin".
            var roles = roleProvider.GetRolesForUser(email);

            // Create a ticket that includes the roles
            var authTicket = new FormsAuthenticationTicket(
                1,
                email,
                DateTime.Now,
                DateTime.Now.AddMinutes(30),
                isPersistent,
                string.Join(",", roles) // Store roles as comma-separated
            );

            // Encrypt the ticket and create the cookie
            string encryptedTicket = FormsAuthentication.Encrypt(authTicket);
            // No Expires is set, so the browser treats this as a session cookie whatever
            // isPersistent says. The ticket inside expires 30 minutes after issue, matching
            // Session.Timeout.
            var authCookie = new HttpCookie(FormsAuthentication.FormsCookieName, encryptedTicket);

            // Add the authentication cookie to the response
            HttpContext.Response.Cookies.Add(authCookie);
        }


        private bool DoctorExists(string id)
        {

            return db.Doctors.Count(e => e.doc_nid == id) > 0;
        }

        /// <summary>
        /// Throws "This Account Already exists." when the NID is taken. Otherwise it adds the
        /// doctor and a RoleID 1 mapping, and one SaveChanges writes both rows together or neither.
        /// </summary>
        private void addusr(Doctor doc)
        {
            // Check if a doctor with the given NID already exists
            var existingDoctor = db.Doctors.FirstOrDefault(x => x.doc_nid == doc.doc_nid);

            // If the doctor exists, throw an exception
            if (existingDoctor != null)
            {
                throw new Exception("This Account Already exists.");
            }

            // If the doctor doesn't exist, proceed with registration
            if (!DoctorExists(doc.doc_nid))
            {
                // Add the new doctor to the Doctors table
                db.Doctors.Add(doc);

                // Assign the "Doctor" role to the new user
                UserRoleMapping userRoleMapping = new UserRoleMapping
                {
                    UserID = doc.doc_nid,  // Link the user to their ID
                    RoleID = 1            // 1 is the RoleID for the "Doctor" role
                };
                db.UserRoleMappings.Add(userRoleMapping);

                db.SaveChanges();
            }
            else
            {
                // If the doctor exists (double-check), throw an exception
                throw new Exception("This Account Already exists.");
            }
        }




        /// <summary>
        /// The user is looked up by User.Identity.Name, which SignInUser sets to the email. Only
        /// Doctors is searched, so a signed-in admin gets "User not found."
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> ValidatePassword(string oldPassword, string newPassword)
        {
            // Fetch the logged-in user's email
            string username = User.Identity.Name;

            // Find the doctor based on the email (username)
            var user = await db.Doctors.FirstOrDefaultAsync(d => d.doc_email == username);
            if (user == null)
            {
                return Json(new { success = false, message = "User not found." });
            }

            // Compare the plain password directly (no hashing in this case)
            if (user.doc_pass != oldPassword)
            {
                return Json(new { success = false, message = "Incorrect old password." });
            }

            // Update the password directly (no re-hashing)
            user.doc_pass = newPassword;

            // Save changes (async save recommended)
            await db.SaveChangesAsync();

            // Return success response
            return Json(new { success = true });
        }



        public ActionResult Logout()
        {
            // SignOut removes the forms cookie. Session.Clear empties the stored values but keeps
            // the same session.
            FormsAuthentication.SignOut();
            Session.Clear();
            return RedirectToAction("Login", "Account");
        }

        /// <summary>
        /// The context lives as long as the controller instance and is released with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
