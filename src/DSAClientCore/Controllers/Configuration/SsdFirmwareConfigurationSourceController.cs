/*
 * Loads three fixed XML rule files for SSD firmware handling (drive detection, firmware mapping
 * and firmware tools) from an in-memory set of configuration file bytes. It hands them back as
 * parsed XmlDocument objects. The constructor wraps the supplied byte dictionary in a rules
 * ConfigurationController, and each getter then follows the same path: look up one file by its
 * fixed name, decode it as UTF-8 text, and parse it. Any failure is logged and reported to the
 * caller as null rather than thrown.
 */
using DSAClientCore.Interfaces;
using Intel.DSA.CommonCore.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml;


namespace DSAClientCore.Controllers.Configuration
{
    /// <summary>
    /// Configuration source used for SSD Console firmware rules
    /// </summary>
    internal class SsdFirmwareConfigurationSourceController : ISsdFirmwareConfigurationSource
    {
        #region Members
        /// <summary>
        /// Built once in the constructor with no translation table, so only its configuration-file
        /// lookup is used here.
        /// </summary>
        private readonly Intel.DSA.Rules.Controllers.ConfigurationController _configurationController;
        private readonly ILogging _logging;
        /// <summary>
        /// These keys must match the dictionary keys passed to the constructor exactly for the
        /// lookups below to find the files.
        /// </summary>
        private const string DRIVE_DETECT_FILE_NAME = "drive_detect_IMAS.xml";
        private const string FIRMWARE_MAPPING_FILE_NAME = "firmware_mapping_IMAS.xml";
        private const string FIRMWARE_TOOLS_FILE_NAME = "firmware_tools_IMAS.xml";
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configurationFiles">Configuration files</param>
        /// <param name="logging">Logging class</param>        
        public SsdFirmwareConfigurationSourceController(Dictionary<string, byte[]> configurationFiles, ILogging logging)
        {
            // Null is passed for the translations argument because this source reads files only;
            // the configurationFiles dictionary is handed over as the same reference, not a copy.
            _configurationController = new Intel.DSA.Rules.Controllers.ConfigurationController(null, configurationFiles);
            _logging = logging;
        }
        #endregion

        #region Methods
        /// <inheritdoc/>  
        public XmlDocument GetDriveDetect()
        {
            try
            {
                // The named entry's bytes are decoded as UTF-8 before parsing.
                string driveDetectXmlString = _configurationController.GetConfigurationValue(DRIVE_DETECT_FILE_NAME, System.Text.Encoding.UTF8);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(driveDetectXmlString);
                return doc;
            }
            catch (Exception e)
            {
                // Any exception from the lookup or from LoadXml ends here, so a missing file and
                // malformed XML both give null; callers must check for null.
                _logging.TraceError("Failed to get drive detect data", e, GetType(), nameof(GetDriveDetect));
                return null;
            }

        }

        /// <inheritdoc/>  
        public XmlDocument GetFirmwareMapping()
        {
            try
            {
                string firmwareMappingXmlString = _configurationController.GetConfigurationValue(FIRMWARE_MAPPING_FILE_NAME, System.Text.Encoding.UTF8);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(firmwareMappingXmlString);
                return doc;
            }
            catch (Exception e)
            {
                // Failure handling is the same as in GetDriveDetect: log, then return null.
                _logging.TraceError("Failed to get firmware mapping data", e, GetType(), nameof(GetFirmwareMapping));
                return null;
            }

        }

        /// <inheritdoc/>  
        public XmlDocument GetFirmwareTools()
        {
            try
            {
                string firmwareToolsXmlString = _configurationController.GetConfigurationValue(FIRMWARE_TOOLS_FILE_NAME, System.Text.Encoding.UTF8);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(firmwareToolsXmlString);
                return doc;
            }
            catch (Exception e)
            {
                // Failure handling is the same as in GetDriveDetect: log, then return null.
                _logging.TraceError("Failed to get firmware tools data", e, GetType(), nameof(GetFirmwareTools));
                return null;
            }

        }
        #endregion
    }
}
