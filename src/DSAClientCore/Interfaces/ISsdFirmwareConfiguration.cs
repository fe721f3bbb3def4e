/*
 * Declares two internal contracts for SSD firmware data: one source returns raw XML documents for
 * drive detection, firmware mapping and tools, and one configuration returns typed drive data,
 * firmware map and tool list.
 */
using Intel.DSA.Rules.Models.Ssd;
using System.Collections.Generic;
using System.Xml;

namespace DSAClientCore.Interfaces
{
    /// <summary>
    /// Interface to add custom configuration source
    /// </summary>
    internal interface ISsdFirmwareConfigurationSource
    {
        XmlDocument GetDriveDetect();
        XmlDocument GetFirmwareMapping();
        XmlDocument GetFirmwareTools();
    }

    internal interface ISsdFirmwareConfiguration
    {
        SsdDriveData GetDriveData();
        SsdDriveFirmwareData GetFirmwareMap();
        List<SsdFirmwareTool> GetFirmwareTools();
    }
}
