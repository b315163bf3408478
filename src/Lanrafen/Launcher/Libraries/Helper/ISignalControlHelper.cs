/*
 * Declares control of signal connections per hub: every call except DisconnectAll names a HubType,
 * so chat and general connections are created, bound, sent on, cleared and cancelled one hub at a
 * time.
 */
using Lanrafen.Commons.Defines;
using System;

namespace Lanrafen.Launcher.Libraries.Helper
{
    public interface ISignalControlHelper
    {
        void CreateConnection(HubType type, string baseUrl, bool overWrite = false);

        void BindCallback(HubType type, Action<string, string, string> callback);

        void Send(HubType type, GeneralServerHubMethod method, string accId, string message);

        void ClearCallbackEvent(HubType type);

        void ConnectCancel(HubType type);

        void DisconnectAll();
    }
}
