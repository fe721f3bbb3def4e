/*
 * Tests the Rst rule set, whose rules come from rst-config.json and whose attribute names come
 * from system-gather-translations.json, written by Config and GatherTranslations below. Detect
 * runs CustomUpdateDetermination over one device list and a catalog of packages, and
 * StorageComponent then asks AfterGetDeviceComponents for the storage component, which the tests
 * read only after a Detect on the same instance. The tests expect a rule to apply when a device
 * matches its primary and any secondary detection values and its non-Microsoft driver lies in the
 * installed range. Its UpgradeVersion then picks the catalog package of that version.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using DSAClientCore.Models;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.Rules.Models;
using Intel.DSA.Rules.RuleSets;
using Xunit;

namespace Intel.DSA.Rules.Tests
{
    public class RstTests
    {
        /// <summary>
        /// VmdId is every rule's primary detection value and Pch the optional secondary one.
        /// </summary>
        private const string VmdId = @"PCI\VEN_8086&DEV_9A0B";
        private const string Pch = @"PCI\VEN_8086&DEV_A082";
        /// <summary>
        /// Maps the six English attribute names to the names the storage component should show.
        /// </summary>
        private static readonly (string, string) GatherTranslations = ("system-gather-translations.json", JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["Manufacturer"] = "Maker", ["PNPDeviceID"] = "Instance path", ["DriverProviderName"] = "Provider name",
            ["DriverName"] = "Driver name", ["DriverVersion"] = "Driver version", ["DriverDate"] = "Driver date",
        }));

        /// <summary>
        /// Order, the installed-version range and UpgradeVersion vary per test; UpgradeVersion must
        /// equal a catalog package's version for an update to be offered.
        /// </summary>
        private static object Rule(int order, string min, string max, string upgrade, params string[] secondary) => new
        {
            Section = "VMD", Name = $"rule {order}", Description = "", Order = order, InstalledVersionMin = min, InstalledVersionMax = max,
            IsIntelDevice = true, PrimaryDetectionValues = new[] { VmdId }, SecondaryDetectionValues = secondary, UpgradeVersion = upgrade,
        };

        /// <summary>
        /// IntelChipsets is written as an empty array so the file carries both top-level lists.
        /// </summary>
        private static (string, string) Config(params object[] rules) => ("rst-config.json", JsonSerializer.Serialize(new { Rules = rules, IntelChipsets = new object[0] }));

        /// <summary>
        /// The first hardware id carries a SUBSYS suffix and is what the update reports as
        /// HardwareId; the bare VmdId comes second.
        /// </summary>
        private static Device Vmd(params Driver[] drivers) => Host.Device(VmdId + @"&SUBSYS_00008086\3&1", new[] { VmdId + "&SUBSYS_00008086", VmdId }, drivers);

        private static Driver Intel(string version) => Host.Driver("Intel Corporation", version);

        private static SoftwareConfiguration Package(int id, string version)
        {
            SoftwareConfiguration package = Host.Package(id, "RST " + version, version, ComponentCategory.Storage, "RST");
            package.Components[0].VersionDisplayMask = "1.1.1.0";
            return package;
        }

        private static List<UpdateInstall> Detect(Rst rst, List<Device> devices, params SoftwareConfiguration[] catalog)
        {
            // The same list is passed for both device arguments, and only the update list and the
            // applicability flag are kept.
            Assert.True(rst.CustomUpdateDetermination(UserLanguage.English, new SystemInventory(), devices.AsReadOnly(), devices.AsReadOnly(),
                catalog.ToList().AsReadOnly(), "Win11", out _, out List<UpdateInstall> updates, out _, out bool anyApplicable, out _));
            // A null list must go with anyApplicable false and a list with true, so Detect returns
            // null when nothing is offered.
            Assert.Equal(updates != null, anyApplicable);
            return updates;
        }

        private static MutableDeviceComponent StorageComponent(Rst rst)
        {
            // Starts empty; the rule set is expected to add exactly one storage component.
            var components = new List<MutableDeviceComponent>();
            Assert.True(rst.AfterGetDeviceComponents(components));
            return Assert.Single(components);
        }

        [Fact]
        public void OffersTheRulesUpgradeForADriverInRangeWithItsStorageComponent()
        {
            var rst = Host.Load<Rst>(Host.Files(Config(Rule(1, "17", "18", "19.5.1.1040")), GatherTranslations));
            // The "Microsoft" driver is newer but ignored: the range check and
            // TelemetryInstalledVersion use the "Intel Corporation" driver 18.1.0.1006.
            Device vmd = Vmd(Intel("18.1.0.1006"), Host.Driver("Microsoft", "20.0"));

            // The rule's upgrade 19.5.1.1040 selects package 401, not 400, though both are in the
            // catalog.
            MutableUpdate update = Assert.Single(Detect(rst, [vmd], Package(400, "18.7.6.1010"), Package(401, "19.5.1.1040"))).Update;

            Assert.Equal((401, "19.5.1", "5/2/2024", VmdId + "&SUBSYS_00008086", "18.1.0.1006"),
                (update.Id, update.DisplayVersion, update.ReleaseDate, update.HardwareId, update.TelemetryInstalledVersion));
            Assert.Equal([vmd.DeviceId], update.AssociatedIdentifiers);
            MutableDeviceComponent storage = StorageComponent(rst);
            // After Detect the component is Storage, marked Update and carries the offered
            // package's id.
            Assert.Equal(("Storage", UpdateStatus.Update, 401), (storage.Category, storage.UpdateStatus, storage.UpdateId));
            Assert.Equal(["Maker", "Instance path", "Provider name", "Driver name", "Driver version", "Driver date"], storage.Attributes.Select(a => a.Name));
            // Only the first five values are compared; the sixth is the driver date.
            Assert.Equal(["Intel Corporation", vmd.DeviceId, "Intel Corporation", "Intel Corporation driver", "18.1.0.1006"], storage.Attributes.Take(5).Select(a => a.Value));
        }

        [Fact]
        public void NoRstPackageGivesNoUpdateAndNoComponent()
        {
            var rst = Host.Load<Rst>(Host.Files(Config(Rule(1, "17", "18", "19.5.1.1040"))));

            // A catalog without an RST package gives no update and records nothing, and the
            // component hook then reports it did not handle the call.
            Assert.Null(Detect(rst, [Vmd(Intel("18.1.0.1006"))], Host.Package(101, "Graphics", "31.0", ComponentCategory.Display, "PCI")));
            Assert.Empty(Host.Telemetry(rst));
            Assert.False(rst.AfterGetDeviceComponents([]));
        }

        [Fact]
        public void PackagesWithoutRstConfigAreReportedToTelemetry()
        {
            var rst = Host.Load<Rst>(Host.Files());

            Assert.Null(Detect(rst, [Vmd(Intel("18.1.0.1006"))], Package(401, "19.5.1.1040")));
            // Without rst-config.json, a catalog holding an RST package makes the rule set record
            // exactly one MissingRstConfig.
            Assert.IsType<MissingRstConfig>(Assert.Single(Host.Telemetry(rst)));
        }

        [Fact]
        public void OnlyAMicrosoftDriverPassesTheRuleOver()
        {
            var rst = Host.Load<Rst>(Host.Files(Config(Rule(1, "17", "18", "19.5.1.1040"))));

            // With only a "Microsoft" driver, even one inside the range, no rule applies and no
            // component is produced.
            Assert.Null(Detect(rst, [Vmd(Host.Driver("Microsoft", "18.1.0.1006"))], Package(401, "19.5.1.1040")));
            Assert.False(rst.AfterGetDeviceComponents([]));
        }

        [Fact]
        public void ADriverAtInstalledVersionMaxIsOutOfRangeAndTheNextRuleIsTried()
        {
            // InstalledVersionMax "18" admits every 18.x driver and stops at 19.0.
            var rst = Host.Load<Rst>(Host.Files(Config(Rule(2, "19", "19", "19.5.1.1040"), Rule(1, "17", "18", "18.7.6.1010"))));

            // Rule 1 would offer package 400, but 19.0 is past its maximum; rule 2 covers 19.x and
            // gives 401.
            MutableUpdate update = Assert.Single(Detect(rst, [Vmd(Intel("19.0"))], Package(400, "18.7.6.1010"), Package(401, "19.5.1.1040"))).Update;
            Assert.Equal(401, update.Id);
        }

        [Fact]
        public void SecondaryDetectionValuesNeedASecondMatchingDevice()
        {
            var rst = Host.Load<Rst>(Host.Files(Config(Rule(1, "17", "18", "19.5.1.1040", Pch))));
            Device vmd = Vmd(Intel("18.1.0.1006"));

            // Alone, the VMD device does not satisfy the rule's secondary value.
            Assert.Null(Detect(rst, [vmd], Package(401, "19.5.1.1040")));
            // A device whose only hardware id extends Pch with a revision suffix satisfies it.
            Assert.Single(Detect(rst, [vmd, Host.Device(Pch + @"&REV_11\3&2", [Pch + "&REV_11"])], Package(401, "19.5.1.1040")));
        }

        [Fact]
        public void AMatchingRuleWithoutItsPackageStopsTheSearch()
        {
            var rst = Host.Load<Rst>(Host.Files(Config(Rule(1, "17", "18", "19.2.0.1003"), Rule(2, "17", "18", "19.5.1.1040"))));

            // Rule 1 matches but its upgrade 19.2.0.1003 is not in the catalog, so no update
            // results even though rule 2 would reach 401.
            Assert.Null(Detect(rst, [Vmd(Intel("18.1.0.1006"))], Package(401, "19.5.1.1040")));
            // That missing package is recorded once as NoRstConfig.
            Assert.IsType<NoRstConfig>(Assert.Single(Host.Telemetry(rst)));
        }

        [Fact]
        public void ADriverAtThePackageVersionIsUpToDate()
        {
            var rst = Host.Load<Rst>(Host.Files(Config(Rule(1, "19", "19", "19.5.1.1040"))));

            // An installed driver equal to the package version gives no update.
            Assert.Null(Detect(rst, [Vmd(Intel("19.5.1.1040"))], Package(401, "19.5.1.1040")));
            MutableDeviceComponent storage = StorageComponent(rst);
            // The component is still produced, marked UpToDate with that package's id.
            Assert.Equal((UpdateStatus.UpToDate, 401), (storage.UpdateStatus, storage.UpdateId));
        }

        [Fact]
        public void WithoutGatherTranslationsTheAttributesHaveEnglishNames()
        {
            var rst = Host.Load<Rst>(Host.Files(Config(Rule(1, "17", "18", "19.5.1.1040"))));
            Detect(rst, [Vmd(Intel("18.1.0.1006"))], Package(401, "19.5.1.1040"));

            // With no translations file every attribute keeps its English name.
            Assert.Equal(["Manufacturer", "Device Id", "Provider", "Name", "Version", "Date"], StorageComponent(rst).Attributes.Select(a => a.Name));

            var partial = ("system-gather-translations.json", JsonSerializer.Serialize(new Dictionary<string, string> { ["Manufacturer"] = "Maker" }));
            rst = Host.Load<Rst>(Host.Files(Config(Rule(1, "17", "18", "19.5.1.1040")), partial));
            Detect(rst, [Vmd(Intel("18.1.0.1006"))], Package(401, "19.5.1.1040"));

            // A file naming only "Manufacturer" renames that attribute and leaves the other five
            // in English.
            Assert.Equal(["Maker", "Device Id", "Provider", "Name", "Version", "Date"], StorageComponent(rst).Attributes.Select(a => a.Name));
        }
    }
}
