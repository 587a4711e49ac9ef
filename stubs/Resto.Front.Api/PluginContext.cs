// Stand-in for the iikoFront plug-in API (Resto.Front.Api): iikoFront is a host program and no registry serves its API,
// so this holds only the types and members that the plug-in calls, for the host stand-in (stubs/IikoFront) and the tests.
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api
{
    /// <summary> Точка доступа плагина к сервисам iikoFront; задаётся хостом. </summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }

        public static IOperationService Operations { get; set; }

        public static INotificationService Notifications { get; set; }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        Data.Brd.IClient TryGetClientById(Guid clientId);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void AddOrderExternalData(IOrder order, string key, string value);
        System.Collections.Generic.IReadOnlyList<IOrder> GetOrders();
        IOrder GetOrderById(Guid orderId);
        ITerminal GetHostTerminal();
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
    }

    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity) => Entity = entity;

        public T Entity { get; }
    }

    /// <summary> Плагин iikoFront: хост создаёт его при загрузке и освобождает при выгрузке. </summary>
    public interface IFrontPlugin : IDisposable
    {
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary> Модуль лицензии плагина; лицензию проверяет сам iikoFront, этой заглушкой она не проверяется. </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminal
    {
        bool IsMainTerminal { get; }
    }

    public class Terminal : ITerminal
    {
        public bool IsMainTerminal { get; set; }
    }
}
