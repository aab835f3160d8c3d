/*
 * Drives the MVC pages the way a browser does. The browser client keeps the sign-in cookie between
 * requests, Submit fetches each form first to copy its anti-forgery token, and PathOf reads where
 * redirects ended. Tests check landing paths and page text, and confirm stored rows with Sql.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Xunit;

namespace SRPA.Tests;

public class PageTests : ProgramTest
{
    // A browser-like client: it keeps cookies and follows redirects.
    readonly HttpClient browser = new(new HttpClientHandler { CookieContainer = new() }) { BaseAddress = new Uri($"http://127.0.0.1:{ProgramFixture.Port}/") };

    // Opens the form at path and posts it with the anti-forgery token read from it.
    async Task<HttpResponseMessage> Submit(string path, params (string, string)[] fields)
    {
        var form = await browser.GetStringAsync(path);
        // The pattern expects the hidden token field's attributes in the order name, type, value.
        var token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        // The form token is checked against the anti-forgery cookie that the GET above stored, and
        // the container sends that cookie back with the post.
        var values = fields.Select(f => KeyValuePair.Create(f.Item1, f.Item2)).Append(KeyValuePair.Create("__RequestVerificationToken", token));
        return await browser.PostAsync(path, new FormUrlEncodedContent(values));
    }

    Task<HttpResponseMessage> Login(string email, string password) => Submit("Account/Login", ("Email", email), ("Password", password));

    Task<HttpResponseMessage> RegisterOnPage(string nid, string name) =>
        Submit("Account/Register", ("doc_nid", nid), ("doc_name", name), ("doc_email", nid + "@srpa.test"), ("doc_pass", "pw1"));

    /// <summary>
    /// Redirects are followed, so the response's request is the last one sent and this gives the
    /// path the browser landed on.
    /// </summary>
    static string PathOf(HttpResponseMessage response) => response.RequestMessage.RequestUri.PathAndQuery;

    /// <summary>
    /// Registers a fresh doctor on the page, signs in, checks the landing page and leaves the
    /// browser signed in as that doctor.
    /// </summary>
    async Task<string> SignedInDoctor()
    {
        var nid = NewNid();
        await RegisterOnPage(nid, "Dr" + nid);
        Assert.Equal("/Home/Docresearchpage/" + nid, PathOf(await Login(nid + "@srpa.test", "pw1")));
        return nid;
    }

    [Fact]
    public async Task Public_pages_open_without_sign_in()
    {
        var home = await browser.GetStringAsync("");
        Assert.Contains("href=\"/Account/Register\"", home);
        Assert.Contains("href=\"/Home/termsandconditions\"", home);
        Assert.Contains("Terms and conditions", await browser.GetStringAsync("Home/termsandconditions"));
        var nid = NewNid();
        await Register(nid);
        // The doctor's public data page opens without sign-in.
        Assert.Contains("Dr" + nid, await browser.GetStringAsync("Home/Doctorpdata/" + nid));
    }

    [Fact]
    public async Task Register_then_login_lands_on_the_research_page_and_a_taken_nid_stores_nothing()
    {
        var nid = NewNid();
        Assert.Equal("/Account/Login", PathOf(await RegisterOnPage(nid, "First")));
        Assert.Equal("1", Sql("SELECT RoleID FROM UserRoleMappings WHERE UserID = :p0", nid));
        Assert.Equal("/Home/Docresearchpage/" + nid, PathOf(await Login(nid + "@srpa.test", "pw1")));
        Assert.Contains("First", await browser.GetStringAsync("Home/Doctordata/" + nid));

        // A taken nid re-renders the form with 200 and the message. group_concat returns just
        // First only if that nid still has one row with its first name.
        var taken = await RegisterOnPage(nid, "Second");
        Assert.Equal(HttpStatusCode.OK, taken.StatusCode);
        Assert.Contains("This Account Already exists.", await taken.Content.ReadAsStringAsync());
        Assert.Equal("First", Sql("SELECT group_concat(doc_name) FROM Doctors WHERE doc_nid = :p0", nid));
    }

    [Fact]
    public async Task Login_refuses_wrong_or_missing_credentials()
    {
        var nid = NewNid();
        await Register(nid);
        Assert.Contains("Username or Password are incorrect", await (await Login(nid + "@srpa.test", "wrong")).Content.ReadAsStringAsync());
        // An empty password gets the required-field message instead of the login failure.
        Assert.Contains("The Password field is required.", await (await Login(nid + "@srpa.test", "")).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Logout_sends_pages_back_to_login()
    {
        var nid = await SignedInDoctor();
        Assert.Equal("/Account/Login", PathOf(await browser.GetAsync("Account/Logout")));
        // After logout, the research page sends the browser to login with a ReturnUrl.
        Assert.StartsWith("/Account/Login?ReturnUrl=", PathOf(await browser.GetAsync("Home/Docresearchpage/" + nid)));
    }

    [Fact]
    public async Task Changed_password_works_at_the_next_login()
    {
        var nid = await SignedInDoctor();
        // Posts the change as a plain form with no anti-forgery token, relying on the sign-in
        // cookie.
        var change = (string old) => browser.PostAsync("Account/ValidatePassword",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["oldPassword"] = old, ["newPassword"] = "pw2" }));
        Assert.Contains("Incorrect old password.", await (await change("wrong")).Content.ReadAsStringAsync());
        // With the right old password the answer is JSON with success true, and the next login
        // with pw2 reaches the research page.
        Assert.Contains("\"success\":true", await (await change("pw1")).Content.ReadAsStringAsync());
        Assert.Equal("/Home/Docresearchpage/" + nid, PathOf(await Login(nid + "@srpa.test", "pw2")));
    }

    [Fact]
    public async Task Add_research_stores_a_pdf_and_refuses_other_files()
    {
        var nid = await SignedInDoctor();
        Assert.Contains("href=\"/Home/AddResearch/" + nid + "\"", await browser.GetStringAsync("Home/Docresearchpage/" + nid));
        Assert.Contains($"name=\"doc_nid\" type=\"hidden\" value=\"{nid}\"", await browser.GetStringAsync("Home/AddResearch/" + nid));

        // Builds the multipart research form. A null fileName leaves out the file part, which the
        // page must refuse just as it refuses a non-PDF.
        HttpContent Form(string fileName, string type)
        {
            var form = new MultipartFormDataContent { { new StringContent(nid), "doc_nid" }, { new StringContent("Paper" + nid), "res_name" },
                { new StringContent("2025-01-02"), "res_pubdate" }, { new StringContent("1.5"), "res_ifactor" }, { new StringContent("2"), "res_q" } };
            if (fileName == null) return form;
            var file = new ByteArrayContent("%PDF-1.4"u8.ToArray());
            file.Headers.ContentType = new MediaTypeHeaderValue(type);
            form.Add(file, "uploadedFile", fileName);
            return form;
        }
        // Each refused post re-renders the form with the error and keeps the hidden doc_nid value,
        // and the count check then shows nothing was stored.
        foreach (var refused in new[] { Form("notes.txt", "text/plain"), Form(null, null) })
        {
            var page = await (await browser.PostAsync("Home/AddResearch/" + nid, refused)).Content.ReadAsStringAsync();
            Assert.Contains("Please upload a valid PDF file.", page);
            Assert.Contains($"value=\"{nid}\"", page);
        }
        Assert.Equal("0", Sql("SELECT count(*) FROM Researches WHERE doc_nid = :p0", nid));

        var added = await browser.PostAsync("Home/AddResearch/" + nid, Form("paper.pdf", "application/pdf"));
        Assert.Contains("File uploaded successfully.", await added.Content.ReadAsStringAsync());
        var pdf = Sql("SELECT res_pdf FROM Researches WHERE doc_nid = :p0", nid);
        // The stored name keeps the uploaded file name as its tail, and that file must exist under
        // src/uploads/pdfs.
        Assert.EndsWith("_paper.pdf", pdf);
        Assert.True(File.Exists(Path.Combine(ProgramFixture.Root, "src/uploads/pdfs", pdf)));
        Assert.Contains("Paper" + nid, await browser.GetStringAsync("Home/Docresearchpage/" + nid));
    }

    [Fact]
    public async Task Admin_lands_on_welcome_and_sees_details_but_not_the_doctor_list()
    {
        var nid = NewNid();
        await Register(nid);
        // The admin shares its nid with a registered doctor, so the Details page for that nid has
        // a doctor to show.
        Sql("INSERT INTO Admins (admin_nid, admin_name, admin_email, admin_pass) VALUES (:p0, :p1, :p2, :p3)", nid, "admin", nid + "@admin.test", "apw");
        var welcome = await Login(nid + "@admin.test", "apw");
        Assert.Equal("/Home/welcome", PathOf(welcome));
        Assert.Contains("Welcome admin", await welcome.Content.ReadAsStringAsync());
        Assert.Contains("Dr" + nid, await browser.GetStringAsync("Employees/Details/" + nid));
        // The Employees list redirects the admin to login, so that page needs a role the admin
        // lacks.
        Assert.StartsWith("/Account/Login?ReturnUrl=", PathOf(await browser.GetAsync("Employees")));
    }

    [Fact]
    public async Task Employee_pages_follow_the_roles()
    {
        var nid = await SignedInDoctor();
        Assert.Contains("Dr" + nid, await browser.GetStringAsync("Employees"));
        foreach (var list in new[] { "api/docapi", "api/doctorapi/doctors" })
            Assert.Contains($"\"doc_nid\":\"{nid}\"", await browser.GetStringAsync(list));
        // Details gives 400 without an id and 404 for the unknown id 0.
        Assert.Equal(HttpStatusCode.BadRequest, (await browser.GetAsync("Employees/Details")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await browser.GetAsync("Employees/Details/0")).StatusCode);
        // Create needs more than the doctor role, so the browser is sent to login.
        Assert.StartsWith("/Account/Login?ReturnUrl=", PathOf(await browser.GetAsync("Employees/Create")));

        // Roles are copied into the forms ticket at sign-in, so the added RoleID 2 takes effect
        // only after this new login.
        Sql("INSERT INTO UserRoleMappings (UserID, RoleID) VALUES (:p0, 2)", nid);
        await Login(nid + "@srpa.test", "pw1");
        Assert.Equal("/Employees/Create", PathOf(await browser.GetAsync("Employees/Create")));
    }
}
