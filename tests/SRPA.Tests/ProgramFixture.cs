/*
 * Starts the program once for every test in the program collection, waits until it answers and
 * stops it afterwards. ProgramTest gives each test a client on that port, run-unique nids and
 * direct SQL on the program's database file.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using Xunit;

namespace SRPA.Tests;

// Starts the program with start.sh on a port of its own and stops it after the run.
public class ProgramFixture : IDisposable
{
    public const int Port = 18080;
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    readonly Process program;

    public ProgramFixture()
    {
        var start = new ProcessStartInfo("bash", Path.Combine(Root, "start.sh"));
        start.Environment["PORT"] = Port.ToString();
        program = Process.Start(start);
        using var client = new HttpClient();
        var deadline = DateTime.Now.AddMinutes(3);
        while (!Answers(client))
        {
            // Stops waiting after three minutes or once start.sh exits.
            if (DateTime.Now > deadline || program.HasExited) throw new Exception("the program did not start");
            Thread.Sleep(500);
        }
    }

    static bool Answers(HttpClient client)
    {
        try
        {
            // .Result wraps a refused connection in AggregateException, which counts as not ready
            // yet, and a non-success status also keeps the loop polling.
            return client.GetAsync($"http://127.0.0.1:{Port}/api/doctorapi/Greet").Result.IsSuccessStatusCode;
        }
        catch (AggregateException)
        {
            return false;
        }
    }

    /// <summary>
    /// Kill(true) ends the whole process tree, including the server that bash started.
    /// </summary>
    public void Dispose() => program.Kill(true);

    /// <summary>
    /// Recurses up the parent folders; if no folder holds start.sh, GetDirectoryName reaches null
    /// and Path.Combine throws.
    /// </summary>
    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "start.sh")) ? dir : FindRoot(Path.GetDirectoryName(dir));
}

/// <summary>
/// Test classes in this collection share one fixture, and xUnit runs them one after another.
/// </summary>
[CollectionDefinition("program")]
public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

[Collection("program")]
public abstract class ProgramTest
{
    /// <summary>
    /// Seeded from the clock so nids differ from earlier runs on the same database; a seed of 5000
    /// gives 5001, then 5002, even across threads.
    /// </summary>
    static long last = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    protected readonly HttpClient Client = new() { BaseAddress = new Uri($"http://127.0.0.1:{ProgramFixture.Port}/") };

    // A NID unique to the run, numeric as the login expects.
    protected static string NewNid() => Interlocked.Increment(ref last).ToString();

    protected static object Doctor(string nid) =>
        new { doc_nid = nid, doc_name = "Dr" + nid, doc_email = nid + "@srpa.test", doc_pass = "pw1" };

    protected Task<HttpResponseMessage> Register(string nid) => Client.PostAsJsonAsync("api/doctorapi/register", Doctor(nid));

    // Runs SQL on the program's database with sqlite3, each value bound as a parameter :p0, :p1, ...
    protected static string Sql(string sql, params object[] values)
    {
        var run = new ProcessStartInfo("sqlite3") { RedirectStandardOutput = true };
        run.ArgumentList.Add(Path.Combine(ProgramFixture.Root, "src/App_Data/SRPA.db"));
        // sqlite3 runs its extra arguments in order, so the .param set lines bind :p0, :p1 before
        // the statement runs.
        for (var i = 0; i < values.Length; i++) run.ArgumentList.Add($".param set :p{i} {values[i]}");
        run.ArgumentList.Add(sql);
        using var sqlite = Process.Start(run);
        // Output is read to the end before WaitForExit so a full pipe can't stall sqlite3, and
        // rows come back one per line.
        var output = sqlite.StandardOutput.ReadToEnd().Trim();
        sqlite.WaitForExit();
        Assert.Equal(0, sqlite.ExitCode);
        return output;
    }
}
