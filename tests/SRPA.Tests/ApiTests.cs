using Xunit;

namespace SRPA.Tests;

public class ApiTests : ProgramTest
{
    [Fact]
    public async Task Greet_answers_hello_world()
    {
        Assert.Equal("\"Hello World\"", await Client.GetStringAsync("api/doctorapi/Greet"));
    }

    [Fact]
    public async Task Doctors_lists_a_registered_doctor()
    {
        var nid = NewNid();
        await Register(nid);
        Assert.Contains($"\"doc_nid\":\"{nid}\"", await Client.GetStringAsync("api/doctorapi/doctors"));
    }
}
