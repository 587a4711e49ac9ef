/*
 * Serializes orders to JSON through a write-only Newtonsoft converter. The order is first turned
 * into a JObject by a copy of the caller's serializer that lacks this converter. Normalizing steps
 * then fill in guests, bill code, bonus flag, payment limit, client and phone from order extension
 * methods and the client lookup. Apart from Guests, which is always replaced, these steps fill
 * only fields that are missing, null or empty. The result is then logged and written, and logging
 * runs after normalization so it reports the values actually emitted; any logging failure is
 * caught and does not stop the write.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.EvbeNor.App.Extensions.Order;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Plugin.EvbeNor.App.Serialization
{
    /// <summary>
    /// JSON-конвертер для сериализации заказов (<see cref="IOrder"/>).
    /// </summary>
    public sealed class OrderJsonConverter : JsonConverter
    {
        /// <summary>
        /// With reading disabled, Newtonsoft does not route deserialization here; ReadJson still
        /// throws if it is called directly.
        /// </summary>
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            // Accepts IOrder itself and every type implementing it, delivery orders included; a
            // null type is rejected.
            return objectType != null
                && typeof(IOrder).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // A null order is written as JSON null, before the helper serializer is built.
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // If the serializer still held this converter, JObject.FromObject would call WriteJson
            // again for the same order and recurse without end.
            var serializerWithoutThisConverter = CreateSerializerWithoutThisConverter(serializer);

            if (value is IOrder order)
            {
                // The default object is built first, and the normalizers below patch its
                // properties in place; all of them must finish before TryLogOrder reads BillCode,
                // IsBonusesSpend, Phone and PaymentLimit from it.
                var token = JObject.FromObject(order, serializerWithoutThisConverter);

                NormalizeGuests(token, order, serializerWithoutThisConverter);
                NormalizeBitFields(token, order, serializerWithoutThisConverter);
                NormalizeClientFields(token, order, serializerWithoutThisConverter);

                TryLogOrder(order, token);
                token.WriteTo(writer);
            }
            else
            {
                // Reached only on a direct call with a non-order value, because CanConvert keeps
                // such types away when the serializer does the dispatch.
                throw new JsonSerializationException($"{nameof(OrderJsonConverter)} ожидает объект, реализующий {nameof(IOrder)}, но получил: {value.GetType().FullName}");
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException($"{nameof(OrderJsonConverter)} поддерживает только сериализацию (WriteJson).");
        }

        /// <summary>
        /// Copies each setting of the caller's serializer into a new one so that nested
        /// serialization keeps the caller's formatting, contract resolver, culture and type
        /// handling, and differs only in its converter list.
        /// </summary>
        private static JsonSerializer CreateSerializerWithoutThisConverter(JsonSerializer serializer)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            var result = new JsonSerializer
            {
                CheckAdditionalContent = serializer.CheckAdditionalContent,
                ConstructorHandling = serializer.ConstructorHandling,
                Context = serializer.Context,
                ContractResolver = serializer.ContractResolver,
                Culture = serializer.Culture,
                DateFormatHandling = serializer.DateFormatHandling,
                DateFormatString = serializer.DateFormatString,
                DateParseHandling = serializer.DateParseHandling,
                DateTimeZoneHandling = serializer.DateTimeZoneHandling,
                DefaultValueHandling = serializer.DefaultValueHandling,
                EqualityComparer = serializer.EqualityComparer,
                FloatFormatHandling = serializer.FloatFormatHandling,
                FloatParseHandling = serializer.FloatParseHandling,
                Formatting = serializer.Formatting,
                MaxDepth = serializer.MaxDepth,
                MetadataPropertyHandling = serializer.MetadataPropertyHandling,
                MissingMemberHandling = serializer.MissingMemberHandling,
                NullValueHandling = serializer.NullValueHandling,
                ObjectCreationHandling = serializer.ObjectCreationHandling,
                PreserveReferencesHandling = serializer.PreserveReferencesHandling,
                ReferenceLoopHandling = serializer.ReferenceLoopHandling,
                StringEscapeHandling = serializer.StringEscapeHandling,
                TraceWriter = serializer.TraceWriter,
                TypeNameAssemblyFormatHandling = serializer.TypeNameAssemblyFormatHandling,
                TypeNameHandling = serializer.TypeNameHandling,
                Binder = serializer.Binder,
                SerializationBinder = serializer.SerializationBinder
            };

            // Every OrderJsonConverter instance is skipped, not only the current one, so a second
            // registration cannot re-enter either; all other custom converters still apply.
            foreach (var converter in serializer.Converters)
            {
                if (converter is OrderJsonConverter)
                {
                    continue;
                }

                result.Converters.Add(converter);
            }

            return result;
        }

        /// <summary>
        /// Replaces Guests with a fresh serialization of the source guest list, so the output
        /// always carries a Guests array even when the default contract left it null or omitted it.
        /// </summary>
        private static void NormalizeGuests(JObject token, IOrder source, JsonSerializer serializer)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Example: Guests null or with zero entries gives an empty list, which is written as
            // "Guests": [].
            var guestsToSerialize = source.Guests != null && source.Guests.Any()
                ? source.Guests
                : Enumerable.Empty<IOrderGuestItem>().ToList();

            token["Guests"] = JArray.FromObject(guestsToSerialize, serializer);
        }

        /// <summary>
        /// Fills BillCode, IsBonusesSpend and PaymentLimit from the order extension methods, and
        /// only when the default serialization left them missing or unusable.
        /// </summary>
        private static void NormalizeBitFields(JObject token, IOrder order, JsonSerializer serializer)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // An absent BillCode, a null one, a non-string one or an empty string all count as
            // missing; for example, a numeric BillCode token is overwritten, and a null extension
            // value is written as an empty string.
            var billCode = token["BillCode"]?.Type == JTokenType.String
                ? token["BillCode"].ToString()
                : null;

            if (string.IsNullOrEmpty(billCode))
            {
                token["BillCode"] = JToken.FromObject(order.GetBillCode() ?? string.Empty, serializer);
            }

            // Only a real JSON boolean is kept; a missing property or a token of any other type,
            // such as the string "true", is replaced by the extension value.
            var isBonusesSpend = token["IsBonusesSpend"]?.Type == JTokenType.Boolean
                ? token["IsBonusesSpend"].ToObject<bool>()
                : default(bool?);

            if (!isBonusesSpend.HasValue)
            {
                token["IsBonusesSpend"] = JToken.FromObject(order.GetIsBonusesSpend(), serializer);
            }

            // The payment limit must serialize to a JSON object, because JObject.FromObject
            // rejects other token types and the write would then fail.
            if (token["PaymentLimit"] == null
                || token["PaymentLimit"].Type == JTokenType.Null)
            {
                token["PaymentLimit"] = JObject.FromObject(order.GetPaymentLimit(), serializer);
            }
        }

        /// <summary>
        /// Adds Client and Phone for non-delivery orders whose first customer id resolves to a
        /// client; delivery orders, orders with no customer and ids the lookup does not find leave
        /// the token unchanged.
        /// </summary>
        private static void NormalizeClientFields(JObject token, IOrder order, JsonSerializer serializer)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            if (order is IDeliveryOrder)
            {
                return;
            }

            // A null CustomerIds list and an empty one both give Guid.Empty, which is treated as
            // having no customer.
            var clientId = order.CustomerIds?.FirstOrDefault() ?? Guid.Empty;
            if (clientId == Guid.Empty)
            {
                return;
            }

            var client = PluginContext.Operations.TryGetClientById(clientId);
            if (client == null)
            {
                return;
            }

            // A Client that is already present and non-null is kept; only a missing or null one is
            // filled from the looked-up client.
            if (token["Client"] == null
                || token["Client"].Type == JTokenType.Null)
            {
                token["Client"] = JObject.FromObject(client, serializer);
            }

            // Unlike MobileClient, which takes the phone marked main, this takes the first phone
            // in the list whatever its flag; a client with no phones gives an empty string.
            var phone = client.Phones?.FirstOrDefault()?.Value ?? string.Empty;
            // Phone is overwritten when it is absent, null or renders as an empty string, so an
            // existing non-empty phone is kept.
            if (token["Phone"] == null
                || token["Phone"].Type == JTokenType.Null
                || string.IsNullOrEmpty(token["Phone"].ToString()))
            {
                token["Phone"] = JToken.FromObject(phone, serializer);
            }
        }

        /// <summary>
        /// Builds one multi-line log entry from the normalized token and the order. Delivery orders
        /// add the serialized address, and other orders that have a phone add guest balance and
        /// points reserve. An exception while building or writing the entry is logged as an error
        /// and not rethrown.
        /// </summary>
        private static void TryLogOrder(IOrder order, JObject token)
        {
            try
            {
                var billCode = token?["BillCode"]?.ToString() ?? string.Empty;
                var isBonusesSpend = token?["IsBonusesSpend"]?.ToObject<bool>() ?? false;
                var phoneLog = token?["Phone"]?.ToString() ?? string.Empty;
                // maxSum is read by that lower-case key inside PaymentLimit, so it depends on how
                // the payment limit type serializes; when the key is missing, null is formatted
                // and the log shows an empty value.
                var paymentLimitMaxSum = token?["PaymentLimit"]?["maxSum"]?.ToObject<decimal?>();
                var sb = new StringBuilder();

                if (order is IDeliveryOrder deliveryOrder)
                {
                    var deliveryAddressJson = GetDeliveryAddressForLog(deliveryOrder);

                    sb.AppendFormat("Delivery order {0}:{1} has been changed.\n", order.Number, order.Id)
                        .AppendFormat(" BillCode:{0}\n", billCode)
                        .AppendFormat(" IsBonusesSpend:{0}\n", isBonusesSpend)
                        .AppendFormat(" Phone:{0}\n", phoneLog)
                        .AppendFormat(" Address:{0}\n", deliveryAddressJson);

                    // Loyalty lines appear only for a non-blank phone; for example, Phone "" or "
                    // " skips them.
                    if (!string.IsNullOrWhiteSpace(phoneLog))
                    {
                        sb.AppendFormat("  MaxSum:{0}\n", paymentLimitMaxSum);
                    }
                }
                else
                {
                    sb.AppendFormat("Order {0}:{1} has been changed.\n", order.Number, order.Id)
                        .AppendFormat(" BillCode:{0}\n", billCode)
                        .AppendFormat(" IsBonusesSpend:{0}\n", isBonusesSpend)
                        .AppendFormat(" Phone:{0}\n", phoneLog);

                    if (!string.IsNullOrWhiteSpace(phoneLog))
                    {
                        sb.AppendFormat("  GuestBalance:{0}\n", order.GetGuestBalance())
                            .AppendFormat("  MaxSum:{0}\n", paymentLimitMaxSum)
                            .AppendFormat("  PointsReserve:{0}\n", order.GetPointsReserve());
                    }
                }

                // Each payment is logged as type name and sum; a payment whose Type is null throws
                // here and sends the whole entry to the error log.
                if (order.Payments != null && order.Payments.Any())
                {
                    sb.Append(" Payments:\n");
                    foreach (var payment in order.Payments)
                    {
                        sb.AppendFormat("  {0}:{1}\n", payment.Type.Name, payment.Sum);
                    }
                }

                // Parent id, status and revision close every entry, for delivery and regular
                // orders alike.
                sb.AppendFormat(" ParentId:{0}\n", order.GetParentId())
                  .AppendFormat(" Status:{0}\n", order.Status)
                  .AppendFormat(" Revision:{0}", order.Revision);

                Serilog.Log.Information(sb.ToString());
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Serializes the delivery address on one line, dropping null values and ignoring reference
        /// loops. A null order, a null address or any serialization failure yields an empty string,
        /// so the log entry is still written.
        /// </summary>
        private static string GetDeliveryAddressForLog(IDeliveryOrder deliveryOrder)
        {
            try
            {
                var address = deliveryOrder?.Address;
                if (address == null)
                {
                    return string.Empty;
                }

                var settings = new JsonSerializerSettings
                {
                    Formatting = Formatting.None,
                    NullValueHandling = NullValueHandling.Ignore,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    PreserveReferencesHandling = PreserveReferencesHandling.None,
                    ObjectCreationHandling = ObjectCreationHandling.Replace
                };

                return JsonConvert.SerializeObject(address, settings);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
