/*
 * Registers the MQTT client factory and client, plus every exported concrete class of this
 * assembly that passes the IDependency check, as singletons. The assembly is found through the
 * empty ThisAssembly marker type and kept in a static field after the first lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VelraTro.Model;
using VelraTro.Security.Hardware.Acrel;
using MQTTnet;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the MQTT client and the services of this assembly as singletons.
        /// </summary>
        public static IServiceCollection AddAcrel(this IServiceCollection services)
        {
            services.AddSingleton<MqttClientFactory>();
            services.AddSingleton<IMQTTClient, MQTTClient>();
            foreach (var type in ThisTypes())
            {
                // Each type is registered only under its own concrete type, so it resolves by that
                // class and not by any interface it implements.
                services.AddSingleton(type);
            }
            return services;
        }

        private static Assembly _thisAssembly;
        private static Assembly ThisAssembly
        {
            get
            {
                if (_thisAssembly is null)
                    _thisAssembly = typeof(ThisAssembly).Assembly;

                return _thisAssembly;
            }
        }

        private static IEnumerable<Type> ThisTypes()
            => ThisAssembly.ExportedTypes.Where(t => t.IsClass && !t.IsAbstract && t.Implemented<IDependency>());
    }
}
