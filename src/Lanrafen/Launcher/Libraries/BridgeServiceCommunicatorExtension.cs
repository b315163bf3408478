/*
 * Registers the named-pipe communication services in the dependency injection container as
 * singletons, so every consumer shares one process communicator and one bridge communicator.
 */
using Microsoft.Extensions.DependencyInjection;
using Lanrafen.Commons.NamedPipe;
using System;

namespace Lanrafen.Launcher.Libraries
{
    public static class BridgeServiceCommunicatorExtension
    {
        public static void AddBridgeService(this IServiceCollection services)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));
            services.AddSingleton<IProcessCommunicationService, ProcessCommunicationService>();
            services.AddSingleton<IBridgeServiceCommunicator, BridgeServiceCommunicator>();
        }
    }
}
