/*
 * Shapes of the JSON that POS machines send back, plus the command names that requests and
 * responses share.
 */
using System;

namespace SyvoVio.Service.model.request
{
    [Serializable]
    public class Response
    {
        public int code { get; set; }

        public string message { get; set; }

        public long timestamp { get; set; }

        public string requestId { get; set; }

        public Command command { get; set; }

        public string posCode;

        /// <summary>
        /// Typed as object, so callers convert it to a command-specific shape such as
        /// PingResponseData.
        /// </summary>
        public object data { get; set; }
    }

    [Serializable]
    public class PingResponseData
    {
        public string appVersion { get; set; }

        public string aiVersion { get; set; }
        
        public string posCode { get; set; }
    }

    /// <summary>
    /// Requests write these by name, but reordering still changes their integer values 0 to 5.
    /// </summary>
    public enum Command
    {
        SET_SCOPE,
        DETECT,
        SAVE_DETECT_SELECTION, // 保存检测区域
        SYNC_PRODUCT, // 同步商品
        SEND_TICKET,
        PING, // 心跳
    }
}
