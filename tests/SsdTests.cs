/*
 * Tests the SSD firmware pipeline using files supplied through Host.Files. The configuration
 * controller reads drive-detect, firmware-mapping and firmware-tools XML into drive data, a
 * firmware map and a tool list. The detection controller combines that configuration with
 * registry-based version detection to find installed tools and pick one and its message. The SSD
 * detection controller turns IRMFUU JSON results into detected drives. Small string builders
 * produce the XML, so each test can alter one piece, and a strict flag turns skipped entries into
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.Rules.Controllers.Detection;
using Intel.DSA.Rules.Models;
using Intel.DSA.Rules.Models.Ssd;
using Xunit;

namespace Intel.DSA.Rules.Tests
{
    public class SsdTests
    {
        /// <summary>
        /// Shared by the default tool XML and the registry keys built in Detection, so passing this
        /// GUID there makes the default tool count as installed.
        /// </summary>
        private const string ToolGuid = "3f2a7c1d-5b8e-4a6f-9c0d-1e2f3a4b5c6d";
        /// <summary>
        /// Lists Win10 and Win11 only; the picking tests ask for Win11, which is listed, and Win7,
        /// which is not.
        /// </summary>
        private const string Oses = "<Os><DsaId>Win10</DsaId></Os><Os><DsaId>Win11</DsaId></Os>";
        /// <summary>
        /// Only the first model carries an oem attribute, and the second product has a blank name;
        /// the tests expect lookups to find only SSDPX1TB01, even by lowercase model text without
        /// the "Intel " prefix.
        /// </summary>
        private const string DriveDetect = """
            <DriveDetect>
              <!-- comments are passed over -->
              <Product><Name>SSD X1</Name><Model oem="Generic" marketingName="SSD X1 1TB">Intel SSDPX1TB01</Model><Model>Intel SSDPX2TB01</Model></Product>
              <Product><Name> </Name><Model oem="Generic">Intel SSDSX512G02</Model></Product>
            </DriveDetect>
            """;
        /// <summary>
        /// Keyed by the message ids written into the tool XML; PickUpdateMessage is expected to
        /// return these strings.
        /// </summary>
        private static readonly Dictionary<string, string> Translations = new Dictionary<string, string>
        {
            ["InstallImas"] = "Install the tool",
            ["InstallImasFirmware"] = "Update the firmware",
        };

        /// <summary>
        /// A null guid leaves out the Guid element entirely, and an empty oses string gives an
        /// empty SupportedOses element; these are the broken-tool cases in the strict validation
        /// test.
        /// </summary>
        private static string Tool(string name = "SSD Firmware Tool", string guid = ToolGuid, string oses = Oses)
        {
            return $"<Tool><Name>{name}</Name><NameResourceId>ToolName</NameResourceId>{(guid == null ? "" : $"<Guid>{guid}</Guid>")}"
                + "<ToolNotPresentMsgId>InstallImas</ToolNotPresentMsgId><FirmwareUpdateAvailableMsgId>InstallImasFirmware</FirmwareUpdateAvailableMsgId>"
                + $"<LaunchMsgId>Imas</LaunchMsgId><SupportedOses>{oses}</SupportedOses></Tool>";
        }

        private static string Tools(params string[] tools) => $"<FirmwareTools>{string.Concat(tools)}</FirmwareTools>";

        private static string Mapping(params string[] products) => $"<FirmwareMapping><Platform><Products>{string.Concat(products)}</Products></Platform></FirmwareMapping>";

        private static string Product(string name, params string[] oems) => $"<Product name=\"{name}\"><Oems>{string.Concat(oems)}</Oems></Product>";

        private static string Oem(string name, params string[] maps) => $"<Oem name=\"{name}\"><FirmwareMappings>{string.Concat(maps)}</FirmwareMappings></Oem>";

        /// <summary>
        /// Leaving configId null omits the attribute, which puts the entry in the common map used
        /// by drives without a config id.
        /// </summary>
        private static string Map(string from, string to, string configId = null)
        {
            return $"<FirmwareMapping{(configId == null ? "" : $" configId=\"{configId}\"")}><FromFw>{from}</FromFw><ToFw>{to}</ToFw></FirmwareMapping>";
        }

        /// <summary>
        /// Default map: product SSD X1, OEM Generic, with 002C and 003C both updating to 004C.
        /// </summary>
        private static readonly string FirmwareMapping = Mapping(Product("SSD X1", Oem("Generic", Map("002C", "004C"), Map("003C", "004C"))));

        /// <summary>
        /// Any file not passed falls back to the defaults above; strict is off by default, so
        /// invalid tool entries are skipped rather than thrown.
        /// </summary>
        private static SsdFirmwareConfigurationController Configuration(string mapping = null, string tools = null, bool strict = false)
        {
            var files = Host.Files(("drive_detect_IMAS.xml", DriveDetect), ("firmware_mapping_IMAS.xml", mapping ?? FirmwareMapping), ("firmware_tools_IMAS.xml", tools ?? Tools(Tool())));
            var logging = new LoggingController();
            return new SsdFirmwareConfigurationController(new DSAClientCore.Controllers.Configuration.SsdFirmwareConfigurationSourceController(files, logging), logging)
            {
                StrictFileValidation = strict,
            };
        }

        private static SsdFirmwareDetectionController Detection(params string[] installedProductCodes)
        {
            var logging = new LoggingController();
            var registry = new RegistryController(installedProductCodes.ToDictionary(code => VersionDetectionController.UninstallKey + "{" + code.ToUpperInvariant() + "}",
                code => new Dictionary<string, string> { ["DisplayVersion"] = "4.1.2.107" }));
            return new SsdFirmwareDetectionController
            {
                SsdFirmwareAdditionalConfiguration = Configuration(),
                VersionDetection = new VersionDetectionController(logging, registry),
                Logging = logging,
                Telemetry = new TelemetryController(),
            };
        }

        /// <summary>
        /// The JSON is served as irmfuu-results.json; a caller's logger can be passed so its
        /// entries can be inspected afterwards.
        /// </summary>
        private static List<DetectedSsd> GetDrives(string irmfuuResults, LoggingController logging = null)
        {
            return new SsdDetectionController(Host.Files(("irmfuu-results.json", irmfuuResults)), logging ?? new LoggingController()).GetDrives();
        }

        [Fact]
        public void ParsesTheDrivesFirmwareMapAndTools()
        {
            SsdFirmwareConfigurationController configuration = Configuration();

            var drives = configuration.GetDriveData().GetDrives("ssdpx1tb01");
            SsdDriveFirmwareData firmwareMap = configuration.GetFirmwareMap();
            SsdFirmwareTool tool = Assert.Single(configuration.GetFirmwareTools());

            SsdDrive drive = Assert.Single(drives);
            // ConfigId is null because the drive-detect XML gives none.
            Assert.Equal(("SSD X1", "Generic", "SSD X1 1TB", null), (drive.ProductModuleName, drive.Oem, drive.ModelMarketingName, drive.ConfigId));
            // This model has no oem attribute, and the blank-named product is not listed either.
            Assert.Null(configuration.GetDriveData().GetDrives("SSDPX2TB01"));
            Assert.Null(configuration.GetDriveData().GetDrives("SSDSX512G02"));
            // The out parameter returns the drive whose entry matched, checked by reference on the
            // next line.
            Assert.Equal("004C", firmwareMap.GetLatestVersion(drives, "002C", out SsdDrive found));
            Assert.Same(drive, found);
            // No entry starts from 001C, so there is no update.
            Assert.Null(firmwareMap.GetLatestVersion(drives, "001C", out _));
            // Supported updates start with a header naming the module and config, N/A when there
            // is none, then one from => to pair per entry in file order.
            Assert.Equal(["Module: SSD X1, Config: N/A", "002C => 004C", "003C => 004C"], firmwareMap.GetSupportedUpdates(drives));
            // Message ids in the XML map to the enum members of the same name.
            Assert.Equal(("SSD Firmware Tool", new Guid(ToolGuid), AdditionalUpdateMessage.InstallImas, AdditionalUpdateMessage.InstallImasFirmware, LaunchMessage.Imas),
                (tool.Name, tool.Guid, tool.ToolNotPresentMsgId, tool.FirmwareUpdateAvailableMsgId, tool.LaunchMessageId));
            Assert.Equal(["Win10", "Win11"], tool.SupportedOses.Select(os => os.DsaId));
        }

        [Fact]
        public void DetectsTheInstalledToolAndPicksItForTheSystem()
        {
            SsdFirmwareDetectionController detection = Detection(ToolGuid);

            // An installed tool is picked even without a supported drive.
            DetectedSsdFirmwareTool tool = detection.PickSsdFirmwareTool(detection.DetectFirmwareTools(), "Win11", hasSupportedDrive: false);

            Assert.Equal(("SSD Firmware Tool", "4.1.2.107"), (tool.Name, tool.Version));
            // True selects the firmware-update-available text; false with an installed tool gives
            // no message.
            Assert.Equal("Update the firmware", detection.PickUpdateMessage(tool, true, Translations));
            Assert.Null(detection.PickUpdateMessage(tool, false, Translations));
            // Win7 is missing from SupportedOses, so nothing is picked even with a supported
            // drive.
            Assert.Null(detection.PickSsdFirmwareTool(detection.DetectFirmwareTools(), "Win7", true));
        }

        [Fact]
        public void ListsTheDrivesOfTheIrmfuuResults()
        {
            // The second drive has only a model and a blank serial number.
            List<DetectedSsd> drives = GetDrives("""
                { "0": { "ModelNumber": "SSDPX1TB01", "ProductFamily": "SSD X1", "DevicePath": "\\\\\\\\.\\\\PhysicalDrive0", "Firmware": "002C", "SerialNumber": "PHX1", "Size": 1024 },
                  "1": { "ModelNumber": "SSDSX512G02", "SerialNumber": " " } }
                """);

            // The assertions index by position, so the drives must come back in key order "0",
            // then "1".
            Assert.Equal(2, drives.Count);
            Assert.Equal(("SSDPX1TB01", "SSD X1", @"\\.\PhysicalDrive0", "002C", "PHX1"),
                (drives[0].DeviceName, drives[0].DeviceNameDisplay, drives[0].DevicePath, drives[0].InstalledFirmwareVersion, drives[0].SerialNumber));
            // A blank serial number comes back as null, and the absent device path stays null.
            Assert.Equal(("SSDSX512G02", null, null), (drives[1].DeviceName, drives[1].DevicePath, drives[1].SerialNumber));
        }

        [Fact]
        public void AToolThatIsNotInstalledIsOfferedOnlyForASupportedDrive()
        {
            SsdFirmwareDetectionController detection = Detection();
            List<DetectedSsdFirmwareTool> tools = detection.DetectFirmwareTools();

            // With no installed tool and no supported drive, nothing is offered.
            Assert.Null(detection.PickSsdFirmwareTool(tools, "Win11", hasSupportedDrive: false));
            DetectedSsdFirmwareTool tool = detection.PickSsdFirmwareTool(tools, "Win11", hasSupportedDrive: true);
            // A null Version marks a tool that is not installed, so the false-update message is
            // the tool-not-present text.
            Assert.Null(tool.Version);
            Assert.Equal("Install the tool", detection.PickUpdateMessage(tool, false, Translations));
        }

        [Theory]
        [InlineData("not-a-guid", Oses, "Invalid GUID: not-a-guid")]
        [InlineData(null, Oses, "Missing element Guid")]
        [InlineData(ToolGuid, "", "No Suppported OSes")]
        public void StrictValidationThrowsWhereLenientValidationSkipsTheTool(string guid, string oses, string error)
        {
            // The broken tool comes before the valid one, so strict mode meets it first.
            string tools = Tools(Tool("Broken", guid, oses), Tool());

            // Lenient mode skips the broken entry and keeps the valid tool.
            Assert.Equal("SSD Firmware Tool", Assert.Single(Configuration(tools: tools).GetFirmwareTools()).Name);
            // Strict mode throws a plain Exception whose message names the exact fault, spelled as
            // the controller writes it.
            Assert.Equal(error, Assert.Throws<Exception>(() => Configuration(tools: tools, strict: true).GetFirmwareTools()).Message);
            // Even in lenient mode, skipping the only tool leaves an empty list, which throws.
            Assert.Equal("No firmware tools found", Assert.Throws<Exception>(() => Configuration(tools: Tools(Tool("Broken", guid, oses))).GetFirmwareTools()).Message);
        }

        [Fact]
        public void JayCrestAndOemSpecificEntriesAreLeftOutOfTheFirmwareMap()
        {
            // JayCrest is expected to be dropped entirely, and for SSD S5 only the Generic OEM
            // entries kept.
            SsdDriveFirmwareData firmwareMap = Configuration(Mapping(
                Product("JayCrest", Oem("Generic", Map("001", "002"))),
                Product("SSD S5", Oem("Contoso", Map("010", "011")), Oem("Generic", Map("010", "012"))))).GetFirmwareMap();

            Assert.Null(firmwareMap.GetLatestVersion("JayCrest", null, "001"));
            // 012 comes from the Generic OEM, not 011 from Contoso.
            Assert.Equal("012", firmwareMap.GetLatestVersion("SSD S5", null, "010"));
        }

        [Fact]
        public void CommentsAreSkippedAndAnEmptyMappingFileGivesAnEmptyMap()
        {
            // Comment nodes pass even strict validation.
            Assert.Single(Configuration(tools: Tools("<!-- tools -->", Tool()), strict: true).GetFirmwareTools());
            Assert.Equal("004C", Configuration(FirmwareMapping.Replace("<Platform>", "<!-- platform --><Platform>")).GetFirmwareMap().GetLatestVersion("SSD X1", null, "002C"));
            // A mapping root with no children yields an empty map: lookups give null, and nothing
            // throws.
            Assert.Null(Configuration("<FirmwareMapping />").GetFirmwareMap().GetLatestVersion("SSD X1", null, "002C"));
        }

        [Fact]
        public void ConfigIdMapsServeTheirConfigIdAndTheCommonMapServesDrivesWithout()
        {
            // Within config A1, the 001C => 009C entry disagrees with the 004C target of the other
            // A1 entries; the lenient map is expected to leave it out, so 001C resolves through
            // the later 004C entry.
            SsdFirmwareConfigurationController configuration = Configuration(Mapping(
                Product("SSD X1", Oem("Generic", Map("002C", "004C", "A1"), Map("003C", "005C", "B2"), Map("001C", "009C", "A1"), Map("001C", "004C", "A1"))),
                Product("SSD S5", Oem("Generic", Map("010", "012"), Map("011", "012")))));
            SsdDriveFirmwareData firmwareMap = configuration.GetFirmwareMap();

            // Config ids match case-insensitively: "a1" finds the A1 entries.
            Assert.Equal("004C", firmwareMap.GetLatestVersion("SSD X1", "a1", "001C"));
            Assert.Equal("005C", firmwareMap.GetLatestVersion("SSD X1", "B2", "003C"));
            // Config B2 has only the 003C entry.
            Assert.Null(firmwareMap.GetLatestVersion("SSD X1", "B2", "002C"));
            // A drive without a config id uses the common entries.
            Assert.Equal("012", firmwareMap.GetLatestVersion("SSD S5", null, "011"));
            // A config id absent from the product's map gives null; there is no fallback to the
            // common entries.
            Assert.Null(firmwareMap.GetLatestVersion("SSD S5", "A1", "010"));
            Assert.Equal(["Module: SSD X1, Config: A1", "002C => 004C", "001C => 004C"],
                firmwareMap.GetSupportedUpdates(new List<SsdDrive> { new SsdDrive { ProductModuleName = "SSD X1", ConfigId = "A1" } }.AsReadOnly()));
            // A drive with no matching entries gets a single line beginning "No updates found".
            Assert.StartsWith("No updates found", Assert.Single(firmwareMap.GetSupportedUpdates(new List<SsdDrive> { new SsdDrive { ProductModuleName = "SSD S5", ConfigId = "A1" } }.AsReadOnly())));
            // Strict mode rejects entries of one config that point to different target versions.
            Assert.Throws<Exception>(() => Configuration(Mapping(Product("SSD X1", Oem("Generic", Map("002C", "004C", "A1"), Map("001C", "009C", "A1")))), strict: true).GetFirmwareMap());
        }

        [Fact]
        public void ADriveOfTheSameModelAndConfigIdMustBeTheSameDrive()
        {
            var driveData = new SsdDriveData();
            driveData.AddDrive(new SsdDrive { Model = "SSDPX1TB01", ConfigId = "A1", ProductModuleName = "SSD X1", Oem = "Generic" });
            driveData.AddDrive(new SsdDrive { Model = "SSDPX1TB01", ConfigId = "B2", ProductModuleName = "SSD X2", Oem = "Generic" });

            // Models compare case-insensitively, so this repeats the A1 key with a different
            // product module and throws; the count stays at 2.
            Assert.Throws<Exception>(() => driveData.AddDrive(new SsdDrive { Model = "ssdpx1tb01", ConfigId = "A1", ProductModuleName = "SSD X2", Oem = "Generic" }));
            Assert.Equal(2, driveData.GetDrives("SSDPX1TB01").Count);
        }

        [Fact]
        public void MalformedIrmfuuResultsAreLoggedAndRethrown()
        {
            var logging = new LoggingController();

            // The parse error is logged, then rethrown as a JsonException or a subtype.
            Assert.ThrowsAny<JsonException>(() => GetDrives("{ \"0\": [", logging));
            Assert.Contains(logging.Entries, entry => entry.Contains("Bad IRMFUU JSON"));
        }

        [Fact]
        public void OnlyTheTwoToolboxDetectionValuesMarkTheFirmwarePackage()
        {
            SsdFirmwareDetectionController detection = Detection();
            // Builds an SSD firmware package whose detection value is the second argument.
            SoftwareConfiguration Package(int id, string value) => Host.Package(id, "SSD firmware", "1.0", ComponentCategory.SsdFirmware, value);

            // Matching ignores case; "SSDToolbox Other" is not one of the two accepted values.
            Assert.Equal(2, detection.SelectSsdFirmware([Package(1, "SSDToolbox Other"), Package(2, "ssdtoolbox imas")]).Id);
            // A null detection value is passed over.
            Assert.Equal(3, detection.SelectSsdFirmware([Package(1, null), Package(3, "SSDTOOLBOX")]).Id);
            // The category must also be SsdFirmware; a matching value under Display is ignored.
            Assert.Null(detection.SelectSsdFirmware([Host.Package(4, "Graphics", "1.0", ComponentCategory.Display, "SSDToolbox")]));
        }
    }
}
