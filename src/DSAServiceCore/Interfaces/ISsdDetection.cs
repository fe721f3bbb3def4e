using Intel.DSA.CommonCore.Rules.Models;
using System.Collections.Generic;

namespace DSAServiceCore.Interfaces
{
  /// <summary>
  /// Interface for SSD detection
  /// </summary>
  internal interface ISsdDetection
  {
    /// <summary>
    /// Get drives
    /// </summary>
    /// <returns>List of drives</returns>
    List<DetectedSsd> GetDrives();
  }
}
