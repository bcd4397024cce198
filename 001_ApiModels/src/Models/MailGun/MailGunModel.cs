/*
 * Maps the JSON body of a Mailgun webhook onto typed objects and uses JsonProperty names to reach
 * keys such as event-data and user-variables. The signature part keeps its timestamp as text. The
 * event part turns its numeric Unix timestamp into a UTC DateTime.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ApiModels.Models.MailGun
{
    //WebHook Payload
    public class WebhookPayload
    {
        [JsonProperty("signature")]
        public WebhookSignature Signature { get; set; }

        [JsonProperty("event-data")]
        public WebhookEventData EventData { get; set; }
    }

    //Signature
    public class WebhookSignature
    {
        [JsonProperty("timestamp")]
        public string TimeStamp { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
        
        [JsonProperty("signature")]
        public string Signature { get; set; }
    }

    //Event Data
    public class WebhookEventData
    {
        [JsonProperty("event")]
        public string Event { get; set; }

        /// <summary>
        /// The attribute lets Json.NET fill this non-public property from the timestamp key, read
        /// as seconds since the epoch with a possible fraction, and callers see only the converted
        /// value.
        /// </summary>
        [JsonProperty("timestamp")]
        double _TimeStamp { get; set; }
        public DateTime TimeStamp
        {
            get
            {
                // The epoch is built as UTC, so the result is UTC. For example, 86400.5 gives
                // 1970-01-02 00:00:00.5, and a missing timestamp leaves 0, which gives the epoch
                // itself.
                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return epoch.AddSeconds(_TimeStamp);
            }
        }

        [JsonProperty("id")]
        public string Id { get; set; }
        
        /// <summary>
        /// User variables deserialize as string pairs, so non-string JSON values must convert to
        /// text.
        /// </summary>
        [JsonProperty("user-variables")]
        public Dictionary<string, string> UserVariables { get; set; }
    }
}
