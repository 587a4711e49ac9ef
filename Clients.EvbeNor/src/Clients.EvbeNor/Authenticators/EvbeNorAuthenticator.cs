using Clients.EvbeNor.Interfaces;
using RestSharp;
using RestSharp.Authenticators;
using Serilog;
using System;
using System.Threading.Tasks;
using static RestSharp.RestRequestExtensions;

namespace Clients.EvbeNor.Authenticators
{
    /// <summary>
    /// Adds the EvbeNor auth token and the JSON content type to every request sent through the
    /// RestClient.
    /// </summary>
    public class EvbeNorAuthenticator : IAuthenticator
    {
        /// <summary> Имя заголовка, передающего данные аутентификации </summary>
        private const string AuthorizationHeaderName = "Authorization";

        /// <summary> Имя заголовка, передающего формат контента </summary>
        private const string ContentTypeHeaderName = "Content-type";

        /// <summary> Заголовок, обозначающий формат контента </summary>
        private const string ContentTypeHeaderValue = "application/json";

        /// <summary> Функция для логгирования </summary>
        private readonly ILogger Logger;

        /// <summary> Настройки плагина EvbeNor </summary>
        private readonly IEvbeNorSettings Settings;

        public EvbeNorAuthenticator(ILogger logger, IEvbeNorSettings settings)
        {
            Logger = logger;
            Settings = settings;
        }

        /// <inheritdoc cref="IAuthenticator.Authenticate"/>
        public ValueTask Authenticate(RestClient client, RestRequest request)
        {
            // Failures are logged and returned as a faulted ValueTask instead of being thrown, so
            // the caller sees them when awaiting the request.
            try
            {
                AddEvbeNorHeaders(request, Settings);
                return default;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "При аутентификации произошла ошибка: {ErrorMessage}", exception.Message);
                return new ValueTask(Task.FromException(exception));
            }
        }

        /// <summary> Добавить заголовки EvbeNor в запрос </summary>
        public RestRequest AddEvbeNorHeaders(RestRequest request, IEvbeNorSettings settings)
        {
            // AddOrUpdateHeader replaces existing values, so running this again on the same
            // request still leaves one header of each name.
            return request.AddOrUpdateHeader(AuthorizationHeaderName, settings.AuthToken).AddOrUpdateHeader(ContentTypeHeaderName, ContentTypeHeaderValue);
        }
    }
}
