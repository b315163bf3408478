/*
 * Declares a requester that sends a request model to a path and awaits a typed response,
 * optionally also passing it to a callback; one overload adds headers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrafen.Commons.Client;

namespace Lanrafen.Commons.Client
{
    public interface IProtocolRequester
    {
        Task<U> Request<T, U>(string path, T requestModel, Action<U> callback = null) where T : new() where U : new();

        Task<U> Request<T, U>(
            string path,
            Dictionary<string, string> headers,
            T requestModel,
            Action<U> callback = null) where T : new() where U : new();

        void SetBaseAddress(string baseAddress);
    }
}
