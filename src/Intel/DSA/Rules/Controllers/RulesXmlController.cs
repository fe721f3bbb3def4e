using System.Xml;
using Intel.DSA.Common.Controllers;
using Intel.DSA.Rules.Models;

namespace Intel.DSA.Rules.Controllers {
    /// <summary>
    ///     Deals with reading and writing to XML files to retrieve information
    ///     This controller will help to translate XML files into a model representation and follows the Facade design pattern
    /// </summary>
    internal class RulesXmlController : XmlController {
        /// <summary>
        /// Parse the Xml Node text value into AdditionalUpdateMessage Enum
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="updateMessage"></param>
        /// <returns></returns>
        internal bool ReadAdditionalUpdateMessageValue(XmlNode xmlNode, out AdditionalUpdateMessage updateMessage) {
            // The out value is None whenever the method returns false.
            updateMessage = AdditionalUpdateMessage.None;

            if (xmlNode != null) {
                foreach (AdditionalUpdateMessage value in System.Enum.GetValues(typeof(AdditionalUpdateMessage))) {
                    // The text is trimmed, but the match against the enum name is case-sensitive.
                    // For example, " Foo " matches Foo, but "foo" does not.
                    if (value.ToString() == xmlNode.InnerText?.Trim()) {
                        updateMessage = value;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Parse the Xml Node text value into LaunchMessage Enum
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="launchMessage"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        internal bool ReadLaunchMessageValue(XmlNode xmlNode, out LaunchMessage launchMessage, LaunchMessage defaultValue = LaunchMessage.Imas) {
            // Set to default value regardless
            launchMessage = defaultValue;
            if (xmlNode != null) {
                foreach (LaunchMessage value in System.Enum.GetValues(typeof(LaunchMessage))) {
                    if (value.ToString() == xmlNode.InnerText?.Trim()) {
                        launchMessage = value;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
