/*
 * Holds the server base URI and the token that ActionClient sets on the WebSocket.
 */
using System;
using Clients.EvbeNor.Interfaces;

namespace Clients.EvbeNor.Models
{
    public class EvbeNorSettings : IEvbeNorSettings
    {
        public Uri BaseUri { get; set; }
        public string AuthToken { get; set; }
    }
}
