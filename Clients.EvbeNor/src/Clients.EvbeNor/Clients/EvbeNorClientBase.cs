/*
 * Gives each REST client its own RestClient, bound to the configured base URI, with
 * EvbeNorAuthenticator attached and Newtonsoft JSON serialization. It also keeps the logger and
 * settings used to build it.
 */
using Clients.EvbeNor.Authenticators;
using Clients.EvbeNor.Interfaces;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;

namespace Clients.EvbeNor.Clients
{
    public abstract class EvbeNorClientBase
    {
        public RestClient RestClient { get; private set; }

        public ILogger Logger { get; private set; }

        public IEvbeNorSettings Settings { get; private set; }

        protected EvbeNorClientBase(ILogger logger, IEvbeNorSettings settings)
        {
            Logger = logger;
            Settings = settings;
            RestClient = new RestClient(Settings.BaseUri) { Authenticator = new EvbeNorAuthenticator(logger, settings) };
            // Null properties are left out of request bodies. ObjectCreationHandling.Replace makes
            // deserialization replace collections and objects instead of filling existing ones.
            RestClient.UseNewtonsoftJson(new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            });
        }
    }
}
