using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Xml_report;

/// <summary>
/// Guarda la licencia activada en un archivo JSON dentro de la carpeta de datos de aplicación del
/// usuario y da el identificador de este equipo.
/// </summary>
public class LicenseStore
{
    private readonly string _licensePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "XmlAExcel", "licencia.json");

    /// <summary>
    /// Null when no licence has been saved yet.
    /// </summary>
    public LicenseData LoadLicense()
    {
        if (!File.Exists(_licensePath))
        {
            return null;
        }

        return JsonConvert.DeserializeObject<LicenseData>(File.ReadAllText(_licensePath));
    }

    public void SaveLicense(LicenseData license)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_licensePath));
        File.WriteAllText(_licensePath, JsonConvert.SerializeObject(license, Formatting.Indented));
    }

    /// <summary>
    /// Derived from the computer's name, processor count and platform, so it is the same on every
    /// call and every start, for example "3FA2-91C0-77DE-0B14".
    /// </summary>
    public string GetMachineId()
    {
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(
            $"{Environment.MachineName}|{Environment.ProcessorCount}|{Environment.OSVersion.Platform}"));
        var hex = BitConverter.ToString(hash, 0, 8).Replace("-", "");
        return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
    }
}
