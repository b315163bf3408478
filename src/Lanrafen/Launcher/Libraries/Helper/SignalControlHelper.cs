/*
 * Keeps one hub connection per HubType in a dictionary and routes callback binding, sends,
 * callback clearing and connect cancellation to the connection for that type. CreateConnection
 * must run for a type first; otherwise the other calls log a warning or do nothing.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using System;
using System.Collections.Generic;

namespace Lanrafen.Launcher.Libraries.Helper
{
    public class SignalControlHelper : ISignalControlHelper
    {
        #region define

        private ILogger<SignalControlHelper> _logger;
        private Dictionary<HubType, SignalConnecter<SignalControlHelper>> _hubConnecters;

        #endregion

        #region constructor

        public SignalControlHelper(ILogger<SignalControlHelper> logger)
        {
            _hubConnecters = new Dictionary<HubType, SignalConnecter<SignalControlHelper>>();
            _logger = logger;
        }

        #endregion

        #region Connection Logic

        public void CreateConnection(HubType type, string baseUrl, bool overWrite = false)
        {
            // Without overWrite, an existing connection is kept and the new baseUrl is ignored.
            if (!overWrite && _hubConnecters.ContainsKey(type))
            {
                return;
            }

            var conn = new SignalConnecter<SignalControlHelper>(baseUrl, _logger);
            // The new connection is opened before the old one for this type is closed and
            // replaced.
            conn.Connect(type);

            if (_hubConnecters.ContainsKey(type))
            {
                // The replaced connection is closed, so its socket and callbacks do not stay open.
                _hubConnecters[type].DisConnect();
                _hubConnecters[type] = conn;
            }
            else
            {
                _hubConnecters.Add(type, conn);
            }
        }

        #endregion

        #region CallbackEvent Logic

        /// <summary>
        /// If the type has no connection, only a warning is logged, so a callback bound before
        /// CreateConnection is lost.
        /// </summary>
        public void BindCallback(HubType type, Action<string, string, string> callback)
        {
            if (!_hubConnecters.ContainsKey(type))
            {
                _logger.LogWarning("missing connection : " + type.ToString());
                return;
            }
            _hubConnecters[type].BindCallback(callback);
        }

        #endregion

        #region Send Logic

        public void Send(HubType type, GeneralServerHubMethod method, string accId, string message)
        {
            if (!_hubConnecters.ContainsKey(type))
            {
                _logger.LogWarning("missing connection : " + type.ToString());
                return;
            }

            // Blocks the caller until the send task finishes, and GetResult rethrows the task's
            // exception unwrapped. The enum name is sent as the hub method string.
            _hubConnecters[type].Send(accId, message, method.ToString()).GetAwaiter().GetResult();
        }
        #endregion

        #region Disconnect

        /// <summary>
        /// Unknown types are ignored silently, unlike Send and BindCallback, which log a warning.
        /// </summary>
        public void ClearCallbackEvent(HubType type)
        {
            if (_hubConnecters.ContainsKey(type))
            {
                _hubConnecters[type].ClearCallback();
            }
        }

        public void ConnectCancel(HubType type)
        {
            if (_hubConnecters.ContainsKey(type))
            {
                _hubConnecters[type].ConnectCancel();
            }
        }

        /// <summary>
        /// Closes each connection and removes its entry, so every type needs CreateConnection again
        /// before further use.
        /// </summary>
        public void DisconnectAll()
        {
            foreach (var conn in _hubConnecters)
            {
                conn.Value.DisConnect();
                _hubConnecters.Remove(conn.Key);
            }
        }

        #endregion
    }
}
