using System;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Xml_report.Tests;

/// <summary>
/// LicenseService against the test's own loopback server at the LicenseApiUrl of App.config.
/// That server only ever refuses. The store reads from a temporary folder.
/// </summary>
public class LicenseServiceTests
{
    /// <summary>
    /// This port must match LicenseApiUrl in the tests' App.config.
    /// </summary>
    private const string ServerPrefix = "http://127.0.0.1:18731/";

    public LicenseServiceTests()
    {
        // xUnit builds a new instance for every test, so each test gets an empty store.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestData.NewFolder());
    }

    [Fact]
    public void RefusedActivationGivesTheServerMessageAndSavesNothing()
    {
        var store = new LicenseStore();
        var service = new LicenseService(store);
        // All three endpoints get the same refusal.
        using var server = new LoopbackServer(ServerPrefix, _ => "{\"success\":false,\"isValid\":false,\"message\":\"Código no válido.\"}");

        var serial = service.ActivateSerial("ABC-123", "", store.GetMachineId());
        var demo = service.ActivateDemo(store.GetMachineId());
        var recovery = service.TryRecoverDemo(store.GetMachineId());

        Assert.Equal((false, "Código no válido."), (serial.Success, serial.Message));
        Assert.Equal((false, "Código no válido."), (demo.Success, demo.Message));
        Assert.False(recovery.IsValid);
        // A refused activation leaves no licence on disk.
        Assert.Null(store.LoadLicense());
        Assert.Equal(new[] { "/api/license/activate", "/api/license/demo", "/api/license/demo/recover" },
            server.Requests.ConvertAll(r => r.Path));
        var body = JObject.Parse(server.Requests[0].Body);
        Assert.Equal(("ABC-123", store.GetMachineId()), ((string)body["serial"], (string)body["machineId"]));
    }

    [Fact]
    public void UnreachableServerThrows()
    {
        var store = new LicenseStore();
        var service = new LicenseService(store);

        // With no server listening, the WebException escapes instead of being returned as a
        // result.
        Assert.Throws<WebException>(() => service.ActivateSerial("ABC-123", "", store.GetMachineId()));
        Assert.Throws<WebException>(() => service.CheckLicense(new LicenseData { Serial = "ABC-123" }));
    }

    [Fact]
    public void MachineIdIsTheSameOnEveryCallAndStart()
    {
        var id = new LicenseStore().GetMachineId();

        Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){3}$", id);
        // A second store yields the same id as the first.
        Assert.Equal(id, new LicenseStore().GetMachineId());
    }
}
