/*
 * Serves the public landing and terms pages, doctor and research pages keyed by a doctor's numeric
 * id, and a form that adds a research record with a required PDF. The class-level Authorize
 * requires sign-in for every action not marked AllowAnonymous. Each data action turns the long id
 * into a string before querying, so the lambda only compares doc_nid against a string. One context
 * serves all actions and is released on disposal.
 */
using SRPA.Models;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SRPA.Controllers
{
    [Authorize]
    public class HomeController : Controller
    {
        ProjectEntities db = new ProjectEntities();
        [AllowAnonymous]
        public ActionResult Index()
        {
            // These cache headers make browsers and proxies fetch the page again instead of
            // serving a stored copy.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetNoStore();
            return View();
        }

        [Authorize(Roles = "Admin,Doctor")]
        public ActionResult welcome()
        {
            
            return View();
        }

        public ActionResult Docresearchpage(long id)
        {
            string strid = id.ToString();
            // Keeps only this doctor's research that has no prize set. For example, id 123 matches
            // rows whose doc_nid is "123".
            var r = db.Researches.Where(x => x.doc_nid == strid).Where(x => x.res_prize == null).ToList();
            return View(r);
        }

        public ActionResult Doctordata(long id)
        {
            string strid = id.ToString();
            // FirstOrDefault yields null when no doctor matches, and the view receives that null
            // model.
            var r = db.Doctors.Where(x => x.doc_nid == strid).FirstOrDefault();
            return View(r);
        }
        /// <summary>
        /// Runs the same lookup as Doctordata but is open to visitors who have not signed in.
        /// </summary>
        [AllowAnonymous]
        public ActionResult Doctorpdata(long id)
        {
            string strid = id.ToString();
            var r = db.Doctors.Where(x => x.doc_nid == strid).FirstOrDefault();
            return View(r);
        }
        [AllowAnonymous]
        public ActionResult termsandconditions()
        {
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetNoStore();
            return View();
        }

        public ActionResult AddResearch(Int64 id)
        {
            string strid = id.ToString();
            var r = db.Doctors.Where(x => x.doc_nid == strid).FirstOrDefault();
            return View(r);
        }

        [HttpPost]
        public ActionResult AddResearch(Research research, HttpPostedFileBase uploadedFile)
        {
            // The model is validated before any file checks. An invalid model sends the posted
            // research back to the form.
            if (ModelState.IsValid)
            {
                // Check if a file has been uploaded
                if (uploadedFile != null && uploadedFile.ContentLength > 0)
                {
                    // Check if the file is a PDF
                    if (uploadedFile.ContentType == "application/pdf" &&
                        string.Equals(Path.GetExtension(Path.GetFileName(uploadedFile.FileName)), ".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        // Retrieve the file name and combine it with a unique identifier and user information
                        string fileName = Path.GetFileName(uploadedFile.FileName);
                        // The saved name joins the user name, a timestamp to the second and the
                        // original name. For example, user u1 uploading report.pdf at 14:05:09
                        // gives u1_yyyyMMdd140509_report.pdf, with the date digits filled in.
                        string uniqueFileName = User.Identity.Name + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + fileName;

                        // Specify the directory where you want to save the uploaded file
                        string filePath = Path.Combine(Server.MapPath("~/uploads/pdfs"), uniqueFileName);

                        // Show the message.
                        TempData["SuccessMessage"] = "File uploaded successfully.";

                        // Save the file to the specified directory
                        uploadedFile.SaveAs(filePath);
                        // Only the generated file name is stored on the record. The folder is
                        // implied by ~/uploads/pdfs.
                        research.res_pdf = uniqueFileName;
                    }
                    else
                    {
                        // If the uploaded file is not a PDF, show an error message
                        ModelState.AddModelError("", "Please upload a valid PDF file.");
                        // Both file-failure paths return the view with no model and leave the
                        // error in ModelState for display.
                        return View();
                    }
                }
                else
                {
                    // If no file is uploaded, show an error message
                    ModelState.AddModelError("", "Please upload a valid PDF file.");
                    return View();
                }

                // The record is added only after SaveAs returns, so each research added here
                // carries the saved file's name.
                db.Researches.Add(research);
                db.SaveChanges();
                // Redirecting after the post stops a browser refresh from submitting the form
                // again.
                return RedirectToAction("Index");
            }
            return View(research);
        }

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
