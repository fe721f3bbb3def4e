using System;

namespace Intel.DSA.Rules.Controllers.Detection
{
    /// <summary>
    /// RST Version Controllers
    /// </summary>
    internal class RstVersionController
    {
        /// <summary>
        /// Returns the version string of the RST packages, which contains 2 integers, like 19.1
        /// '5.0' is an exception to this rule since it's the inbox driver with the RST UI
        /// </summary>
        public static Version GetRstVersion(string rstConfigVersion)
        {
            // A value with a dot is parsed as a full Version, so "19.1" gives 19.1; it throws if
            // the text is not a valid version.
            if (rstConfigVersion.Contains("."))
            {
                return new Version(rstConfigVersion);
            }
            else
            {
                // A bare integer such as "19" becomes 19.0; non-numeric text throws.
                int integerVersion = int.Parse(rstConfigVersion);
                return new Version(integerVersion, 0);
            }
        }

        /// <summary>
        /// Returns a Version that is numerically greater than the current Version.
        /// </summary>
        public static Version GetNextRstVersion(string rstConfigVersion)
        {
            Version current = GetRstVersion(rstConfigVersion);
            // A whole version moves to the next major, so "19" gives 20.0, while "19.1" gives
            // 19.2.
            if (current.Minor == 0)
            {
                return new Version(current.Major + 1, 0);
            }
            return new Version(current.Major, current.Minor + 1);
        }
    }
}
