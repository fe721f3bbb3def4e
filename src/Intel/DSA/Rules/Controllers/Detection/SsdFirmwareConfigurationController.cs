/*
 * Turns three XML documents from the configuration source into drive detection data, firmware
 * version mappings and a firmware tool list. Each public method fetches its own document on every
 * call and throws when the document or its root element is missing. It then walks the child nodes
 * with XML helper controllers that report success through a bool and an out value.
 * StrictFileValidation chooses between throwing and logging a warning for most bad entries. Some
 * gaps are skipped silently whatever the flag: a model without an OEM attribute or text, a mapping
 * without a from or to version. The methods share only the source, logger and flag, so they can be
 * called in any order.
 */
using DSAClientCore.Interfaces;
using DSAClientCore.Models;
using Intel.DSA.Common.Controllers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Rules.Controllers.Computer;
using Intel.DSA.Rules.Models;
using Intel.DSA.Rules.Models.Ssd;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using static Intel.DSA.Rules.Models.Ssd.SsdDriveData;

namespace Intel.DSA.Rules.Controllers.Detection
{
    /// <summary>
    /// Nothing is cached: each call re-reads its document from the source and builds a new result.
    /// </summary>
    internal class SsdFirmwareConfigurationController : ISsdFirmwareConfiguration
    {
        private readonly ILogging _logging;
        private readonly ISsdFirmwareConfigurationSource _configurationSource;

        public SsdFirmwareConfigurationController(ISsdFirmwareConfigurationSource configurationSource, ILogging logging)
        {
            _configurationSource = configurationSource;
            _logging = logging;
        }

        /// <summary>
        /// False by default. Then malformed entries are logged as warnings and skipped instead of
        /// aborting the whole read.
        /// </summary>
        public bool StrictFileValidation { get; set; }

        public SsdDriveData GetDriveData()
        {
            XmlDocument? xmlDocument = _configurationSource.GetDriveDetect();
            // A null document or an empty one ends the call with an exception whatever
            // StrictFileValidation says.
            if (xmlDocument?.DocumentElement == null)
            {
                throw new Exception("Malformed XML");
            }

            XmlController xmlController = new XmlController();
            SsdDriveData ssdDriveData = new SsdDriveData();

            // Set once per product and shared by every drive built from that product's models.
            string? productModuleName;
            foreach (XmlNode product in xmlDocument.DocumentElement.ChildNodes)
            {
                // Comments are skipped explicitly; any other node that is not a product element is
                // dropped by the name check below.
                if (product.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }
                if (product.Name != CommonCore.Rules.Constants.PmDetectionProductElement)
                {
                    continue;
                }
                // A product without a readable name is dropped with all its models. In strict mode
                // the whole read fails instead.
                if (!xmlController.ReadStringValue(product[CommonCore.Rules.Constants.PmDetectionNameElement], out productModuleName))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception($"Bad data ({product[CommonCore.Rules.Constants.PmDetectionNameElement]}) in {CommonCore.Rules.Constants.PmDetectionNameElement}");
                    }
                    _logging.TraceWarning($"Bad data ({product[CommonCore.Rules.Constants.PmDetectionNameElement]}) in {CommonCore.Rules.Constants.PmDetectionNameElement}", GetType(), "GetDriveData");
                    continue;
                }
                // Only model children are used. Models without an OEM attribute or text are
                // skipped silently even in strict mode.
                foreach (XmlNode modelNode in product.ChildNodes)
                {
                    if (modelNode.Name != CommonCore.Rules.Constants.PmDetectionModelElement)
                    {
                        continue;
                    }
                    string oem;
                    if (!xmlController.ReadStringAttribute(modelNode, CommonCore.Rules.Constants.PmDetectionModelOemAttribute, out oem))
                    {
                        continue;
                    }

                    string fullModel;
                    if (!xmlController.ReadStringValue(modelNode, out fullModel))
                    {
                        continue;
                    }
                    // Strips a leading vendor prefix, so "Intel ABC" is stored as "ABC".
                    string? extractedModel = ExtractModel(fullModel);
                    if (extractedModel == null)
                    {
                        continue;
                    }

                    // The return values of these reads are ignored. A missing configId or
                    // marketing name therefore never causes a model to be skipped.
                    string? configId;
                    xmlController.ReadStringAttribute(modelNode, CommonCore.Rules.Constants.PmDetectionModelIdAttribute, out configId);

                    string modelMarketingName;
                    xmlController.ReadStringAttribute(modelNode, CommonCore.Rules.Constants.PmDetectionMarketingNameAttribute, out modelMarketingName);

                    var ssdDrive = new SsdDrive
                    {
                        ConfigId = configId,
                        ModelMarketingName = modelMarketingName,
                        Model = extractedModel,
                        ProductModuleName = productModuleName,
                        Oem = oem,
                    };
                    // One drive entry per usable model, so a single product can add several drives
                    // that share its module name.
                    ssdDriveData.AddDrive(ssdDrive);
                }
            }
            return ssdDriveData;
        }

        public SsdDriveFirmwareData GetFirmwareMap()
        {
            // Same missing-document rule as GetDriveData: no document or no root element throws.
            XmlDocument? xmlDocument = _configurationSource.GetFirmwareMapping();
            if (xmlDocument?.DocumentElement == null)
            {
                throw new Exception("Malformed XML");
            }

            XmlController xmlController = new();
            SsdDriveFirmwareData ssdDriveFirmwareData = new();

            // Only the first element child of the root is read, so any further platform records
            // are ignored. A root without one gives an empty map.
            XmlNode? platformRecord = xmlDocument.DocumentElement.SelectSingleNode("*");
            if (platformRecord == null)
            {
                return ssdDriveFirmwareData;
            }

            // Reused across products and OEMs; each holds the value read for the current node.
            string modelName;
            string oem;
            // The platform record must contain the products element. The indexer gives null when
            // it is missing, and a foreach over null throws.
            foreach (XmlNode product in platformRecord[CommonCore.Rules.Constants.FmProductsElement])
            {
                if (!xmlController.ReadStringAttribute(product, CommonCore.Rules.Constants.FmProductNameAttribute, out modelName))
                {
                    continue;
                }
                // Products whose name equals the excluded model-name constant, ignoring case,
                // contribute no mappings.
                if (modelName.Equals(CommonCore.Rules.Constants.FirmwareMapJayCrestModelName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Only OEM entries named like the generic OEM constant are used. The break at the
                // end stops after the first such entry, so each product yields mappings from at
                // most one OEM node.
                foreach (XmlNode oemNode in product[CommonCore.Rules.Constants.FmOemsElement])
                {
                    if (!xmlController.ReadStringAttribute(oemNode, CommonCore.Rules.Constants.FmOemNameAttribute, out oem))
                    {
                        continue;
                    }
                    if (!oem.Equals(CommonCore.Rules.Constants.FirmwareMapGenericOemName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // Per generic OEM entry: maps groups mappings that carry a configId, keyed by
                    // that id, and commonMap gathers those without one.
                    Dictionary<string, FirmwareMap> maps = new Dictionary<string, FirmwareMap>();
                    FirmwareMap? commonMap = null;
                    string fromVersion, toVersion;
                    // Mappings missing a from or to version are skipped silently, whatever
                    // StrictFileValidation says.
                    foreach (XmlNode firmwareMap in oemNode[CommonCore.Rules.Constants.FmFirmwareMappingsElement])
                    {
                        if (!xmlController.ReadStringValue(firmwareMap[CommonCore.Rules.Constants.FmFromFwElement], out fromVersion))
                        {
                            continue;
                        }
                        if (!xmlController.ReadStringValue(firmwareMap[CommonCore.Rules.Constants.FmToFwElement], out toVersion))
                        {
                            continue;
                        }
                        string? exclusiveConfigId;
                        // Entries sharing a configId merge only when they share the target
                        // version. (A to C, id 1) plus (B to C, id 1) give one map with
                        // FromVersions [A, B] and ToVersion C. A later (D to E, id 1) is rejected:
                        // it throws in strict mode, otherwise it is logged and dropped.
                        if (xmlController.ReadStringAttribute(firmwareMap, "configId", out exclusiveConfigId))
                        {
                            if (maps.ContainsKey(exclusiveConfigId))
                            {
                                if (maps[exclusiveConfigId].ToVersion != toVersion)
                                {
                                    if (StrictFileValidation)
                                    {
                                        throw new Exception("Bad data: " + maps[exclusiveConfigId].ToVersion + " != " + toVersion + " in " + modelName + " (configId=" + exclusiveConfigId);
                                    }
                                    _logging.TraceWarning("Bad data: " + maps[exclusiveConfigId].ToVersion + " != " + toVersion + " in " + modelName + " (configId=" + exclusiveConfigId, GetType(), "GetFirmwareMap");
                                }
                                else
                                {
                                    maps[exclusiveConfigId].FromVersions.Add(fromVersion);
                                }
                            }
                            else
                            {
                                FirmwareMap map = new FirmwareMap
                                {
                                    ModuleName = modelName,
                                    ConfigId = exclusiveConfigId,
                                    ToVersion = toVersion,
                                };
                                map.FromVersions.Add(fromVersion);
                                maps.Add(exclusiveConfigId, map);
                            }
                        }
                        else
                        {
                            // Entries without a configId follow the same rule: the first one fixes
                            // ToVersion, and later ones must match it to add their from-version.
                            if (commonMap == null)
                            {
                                commonMap = new FirmwareMap
                                {
                                    ModuleName = modelName,
                                    ConfigId = null,
                                    ToVersion = toVersion,
                                };
                                commonMap.FromVersions.Add(fromVersion);
                            }
                            else
                            {
                                if (commonMap.ToVersion != toVersion)
                                {
                                    if (StrictFileValidation)
                                    {
                                        throw new Exception("Bad data: " + commonMap.ToVersion + " != " + toVersion + " in " + modelName);
                                    }
                                    _logging.TraceWarning("Bad data: " + commonMap.ToVersion + " != " + toVersion + " in " + modelName, GetType(), "GetFirmwareMap");
                                }
                                else
                                {
                                    commonMap.FromVersions.Add(fromVersion);
                                }
                            }
                        }
                    }
                    // Config-specific maps are added first and then the common map; a model can
                    // receive both.
                    if (maps.Count > 0)
                    {
                        ssdDriveFirmwareData.AddMaps(modelName, maps.Values.ToList());
                    }
                    if (commonMap != null)
                    {
                        ssdDriveFirmwareData.AddMap(modelName, commonMap);
                    }
                    break;
                }
            }
            return ssdDriveFirmwareData;
        }

        public List<SsdFirmwareTool> GetFirmwareTools()
        {
            // Same missing-document rule: no document or no root element throws before any tool is
            // read.
            XmlDocument? xmlDocument = _configurationSource.GetFirmwareTools();
            if (xmlDocument?.DocumentElement == null)
            {
                throw new Exception("Malformed XML");
            }

            // This helper also reads the message-valued elements needed below.
            RulesXmlController xmlController = new();
            List<SsdFirmwareTool> ssdFirmwareTools = [];

            XmlNode toolRecord = xmlDocument.DocumentElement;

            string name, resourceId, guid;
            // Iterates all root children; comments are skipped and any other node without a name
            // fails the name check.
            foreach (XmlNode product in toolRecord)
            {
                if (product.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }
                // Name, resource ID and GUID are required in that order; the first one missing
                // ends processing of this tool.
                if (!xmlController.ReadStringValue(product[CommonCore.Rules.Constants.FtNameElement], out name))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception($"Missing element {CommonCore.Rules.Constants.FtNameElement}");
                    }
                    else
                    {
                        _logging.TraceWarning($"Missing element {CommonCore.Rules.Constants.FtNameElement}", GetType(), "GetFirmwareTools");
                        continue;
                    }
                }
                if (!xmlController.ReadStringValue(product[CommonCore.Rules.Constants.FtNameResourceIdElement], out resourceId))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception($"Missing element {CommonCore.Rules.Constants.FtNameResourceIdElement}");
                    }
                    else
                    {
                        _logging.TraceWarning($"Missing element {CommonCore.Rules.Constants.FtNameResourceIdElement}", GetType(), "GetFirmwareTools");
                        continue;
                    }
                }
                if (!xmlController.ReadStringValue(product[CommonCore.Rules.Constants.FtGuidElement], out guid))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception($"Missing element {CommonCore.Rules.Constants.FtGuidElement}");
                    }
                    else
                    {
                        _logging.TraceWarning($"Missing element {CommonCore.Rules.Constants.FtGuidElement}", GetType(), "GetFirmwareTools");
                        continue;
                    }
                }
                Guid guidParsed;
                // The Guid constructor throws on a malformed string. In strict mode that becomes
                // an "Invalid GUID" error; otherwise the tool is skipped with the same warning
                // text as a missing GUID element.
                try
                {
                    guidParsed = new Guid(guid);
                }
                catch
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception($"Invalid GUID: {guid}");
                    }
                    else
                    {
                        _logging.TraceWarning($"Missing element {CommonCore.Rules.Constants.FtGuidElement}", GetType(), "GetFirmwareTools");
                        continue;
                    }
                }
                AdditionalUpdateMessage toolNotPresentMessage;
                // Both message elements are required under the same strict or skip rule as the
                // text fields.
                if (!xmlController.ReadAdditionalUpdateMessageValue(product[CommonCore.Rules.Constants.FtToolNotPresentMsgIdElement], out toolNotPresentMessage))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception($"Missing element {CommonCore.Rules.Constants.FtToolNotPresentMsgIdElement}");
                    }
                    else
                    {
                        _logging.TraceWarning($"Missing element {CommonCore.Rules.Constants.FtToolNotPresentMsgIdElement}", GetType(), "GetFirmwareTools");
                        continue;
                    }
                }
                AdditionalUpdateMessage firmwareUpdateAvailableMessage;
                if (!xmlController.ReadAdditionalUpdateMessageValue(product[CommonCore.Rules.Constants.FtFirmwareUpdateAvailableMsgIdElement], out firmwareUpdateAvailableMessage))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception($"Missing element {CommonCore.Rules.Constants.FtFirmwareUpdateAvailableMsgIdElement}");
                    }
                    else
                    {
                        _logging.TraceWarning($"Missing element {CommonCore.Rules.Constants.FtFirmwareUpdateAvailableMsgIdElement}", GetType(), "GetFirmwareTools");
                        continue;
                    }
                }
                LaunchMessage launchMessageId;
                // The launch message element is required under the same strict or skip rule.
                if (!xmlController.ReadLaunchMessageValue(product[CommonCore.Rules.Constants.FtLaunchMsgIdElement], out launchMessageId, LaunchMessage.Imas))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception($"Missing element {CommonCore.Rules.Constants.FtLaunchMsgIdElement}");
                    }
                    else
                    {
                        _logging.TraceWarning($"Missing element {CommonCore.Rules.Constants.FtLaunchMsgIdElement}", GetType(), "GetFirmwareTools");
                        continue;
                    }
                }
                // The tool is built before its OS list so OSes can be appended. It is only added
                // to the result after the OS checks pass.
                var item = new SsdFirmwareTool
                {
                    Name = name,
                    NameResourceId = resourceId,
                    Guid = guidParsed,
                    ToolNotPresentMsgId = toolNotPresentMessage,
                    FirmwareUpdateAvailableMsgId = firmwareUpdateAvailableMessage,
                    LaunchMessageId = launchMessageId,
                };
                // A tool without a supported-OS element is rejected before its children are read.
                if (product[CommonCore.Rules.Constants.FtSupportedOsesElement] == null)
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception($"Missing element {CommonCore.Rules.Constants.FtSupportedOsesElement}");
                    }
                    else
                    {
                        _logging.TraceWarning($"Missing element {CommonCore.Rules.Constants.FtSupportedOsesElement}", GetType(), "GetFirmwareTools");
                        continue;
                    }
                }
                // In non-strict mode, a supported-OS child without a DSA ID is skipped on its own
                // and the rest of the tool is kept.
                foreach (XmlNode supportedOs in product[CommonCore.Rules.Constants.FtSupportedOsesElement].ChildNodes)
                {
                    string dsaId;
                    if (!xmlController.ReadStringValue(supportedOs[CommonCore.Rules.Constants.FtSupportedOsDsaIdElement], out dsaId))
                    {
                        if (StrictFileValidation)
                        {
                            throw new Exception($"Missing element {CommonCore.Rules.Constants.FtSupportedOsDsaIdElement}");
                        }
                        else
                        {
                            _logging.TraceWarning($"Missing element {CommonCore.Rules.Constants.FtSupportedOsDsaIdElement}", GetType(), "GetFirmwareTools");
                            continue;
                        }
                    }
                    item.SupportedOses.Add(new SsdFirmwareToolOs
                    {
                        DsaId = dsaId,
                    });
                }
                // A tool must end with at least one supported OS, otherwise it is rejected under
                // the usual strict or skip rule.
                if (item.SupportedOses.Count == 0)
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception("No Suppported OSes");
                    }
                    else
                    {
                        _logging.TraceWarning("No Suppported OSes", GetType(), "GetFirmwareTools");
                        continue;
                    }
                }
                ssdFirmwareTools.Add(item);
            }
            // An empty list always throws, even when StrictFileValidation is false. Non-strict
            // mode can therefore still fail if every tool was skipped.
            if (ssdFirmwareTools.Count == 0)
            {
                throw new Exception("No firmware tools found");
            }
            return ssdFirmwareTools;
        }

        /// <summary>
        /// Removes the vendor prefix from the model name
        /// </summary>
        private string? ExtractModel(string fullModel)
        {
            // The prefix is removed only when it starts the string, ignoring case: "intel X" gives
            // "X", while "My Intel X" is returned unchanged.
            const string intelPrefix = "Intel ";
            if (fullModel.IndexOf(intelPrefix, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return fullModel.Substring(intelPrefix.Length);
            }
            return fullModel;
        }
    }
}
