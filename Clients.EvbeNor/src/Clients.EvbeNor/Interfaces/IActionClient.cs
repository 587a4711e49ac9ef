using Awesome.ActionCable.Events;
using Awesome.ActionCable.Models;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace Clients.EvbeNor.Interfaces
{
    /// <summary>
    /// Incoming server commands are exposed as Rx subjects, and subscribers run synchronously
    /// inside the message handler. Outgoing results go through the Send methods.
    /// </summary>
    public interface IActionClient
    {
        /// <summary>
        /// Бонусные баллы списаны
        /// </summary>
        Subject<(Guid transactionId, Guid orderId)> OnBonusesSpend { get; }

        /// <summary>
        /// Гость зашёл
        /// </summary>
        Subject<(Guid transactionId, Guid orderId, string phone)> OnCheckIn { get; }

        /// <summary>
        /// Emits when the server confirms the channel subscription that is sent on every open.
        /// </summary>
        Subject<CommandObject> OnConfirmSubscription { get; }

        /// <summary>
        /// Emits each "ping" command from the server as a parsed CommandObject.
        /// </summary>
        Subject<CommandObject> OnPing { get; }

        /// <summary>
        /// Ответ клиента на запрос об обновлении настроек точек В ТЕКУЩЕЙ ТРАНЗАКЦИИ.
        /// </summary>
        Subject<DataObject> OnUpdatePosProperties { get; }

        /// <summary>
        /// Emits each "welcome" command from the server as a parsed CommandObject.
        /// </summary>
        Subject<CommandObject> OnWelcome { get; }

        /// <summary> Подключиться к EvbeNor ActionCable </summary>
        void Connect();

        /// <summary> Отключиться от EvbeNor ActionCable </summary>
        void Disconnect();

        /// <summary> Отправить объект в качестве данных </summary>
        void Send(object msg);

        /// <summary> Отправить строку в качестве данных </summary>
        void Send(string msg);

        /// <summary>
        /// Отправить информацию об ошибке действия
        /// </summary>
        /// <param name="actionName"> Название действия </param>
        /// <param name="transactionId"> Id текущей транзакции </param>
        /// <param name="exception"> Объект ошибки </param>
        void SendException(string actionName, Guid transactionId, Exception exception);

        /// <summary>
        /// Отправить объект действия
        /// </summary>
        /// <param name="actionName"> Имя типа действия </param>
        /// <param name="transactionId"> Id текущей транзакции </param>
        /// <param name="args"> Аргументы типа, которые необходимо передать </param>
        void SendAction(string actionName, Guid transactionId, Dictionary<string, object> args);

        /// <summary>
        /// Отправить запрос об обновлении настроек точек В ТЕКУЩЕЙ ТРАНЗАКЦИИ.
        /// </summary>
        /// <remarks>
        /// Использовать только в действиях проверки.
        /// </remarks>
        void SendCheckInInfo(Guid transactionId, decimal maxSum);

        /// <summary>
        /// Информация об ошибке проверки
        /// </summary>
        /// <param name="transactionId"> Id текущей транзакции </param>
        /// <param name="exception"> Объект ошибки </param>
        void SendCheckInException(Guid transactionId, Exception exception);

        /// <summary>
        /// Бонусные баллы списаны
        /// </summary>
        void SendBonusesSpendInfo(Guid transactionId);

        /// <summary>
        /// Информация об ошибке проверки
        /// </summary>
        /// <param name="transactionId"> Id текущей транзакции </param>
        /// <param name="exception"> Объект ошибки </param>
        void SendBonusesSpendException(Guid transactionId, Exception exception);
    }
}
