/*
 * Reads the "irmfuu-results.json" configuration entry, parses it as a JSON object whose values are
 * per-drive property maps, and turns each map into a DetectedSsd. GetDrives drives this flow and
 * calls GetStringValue for each property, so missing, null or blank properties end up as null.
 * Malformed JSON is logged and rethrown instead of being swallowed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.Rules.Controllers;
using DSAServiceCore.Interfaces;

namespace Intel.DSA.Rules.Controllers.Detection
{
  /// <summary>
  /// SSD detection controller
  /// </summary>
  internal class SsdDetectionController : ISsdDetection
  {
    /// <summary>
    /// Logging controller
    /// </summary>
    private readonly ILogging _logging;

    /// <summary>
    /// Configurations controller
    /// </summary>
    private readonly ConfigurationController _configurationController;

    /// <summary>
    /// Constructor
    /// </summary>
    public SsdDetectionController(Dictionary<string, byte[]> configurationFiles, ILogging logging)
    {
      _logging = logging;
      _configurationController = new ConfigurationController(null, configurationFiles);
    }

    /// <summary>
    /// Get local drives
    /// </summary>
    /// <returns>Local drives</returns>
    public List<DetectedSsd> GetDrives()
    {
      string result = _configurationController.GetConfigurationValue("irmfuu-results.json", Encoding.UTF8);

      Dictionary<string, Dictionary<string, object>> irmfuu_data;
      try
      {
        // Only the values of the outer object are used later; the outer keys are ignored.
        irmfuu_data = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, object>>>(result);
      }
      catch (JsonException)
      {
        // The raw text goes into the trace so the bad input can be seen, and the exception still
        // reaches the caller.
        _logging?.TraceError("Bad IRMFUU JSON: " + result, GetType(), nameof(GetDrives));
        throw;
      }

      List<DetectedSsd> drives = new List<DetectedSsd>();

      // A JSON document that is just null deserializes to null, and this check then leaves the
      // list empty.
      if (irmfuu_data?.Values != null)
      {
        foreach (Dictionary<string, object> drive_data in irmfuu_data.Values)
        {
          DetectedSsd detected_ssd = new DetectedSsd
          {
            DeviceName = GetStringValue(drive_data, "ModelNumber"),
            DevicePath = GetStringValue(drive_data, "DevicePath"),
            DeviceNameDisplay = GetStringValue(drive_data, "ProductFamily"),
            InstalledFirmwareVersion = GetStringValue(drive_data, "Firmware"),
            SerialNumber = GetStringValue(drive_data, "SerialNumber")
          };

          if (detected_ssd.DevicePath != null)
          {
            // Each pair of backslash characters becomes one, so a path written as a\\b is stored
            // as a\b.
            detected_ssd.DevicePath = detected_ssd.DevicePath.Replace("\\\\", "\\");
          }

          drives.Add(detected_ssd);
        }
      }

      return drives;
    }

    /// <summary>
    /// Get string value
    /// </summary>
    /// <param name="values">Values</param>
    /// <param name="name">Name</param>
    /// <returns>String value</returns>
    private static string GetStringValue(Dictionary<string, object> values, string name)
    {
      if (values.ContainsKey(name))
      {
        // With object as the value type, each JSON value arrives as a JsonElement, so ToString
        // gives a string's text or a number's raw form, such as 5 becoming "5".
        string value = values[name]?.ToString();
        // Empty or whitespace-only text counts as missing.
        if (!string.IsNullOrWhiteSpace(value))
        {
          return value;
        }
      }

      return null;
    }
  }
}
