using Clients.EvbeNor.Models;
using RestSharp;
using System;

namespace Clients.EvbeNor.Interfaces
{
    /// <summary>
    /// Connect returns the whole RestResponse, so callers read the HTTP status and error
    /// themselves. Disconnect reports only success as a bool, and a null exception means no error
    /// caused it.
    /// </summary>
    public interface IAuthClient
    {
        /// <summary>
        /// Запрос авторизации в EvbeNor
        /// </summary>
        /// <param name="pluginIps"> Информация об IP-адресов точки(не используется) </param>
        /// <param name="pluginPort"> Порт, на котором запущен плагин </param>
        /// <param name="pluginVersion"> Информация о версии плагина  iikoFront</param>
        /// <param name="isMainTerminal"> True - это главная терминал iikoFront </param>
        /// <returns></returns>
        RestResponse<ConnectResponse> Connect(string[] pluginIps, int pluginPort, Version pluginVersion, bool isMainTerminal);

        /// <summary>
        /// Запрос на отключение плагина
        /// </summary>
        /// <param name="exception"> Ошибка, приведшая к необходимости отключения, если была </param>
        /// <returns> True - успех, иначе False </returns>
        bool Disconnect(Exception exception = null);
    }
}
