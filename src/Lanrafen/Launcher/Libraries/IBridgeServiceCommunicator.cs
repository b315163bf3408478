/*
 * Declares the launcher's link to the bridge service. Start takes an environment and a group key,
 * both empty by default. BindMessage registers a handler that turns action requests into
 * responses. The SendLauncherAction overloads send requests either asynchronously or
 * synchronously, with responses typed from LauncherActionResponseModel.
 */
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.NamedPipe;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Libraries.Helper;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Lanrafen.Launcher.Libraries
{
    public interface IBridgeServiceCommunicator
    {
        Task Start(string env = "", string groupKey = "");

        void BindMessage(Func<LauncherActionRequestModel, LauncherActionResponseModel> func, bool returner = false);

        Task<U> SendLauncherAction<T, U>(T req)
            where U : LauncherActionResponseModel;

        Task<U> SendLauncherAction<U>(LauncherAction action, object model)
            where U : LauncherActionResponseModel;

        LauncherActionResponseModel SendLauncherActionSync<T>(T req);

        U SendLauncherActionSync<T, U>(T req)
            where U : LauncherActionResponseModel;

        void SetBridgeServiceCompleted(BridgeServiceStartCompleted callback);

        /// <summary>
        /// The callback shape matches IAppHelper.BridgeServiceAction(BsAction, string), so that
        /// method can be passed here.
        /// </summary>
        void SetAppInstruction(Action<BsAction, string> callback);
    }

    /// <summary>
    /// This is the parameter type of SetBridgeServiceCompleted; it takes no arguments and returns
    /// nothing.
    /// </summary>
    public delegate void BridgeServiceStartCompleted();
}
