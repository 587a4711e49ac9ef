/*
 * Sends orders from the iiko front API to the EvbeNor HTTP endpoints through the RestClient
 * inherited from EvbeNorClientBase, and turns every outcome into a response object instead of
 * throwing. Orders are serialized with one injected JsonSerializerSettings. That same JSON is
 * parsed again to find the guest phone sent with bulk uploads. SetOrderGroups splits any number of
 * orders into batches that SetOrders accepts. SetGuest, SetBonusLimit and DeleteOrder send single
 * PATCH or POST calls keyed by order id. Failures are mapped by DataOrError or by per-method catch
 * blocks.
 */
using Clients.EvbeNor.Interfaces;
using Clients.EvbeNor.Models;
using Clients.General.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;

namespace Clients.EvbeNor.Clients
{
    public class OrdersClient : EvbeNorClientBase, IOrdersClient
    {
        /// <summary> Путь для отправки одной новой транзакции </summary>
        private const string ApiOrdersPath = "api/v1/plugins/orders";

        /// <summary> Путь для отправки массива новых транзакций </summary>
        private const string ApiBulkOrdersPath = "api/v2/plugins/bulk_orders";

        /// <summary>
        /// Путь запроса отвязки гостя-автора заказа (сбрасывания гостевого счёта в 0)
        /// </summary>
        private const string ApiGuestPath = "api/v1/plugins/orders/{0}/guest";

        /// <summary> Путь для отправки запроса об удалении заказа </summary>
        private const string ApiDeleteOrderPath = "api/v1/plugins/orders/{0}/status_delete";

        // Настройки сериализации заказов в формате JSON
        private readonly JsonSerializerSettings _serializerSettings;

        public OrdersClient(ILogger logger, IEvbeNorSettings settings, JsonSerializerSettings jsonSerializerSettings) : base(logger, settings)
        {
            // These settings shape both the request body and the property names that
            // GetPhoneFromOrder looks up, so changing them affects both.
            _serializerSettings = jsonSerializerSettings;
        }

        /// <summary> Отправляет заказ </summary>
        /// <param name="order"> Модель заказа </param>
        /// <returns></returns>
        public SetOrderResponse SetOrder(IOrder order)
        {
            // The order is serialized here, so the private overload and its logging work only on
            // the JSON string.
            return SetOrder(JsonConvert.SerializeObject(order, _serializerSettings));
        }

        /// <summary> Отправляет заказ </summary>
        /// <param name = "orderJson" > Модель заказа в формате JSON </param>
        /// <returns></returns>
        private SetOrderResponse SetOrder(string orderJson)
        {
            try
            {
                // Newlines are stripped from the body only; the logs below still show the original
                // JSON.
                var request = new RestRequest(ApiOrdersPath, Method.Post)
                    .AddStringBody(orderJson.Replace("\n", string.Empty), DataFormat.Json);

                var response = RestClient.Execute<SetOrderResponse>(request);

                // Each failure branch is logged at Information level, and the method still returns
                // normally.
                if (response == null)
                {
                    Logger.Information("Не удалось отправить заказ.\nЗаказ: {OrderBody}", orderJson);
                }
                else if (!response.IsSuccessful)
                {
                    Logger.Information("Не удалось отправить заказ.\nЗаказ: {Content}\nЗаказ: {OrderBody}", response.Content, orderJson);
                }
                else if (response.Data == null)
                {
                    Logger.Information("Не удалось отправить заказ.\nЗаказ: {Content}\nЗаказ: {OrderBody}", response.Content, orderJson);
                }
                else if (!response.Data.IsSuccess)
                {
                    Logger.Information("Не удалось отправить заказ.\nЗаказ: {Content}\nЗаказ: {OrderBody}", response.Content, orderJson);
                }
                else
                {
                    Logger.Information("Отправка заказа прошла успешно.");
                }

                // Success comes only from the deserialized body's IsSuccess, not from the HTTP
                // status. A null response gives IsSuccess false, StatusCode 0 and an empty error
                // list.
                return new SetOrderResponse()
                {
                    IsSuccess = response?.Data?.IsSuccess ?? false,
                    StatusCode = response?.StatusCode ?? default(HttpStatusCode),
                    Errors = response?.Data?.Errors ?? new List<string>().AsReadOnly()
                };
            }
            catch (Exception exception)
            {
                // On an exception StatusCode is left at its default, and the exception message is
                // the only error.
                return new SetOrderResponse()
                {
                    IsSuccess = false,
                    Errors = new ReadOnlyCollection<string>(new List<string> { exception.Message })
                };
            }
        }

        /// <summary> Групповая отправка каких-то заказов </summary>
        public void SetOrderGroups(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null)
        {
            try
            {
                // Integer division by 99 puts orders in consecutive batches of at most 99,
                // matching the limit in SetOrders. For example, 250 orders become batches of 99,
                // 99 and 52.
                var grouped = orders.Select((value, index) => new { grouper = index / 99, value }).GroupBy(x => x.grouper, x => x.value, (k, g) => g.ToArray()).ToList();
                // Batches are sent one after another. A failed batch is logged with its order ids
                // and numbers, and the later batches are still sent.
                grouped.ForEach(group =>
                {
                    var response = SetOrders(group, operationService, quietSync, trackDiscrepancy);
                    if (!response.IsSuccess)
                        Logger.Error("Групповая отправка не удалась: {@Errors}. Не отправлены заказы: {@Orders}", response.Errors, group.Select(item => new { orderId = item.Id, item.Number }));
                });
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "При групповой отправке заказов произошла ошибка: {ErrorMessage}", exception.Message);
            }
        }

        /// <summary> Предоставить групповое обновление заказов </summary>
        /// <param name="orders"> Модели заказов </param>
        /// <param name="operationService"> Сервис операций iiko</param>
        /// <param name="quietSync"></param>
        /// <param name="trackDiscrepancy"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"> Если заказов больше 99 </exception>
        public SetOrdersResponse SetOrders(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null)
        {
            // The check runs before the try block, so this exception reaches the caller;
            // SetOrderGroups never triggers it.
            if (orders.Count() > 99) throw new ArgumentException($"Разовая отправка заказов количеством более 99 штук не доступна.");

            try
            {
                // Orders whose phone cannot be found are left out of the phones list but stay in
                // orders. The server matches each phone to its order by order_id.
                var phones = orders.Select(order => new { phone = GetPhoneFromOrder(order, operationService), order_id = order.Id }).Where(i => !string.IsNullOrEmpty(i.phone)).ToList();

                // The anonymous object sets the JSON field names quietSync, trackDiscrepancy,
                // orders and phones. Null flags are serialized as they are.
                var request = new RestRequest(ApiBulkOrdersPath, Method.Post).AddJsonBody(new { quietSync, trackDiscrepancy, orders, phones }, "application/json");

                var response = RestClient.Execute<SetOrdersResponse>(request);

                // A missing body or an IsSuccess that is not true goes to DataOrError, which
                // returns the server's body when there is one. The success log is written only
                // when the server confirms.
                if (response.Data?.IsSuccess != true)
                    return DataOrError(response);

                Logger.Information("Групповая отправка прошла успешно. Отправлены слудующие заказы: {@Orders}", orders.Select(item => new { orderId = item.Id, item.Number }));

                return response.Data;
            }
            catch (Exception exception)
            {
                return new SetOrdersResponse
                {
                    Errors = new ReadOnlyCollection<string>(new List<string> { exception.Message })
                };
            }
        }

        /// <summary> Задать привязку заказа к гостю </summary>
        public SetGuestResponse SetGuest(Guid orderId, string phone)
        {
            try
            {
                // A null, empty or whitespace phone is rejected locally with a "Phone is null."
                // error, and no request is sent.
                if (!string.IsNullOrWhiteSpace(phone))
                {
                    // The order id is placed into the path, and the phone goes in a JSON body
                    // under the key phone.
                    var request = new RestRequest(string.Format(ApiGuestPath, orderId), Method.Patch).AddJsonBody(new { phone }, "application/json");
                    return DataOrError(RestClient.Execute<SetGuestResponse>(request, Logger));
                }
                return new SetGuestResponse
                {
                    Errors = new ReadOnlyCollection<string>(new List<string> { "Phone is null." })
                };
            }
            catch (Exception exception)
            {
                return new SetGuestResponse
                {
                    Errors = new ReadOnlyCollection<string>(new List<string> { exception.Message })
                };
            }
        }

        /// <summary> Задать ограничение суммы бонусов при выполнении заказа </summary>
        public SetBonusLimitResponse SetBonusLimit(Guid orderId, decimal maxSum)
        {
            try
            {
                // Zero or negative limits are rejected before any request, so the server only
                // receives positive max_sum values.
                if (maxSum <= 0)
                    return new SetBonusLimitResponse() { Errors = new ReadOnlyCollection<string>(new List<string> { "Max sum must be greater than zero" }) };

                var request = new RestRequest("api/v1/plugins/orders/max_sum", Method.Post).AddJsonBody(new { order_id = orderId, max_sum = maxSum }, "application/json");
                return DataOrError(RestClient.Execute<SetBonusLimitResponse>(request, Logger));
            }
            catch (Exception exception)
            {
                return new SetBonusLimitResponse
                {
                    Errors = new ReadOnlyCollection<string>(new List<string> { exception.Message })
                };
            }
        }

        /// <summary> Предоставить запрос на удаление/откат заказа </summary>
        /// <param name="iikoOrderId"> Id удаляемого заказа </param>
        public RestResponse DeleteOrder(Guid iikoOrderId)
        {
            try
            {
                // The PATCH carries no body; the order id in the path is the only data sent.
                var request = new RestRequest(string.Format(ApiDeleteOrderPath, iikoOrderId), Method.Patch);
                return RestClient.Execute(request, Logger);
            }
            catch (Exception exception)
            {
                // Exceptions become a RestResponse with ErrorException and ErrorMessage set, so
                // callers check the response in the same way for network and local failures.
                return new RestResponse
                {
                    ErrorException = exception,
                    ErrorMessage = exception.Message
                };
            }
        }

        /// <summary> Данные ответа сервера или, если их нет, ответ с ошибкой запроса </summary>
        private static T DataOrError<T>(RestResponse<T> response) where T : ResponseBase, new()
        {
            // A non-null body is returned as it is, even when it reports failure. Otherwise the
            // single error is the RestSharp error message, or the raw content when that message is
            // null.
            return response.Data ?? new T { Errors = new ReadOnlyCollection<string>(new List<string> { response.ErrorMessage ?? response.Content }) };
        }

        private string GetPhoneFromOrder(IOrder order, IOperationService operationService)
        {
            // The phone lookup reads the JSON form produced by the same serializer settings, not
            // the IOrder members directly.
            return GetPhoneFromOrder(JsonConvert.SerializeObject(order, _serializerSettings), operationService);
        }

        private string GetPhoneFromOrder(string orderJson, IOperationService operationService)
        {
            try
            {
                JObject orderJObject = JsonConvert.DeserializeObject<JObject>(orderJson);

                string phone = null;

                // The client's own phones take priority over CustomerIds. If the client has phones
                // but none is marked IsMain, the result is null and CustomerIds is not checked.
                if (orderJObject["Client"]?["Phones"]?.Any() is true)
                {
                    // ForEach overwrites phone on each match, so when several phones are marked
                    // IsMain the last one wins.
                    orderJObject["Client"]?["Phones"]?
                        .Where(i => i["IsMain"].ToObject<bool>())
                        .ToList()
                        .ForEach(i => phone = i["Value"].ToString());
                }
                else if (orderJObject["CustomerIds"]?.Any() is true)
                {
                    // Only the first customer id is used.
                    Guid clientId = orderJObject["CustomerIds"].First().ToObject<Guid>();
                    // A null client or null Phones gives null. A client whose phones have no main
                    // entry makes First throw, and the catch below turns that into null.
                    phone = operationService.TryGetClientById(clientId)?.Phones?.First(e => e.IsMain).Value;
                }

                return phone;
            }
            catch (Exception)
            {
                // Any parsing or lookup failure returns null, so SetOrders sends the order without
                // a phone entry instead of failing the batch.
                return null;
            }
        }
    }
}
