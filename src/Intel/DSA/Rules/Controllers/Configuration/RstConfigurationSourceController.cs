/*
 * Loads the RST configuration from a JSON file in an in-memory set of configuration files and
 * builds an RstConfig from it. The constructor wraps the supplied file dictionary in a
 * ConfigurationController. GetRstConfig reads rst-config.json as UTF-8 text and deserializes it
 * case-insensitively, skipping JSON comments. It then sorts the rules by Order and wraps the
 * result. A missing file and every exception are logged and end in null, so callers only need a
 * null check.
 */
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.Rules.Interfaces;
using Intel.DSA.Rules.Models.Rst;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Intel.DSA.Rules.Controllers.Configuration
{
    /// <summary>
    /// Reads control data from RST Config schema v2 json files
    /// </summary>

    internal class RstConfigurationSourceController : IRstConfigurationSource
    {
        /// <summary>
        /// Name passed to the configuration controller to pick the RST JSON out of the supplied
        /// files.
        /// </summary>
        public const string RST_CONFIG_FILENAME = "rst-config.json";
        private readonly ConfigurationController _configurationController;
        private readonly ILogging _logging;
        
        public RstConfigurationSourceController(Dictionary<string, byte[]> configurationFiles, ILogging logging)
        {
            // The first argument is null; elsewhere that argument carries translations, so this
            // instance serves file lookups only.
            _configurationController = new ConfigurationController(null, configurationFiles);
            _logging = logging;
        }


        /// <summary>
        /// Returns data for rst-config.json added to configurationFiles on constructor.
        /// </summary>
        /// <returns>RstConfigurationControl</returns>
        public RstConfig GetRstConfig()
        {
            try
            {
                var controlData = _configurationController.GetConfigurationValue(RST_CONFIG_FILENAME, Encoding.UTF8);
                if (controlData is null)
                {
                    _logging.TraceInformation(RST_CONFIG_FILENAME + " not found", this.GetType(), nameof(GetRstConfig));
                    return null;
                }

                JsonSerializerOptions options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    ReadCommentHandling = JsonCommentHandling.Skip
                };
                // If the JSON is the literal null, Deserialize returns null; the next line then
                // throws, and the general catch below handles it.
                RstConfigJson config = JsonSerializer.Deserialize<RstConfigJson>(controlData, options);
                // Sorting here hands RstConfig its rules in ascending Order. OrderBy is stable, so
                // rules with equal Order keep their file order. A null Rules list makes OrderBy
                // throw ArgumentNullException, which is caught below.
                config.Rules = config.Rules.OrderBy(r => r.Order).ToList();

                return new RstConfig(config);
            }
            catch (ArgumentNullException ex)
            {
                _logging.TraceError(ex, this.GetType(), nameof(GetRstConfig));
            }
            catch (JsonException ex)
            {
                _logging.TraceError(ex, this.GetType(), nameof(GetRstConfig));
            }
            catch (NotSupportedException ex)
            {
                _logging.TraceError(ex, this.GetType(), nameof(GetRstConfig));
            }
            catch (Exception ex)
            {
                _logging.TraceError(ex, this.GetType(), nameof(GetRstConfig));
            }

            // Reached only after one of the catch blocks has logged an exception.
            return null;
        }
    }
}
