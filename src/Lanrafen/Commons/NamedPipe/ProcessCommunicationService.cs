using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace Lanrafen.Commons.NamedPipe
{
    /// <summary>
    /// Named pipes with one connection per message: the client writes one UTF-8 line, the server
    /// answers one line and both close. Byte mode, since message mode exists only on Windows.
    /// </summary>
    public class ProcessCommunicationService : IProcessCommunicationService
    {
        /// <summary>
        /// A connect that takes longer throws TimeoutException.
        /// </summary>
        public static int ConnectTimeoutMilliseconds = 2000;

        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        public async Task<string> SendMessageFromClient(string pipeName, string message)
        {
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                await client.ConnectAsync(ConnectTimeoutMilliseconds);
                var writer = new StreamWriter(client, Utf8) { AutoFlush = true };
                await writer.WriteLineAsync(message);
                return await new StreamReader(client, Utf8).ReadLineAsync();
            }
        }

        /// <summary>
        /// The pipe listens when this returns.
        /// </summary>
        public void StartServer(string pipeName, Func<string, string, string> handler)
        {
            var server = NewServer(pipeName);
            Task.Run(async () =>
            {
                while (true)
                {
                    await server.WaitForConnectionAsync();
                    var connected = server;
                    server = NewServer(pipeName);
                    _ = Task.Run(() => Answer(connected, pipeName, handler));
                }
            });
        }

        private static NamedPipeServerStream NewServer(string pipeName)
        {
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        public async Task<U> SendMessageFromClient<T, U>(string pipeName, T message)
        {
            var reply = await SendMessageFromClient(pipeName, JsonUtility.SerializeToString(message));
            return JsonUtility.ToObj<U>(reply);
        }

        private static async Task Answer(NamedPipeServerStream server, string pipeName, Func<string, string, string> handler)
        {
            using (server)
            {
                try
                {
                    var request = await new StreamReader(server, Utf8).ReadLineAsync();
                    var reply = handler(pipeName, request);
                    var writer = new StreamWriter(server, Utf8) { AutoFlush = true };
                    await writer.WriteLineAsync(reply);
                }
                catch (IOException)
                {
                    // The client went away before the reply.
                }
            }
        }
    }
}
