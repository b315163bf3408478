/*
 * Declares pipe messaging: clients send raw strings or typed messages by pipe name and await a
 * reply, and StartServer takes a handler that maps two strings to a reply string.
 */
using System;
using System.Threading.Tasks;

namespace Lanrafen.Commons.NamedPipe
{
    public interface IProcessCommunicationService
    {
        Task<string> SendMessageFromClient(string pipeName, string message);

        void StartServer(string pipeName, Func<string, string, string> handler);

        Task<U> SendMessageFromClient<T, U>(string pipeName, T message);
    }
}
