/*
 * Exercises the Graphics rule set's hooks directly, each test loading a fresh instance through
 * Host.Load with only the translations below and no configuration files. Pair builds what the
 * hooks receive: a device with one hardware id and its drivers, the catalog package with its first
 * component as the match, and the most recent non-Microsoft driver found by the host's
 * DriverController. The tests call hooks for device matching, the update decision, update
 * creation, the batch of updates and device component creation. They check the flags, messages,
 * telemetry tags and log lines those hooks leave on updates, pairs and components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Rules.Controllers.Computer;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.Rules.RuleSets;
using Xunit;

namespace Intel.DSA.Rules.Tests
{
    public class GraphicsTests
    {
        /// <summary>
        /// The two ids differ in the VEN_ field, the vendor part of a PCI hardware id, so the first
        /// serves as the IntelGpuId device and the second as another vendor's card.
        /// </summary>
        private const string IntelGpuId = @"PCI\VEN_8086&DEV_9A49";
        private const string OtherGpuId = @"PCI\VEN_1F1F&DEV_0A31";
        private static readonly OemSupportContactInfo Contoso = new OemSupportContactInfo { Name = "Contoso", OemUri = new Uri("https://www.example.com/contoso") };
        /// <summary>
        /// Resource keys the hooks look up; the expected strings in the tests show {name} and
        /// {link} being filled from the Name and OemUri of the OemSupportContactInfo passed in.
        /// </summary>
        private static readonly Dictionary<string, string> Translations = new Dictionary<string, string>
        {
            ["GraphicsOemInstallMessageTitle"] = "Customized driver",
            ["GraphicsOemInstallMessageContentWithSupportLink"] = "{name} customized it, see {link}",
            ["GraphicsOemInstallMesssageAgreement"] = "I agree",
            ["GraphicsOemDriverComponentMessageWithSupportLink"] = "Drivers of {name}: {link}",
        };
        /// <summary>
        /// Catalog id 101 with one Display component whose detection value is IntelGpuId; tests
        /// give components UpdateId 101 to tie them to this package, and its version 31.0.101.5590
        /// is newer than the 30.0.100.9805 driver IntelPair installs.
        /// </summary>
        private static readonly SoftwareConfiguration IntelPackage = Host.Package(101, "Intel Graphics Driver", "31.0.101.5590", ComponentCategory.Display, IntelGpuId);

        /// <summary>
        /// No configuration files are passed, so the rule set works from the translations alone.
        /// </summary>
        private static Graphics Load() => Host.Load<Graphics>(Host.Files(), Translations);

        /// <summary>
        /// The device id is the hardware id plus an instance suffix, and the hardware id list holds
        /// only the id given; MostRecentNonMicrosoftDriver is computed by DriverController rather
        /// than set by hand, with null for its two other arguments.
        /// </summary>
        private static DeviceDriverConfigurationPair Pair(SoftwareConfiguration package, string hardwareId, params Driver[] drivers)
        {
            Device device = Host.Device(hardwareId + @"\3&1", [hardwareId], drivers);
            return new DeviceDriverConfigurationPair
            {
                Device = device,
                Configuration = package,
                MatchedComponent = package.Components[0],
                MostRecentNonMicrosoftDriver = new DriverController().GetMostRecentNonMicrosoftDriver(device, null, null),
            };
        }

        /// <summary>
        /// isOemCustomized goes to the driver's IsOemCustomizedNoDetect, where null means the flag
        /// was never set.
        /// </summary>
        private static DeviceDriverConfigurationPair IntelPair(bool? isOemCustomized) => Pair(IntelPackage, IntelGpuId, Host.Driver("Intel Corporation", "30.0.100.9805", isOemCustomized));

        /// <summary>
        /// Both version arguments are the package version, the release date string matches the date
        /// Host.Package sets, and hardware id and category come from the pair, so the update lines
        /// up with the pair passed to later hooks.
        /// </summary>
        private static MutableUpdate Update(DeviceDriverConfigurationPair pair)
        {
            return MutableUpdate.CreateDriverUpdate(pair.Configuration, pair.Configuration.Version, pair.Configuration.Version, "5/2/2024", false,
                pair.Device.HardwareIds[0], pair.MatchedComponent.Category);
        }

        /// <summary>
        /// Builds the graphics component for the pair's device as the hooks receive it; the hook
        /// must report that it handled the call, and the fourth argument is always true here.
        /// </summary>
        private static MutableDeviceComponent Component(Graphics graphics, DeviceDriverConfigurationPair pair, int updateId, bool isIntelSystem = false)
        {
            var component = new MutableDeviceComponent { Category = "Graphics", SystemInventoryDeviceId = pair.Device.DeviceId, UpdateId = updateId };
            Assert.True(graphics.AfterDeviceComponentCreation(component, [pair], isIntelSystem, true, Contoso));
            return component;
        }

        /// <summary>
        /// Asserts the hook handled the call and hands back only its skipDevice decision.
        /// </summary>
        private static bool Skips(Graphics graphics, Device device, List<Device> devices, SoftwareConfiguration package)
        {
            Assert.True(graphics.AfterFindMatchingDriverConfiguration(device, devices, package, package.Components[0], out bool skipDevice));
            return skipDevice;
        }

        [Fact]
        public void SkipsHdAudioBesideMatchingIntelAudioAndCameras()
        {
            Graphics graphics = Load();
            Device hdAudio = Host.Device(@"HDAUDIO\FUNC_01&VEN_8086&DEV_2812\4&1", [@"HDAUDIO\FUNC_01&VEN_8086&DEV_2812&SUBSYS_1", @"HDAUDIO\FUNC_01&VEN_8086&DEV_2812"]);
            Device intelAudio = Host.Device(@"INTELAUDIO\FUNC_01&VEN_8086&DEV_2812\5&1", [@"INTELAUDIO\FUNC_01&VEN_8086&DEV_2812&SUBSYS_1"]);
            Device otherIntelAudio = Host.Device(@"INTELAUDIO\FUNC_01&VEN_8086&DEV_2813\5&2", [@"INTELAUDIO\FUNC_01&VEN_8086&DEV_2813"]);
            Device camera = Host.Device(@"DISPLAY\INTC_CAM0\4&2", [@"VIDEO\VEN_8086&DEV_9A49&CAM0"]);
            SoftwareConfiguration audio = Host.Package(301, "Audio", "10.29", ComponentCategory.Audio, @"HDAUDIO\FUNC_01&VEN_8086", @"INTELAUDIO\FUNC_01&VEN_8086");

            // An HDAUDIO function is expected to be skipped only when the device list also holds
            // an INTELAUDIO function with the same VEN and DEV (2812 here); a 2813 neighbour does
            // not count, and the INTELAUDIO device itself is not skipped.
            Assert.True(Skips(graphics, hdAudio, [hdAudio, intelAudio], audio));
            Assert.False(Skips(graphics, hdAudio, [hdAudio, otherIntelAudio], audio));
            Assert.False(Skips(graphics, intelAudio, [hdAudio, intelAudio], audio));
            // A camera exposing only a VIDEO id ending in CAM0 is skipped under the graphics
            // package; the next camera also carries IntelGpuId among its hardware ids and, with an
            // empty device list, is kept.
            Assert.True(Skips(graphics, camera, [camera], IntelPackage));
            Assert.False(Skips(graphics, Host.Device(@"DISPLAY\INTC_CAM0\4&3", [@"VIDEO\CAM0", IntelGpuId]), [], IntelPackage));
        }

        [Fact]
        public void AnOemCustomizedDriverIsKeptOrReplacedWithAWarning()
        {
            Graphics graphics = Load();
            DeviceDriverConfigurationPair pair = IntelPair(isOemCustomized: true);

            // The hook both handles the call and asks for the OEM-customized flag, which this
            // pair's driver has set to true.
            Assert.True(graphics.NeedToGetOemCustomized(pair.MatchedComponent, out bool getOemCustomized) && getOemCustomized);
            // Not DCH on a non-Intel system: not updatable.
            Assert.True(graphics.AfterIsDriverUpdate(pair, false, false, out bool isUpdate));
            Assert.False(isUpdate);
            // The applicable-software override follows suit and reports nothing applicable for
            // this pair.
            Assert.True(graphics.DeviceAnyApplicableSoftwareOverride([pair], false, false, out bool anyApplicableSoftware));
            Assert.False(anyApplicableSoftware);
            // DCH: updatable, the host's comparison decides, and the update carries the warning.
            Assert.False(graphics.AfterIsDriverUpdate(pair, false, true, out _));
            Assert.False(graphics.DeviceAnyApplicableSoftwareOverride([pair], false, true, out _));
            MutableUpdate update = Update(pair);
            // The update hook gets the DCH flag true and the OEM contact, which feeds the warning
            // checked below.
            Assert.True(graphics.AfterUpdateCreation(update, pair, false, true, Contoso));

            // The pre-expand warning fills {name} and {link} from the contact, and
            // InstallOptInLabel carries the agreement text.
            Assert.Equal((PreExpandMessageType.Warning, "Customized driver", "Contoso customized it, see https://www.example.com/contoso", "I agree"),
                (update.ShowMessagePreExpand, update.PreExpandMessageTitle, update.PreExpandMessageContent, update.InstallOptInLabel));
            // "4ID" appears with the customized driver and "DCH" with the DCH flag; the unset-flag
            // test later gets only "DCH".
            Assert.Equal(["4ID", "DCH"], update.TelemetryAdditionalMatching);
            // UpdateId 101 ties the component to IntelPackage's update, so it gets the support
            // message with the same placeholders filled.
            MutableDeviceComponent component = Component(graphics, pair, 101);
            Assert.Equal((true, "Drivers of Contoso: https://www.example.com/contoso"), (component.ShowMessage, component.Message));
        }

        [Fact]
        public void AnIntelGraphicsUpdateBlocksOtherVendorsGraphicsUpdates()
        {
            Graphics graphics = Load();
            DeviceDriverConfigurationPair intel = IntelPair(false);
            // The other-vendor pair has no drivers installed.
            DeviceDriverConfigurationPair other = Pair(Host.Package(201, "Fabrikam Graphics Driver", "32.0", ComponentCategory.Display, OtherGpuId), OtherGpuId);
            List<MutableUpdate> updates = [Update(intel), Update(other)];

            // Both updates and both pairs go to the batch hook together; the IntelPair update is
            // expected to block the other vendor's, both on the update and on its pair, while its
            // own stay unblocked.
            Assert.True(graphics.AfterGetDriverUpdates(updates, [intel, other]));

            Assert.Equal([false, true], updates.Select(u => u.IsBlocked));
            Assert.Equal((false, true), (intel.IsBlocked, other.IsBlocked));
        }

        [Fact]
        public void AnUnsetOemFlagGivesNoWarningButKeepsTheTelemetryTags()
        {
            Graphics graphics = Load();
            DeviceDriverConfigurationPair pair = IntelPair(isOemCustomized: null);
            MutableUpdate update = Update(pair);

            // With the flag unset the hook still handles the call but raises no warning.
            Assert.True(graphics.AfterUpdateCreation(update, pair, false, true, Contoso));

            Assert.Equal(PreExpandMessageType.None, update.ShowMessagePreExpand);
            // Only the DCH tag remains, since "4ID" needs the flag set to true.
            Assert.Equal(["DCH"], update.TelemetryAdditionalMatching);
            Assert.False(Component(graphics, pair, 101).ShowMessage);
            // Between them the update and component hooks log exactly two warnings about the unset
            // flag.
            Assert.Equal(2, Host.Log(graphics).Count(entry => entry.StartsWith("Warning") && entry.Contains("IsOemCustomized must be set")));
        }

        [Fact]
        public void WithoutANonMicrosoftDriverOrOnAnIntelSystemThereIsNoWarning()
        {
            Graphics graphics = Load();
            // inbox has only a driver whose provider is "Microsoft"; customized has an
            // OEM-customized one.
            DeviceDriverConfigurationPair inbox = Pair(IntelPackage, IntelGpuId, Host.Driver("Microsoft", "10.0.1"));
            DeviceDriverConfigurationPair customized = IntelPair(isOemCustomized: true);

            // Unlike the customized driver under the same non-Intel, non-DCH settings, the inbox
            // pair is not withheld: the hook leaves the decision to the host.
            Assert.False(graphics.AfterIsDriverUpdate(inbox, false, false, out _));
            // Neither the inbox pair on a non-Intel system nor the customized pair on an Intel
            // system gets a warning or a component message, with the DCH flag false in both runs.
            foreach ((DeviceDriverConfigurationPair pair, bool isIntelSystem) in new[] { (inbox, false), (customized, true) })
            {
                MutableUpdate update = Update(pair);
                Assert.True(graphics.AfterUpdateCreation(update, pair, isIntelSystem, false, Contoso));
                Assert.Equal(PreExpandMessageType.None, update.ShowMessagePreExpand);
                Assert.False(Component(graphics, pair, 101, isIntelSystem).ShowMessage);
            }
        }

        [Fact]
        public void NothingIsBlockedWithASingleOrOnlyNonIntelGraphicsUpdates()
        {
            Graphics graphics = Load();
            // Two other-vendor packages, ids 201 and 202, each detected by its own vendor id;
            // their pairs have no drivers.
            DeviceDriverConfigurationPair first = Pair(Host.Package(201, "Fabrikam Graphics Driver", "32.0", ComponentCategory.Display, OtherGpuId), OtherGpuId);
            DeviceDriverConfigurationPair second = Pair(Host.Package(202, "Contoso Graphics Driver", "5.0", ComponentCategory.Display, @"PCI\VEN_1F2F"), @"PCI\VEN_1F2F");

            // The first pass holds a single IntelPair update, the second only the two other-vendor
            // updates; the same two pairs are passed both times.
            foreach (List<MutableUpdate> updates in new[] { new List<MutableUpdate> { Update(IntelPair(false)) }, [Update(first), Update(second)] })
            {
                Assert.True(graphics.AfterGetDriverUpdates(updates, [first, second]));
                Assert.DoesNotContain(updates, u => u.IsBlocked);
            }
            // The pairs also stay unblocked after both passes.
            Assert.False(first.IsBlocked || second.IsBlocked);
        }

        [Fact]
        public void AGraphicsComponentWithoutAnUpdateGetsNoMessage()
        {
            Graphics graphics = Load();

            // UpdateId 0 stands for no update, so no message appears and the rule set logs that
            // none is associated.
            MutableDeviceComponent component = Component(graphics, IntelPair(isOemCustomized: true), 0);

            Assert.False(component.ShowMessage);
            Assert.Contains(Host.Log(graphics), entry => entry.Contains("No associated update"));
        }
    }
}
