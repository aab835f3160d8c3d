/*
 * Serves the doctor-facing Web API: login and registration, profile and research lookups, adding
 * and editing research entries, and reading notifications. Each action reads or writes through the
 * controller's single ProjectEntities context. Registration goes through addusr, which inserts the
 * doctor together with a role row in one SaveChanges. Research writes go through AddResearch and
 * EditFormData, whose callers check ResearchExists first so these helpers can rely on the row's
 * state. Results are mostly copied into anonymous or DTO objects, so only chosen columns reach the
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using SRPA.Models;
using Newtonsoft.Json;

namespace SRPA.Controllers
{
    public class doctorapiController : ApiController
    {
        private ProjectEntities db = new ProjectEntities();

        // GET: api/doctorapi

        [HttpGet]
        [Route("api/doctorapi/Greet")]
        public string Greet()
        {
            // Fixed string with no database access.
            return "Hello World";
        }

        [HttpGet]
        [Route("api/doctorapi/doctors")]
        [Authorize(Roles = "Doctor")]
        public List<Doctor> Doctors()
        {
            // Returns full Doctor entities for every row, and only to callers in the Doctor role.
            return db.Doctors.ToList();
        }

        [HttpPost]
        [Route("api/doctorapi/login")]
        public IHttpActionResult Login([FromBody] LoginViewModel loginModel)
        {
            // Validate the model state
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState); // Return bad request if the model is invalid
            }

            // Attempt to find the doctor by email and password
            var doctor = db.Doctors
                .SingleOrDefault(d => d.doc_email == loginModel.Email && d.doc_pass == loginModel.Password);

            // SingleOrDefault yields null for a wrong email or password, which gives 401. It
            // throws if two doctors share the same email and password.
            if (doctor == null)
            {
                return Unauthorized(); // Return unauthorized if no matching user is found
            }

            // Return a message
            var responseObject = new
            {
                User = new
                {
                    doc_nid = doctor.doc_nid,
                    doc_name = doctor.doc_name,
                    doc_phoneno = doctor.doc_phoneno,
                    doc_address = doctor.doc_address,
                    doc_email = doctor.doc_email,
                    doc_postcode = doctor.doc_postcode,
                    doc_faculty = doctor.doc_faculty,
                    doc_dept = doctor.doc_dept,
                    sntf_degree = doctor.sntf_degree
                },
                Message = "Login Succesful"
            };

            // The reply copies selected profile fields, leaving out doc_pass and doc_idpic.
            return Ok(responseObject); // Return the doctor data if login is successful
        }

        private bool DoctorExists(string id)
        {
            return db.Doctors.Count(e => e.doc_nid == id) > 0;
        }

        /// <summary>
        /// Inserts doc and a UserRoleMapping in one SaveChanges, so EF writes both rows in one
        /// transaction or neither. Both the FirstOrDefault lookup and DoctorExists must find no row
        /// with this doc_nid. Otherwise it throws, and Register sends that message to the client.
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





        [HttpPost]
        [Route("api/doctorapi/register")]
        public IHttpActionResult Register([FromBody] Doctor doctor)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The catch filter turns an exception into a 409 carrying ex.Message only while a
            // doctor with this doc_nid exists, and otherwise the exception escapes. CreatedAtRoute
            // is inside the try, so an error it raises after a successful save also meets the
            // filter and returns 409, because the row now exists.
            try
            {
                // Call addusr to validate and add user
                addusr(doctor);
                // The Location header comes from the route named DoctorApi, with the new doc_nid
                // as id.
                return CreatedAtRoute("DoctorApi", new { id = doctor.doc_nid }, doctor);
            }
            catch (Exception ex) when (DoctorExists(doctor.doc_nid))
            {
                return Content(HttpStatusCode.Conflict, new { message = ex.Message });
            }
        }



        [HttpGet]
        [Route("api/doctorapi/getdoctordata/{doctorId}")]
        public IHttpActionResult GetDoctorData(string doctorId)
        {
            var doctor = db.Doctors.Where(r => r.doc_nid == doctorId).FirstOrDefault();

            if (doctor == null)
            {
                return NotFound();
            }
            // Renames columns to short keys, for example doc_name becomes name and sntf_degree
            // becomes degree. It includes doc_idpic, which the login reply leaves out, and does
            // not copy doc_pass.
            var profile = new
            {
                id = doctor.doc_nid,
                name = doctor.doc_name,
                phoneno = doctor.doc_phoneno,
                address = doctor.doc_address,
                email = doctor.doc_email,
                postcode = doctor.doc_postcode,
                faculty = doctor.doc_faculty,
                dept = doctor.doc_dept,
                degree = doctor.sntf_degree,
                idpic = doctor.doc_idpic
            };
            return Ok(profile);
        }

        [HttpGet]
        [Route("api/doctorapi/doctor-researches/{doctorId}")]
        public IHttpActionResult GetDoctorResearches(string doctorId)
        {
            // Only researches without a prize are listed. The projection into ResearchDto runs
            // inside the query, so only these nine columns are read from the database.
            var researches = db.Researches
                .Where(r => r.doc_nid == doctorId && r.res_prize == null)
                .Select(r => new ResearchDto
                {
                    ResId = r.res_id,
                    DocNid = r.doc_nid,
                    ResName = r.res_name,
                    ResLocation = r.res_location,
                    ResUrl = r.res_url,
                    ResJourlname = r.res_jourlname,
                    ResIfactor = r.res_ifactor,
                    ResIssn = r.res_issn,
                    ResQ = r.res_q
                })
                .ToList();

            return Ok(researches);
        }

        [HttpGet]
        [Route("api/doctorapi/getresearchdata/{doctorId}/{researchId}")]
        public IHttpActionResult GetResearchData(string doctorId, int researchId)
        {
            // Fetch the specific research data based on doctor ID and research ID
            var research = db.Researches
                .FirstOrDefault(r => r.doc_nid == doctorId && r.res_id == researchId);

            // Both ids must match the same row, so a research that belongs to another doctor gives
            // 404 just like a missing one. On success, copying into an anonymous object keeps the
            // navigation properties out of the JSON.
            if (research == null)
            {
                return NotFound();
            }

            // Select only the required fields
            var researchData = new
            {
                res_id = research.res_id,
                res_doc_nid = research.doc_nid,
                res_pubdate = research.res_pubdate,
                res_name = research.res_name,
                res_location = research.res_location,
                res_url = research.res_url,
                res_jourlname = research.res_jourlname,
                res_ifactor = research.res_ifactor,
                res_issn = research.res_issn,
                res_percentage = research.res_percentage,
                res_prize = research.res_prize,
                res_q = research.res_q,
                res_time = research.res_time,
                res_reason = research.res_reason,
                res_pdf = research.res_pdf,
            };

            // Return the result as an anonymous type with the required fields
            return Ok(researchData);
        }




        /// <summary>
        /// Inserts only when no row has this res_id. Otherwise it returns without saving or
        /// signalling, so the caller's own ResearchExists check is what reports the conflict.
        /// </summary>
        private void AddResearch(Research research)
        {
            if (!ResearchExists(research.res_id))
            {
                db.Researches.Add(research);
                db.SaveChanges();
            }
        }

        private bool ResearchExists(int id)
        {
            return db.Researches.Count(e => e.res_id == id) > 0;
        }


        [HttpPost]
        [Route("api/research/add-research")]
        [ResponseType(typeof(Research))]
        public IHttpActionResult PostResearch([FromBody] Research research)
        {

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Checked first so that an existing res_id gives 409, because AddResearch would
            // otherwise skip the insert without any sign.
            if (ResearchExists(research.res_id))
            {
                return Conflict();
            }

            // Any failure in the save, or in building the link from the route named AddResearch,
            // is returned as 500 carrying the exception.
            try
            {
                AddResearch(research);
                return CreatedAtRoute("AddResearch", new { id = research.res_id }, research);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }


        }


        /// <summary>
        /// Copies eight fields onto the tracked row and saves. doc_nid, res_percentage, res_prize,
        /// res_time, res_reason and res_pdf are never taken from the body. FirstOrDefault returns
        /// null for a missing row, so callers must confirm the row exists first, as PutResearch
        /// does.
        /// </summary>
        private void EditFormData(Research research)
        {
            var existingResearch = db.Researches.Where(x => x.res_id == research.res_id).FirstOrDefault();

            // A row that already has a res_prize is left untouched and nothing is saved, yet
            // PutResearch still answers 204.
            if (existingResearch.res_prize == null)
            {
                // Update the properties of the existing research entity with the values from the edited research entity
                existingResearch.res_name = research.res_name;
                existingResearch.res_location = research.res_location;
                existingResearch.res_url = research.res_url;
                existingResearch.res_jourlname = research.res_jourlname;
                existingResearch.res_ifactor = research.res_ifactor;
                existingResearch.res_issn = research.res_issn;
                existingResearch.res_q = research.res_q;
                existingResearch.res_pubdate = research.res_pubdate;

                // Save the changes to the database
                db.SaveChanges();
            }
        }

        [HttpPut]
        [Route("api/doctorapi/edit-research/{researchId}")]
        [ResponseType(typeof(void))]
        public IHttpActionResult PutResearch(int researchId, [FromBody] Research research)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (researchId != research.res_id)
            {
                return BadRequest();
            }

            // Checked before editing so that EditFormData finds the row it reads.
            if (!ResearchExists(researchId))
            {
                return NotFound();
            }

            try
            {
                EditFormData(research);
            }
            catch (DbUpdateConcurrencyException)
            {
                // EditFormData updates only the properties it assigns, so this exception means the
                // UPDATE hit no row. A vanished row gives 404, and anything else is rethrown.
                if (!ResearchExists(researchId))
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




        [HttpGet]
        [Route("api/doctorapi/get-notifications/{resId}")]
        public IHttpActionResult GetNotifications(int resId)
        {
            // Query the notifications for the specified research ID
            var notifications = db.Notifications
                                .Where(n => n.res_id == resId)
                                .Select(n => new
                                {
                                    res_id = n.res_id,
                                    res_notification = n.res_notification,
                                    notif_time = n.notif_time
                                })
                                .ToList();

            // An empty list gives 404. Otherwise each notification comes back with only res_id,
            // its message text and notif_time.
            if (notifications == null || !notifications.Any())
            {
                return NotFound(); // Return a 404 response if no notifications found
            }

            return Ok(notifications);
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
