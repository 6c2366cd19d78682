/*
 * Drives a HP-Socket TCP pack agent that connects out to POS machines and exchanges GBK-encoded
 * JSON. The constructor configures the agent and hooks its callbacks. Callers must Start before
 * Connect or Send, and must copy the id returned by Connect into each Request. Received packets
 * become Response objects, which are handed to subscribers on thread-pool threads along with
 * connect and close notices; handler exceptions are only logged.
 */
using System;
using System.Text;
using System.Threading;
using HPSocket;
using HPSocket.Tcp;
using NLog;
using SyvoVio.Commons.config;
using SyvoVio.Commons.util;
using SyvoVio.Service.model.request;

namespace SyvoVio.Service.impl
{
    public class PosService : IPosService
    {
        /// <summary>
        /// 消息内容最大长度
        /// </summary>
        private const int MAX_PACK_SIZE = 0x3FFFFF;

        private readonly ITcpPackAgent _agent = new TcpPackAgent();
        
        /// <summary>
        /// Outgoing JSON is encoded and incoming packets are decoded with this same encoding.
        /// </summary>
        private readonly Encoding ENCODING = Encoding.GetEncoding("GBK");

        /// <summary>
        /// Used when the configured POS entry has no positive port of its own.
        /// </summary>
        private const int POS_SERVER_PORT = 10086;

        private SysConfig _sysConfig;

        public event IReceiveDelegate MessageEvent;

        public event IStatusChangedDelegate StatusEvent;

        private delegate void AddLogHandler(string log);

        private static Logger log = LogManager.GetCurrentClassLogger();

        public PosService(SysConfig sysConfig)
        {
            _sysConfig = sysConfig;
            InitAgent();
        }
        
        private HandleResult OnPrepareConnect(IAgent sender, nint connId, nint socket)
        {
            return HandleResult.Ok;
        }

        private HandleResult OnConnect(IAgent sender, nint connId, IProxy proxy)
        {
            // Queued to the thread pool so subscriber code never blocks the agent callback;
            // OnConnect and OnClose queue separately, so handlers cannot rely on the two notices
            // arriving in order.
            ThreadPool.QueueUserWorkItem(t =>
            {
                if (StatusEvent != null)
                {
                    try
                    {
                        log.Info("连接已经建立" + connId.ToString());
                        StatusEvent.Invoke(connId, true);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }
            });
            return HandleResult.Ok;
        }

        private HandleResult OnReceive(IAgent sender, nint connId, byte[] data)
        {
            try
            {
                // The pack agent delivers one whole packet per callback, so the bytes decode as
                // one complete JSON document.
                string json = ENCODING.GetString(data);
                log.Debug($"OnReceive({connId}), data: {json}");
                // Parsing runs on the socket thread; a malformed packet is logged and dropped by
                // the outer catch, and returning Ok keeps the connection open. Without a
                // subscriber the parsed response is discarded.
                var resp = JsonUtil.Deserialize<Response>(json);
                if (MessageEvent != null)
                {
                    ThreadPool.QueueUserWorkItem(t =>
                    {
                        try
                        {
                            MessageEvent.Invoke(connId, resp);
                        }
                        catch (Exception e)
                        {
                            log.Error(e);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }

            return HandleResult.Ok;
        }

        private HandleResult OnSend(IAgent sender, nint connId, byte[] data)
        {
            return HandleResult.Ok;
        }

        private HandleResult OnClose(IAgent sender, nint connId, SocketOperation socketOperation, int errorCode)
        {
            // Any close reason is reported as disconnected; errorCode is logged but not passed to
            // subscribers.
            ThreadPool.QueueUserWorkItem(t =>
            {
                if (StatusEvent != null)
                {
                    try
                    {
                        log.Info("连接已经关闭errorCode" + errorCode.ToString());
                        StatusEvent.Invoke(connId, false);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }
            });
            return HandleResult.Ok;
        }

        private HandleResult OnShutdown(IAgent sender)
        {
            log.Debug("On shutdown");
            return HandleResult.Ok;
        }

        public void Send(Request request)
        {
            // Checks run in this order, and each throws before anything is encoded or sent.
            if (!_agent.HasStarted)
            {
                throw new Exception("服务未启动");
            }

            if (string.IsNullOrEmpty(request.posCode))
            {
                throw new Exception("POS机编码未设置");
            }

            // Zero or negative ids count as never assigned; connectionId is not serialized, so it
            // only picks the socket to send on.
            if (((IntPtr)request.connectionId).ToInt32() <= 0)
            {
                throw new Exception("连接ID未设置");
            }

            var json = JsonUtil.Serialize(request, false);
            byte[] data = ENCODING.GetBytes(json);
            // Example: a product sync whose GBK bytes total 5,000,000 exceeds 4,194,303 and fails
            // here, before reaching the agent.
            if (data.Length > MAX_PACK_SIZE)
            {
                throw new Exception($"包超出最大长度, 当前长度: {data.Length}");
            }
            log.Info("发送数据: pos={0}, request_id={1}, data size={2}", request.posCode, ((IntPtr)request.connectionId).ToInt32(), data.Length);
            // No reply is awaited; any answer arrives later through MessageEvent.
            if (!_agent.Send(request.connectionId, data, data.Length))
            {
                throw new Exception(
                    $"发送失败, error code: {_agent.ErrorCode}, error message: {_agent.ErrorMessage}");
            }
        }

        public void Start()
        {
            if (!_agent.Start())
            {
                throw new Exception(
                    $"Start() error code: {_agent.ErrorCode}, error message: {_agent.ErrorMessage}");
            }
        }

        public void Stop()
        {
            // Stop is called only on a started agent, but the agent is disposed either way.
            if (_agent.HasStarted)
            {
                _agent.Stop();
            }
            _agent.Dispose();
        }

        public nint Connect(string posCode)
        {
            if (!_agent.HasStarted)
            {
                throw new Exception("服务未启动");
            }

            // A missing POS entry or an empty IP fails before any socket work.
            var posDto = _sysConfig.getByCode(posCode);
            if (posDto == null)
            {
                throw new Exception("找不到指定的POS信息,请检查");
            }

            if (string.IsNullOrEmpty(posDto.ip))
            {
                throw new Exception("POS机" + posDto.code + "的IP没有配置，请检查");
            }
            // Example: a configured port of 0 keeps 10086, while 9100 is used as given.
            int port = POS_SERVER_PORT;
            if(posDto.port>0){
            port = posDto.port;}
            // The returned id identifies this connection in Send, Disconnect, IsConnected and both
            // events.
            if (!_agent.Connect(posDto.ip, (ushort) port, out var connectionId))
            {
                throw new Exception(
                    $"error code: {_agent.ErrorCode}, error message: {_agent.ErrorMessage}");
            }
            log.Info("连接id"+connectionId.ToString()+"已经连接");
            return connectionId;
        }

        public void Disconnect(nint connectionId)
        {
            // The true argument forces the close; a failed disconnect is raised with the agent's
            // error details.
            if (!_agent.Disconnect(connectionId,true))
            {
                throw new Exception(
                    $"error code: {_agent.ErrorCode}, error message: {_agent.ErrorMessage}");
            }
        }

        public bool IsConnected(nint connectionId)
        {
            return _agent.IsConnected(connectionId);
        }

        private void InitAgent()
        {
            // Set once in the constructor, before Start; with Async on, connect completion is
            // reported through OnConnect, and ConnectionTimeout is 10000 milliseconds.
            _agent.SocketBufferSize = 4096;
            _agent.Async = true;
            _agent.ConnectionTimeout = 10000;
            _agent.Address = "0.0.0.0";
            _agent.MaxPackSize = MAX_PACK_SIZE;
            
            _agent.OnPrepareConnect += OnPrepareConnect;
            _agent.OnConnect += OnConnect;
            _agent.OnReceive += OnReceive;
            _agent.OnSend += OnSend;
            _agent.OnClose += OnClose;
            _agent.OnShutdown += OnShutdown;
            log.Info("hp-socket version: " + _agent.Version);
        }
    }
}
