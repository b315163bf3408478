/*
 * Keeps one SignalR hub connection whose URL is the base URL, without trailing slashes, plus "/"
 * and the HubType name. Connect builds the connection and starts it on a background task that
 * retries every two seconds until it succeeds or is cancelled. After a successful start it replays
 * queued sends in order. Send queues messages while the state is not Connected. BindCallback
 * attaches ReceiveMessage handlers to the current connection object, so it needs Connect to have
 * run first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lanrafen.Commons.Defines;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;

namespace Lanrafen.Commons.Client
{
    /// <summary>
    /// SignalR connection to the hub &lt;baseUrl&gt;/&lt;HubType name&gt;. Sends invoke the hub method
    /// named methodName with (user, message); the hub reaches this client through ClientMethod
    /// with (method, accId, message). Sends made before the connection is up wait in a queue.
    /// </summary>
    public class SignalConnecter<T> : ISignalConnector
    {
        /// <summary>
        /// The one client method the hub calls.
        /// </summary>
        public const string ClientMethod = "ReceiveMessage";

        private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(2);

        private readonly string _baseUrl;
        private readonly ILogger<T> _logger;
        /// <summary>
        /// Concurrent because Send may enqueue from any thread while FlushQueue dequeues on the
        /// connect task.
        /// </summary>
        private readonly ConcurrentQueue<(string user, string message, string methodName)> _queue = new ConcurrentQueue<(string, string, string)>();
        /// <summary>
        /// Registrations returned by On, kept so ClearCallback can detach them.
        /// </summary>
        private readonly List<IDisposable> _callbacks = new List<IDisposable>();
        private HubConnection _connection;
        private CancellationTokenSource _connectCancel;

        public SignalConnecter(string baseUrl, ILogger<T> logger)
        {
            _baseUrl = baseUrl;
            _logger = logger;
        }

        public void Connect(HubType type)
        {
            // WithAutomaticReconnect only acts on drops after a successful start; failures of the
            // first start are retried by the loop below.
            _connection = new HubConnectionBuilder()
                .WithUrl(_baseUrl.TrimEnd('/') + "/" + type.ToString())
                .WithAutomaticReconnect()
                .Build();
            _connectCancel = new CancellationTokenSource();
            var token = _connectCancel.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        await _connection.StartAsync(token);
                        _logger.LogInformation("[Signal] connected " + type);
                        await FlushQueue();
                        return;
                    }
                    catch (Exception e) when (!token.IsCancellationRequested)
                    {
                        _logger.LogWarning("[Signal] connect failed " + type + " : " + e.Message);
                        // ContinueWith swallows the cancellation of Delay, so a cancel during the
                        // wait ends the loop through its condition instead of throwing.
                        await Task.Delay(RetryInterval, token).ContinueWith(t => { });
                    }
                    catch (Exception)
                    {
                        // Failures after cancellation end the task quietly.
                        return;
                    }
                }
            });
        }

        public void BindCallback(Action<string, string, string> callback)
        {
            // The handler receives (method, accId, message) and throws if Connect has not created
            // a connection yet.
            _callbacks.Add(_connection.On<string, string, string>(ClientMethod, callback));
        }

        public async Task<bool> Send(string user, string message, string methodName = "SendMessage", bool notAddQueue = false)
        {
            // Any state but Connected, including Connecting, Reconnecting or no connection, takes
            // this branch. False is returned whether the message was queued or dropped.
            if (_connection?.State != HubConnectionState.Connected)
            {
                if (!notAddQueue)
                {
                    _queue.Enqueue((user, message, methodName));
                }
                return false;
            }
            try
            {
                // A failed invoke is logged and returns false, but the message is not queued.
                await _connection.InvokeAsync(methodName, user, message);
                return true;
            }
            catch (Exception e)
            {
                _logger.LogWarning("[Signal] send failed " + methodName + " : " + e.Message);
                return false;
            }
        }

        public void DisConnect()
        {
            ConnectCancel();
            _connection?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        public void ClearCallback()
        {
            _callbacks.ForEach(c => c.Dispose());
            _callbacks.Clear();
        }

        public bool IsConnecting()
        {
            // True only in the Connected state, not while a start is still in progress.
            return _connection?.State == HubConnectionState.Connected;
        }

        public void ConnectCancel()
        {
            _connectCancel?.Cancel();
        }

        private async Task FlushQueue()
        {
            while (_queue.TryDequeue(out var item))
            {
                // Passing notAddQueue keeps a message that meets a dropped connection from being
                // queued again, so the loop cannot keep refilling the queue it drains.
                await Send(item.user, item.message, item.methodName, true);
            }
        }
    }
}
