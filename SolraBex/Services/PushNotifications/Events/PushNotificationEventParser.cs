/*
 * Turns the raw bytes of a push message into a typed event, or null when it cannot. The bytes are
 * decoded as UTF-8 and parsed as a JSON object, and the "type" field (or "Type") picks the event
 * class by exact, case-sensitive match. Malformed JSON, a missing type field and an unknown type
 * are logged and give null, so TryParse does not throw for bad content. For GetChanges, the window
 * comes from the message or falls back to the app setting.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Amazon.CloudDrive.Services.PushNotifications.Events
{
    public class PushNotificationEventParser
    {
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;

        public PushNotificationEventParser(IAppSettings appSettings, ILogger logger)
        {
            _appSettings = appSettings;
            _logger = logger;
        }

        [CanBeNull]
        public PushNotificationEvent TryParse([NotNull] byte[] bytes)
        {
            string type = null;
            JObject jobject = null;
            try
            {
                string messageString = Encoding.UTF8.GetString(bytes);
                jobject = JObject.Parse(messageString);
                // Lowercase "type" is tried first; "Type" is used only if it is absent.
                if (!jobject.TryGetValue("type", out var value) &&
                    !jobject.TryGetValue("Type", out value))
                {
                    _logger.Error("Could not extract PushNotificationEvent type");
                    return null;
                }

                type = value.ToString();
            }
            catch (Exception e)
            {
                // Null bytes or text that is not a JSON object throw inside the try and end up
                // here as null.
                _logger.Error(e,"Could not parse PushNotificationEvent bytes");
                return null;
            }

            switch (type)
            {
                case "GetChanges":
                    return TryCreateGetChangesEvent(jobject);
                
                case "GetLogs":
                    return TryCreateGetLogsEvent();

                case "GetReport":
                    return new GetReportNotificationEvent();
                
                default:
                    _logger.Warning("Unknown PushNotificationEvent type: {messageType}", type ?? "(null)");
                    return null;
            }
        }

        private static PushNotificationEvent TryCreateGetLogsEvent()
        {
            return new GetLogsNotificationEvent();
        }

        private GetChangesNotificationEvent TryCreateGetChangesEvent(JObject jobject)
        {
            TimeSpan? changeWindow = null;
            try
            {
                // A missing WindowSeconds makes GetValue return null and throws here, as does a
                // value that is not an integer; both leave changeWindow null. Example:
                // WindowSeconds 30 gives 30 seconds, while no field gives
                // PushChangesServiceDedupeWindowInSeconds seconds.
                var changeWindowInSeconds = jobject.GetValue("WindowSeconds").Value<int>();
                changeWindow = TimeSpan.FromSeconds(changeWindowInSeconds);
            }
            catch (Exception e)
            {
                _logger.Warning("Could not get GetChangesNotificationEvent WindowSize");
            }

            return new GetChangesNotificationEvent(changeWindow ?? TimeSpan.FromSeconds(_appSettings.PushChangesServiceDedupeWindowInSeconds));
        }
    }
}
