using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Intel.DSA.Rules.Models;

namespace Intel.DSA.Rules.Controllers {
    /// <summary>
    ///     Used to encapsulate logic regarding reading configuration files.
    /// </summary>
    internal class ConfigurationController {
        private readonly Dictionary<string, string> _translations;
        private readonly Dictionary<string, byte[]> _configurations;

        /// <summary>
        ///     Constructor that takes in all files needed for this controller
        /// </summary>
        /// <param name="translations">Dictionary of translation strings</param>
        /// <param name="configurations">Dictionary of other service-affecting configuration keys along with their values</param>
        public ConfigurationController(Dictionary<string, string> translations, Dictionary<string, byte[]> configurations) {
            // The dictionaries are stored by reference, so later changes made by the caller are
            // visible here.
            this._translations = translations;
            this._configurations = configurations;
        }

        /// <summary>
        ///     Used to get the value associated with a provided translation key
        /// </summary>
        /// <param name="translationKey">The key we are looking for</param>
        /// <returns>The value associated with the key, or null where no associated value is found</returns>
        public string GetTranslationValue(TranslationKeys translationKey) {
            return this.GetTranslationValue(translationKey.ToString());
        }

        public string GetTranslationValue(string translationKey) {
            try {
                // The key comparison ignores letter case and scans every entry. An unmatched key
                // gives the default pair, whose Value is null. A null dictionary throws, and that
                // is turned into null by the catch.
                return this._translations.FirstOrDefault(c => string.Compare(c.Key, translationKey, true) == 0).Value;
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        ///     Used to get the string value associated with a provided configuration key. Also takes in an encoding to use when
        ///     retrieving the string.
        /// </summary>
        /// <param name="configurationKey">The key we are looking for</param>
        /// <param name="encoding">The encoding to use</param>
        /// <returns>The value associated with the key, or null where no associated value is found</returns>
        public string GetConfigurationValue(string configurationKey, Encoding encoding) {
            try {
                // The same case-insensitive scan applies. A missing key, or a null dictionary via
                // the catch, yields null before any decoding. Any decoding exception also returns
                // null.
                var configValue = this._configurations.FirstOrDefault(c => string.Compare(c.Key, configurationKey, true) == 0).Value;
                return configValue == null ? null : encoding.GetString(configValue);
            } catch (Exception) {
                return null;
            }
        }
    }
}
