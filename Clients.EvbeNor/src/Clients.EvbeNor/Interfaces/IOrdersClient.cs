using Clients.EvbeNor.Models;
using RestSharp;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;

namespace Clients.EvbeNor.Interfaces
{
    /// <summary>
    /// Results come back in different shapes: DeleteOrder gives a raw RestResponse to check,
    /// SetOrderGroups returns nothing, and the rest return typed responses. The batch methods take
    /// quietSync and trackDiscrepancy as nullable flags defaulting to null, so passing false is not
    /// the same as omitting them.
    /// </summary>
    public interface IOrdersClient
    {
        /// <summary> Задать ограничение суммы бонусов при выполнении заказа </summary>
        SetBonusLimitResponse SetBonusLimit(Guid orderId, decimal maxSum);

        /// <summary> Задать привязку заказа к гостю </summary>
        SetGuestResponse SetGuest(Guid orderId, string phone);

        /// <summary> Отправить заказ </summary>
        /// <param name="order"> Модель заказа </param>
        SetOrderResponse SetOrder(IOrder order);

        /// <summary> Предоставить запрос на удаление/откат заказа </summary>
        /// <param name="iikoOrderId"> Id удаляемого заказа </param>
        RestResponse DeleteOrder(Guid iikoOrderId);

        /// <summary> Отправить группу заказов </summary>
        /// <param name="orders"> Модели заказов </param>
        /// <param name="operationService"> Сервис операций iiko</param>
        /// <param name="quietSync"></param>
        /// <param name="trackDiscrepancy">
        /// </param>
        void SetOrderGroups(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null);

        /// <summary> Предоставить групповое обновление заказов </summary>
        /// <param name="orders"> Модели заказов </param>
        /// <param name="operationService"> Сервис операций iiko</param>
        /// <param name="quietSync"></param>
        /// <param name="trackDiscrepancy"></param>
        /// <returns></returns>
        SetOrdersResponse SetOrders(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null);
    }
}
