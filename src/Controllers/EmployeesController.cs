/*
 * Serves doctor pages that only read data: a list of all doctors and a view of one doctor. Both
 * load records through one entity context, which the controller owns for its lifetime and releases
 * when it is disposed.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SRPA.Models;

namespace SRPA.Controllers
{
    public class EmployeesController : Controller
    {
        private ProjectEntities db = new ProjectEntities();

        [Authorize(Roles = "Doctor")]
        // GET: Employees
        public ActionResult Index()
        {
            var doctors = db.Doctors.ToList();
            return View(doctors);
        }

        // GET: Employees/Details/5
        [Authorize(Roles = "Admin,Doctor")]
        public ActionResult Details(string id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            // Find looks the doctor up by primary key, so id must match the stored key exactly. A
            // miss returns 404 rather than an empty view.
            Doctor doctor = db.Doctors.Find(id);
            if (doctor == null)
            {
                return HttpNotFound();
            }
            return View(doctor);
        }

        [Authorize(Roles = "Employee")]
        // GET: Employees/Create
        public ActionResult Create()
        {
            return View();
        }

        /// <summary>
        /// The context is released only on explicit disposal, not during finalization.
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
