/*
 * Registers and unregisters this plugin with the server over REST, through the authenticated
 * RestClient from EvbeNorClientBase. Connect posts the plugin addresses, version and main-terminal
 * flag and returns the parsed ConnectResponse. Disconnect posts an error text and returns the
 * server's boolean. Both turn exceptions into a failure result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Clients.EvbeNor.Interfaces;
using Clients.EvbeNor.Models;
using Clients.General.Extensions;
using RestSharp;
using Serilog;

namespace Clients.EvbeNor.Clients
{
    public class AuthClient : EvbeNorClientBase, IAuthClient
    {
        #region Fields & Properties

        private const string ApiConnectPath = "api/v1/plugins/connect";
        private const string ApiDisconnectPath = "api/v1/plugins/disconnect";
        private const string NoneErrorValue = "None";
        /// <summary>
        /// Host and port format: with ips a and b and port 8080, pluginAddress is a:8080 and
        /// pluginAddressList is a:8080, b:8080.
        /// </summary>
        private const string PluginAddress = "{0}:{1}";

        #endregion

        public AuthClient(ILogger logger, IEvbeNorSettings settings) : base(logger, settings)
        {

        }

        #region Public methods

        /// <summary>
        /// An empty pluginIps makes First throw; the catch turns that into a failed response
        /// carrying the exception message.
        /// </summary>
        public RestResponse<ConnectResponse> Connect(string[] pluginIps, int pluginPort, Version pluginVersion, bool isMainTerminal)
        {
            try
            {
                var request = new RestRequest(ApiConnectPath, Method.Post)
                    .AddJsonBody(new
                    {
                        pluginAddress = string.Format(PluginAddress, pluginIps.First(), pluginPort),
                        pluginAddressList = pluginIps.Select(ip => string.Format(PluginAddress, ip, pluginPort)),
                        pluginVersion = pluginVersion.ToString(),
                        isMainTerminal = isMainTerminal
                    });

                var response = RestClient.Execute<ConnectResponse>(request, Logger);

                // The HTTP outcome overwrites any success value from the body; a null Data throws
                // here and ends in the catch.
                response.Data.IsSuccess = response.IsSuccessful;

                return response;
            }
            catch (Exception e)
            {
                // Failure result built locally: status None, IsSuccess false, and the exception
                // message as the only error.
                return new RestResponse<ConnectResponse>
                {
                    IsSuccessStatusCode = false,
                    ResponseStatus = ResponseStatus.None,
                    Data = new ConnectResponse
                    {
                        IsSuccess = false,
                        Errors = new ReadOnlyCollection<string>(new List<string> { e.Message })
                    }
                };
            }
        }

        public bool Disconnect(Exception exception = null)
        {
            try
            {
                var request = new RestRequest(ApiDisconnectPath, Method.Post);

                // Without an exception the literal None is sent as the error.
                if (exception == null)
                    request.AddJsonBody(new
                    {
                        error = NoneErrorValue
                    });
                else
                    request.AddJsonBody(new
                    {
                        error = exception?.Message
                    });

                // The returned bool is the deserialized body; any exception yields false.
                return RestClient.Execute<bool>(request, Logger).Data;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
