using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.Rules.Controllers;
using DSAServiceCore.Interfaces;

namespace DSAServiceCore.Controllers.Configuration
{
  /// <summary>
  /// SSD firmware configuration source controller for IMAS
  /// </summary>
  internal class SsdFirmwareConfigurationSourceController : ISsdFirmwareConfigurationSource
  {
    /// <summary>
    /// Configuration controller
    /// </summary>
    private readonly ConfigurationController _configurationController;

    /// <summary>
    /// Logging controller
    /// </summary>
    private readonly ILogging _logging;

    /// <summary>
    /// Drive detect file name
    /// </summary>
    private const string DRIVE_DETECT_FILE_NAME = "drive_detect_IMAS.xml";

    /// <summary>
    /// Firmware mapping file name
    /// </summary>
    private const string FIRMWARE_MAPPING_FILE_NAME = "firmware_mapping_IMAS.xml";

    /// <summary>
    /// Firmware tools file name
    /// </summary>
    private const string FIRMWARE_TOOLS_FILE_NAME = "firmware_tools_IMAS.xml";

    /// <summary>
    /// Constructor
    /// </summary>
    public SsdFirmwareConfigurationSourceController(Dictionary<string, byte[]> configurationFiles, ILogging logging)
    {
      // The first constructor argument is passed as null, so only the supplied in-memory
      // configuration files are read by name.
      _configurationController = new ConfigurationController(null, configurationFiles);
      _logging = logging;
    }

    /// <summary>
    /// Get drive detect data
    /// </summary>
    /// <returns>Drive detect data</returns>
    public XmlDocument GetDriveDetect()
    {
      // Any failure, whether a missing file or malformed XML, is logged and turned into a null
      // result, so callers must check for null rather than catch.
      try
      {
        string driveDetect = _configurationController.GetConfigurationValue(DRIVE_DETECT_FILE_NAME, Encoding.UTF8);
        XmlDocument driveDetect_xml = new XmlDocument();
        // LoadXml parses the whole string; an empty or non-XML value throws and ends up in the
        // catch below.
        driveDetect_xml.LoadXml(driveDetect);
        return driveDetect_xml;
      }
      catch (Exception ex)
      {
        _logging.TraceError("Failed to get drive detect data", ex, GetType(), nameof(GetDriveDetect));
      }

      // Null means the drive detect data could not be loaded; no partial document is ever
      // returned.
      return null;
    }

    /// <summary>
    /// Get firmware mapping
    /// </summary>
    /// <returns>Firmware mapping</returns>
    public XmlDocument GetFirmwareMapping()
    {
      try
      {
        // The file name is used as the configuration key and its bytes are decoded as UTF-8 before
        // parsing.
        string firmwareMapping = _configurationController.GetConfigurationValue(FIRMWARE_MAPPING_FILE_NAME, Encoding.UTF8);
        XmlDocument firmwareMapping_xml = new XmlDocument();
        firmwareMapping_xml.LoadXml(firmwareMapping);
        return firmwareMapping_xml;
      }
      catch (Exception ex)
      {
        _logging.TraceError("Failed to get firmware mapping data", ex, GetType(), nameof(GetFirmwareMapping));
      }
      // Null signals a failed load, the same as for drive detect data.
      return null;
    }

    /// <summary>
    /// Get firmware tools data
    /// </summary>
    /// <returns>Firmware tools data</returns>
    public XmlDocument GetFirmwareTools()
    {
      try
      {
        // The same load-and-parse pattern applies here, and a failure likewise yields null.
        string firmwareTools = _configurationController.GetConfigurationValue(FIRMWARE_TOOLS_FILE_NAME, Encoding.UTF8);
        XmlDocument firmwareTools_xml = new XmlDocument();
        firmwareTools_xml.LoadXml(firmwareTools);
        return firmwareTools_xml;
      }
      catch (Exception ex)
      {
        _logging.TraceError("Failed to get firmware tools data", ex, GetType(), nameof(GetFirmwareTools));
      }
      return null;
    }
  }
}
