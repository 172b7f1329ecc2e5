using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xml_report;

/// <summary>
/// Client of the licence server (JSON over HTTP, at the LicenseApiUrl setting). Every licence the
/// server grants is saved through the LicenseStore; a network failure is thrown to the caller.
/// </summary>
public class LicenseService
{
    private readonly LicenseStore _licenseStore;
    private readonly string _apiUrl = ConfigurationManager.AppSettings["LicenseApiUrl"];

    public LicenseService(LicenseStore licenseStore)
    {
        _licenseStore = licenseStore;
    }

    public LicenseStatus CheckLicense(LicenseData license)
    {
        var machineId = _licenseStore.GetMachineId();
        var response = Post("check", new { serial = license.Serial, rfc = license.Rfc, machineId });
        var status = response.ToObject<LicenseStatus>();
        if (status.IsValid)
        {
            SaveLicense(response, license.Serial, license.Rfc, machineId, license.ActivatedAt);
        }

        return status;
    }

    public DemoResult ActivateDemo(string machineId)
    {
        var response = Post("demo", new { machineId });
        var result = response.ToObject<DemoResult>();
        if (result.Success)
        {
            SaveLicense(response, null, null, machineId, null);
        }

        return result;
    }

    public ActivateResult ActivateSerial(string serial, string rfc, string machineId)
    {
        var response = Post("activate", new { serial, rfc, machineId });
        var result = response.ToObject<ActivateResult>();
        if (result.Success)
        {
            SaveLicense(response, serial, rfc, machineId, null);
        }

        return result;
    }

    /// <summary>
    /// IsValid when the server still holds a demo for this machine.
    /// </summary>
    public LicenseStatus TryRecoverDemo(string machineId)
    {
        var response = Post("demo/recover", new { machineId });
        var status = response.ToObject<LicenseStatus>();
        if (status.IsValid)
        {
            SaveLicense(response, null, null, machineId, null);
        }

        return status;
    }

    private JObject Post(string action, object body)
    {
        using var client = new WebClient { Encoding = Encoding.UTF8 };
        client.Headers[HttpRequestHeader.ContentType] = "application/json";
        return JObject.Parse(client.UploadString(_apiUrl.TrimEnd('/') + "/" + action, JsonConvert.SerializeObject(body)));
    }

    /// <summary>
    /// The server's answer may carry the serial (a demo's), the licence type and the expiry.
    /// </summary>
    private void SaveLicense(JObject response, string serial, string rfc, string machineId, DateTime? activatedAt)
    {
        _licenseStore.SaveLicense(new LicenseData
        {
            Serial = (string)response["serial"] ?? serial,
            Rfc = rfc,
            MachineId = machineId,
            ActivatedAt = activatedAt ?? DateTime.UtcNow,
            LicenseType = (string)response["licenseType"],
            Expires = (DateTime?)response["expires"]
        });
    }
}
