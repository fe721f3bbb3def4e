// Stand-in for the host application, not part of the plug-in: the host's helpers that the rule sets call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Rules.Enums;

namespace Intel.DSA.Common.Controllers
{
    public class XmlController
    {
        /// <summary>False for a null node or blank text; else true with the trimmed text.</summary>
        public bool ReadStringValue(XmlNode xmlNode, out string value)
        {
            return Read(xmlNode?.InnerText, out value);
        }

        /// <summary>False for a null node, a missing attribute or blank text; else true with the trimmed text.</summary>
        public bool ReadStringAttribute(XmlNode xmlNode, string attributeName, out string value)
        {
            return Read(xmlNode?.Attributes?[attributeName]?.Value, out value);
        }

        private static bool Read(string text, out string value)
        {
            value = string.IsNullOrWhiteSpace(text) ? null : text.Trim();
            return value != null;
        }
    }
}

namespace Intel.DSA.CommonCore.Rules.Controllers.Computer
{
    public class DriverController
    {
        /// <summary>The device's newest installed driver whose provider is not Microsoft; null if none.</summary>
        public Driver GetMostRecentNonMicrosoftDriver(Device device, ILogging logging, ITelemetry telemetry)
        {
            return device.Drivers
                .Where(d => d.Manufacturer?.StartsWith("Microsoft", StringComparison.OrdinalIgnoreCase) != true)
                .OrderByDescending(d => d.ReleaseDate)
                .ThenByDescending(d => d.Version)
                .FirstOrDefault();
        }
    }
}

namespace Intel.DSA.CommonCore.Rules.Controllers.Configuration
{
    public static class SoftwareConfigurationHelper
    {
        /// <summary>The version of the package that the component belongs to.</summary>
        public static string GetVersion(SoftwareConfiguration configuration, SoftwareConfigurationComponent component)
        {
            return configuration.Version;
        }
    }
}

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// A mask has a field for each version field, "1" to keep it and "0" to drop it; fields past the
    /// mask are dropped. A null or empty mask keeps every field.
    /// </summary>
    public static class MaskController
    {
        public static int[] ApplyComparisonMask(Version version, string mask, ILogging logging)
        {
            return ApplyComparisonMask(version?.ToString(), mask, logging);
        }

        public static int[] ApplyComparisonMask(string version, string mask, ILogging logging)
        {
            return KeptFields(version, mask).Select(field =>
            {
                if (int.TryParse(field, out int number))
                {
                    return number;
                }
                logging.TraceWarning($"Version field '{field}' of {version} is not a number, compared as 0", typeof(MaskController), nameof(ApplyComparisonMask));
                return 0;
            }).ToArray();
        }

        public static string ApplyDisplayMask(string version, string mask, ILogging logging)
        {
            return string.Join(".", KeptFields(version, mask));
        }

        private static IEnumerable<string> KeptFields(string version, string mask)
        {
            string[] fields = string.IsNullOrEmpty(version) ? new string[0] : version.Split('.');
            if (string.IsNullOrEmpty(mask))
            {
                return fields;
            }
            string[] flags = mask.Split('.');
            return fields.Where((field, index) => index < flags.Length && flags[index].Trim() != "0");
        }
    }

    namespace Computer
    {
        /// <summary>Finds the version of installed software as the registry records it.</summary>
        public class VersionDetectionController : IVersionDetection
        {
            public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            private readonly ILogging _logging;
            private readonly IRegistry _registry;

            public VersionDetectionController(ILogging logging, IRegistry registry)
            {
                _logging = logging;
                _registry = registry;
            }

            /// <summary>For DetectionType.Msi the detection value is the product code; the result is the
            /// DisplayVersion under its uninstall key, null when it is not installed.</summary>
            public string GetVersion(DetectionType detectionType, string detectionValue)
            {
                if (detectionType != DetectionType.Msi || !Guid.TryParse(detectionValue, out Guid productCode))
                {
                    _logging.TraceWarning($"Cannot detect {detectionType} '{detectionValue}'", GetType(), nameof(GetVersion));
                    return null;
                }
                return _registry.GetValue(UninstallKey + productCode.ToString("B"), "DisplayVersion");
            }
        }
    }
}

namespace Intel.DSA.CommonCore.Helpers
{
    public static class Common
    {
        /// <summary>Compares field by field, a missing field counting as 0: negative, 0 or positive.</summary>
        public static int CompareVersions(int[] first, int[] second, ILogging logging)
        {
            for (int i = 0; i < Math.Max(first.Length, second.Length); i++)
            {
                int difference = (i < first.Length ? first[i] : 0).CompareTo(i < second.Length ? second[i] : 0);
                if (difference != 0)
                {
                    return difference;
                }
            }
            return 0;
        }

        public static string GetInvariantDateString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string ToVersionString(this int[] version)
        {
            return string.Join(".", version);
        }
    }
}
