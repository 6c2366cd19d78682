/*
 * Base of every POS request; command is written as its enum name, such as "SYNC_PRODUCT".
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SyvoVio.Service.model.request
{
    public class Request
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public Command command { get; set; }

        public string posCode { get; set; }

        [JsonIgnore]
        public nint connectionId { get; set; }

        /// <summary>
        /// Each new instance gets a 32-hex-digit GUID without hyphens.
        /// </summary>
        public string requestId { get; set; } = Guid.NewGuid().ToString("N");
    }
}
