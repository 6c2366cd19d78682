/*
 * Contract for talking to POS machines over TCP: start the service, connect by POS code, send
 * requests on a connection, and receive responses and connection changes through two events.
 */
using System;
using SyvoVio.Service.model.request;

namespace SyvoVio.Service
{
    public delegate void IReceiveDelegate(nint connectionId, Response response);

    public delegate void IStatusChangedDelegate(nint connectionId, bool connected);

    public interface IPosService
    {
        event IReceiveDelegate MessageEvent;

        event IStatusChangedDelegate StatusEvent;

        void Start();

        void Stop();

        nint Connect(string posCode);

        void Disconnect(nint connectionId);

        bool IsConnected(nint connectionId);

        void Send(Request request);
    }
}
