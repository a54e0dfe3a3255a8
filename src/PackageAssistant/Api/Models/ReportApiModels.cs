using Newtonsoft.Json;

namespace PackageAssistant.Api.Models
{
    public class NamedItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class EventItemApiModel
    {
        public string dateTime { get; set; }
        public string programVersion { get; set; }
        public long companyId { get; set; }
        public long userId { get; set; }
        public AnalyticsEventTypeApiModel eventType { get; set; }
        public string eventDescription { get; set; }

        public bool SuccessfullyDecoded() => !string.IsNullOrEmpty(dateTime);
    }

    public class TransferAnalyticsItemApiModel
    {
        public string dateTime { get; set; }
        public long companyId { get; set; }
        public long? salesPointId { get; set; }
        public long userId { get; set; }
        public string phone { get; set; }
        public string phoneModel { get; set; }
        public string phoneSerial { get; set; }
        public string phoneImei { get; set; }
        [JsonProperty("abi")]
        public string CpuAbi { get; set; }
        public string androidVersion { get; set; }
        public string androidId { get; set; }
        public string transferStatus { get; set; }
        public string duration { get; set; }
        [JsonProperty("event")]
        public string analyticsEvent { get; set; }
        public string computerName { get; set; }
        public string programVersion { get; set; }
        public bool phoneIsOnline { get; set; }
    }

    public class ErrorItemApiModel
    {
        public string dateTime { get; set; }
        public string programVersion { get; set; }
        public string company { get; set; }
        public string userEmail { get; set; }
        public string errorType { get; set; }
        public string errorStackTrace { get; set; }
    }

    public class GoogleOperatorAppInstallLogApiModel
    {
        public string dateTime { get; set; }
        public string salesPoint { get; set; }
        public string phoneModel { get; set; }
        public string phoneNumber { get; set; }
        public string mobOperator { get; set; }
        public string packageName { get; set; }
    }
}
