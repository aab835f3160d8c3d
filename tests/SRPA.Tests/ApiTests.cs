/*
 * Tests the JSON API over HTTP against the running program. Each test makes its own nid with
 * NewNid so tests don't collide in the shared database. Most tests register that doctor first,
 * then check status codes and bodies and, through Sql, the stored rows.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace SRPA.Tests;

public class ApiTests : ProgramTest
{
    /// <summary>
    /// JsonElement.GetProperty matches names case-sensitively, so each key read here must match the
    /// server's casing, such as res_id and ResId.
    /// </summary>
    async Task<JsonElement> Json(HttpResponseMessage response) => await response.Content.ReadFromJsonAsync<JsonElement>();

    /// <summary>
    /// Adds a research and returns its new res_id. A non-null prize marks it prized, and the tests
    /// expect prized research to be left out of the list and to keep its fields when edited. The
    /// Created check stops the caller when the add fails.
    /// </summary>
    async Task<int> AddResearch(string nid, int? prize = null)
    {
        var response = await Client.PostAsJsonAsync("api/research/add-research",
            new { doc_nid = nid, res_name = "R" + nid, res_pubdate = "2025-01-02", res_ifactor = 1.5, res_q = 2, res_prize = prize });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await Json(response)).GetProperty("res_id").GetInt32();
    }

    [Fact]
    public async Task Greet_answers_hello_world()
    {
        // The body is a JSON string, so the expected text keeps its quotes.
        Assert.Equal("\"Hello World\"", await Client.GetStringAsync("api/doctorapi/Greet"));
    }

    [Fact]
    public async Task Register_stores_a_doctor_with_the_doctor_role_once()
    {
        var nid = NewNid();
        var created = await Register(nid);
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        Assert.DoesNotContain("pw1", await created.Content.ReadAsStringAsync());
        // The doctor list needs sign-in, and this client holds no cookie, so it gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.GetAsync("api/doctorapi/doctors")).StatusCode);
        // An output of "1" means exactly one mapping row with RoleID 1; a second row would add
        // another line.
        Assert.Equal("1", Sql("SELECT RoleID FROM UserRoleMappings WHERE UserID = :p0", nid));

        var again = await Register(nid);
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);
        Assert.Equal("This Account Already exists.", (await Json(again)).GetProperty("message").GetString());
    }

    [Fact]
    public async Task Doctorapi_login_checks_the_credentials()
    {
        var nid = NewNid();
        await Register(nid);
        var ok = await Client.PostAsJsonAsync("api/doctorapi/login", new { Email = nid + "@srpa.test", Password = "pw1" });
        // This login wraps the doctor in a User property, while api/docapi/login returns the
        // doctor at the top level.
        Assert.Equal(nid, (await Json(ok)).GetProperty("User").GetProperty("doc_nid").GetString());
        Assert.DoesNotContain("pw1", await ok.Content.ReadAsStringAsync());
        var wrong = await Client.PostAsJsonAsync("api/doctorapi/login", new { Email = nid + "@srpa.test", Password = "no" });
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        // A body without Password is refused as a bad request, not as a failed login.
        var missing = await Client.PostAsJsonAsync("api/doctorapi/login", new { Email = nid + "@srpa.test" });
        Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
    }

    [Fact]
    public async Task Doctor_data_is_found_by_nid()
    {
        var nid = NewNid();
        await Register(nid);
        var data = await Client.GetAsync("api/doctorapi/getdoctordata/" + nid);
        Assert.Equal("Dr" + nid, (await Json(data)).GetProperty("name").GetString());
        Assert.DoesNotContain("pw1", await data.Content.ReadAsStringAsync());
        // NewNid counts up from the clock's milliseconds, so it never yields 0 and this lookup
        // finds nothing.
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("api/doctorapi/getdoctordata/0")).StatusCode);
    }

    [Fact]
    public async Task Researches_are_added_read_and_listed_without_prized_ones()
    {
        var nid = NewNid();
        await Register(nid);
        var open = await AddResearch(nid);
        var prized = await AddResearch(nid, prize: 1);

        // Research data is looked up by nid and res_id together, so a real id paired with nid 0
        // gives 404.
        var data = await Json(await Client.GetAsync($"api/doctorapi/getresearchdata/{nid}/{open}"));
        Assert.Equal("R" + nid, data.GetProperty("res_name").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"api/doctorapi/getresearchdata/0/{open}")).StatusCode);

        // The list holds only the open research, keyed ResId, while the SQL check shows the prized
        // one is still stored.
        var listed = await Json(await Client.GetAsync("api/doctorapi/doctor-researches/" + nid));
        Assert.Equal(new[] { open }, listed.EnumerateArray().Select(r => r.GetProperty("ResId").GetInt32()));
        Assert.Contains(prized.ToString(), Sql("SELECT res_id FROM Researches WHERE doc_nid = :p0", nid));
    }

    [Fact]
    public async Task Edit_research_updates_only_researches_without_a_prize()
    {
        var nid = NewNid();
        await Register(nid);
        // Each pair is a res_id and the name expected after the edit. The open research takes New
        // and the prized one keeps its first name, though both PUTs answer 204.
        foreach (var (id, expected) in new[] { (await AddResearch(nid), "New"), (await AddResearch(nid, prize: 1), "R" + nid) })
        {
            var edited = new { res_id = id, res_name = "New", res_pubdate = "2025-02-03", res_ifactor = 3, res_q = 1 };
            Assert.Equal(HttpStatusCode.NoContent, (await Client.PutAsJsonAsync($"api/doctorapi/edit-research/{id}", edited)).StatusCode);
            Assert.Equal(expected, Sql("SELECT res_name FROM Researches WHERE res_id = :p0", id));
            // A route id that differs from res_id in the body gives 400, even when id + 1 is
            // another stored research.
            Assert.Equal(HttpStatusCode.BadRequest, (await Client.PutAsJsonAsync($"api/doctorapi/edit-research/{id + 1}", edited)).StatusCode);
        }
    }

    [Fact]
    public async Task Notifications_are_listed_per_research()
    {
        var nid = NewNid();
        await Register(nid);
        var id = await AddResearch(nid);
        // Both notification routes answer 404 while the research has no notifications.
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"api/doctorapi/get-notifications/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"api/docapi/research-notifications/{nid}/{id}")).StatusCode);
        // The row is written straight into the database, stamped with SQLite's current time.
        Sql("INSERT INTO Notifications (res_id, res_notification, notif_time) VALUES (:p0, :p1, datetime('now'))", id, "checked");

        var listed = await Json(await Client.GetAsync($"api/doctorapi/get-notifications/{id}"));
        Assert.Equal("checked", listed[0].GetProperty("res_notification").GetString());
        var entities = await Json(await Client.GetAsync($"api/docapi/research-notifications/{nid}/{id}"));
        Assert.Equal(id, entities[0].GetProperty("res_id").GetInt32());
    }

    [Fact]
    public async Task Docapi_creates_reads_updates_and_deletes_doctors()
    {
        var nid = NewNid();
        // Both creation paths are tried. The first doctor's nid is kept for the update and delete
        // checks below, and the second doctor gets a fresh nid.
        foreach (var path in new[] { "api/docapi", "api/docapi/register" })
        {
            var doctor = Doctor(path == "api/docapi" ? nid : NewNid());
            var created = await Client.PostAsJsonAsync(path, doctor);
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            // The Location header must end with the new doctor's route under api/docapi.
            Assert.EndsWith("/api/docapi/" + (await Json(created)).GetProperty("doc_nid").GetString(), created.Headers.Location.ToString());
            Assert.Equal(HttpStatusCode.Conflict, (await Client.PostAsJsonAsync(path, doctor)).StatusCode);
        }
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.GetAsync("api/docapi")).StatusCode);

        var renamed = new { doc_nid = nid, doc_name = "Renamed", doc_email = nid + "@srpa.test", doc_pass = "pw1" };
        // The PUT succeeds when the route nid matches doc_nid in the body; api/docapi/0 gives 400.
        Assert.Equal(HttpStatusCode.NoContent, (await Client.PutAsJsonAsync("api/docapi/" + nid, renamed)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PutAsJsonAsync("api/docapi/0", renamed)).StatusCode);
        // This request asks for XML, yet the answer is JSON because WebApiConfig removes the XML
        // formatter.
        var read = new HttpRequestMessage(HttpMethod.Get, "api/docapi/" + nid) { Headers = { { "Accept", "application/xml" } } };
        var renamedRead = await (await Client.SendAsync(read)).Content.ReadAsStringAsync();
        Assert.Contains("\"doc_name\":\"Renamed\"", renamedRead);
        Assert.DoesNotContain("pw1", renamedRead);

        // The first delete answers 200, and after it both delete and read give 404.
        Assert.Equal(HttpStatusCode.OK, (await Client.DeleteAsync("api/docapi/" + nid)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.DeleteAsync("api/docapi/" + nid)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("api/docapi/" + nid)).StatusCode);
    }

    [Fact]
    public async Task Docapi_login_checks_the_credentials()
    {
        var nid = NewNid();
        await Register(nid);
        var ok = await Client.PostAsJsonAsync("api/docapi/login", new { Email = nid + "@srpa.test", Password = "pw1" });
        Assert.Equal(nid, (await Json(ok)).GetProperty("doc_nid").GetString());
        var wrong = await Client.PostAsJsonAsync("api/docapi/login", new { Email = nid + "@srpa.test", Password = "no" });
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
    }

    [Fact]
    public async Task Otp_reset_mails_a_code_to_the_address_asked_for()
    {
        var email = NewNid() + "@srpa.test";
        var response = await Client.PostAsJsonAsync("api/doctorapi/otpreset", new { Email = email });
        Assert.Equal("OTP sent successfully", (await Json(response)).GetProperty("message").GetString());
        // The mail the program sends is read back from smtp.log in the run folder for this port.
        var log = Path.Combine(ProgramFixture.Root, $"run/{ProgramFixture.Port}/smtp.log");
        // The pattern wants the To line with the exact address, with Regex.Escape keeping its dots
        // literal, followed later by an empty line and then a six-digit code. In the interpolated
        // string {{6}} becomes {6}, and Singleline lets .*? span lines.
        Assert.Matches(new Regex($"b'To: {Regex.Escape(email)}'.*?b''\\s+b'\\d{{6}}'", RegexOptions.Singleline), File.ReadAllText(log));
    }

    [Fact]
    public async Task Print_research_forum_needs_an_existing_research()
    {
        var nid = NewNid();
        await Register(nid);
        var id = await AddResearch(nid);
        // Printing the forum answers 200 for a stored research and 404 for id 0.
        Assert.Equal(HttpStatusCode.OK, (await Client.GetAsync($"api/docapi/print-research-forum/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("api/docapi/print-research-forum/0")).StatusCode);
    }
}
