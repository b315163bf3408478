/*
 * Declares one signal connection: Connect takes a HubType, and Send passes a user and message to a
 * hub method, SendMessage by default, returning a bool.
 */
using Lanrafen.Commons.Defines;
using System.Threading.Tasks;

namespace Lanrafen.Commons.Client
{
    public interface ISignalConnector
    {
        void Connect(HubType type);

        Task<bool> Send(string user, string message, string methodName = "SendMessage", bool notAddQueue = false);

        void DisConnect();

        void ClearCallback();

        bool IsConnecting();

        void ConnectCancel();
    }
}
