/*
 * Serves doctor records over Web API: CRUD actions on Doctors, an email and password lookup,
 * registration, a mailed six-digit code, and research and notification lookups. Every action uses
 * the single ProjectEntities context held by the controller instance, and Dispose releases it.
 * Writes go through SaveChanges. When a save fails, the action queries again through DoctorExists
 * to tell a duplicate key or a vanished row apart from other errors.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web.Http;
using System.Web.Http.Description;
using SRPA.Models;

namespace SRPA.Controllers
{
    public class docapiController : ApiController
    {
        /// <summary>
        /// Web API creates a controller for each request, so each request gets its own context,
        /// released in Dispose.
        /// </summary>
        private ProjectEntities db = new ProjectEntities();

        // GET: api/docapi
        [Authorize(Roles = "Doctor")]
        public List<Doctor> GetDoctors()
        {
            // Loads the whole Doctors table with no paging, and only callers in the Doctor role
            // reach this action.
            return db.Doctors.ToList();
        }

        // GET: api/docapi/5
        [ResponseType(typeof(Doctor))]
        public IHttpActionResult GetDoctor(string id)
        {
            // Find looks up by primary key and returns null when no row matches, which becomes a
            // 404.
            Doctor doctor = db.Doctors.Find(id);
            if (doctor == null)
            {
                return NotFound();
            }

            return Ok(doctor);
        }

        // PUT: api/docapi/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutDoctor(string id, Doctor doctor)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id and the body's doc_nid must agree, otherwise the action returns 400
            // before anything is attached to the context.
            if (id != doctor.doc_nid)
            {
                return BadRequest();
            }

            // Marking the entity Modified makes SaveChanges update every mapped column from the
            // body, so fields the client omits are written as null or default values.
            db.Entry(doctor).State = EntityState.Modified;

            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception here means the UPDATE touched no row. A doctor that no
                // longer exists gives 404, and otherwise the exception is rethrown.
                if (!DoctorExists(id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/docapi
        [ResponseType(typeof(Doctor))]
        public IHttpActionResult PostDoctor(Doctor doctor)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            db.Doctors.Add(doctor);

            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateException)
            {
                // The failed insert is reported as 409 only when a row with the same doc_nid is
                // found afterwards. Any other database error propagates.
                if (DoctorExists(doctor.doc_nid))
                {
                    return Conflict();
                }
                else
                {
                    throw;
                }
            }

            // The Location header is built from the route named DefaultApi, with id set to the new
            // doc_nid.
            return CreatedAtRoute("DefaultApi", new { id = doctor.doc_nid }, doctor);
        }

        // DELETE: api/docapi/5
        [ResponseType(typeof(Doctor))]
        public IHttpActionResult DeleteDoctor(string id)
        {
            Doctor doctor = db.Doctors.Find(id);
            if (doctor == null)
            {
                return NotFound();
            }

            db.Doctors.Remove(doctor);
            db.SaveChanges();

            return Ok(doctor);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool DoctorExists(string id)
        {
            return db.Doctors.Count(e => e.doc_nid == id) > 0;
        }



        // POST: api/docapi/login
        [HttpPost]
        [Route("api/docapi/login")]
        public IHttpActionResult Login([FromBody] LoginViewModel loginModel)
        {
            // Validate credentials
            var doctor = db.Doctors
                .SingleOrDefault(d => d.doc_email == loginModel.Email && d.doc_pass == loginModel.Password);

            // SingleOrDefault returns null when nothing matches, giving 401, and throws if more
            // than one doctor has this email and password.
            if (doctor == null)
            {
                return Unauthorized();
            }

            return Ok(doctor);
        }


        // POST: api/docapi/register
        [HttpPost]
        [Route("api/docapi/register")]
        public IHttpActionResult Register([FromBody] Doctor doctor)
        {
            // Same flow as PostDoctor but reached through an attribute route. Unlike the doctorapi
            // register, it adds no UserRoleMapping row for the new doctor.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Add the new doctor to the database
            db.Doctors.Add(doctor);

            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateException)
            {
                // Check if the doctor already exists
                if (DoctorExists(doctor.doc_nid))
                {
                    return Conflict();  // Conflict if the doctor already exists
                }
                else
                {
                    throw;
                }
            }

            // Passing controller = docapi makes the DefaultApi link point at this controller's id
            // URL for the new doctor.
            return CreatedAtRoute("DefaultApi", new { controller = "docapi", id = doctor.doc_nid }, doctor);
        }


        // POST: api/doctorapi/otpreset
        [HttpPost]
        [Route("api/doctorapi/otpreset")]
        public IHttpActionResult SendOtpReset([FromBody] otpmodel otpRequest)
        {

            // Generate OTP
            var otp = GenerateOtp();

            // Send it by mail; host, port and sender come from Web.config's mailSettings
            using (var smtp = new SmtpClient())
            {
                // Send blocks until the mail server accepts the message, and an SmtpException
                // escapes the action instead of reaching the success reply.
                smtp.Send(new MailMessage { To = { otpRequest.Email }, Subject = "OTP", Body = otp });
            }

            return Ok(new { message = "OTP sent successfully" });
        }

        private static string GenerateOtp()
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                var bytes = new byte[4];
                rng.GetBytes(bytes);
                // Four random bytes become a uint, and % 899999 maps it into 0..899998, so adding
                // 100000 always gives six digits in 100000..999998. For example, 1000000 % 899999
                // = 100001, which gives "200001".
                return (100000 + (int)(BitConverter.ToUInt32(bytes, 0) % 899999u)).ToString();
            }
        }

        // GET: api/docapi/print-research-forum/{researchId}
        [HttpGet]
        [Route("api/docapi/print-research-forum/{researchId}")]
        public IHttpActionResult PrintResearchForum(int researchId)
        {
            // Find by primary key. A missing research gives 404, and otherwise only a fixed
            // confirmation message is returned.
            var research = db.Researches.Find(researchId);
            if (research == null)
            {
                return NotFound();
            }

            return Ok(new { message = "Research forum printed successfully" });
        }

        // GET: api/docapi/research-notifications/{doctorId}/{researchId}

        [HttpGet]
        [Route("api/docapi/research-notifications/{doctorId}/{researchId}")]
        public IHttpActionResult GetResearchNotifications(string doctorId, int researchId)
        {
            // Fetch notifications related to the specified doctor and research
            var notifications = db.Notifications
                .Where(n => n.res_id == researchId && n.Research.doc_nid == doctorId)
                .ToList();

            // The query joins through n.Research, so a notification counts only if its research
            // belongs to doctorId. ToList never yields null, so the 404 means nothing matched both
            // ids.
            if (notifications == null || notifications.Count == 0)
            {
                return NotFound();
            }

            // Return the notification data to the frontend
            return Ok(notifications);
        }



        private bool ResearchExists(int id)
        {
            return db.Researches.Count(e => e.res_id == id) > 0;
        }


    }
}
