using System;

namespace Clients.EvbeNor.Interfaces
{
    /// <summary>
    /// Both members have setters, so the token and base address can be replaced after creation.
    /// </summary>
    public interface IEvbeNorSettings
    {
        /// <summary> Токен для доступа к EvbeNor API </summary>
        string AuthToken { get; set; }

        /// <summary> Базовый адрес для любых запросов к EvbeNor </summary>
        Uri BaseUri { get; set; }
    }
}
