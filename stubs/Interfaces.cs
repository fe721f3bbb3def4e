// Stand-in for the host application, not part of the plug-in: the services the host hands to a rule set.
using System;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Enums;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ILogging
    {
        void TraceInformation(string message, Type source, string method);
        void TraceWarning(string message, Type source, string method);
        void TraceError(string message, Type source, string method);
        void TraceError(string message, Exception exception, Type source, string method);
        void TraceError(Exception exception, Type source, string method);
    }

    public interface ITelemetry
    {
        void RecordException(Exception exception, Type source, bool isFatal, string method);
    }

    public interface ILocalization
    {
        void SetThreadCulture(UserLanguage userLanguage);
        string LocalizeReleaseDate(DateTime releaseDate, UserLanguage userLanguage);
    }

    public interface IRegistry
    {
        /// <summary>The value recorded under a key, or null when the key or value is absent.</summary>
        string GetValue(string keyPath, string valueName);
    }

    public interface IVersionDetection
    {
        string GetVersion(DetectionType detectionType, string detectionValue);
    }
}
