/*
 * Tests the Rebar rule set against arc-detect-output.json, which Load supplies from a JSON string
 * or leaves out when given null. Output writes that file with a ShowMessage flag, the message id
 * as a number and one found device id. GetMessages turns the file into messages for a manufacturer
 * name and support uri, and GetNotifications takes those messages back. The tests check message
 * and notification fields and the exceptions the rule set records through the stub telemetry.
 */
using System.Collections.Generic;
using System.Text.Json;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.Rules.Models;
using Intel.DSA.Rules.RuleSets;
using Xunit;

namespace Intel.DSA.Rules.Tests
{
    public class RebarTests
    {
        /// <summary>
        /// The one id the file lists under FoundDeviceIds; messages are expected to carry it in
        /// AppliesToIds.
        /// </summary>
        private const string ArcDevice = @"PCI\VEN_8086&DEV_56A5\6&1";
        private const string OemUri = "https://www.example.com/contoso";
        private const string QuickStart = "https://www.example.com/quick-start";
        /// <summary>
        /// ArcQuickStartLink holds a link rather than text: it becomes the button link when no
        /// manufacturer uri is given.
        /// </summary>
        private static readonly Dictionary<string, string> Translations = new Dictionary<string, string>
        {
            ["ArcResizableBarNotEnabledTitle"] = "Resizable BAR is off",
            ["ArcResizableBarNotEnabledDescription"] = "Turn it on",
            ["GetSupportButtonLabel"] = "Get support",
            ["ArcQuickStartLink"] = QuickStart,
            ["ArcCompatibilityPassTitle"] = "Ready",
        };

        private static Rebar Load(string arcOutput)
        {
            // null leaves the file out entirely, which the rule set reports differently from a
            // file it cannot read.
            return Host.Load<Rebar>(arcOutput == null ? Host.Files() : Host.Files(("arc-detect-output.json", arcOutput)), Translations);
        }

        private static string Output(MessageIds messageId, bool showMessage = true)
        {
            // The anonymous type's property names become the JSON keys, and the cast keeps
            // MessageId an integer, including values such as 999 that name no member.
            return JsonSerializer.Serialize(new { ShowMessage = showMessage, MessageId = (int)messageId, FoundDeviceIds = new[] { ArcDevice } });
        }

        private static List<Message> GetMessages(Rebar rebar, string manufacturerUri = OemUri)
        {
            // The manufacturer name is fixed; only the uri varies, defaulting to OemUri, and the
            // hook must report it handled the call.
            Assert.True(rebar.GetMessages("Contoso", manufacturerUri, out List<Message> messages));
            return messages;
        }

        private static List<Notification> GetNotifications(Rebar rebar, List<Message> messages)
        {
            Assert.True(rebar.GetNotifications(messages, out List<Notification> notifications));
            return notifications;
        }

        [Fact]
        public void ResizableBarNotEnabledGivesAMessageAndANotification()
        {
            Rebar rebar = Load(Output(MessageIds.ArcResizableBarNotEnabled));

            List<Message> messages = GetMessages(rebar);

            // ErrorWithAction: the button uses GetSupportButtonLabel, links to the manufacturer
            // uri and the message applies to the found device.
            Message message = Assert.Single(messages);
            Assert.Equal((MessageIds.ArcResizableBarNotEnabled, MessageTypes.ErrorWithAction, "Resizable BAR is off", "Turn it on", "Get support", OemUri),
                (message.Id, message.Type, message.Title, message.Description, message.ButtonText, message.ButtonLink));
            Assert.Equal([ArcDevice], message.AppliesToIds);
            // The single notification repeats the message's title, description, button text and
            // link.
            Notification notification = Assert.Single(GetNotifications(rebar, messages));
            Assert.Equal((MessageIds.ArcResizableBarNotEnabled, "Resizable BAR is off", "Turn it on", "Get support", OemUri),
                (notification.TriggeredByMessageId, notification.Title, notification.Body, notification.PrimaryButtonText, notification.PrimaryButtonLink));
        }

        [Fact]
        public void AMissingOrMalformedFileIsReportedAndGivesNoMessage()
        {
            Rebar missing = Load(null);
            // With no file the hook still succeeds with an empty list and records exactly one
            // ArcDetectionOutputNotFoundException.
            Assert.Empty(GetMessages(missing));
            Assert.IsType<ArcDetectionOutputNotFoundException>(Assert.Single(Host.Telemetry(missing)));

            // The file carries the message id as a number; a name does not deserialise.
            Rebar malformed = Load("{ \"ShowMessage\": true, \"MessageId\": \"ArcResizableBarNotEnabled\" }");
            // A file that fails to deserialise likewise gives no messages and exactly one
            // ArcDetectionOutputDeserializationFailedException.
            Assert.Empty(GetMessages(malformed));
            Assert.IsType<ArcDetectionOutputDeserializationFailedException>(Assert.Single(Host.Telemetry(malformed)));
        }

        [Fact]
        public void ShowMessageFalseGivesNoMessage()
        {
            Rebar rebar = Load(Output(MessageIds.ArcResizableBarNotEnabled, showMessage: false));

            Assert.Empty(GetMessages(rebar));
            // ShowMessage false yields nothing and is not recorded as an error.
            Assert.Empty(Host.Telemetry(rebar));
        }

        [Fact]
        public void AnUnknownMessageIdIsReportedAndTheMessageCarriesOnlyItsId()
        {
            Rebar rebar = Load(Output((MessageIds)999));

            Message message = Assert.Single(GetMessages(rebar));

            // An id outside the enum still yields one message with only Id set: the type keeps its
            // default, title and link stay null.
            Assert.Equal(((MessageIds)999, default(MessageTypes), null, null), (message.Id, message.Type, message.Title, message.ButtonLink));
            // Telemetry gets an UnsupportedRebarMessageIdException whose message is the number
            // itself.
            Assert.Contains(Host.Telemetry(rebar), e => e is UnsupportedRebarMessageIdException && e.Message == "999");
        }

        [Fact]
        public void GetSupportLinksToTheManufacturerOrElseToQuickStart()
        {
            Rebar rebar = Load(Output(MessageIds.ArcPlatformFirmwareUpdateAvailable));

            Assert.Equal(OemUri, Assert.Single(GetMessages(rebar)).ButtonLink);
            // With a null manufacturer uri the button falls back to the ArcQuickStartLink
            // translation.
            Assert.Equal(QuickStart, Assert.Single(GetMessages(rebar, manufacturerUri: null)).ButtonLink);
        }

        [Fact]
        public void OnlyResizableBarNotEnabledGivesANotification()
        {
            Rebar rebar = Load(Output(MessageIds.ArcPlatformPassed));

            Message message = Assert.Single(GetMessages(rebar));

            // ArcPlatformPassed becomes a Success message titled by ArcCompatibilityPassTitle.
            Assert.Equal((MessageTypes.Success, "Ready"), (message.Type, message.Title));
            // Only ArcResizableBarNotEnabled triggers a notification, so this list stays empty.
            Assert.Empty(GetNotifications(rebar, [message]));
        }
    }
}
