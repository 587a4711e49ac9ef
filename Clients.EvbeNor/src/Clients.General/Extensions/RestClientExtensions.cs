/*
 * Wraps RestSharp's synchronous Execute so that every call also logs a failed response to the
 * given Serilog logger. Both overloads run the request first and then pass the response and
 * request to LogFailure. They return the response unchanged, so callers still check its status
 * themselves.
 */
using RestSharp;
using Serilog;

namespace Clients.General.Extensions
{
    public static class RestClientExtensions
    {
        /// <summary> Выполнить запрос синхронно и записать в журнал неудачный ответ </summary>
        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger)
        {
            var response = client.Execute<T>(request);
            LogFailure(response, request, logger);
            return response;
        }

        /// <summary> Выполнить запрос синхронно и записать в журнал неудачный ответ </summary>
        public static RestResponse Execute(this RestClient client, RestRequest request, ILogger logger)
        {
            var response = client.Execute(request);
            LogFailure(response, request, logger);
            return response;
        }

        /// <summary>
        /// Logs only when IsSuccessful is false, which covers transport errors as well as
        /// non-success HTTP statuses. Any exception RestSharp caught is passed as the Serilog
        /// exception argument, and the response body is logged as it is.
        /// </summary>
        private static void LogFailure(RestResponse response, RestRequest request, ILogger logger)
        {
            if (!response.IsSuccessful)
                logger.Error(response.ErrorException, "Запрос {Method} {Resource} не выполнен: {StatusCode} {ErrorMessage} {Content}",
                    request.Method, request.Resource, response.StatusCode, response.ErrorMessage, response.Content);
        }
    }
}
