// Stand-in for the host application, not part of the plug-in: the logging, telemetry, localization
// and registry services that the host hands to each rule set, kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers
{
    public class LoggingController : ILogging
    {
        public List<string> Entries { get; } = new List<string>();

        public void TraceInformation(string message, Type source, string method) => Add("Information", message, source, method);

        public void TraceWarning(string message, Type source, string method) => Add("Warning", message, source, method);

        public void TraceError(string message, Type source, string method) => Add("Error", message, source, method);

        public void TraceError(string message, Exception exception, Type source, string method) => Add("Error", $"{message}: {exception.Message}", source, method);

        public void TraceError(Exception exception, Type source, string method) => Add("Error", $"{exception.GetType().Name}: {exception.Message}", source, method);

        private void Add(string level, string message, Type source, string method) => Entries.Add($"{level} {source.Name}.{method}: {message}");
    }

    public class TelemetryController : ITelemetry
    {
        public List<Exception> Exceptions { get; } = new List<Exception>();

        public void RecordException(Exception exception, Type source, bool isFatal, string method) => Exceptions.Add(exception);
    }

    public class LocalizationController : ILocalization
    {
        public void SetThreadCulture(UserLanguage userLanguage)
        {
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = GetCulture(userLanguage);
        }

        public string LocalizeReleaseDate(DateTime releaseDate, UserLanguage userLanguage)
        {
            return releaseDate.ToString("d", GetCulture(userLanguage));
        }

        private static CultureInfo GetCulture(UserLanguage userLanguage)
        {
            return CultureInfo.GetCultureInfo(userLanguage switch
            {
                UserLanguage.French => "fr-FR",
                UserLanguage.German => "de-DE",
                UserLanguage.Japanese => "ja-JP",
                _ => "en-US",
            });
        }
    }

    /// <summary>Registry keys and their values; key paths and value names ignore case, as in the registry.</summary>
    public class RegistryController : IRegistry
    {
        private readonly Dictionary<string, Dictionary<string, string>> _keys;

        public RegistryController(Dictionary<string, Dictionary<string, string>> keys)
        {
            _keys = keys.ToDictionary(k => k.Key, k => new Dictionary<string, string>(k.Value, StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
        }

        public string GetValue(string keyPath, string valueName)
        {
            return _keys.TryGetValue(keyPath, out var values) && values.TryGetValue(valueName, out string value) ? value : null;
        }
    }
}
