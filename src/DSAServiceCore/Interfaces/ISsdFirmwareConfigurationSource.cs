using System.Xml;

namespace DSAServiceCore.Interfaces
{
  /// <summary>
  /// Interface for SSD firmware configuration source
  /// </summary>
  internal interface ISsdFirmwareConfigurationSource
  {
    /// <summary>
    /// Get drive detect
    /// </summary>
    /// <returns>Drive detect</returns>
    XmlDocument GetDriveDetect();

    /// <summary>
    /// Get firmware mapping
    /// </summary>
    /// <returns>Firmware mapping</returns>
    XmlDocument GetFirmwareMapping();

    /// <summary>
    /// Get firmware tools
    /// </summary>
    /// <returns>Firmware tools</returns>
    XmlDocument GetFirmwareTools();
  }
}
