using System.Collections.Generic;
using Intel.DSA.Rules.Models.Ssd;

namespace DSAServiceCore.Interfaces
{
  /// <summary>
  /// Interface for SSD firmware configurations
  /// </summary>
  internal interface ISsdFirmwareConfiguration
  {
    /// <summary>
    /// Get drive data
    /// </summary>
    /// <returns>Drive data</returns>
    SsdDriveData GetDriveData();

    /// <summary>
    /// Get firmware map
    /// </summary>
    /// <returns>Firmware map</returns>
    SsdDriveFirmwareData GetFirmwareMap();

    /// <summary>
    /// Get firmware tools
    /// </summary>
    /// <returns>Firmware tools</returns>
    List<SsdFirmwareTool> GetFirmwareTools();
  }
}
