// Stand-in for the POS terminal's plug-in API: the context that the terminal hands a plug-in, its
// log, the operations and the notifications. Written from what the plug-in calls; the in-memory
// terminal behind IOperationService is Terminal.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Devices;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// What the host sets before it creates a plug-in.
    /// </summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static Notifications Notifications { get; set; }
        public static ILog Log { get; set; }
    }

    /// <summary>
    /// A plug-in: the host creates it with its parameterless constructor and disposes it to unload it.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Error(string message);
        void InfoFormat(string format, params object[] args);
    }

    public interface IOperationService
    {
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeClosed);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> action);
        HierarchicalMenu GetHierarchicalMenu();
        IReadOnlyList<IRestaurantSection> GetRestaurantSections();
        IReadOnlyList<ITable> GetTables();
        IReadOnlyList<IUser> GetUsers();
        IReadOnlyList<OrderType> GetOrderTypes();
        bool IsProductSellingRestricted(IProduct product);
        IReadOnlyList<IRestaurantSection> GetIncludedInMenuSectionsByProduct(IProduct product);
        IReadOnlyList<IProductSize> GetProductScaleSizes(ProductScale scale);
        /// <summary>
        /// The product's simple modifiers; the order, when given, is not looked at here.
        /// </summary>
        IReadOnlyList<ISimpleModifier> GetSimpleModifiers(IProduct product, IOrder order);
        IReadOnlyList<IGroupModifier> GetGroupModifiers(IProduct product, IOrder order);
        IProduct GetProductById(Guid id);
        IProductSize GetProductSizeById(Guid id);
        IOrder GetOrderById(Guid id);
        Dictionary<IProduct, decimal> GetProductsRemainingAmounts();
        Credentials AuthenticateByPin(string pin);
        IEditSession CreateEditSession();
        /// <summary>
        /// Applies the session's changes in the order they were made and returns what they created.
        /// </summary>
        EditSessionResult SubmitChanges(Credentials credentials, IEditSession session);
    }

    /// <summary>
    /// The notifications that the host raises and the plug-in subscribes to.
    /// </summary>
    public class Notifications
    {
        public Notification<IProduct> ProductChanged { get; } = new();
        public Notification<EntityChangedEventArgs<IProductGroup>> ProductGroupChanged { get; } = new();
        public Notification<VoidValue> ProductsRemainingAmountsChanged { get; } = new();
        /// <summary>
        /// Asked for additions to a cheque before it is printed, by the order's id.
        /// </summary>
        public Handlers<Guid, CashCheque> CashChequePrinting { get; } = new();
    }

    public class Notification<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> observers = [];

        public int Count => observers.Count;

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observers.Add(observer);
            return new Disposable(() => observers.Remove(observer));
        }

        public void Raise(T value)
        {
            foreach (IObserver<T> observer in observers.ToList())
            {
                observer.OnNext(value);
            }
        }
    }

    /// <summary>
    /// Handlers whose answers the host collects.
    /// </summary>
    public class Handlers<TArg, TResult>
    {
        private readonly List<Func<TArg, TResult>> handlers = [];

        public IDisposable Subscribe(Func<TArg, TResult> handler)
        {
            handlers.Add(handler);
            return new Disposable(() => handlers.Remove(handler));
        }

        public List<TResult> Invoke(TArg arg) => handlers.Select(handler => handler(arg)).ToList();
    }

    public record PluginsMenuButton(string Caption, Action<(IViewManager, IReceiptPrinter)> Action);

    internal class Disposable(Action dispose) : IDisposable
    {
        public void Dispose() => dispose();
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// Names the licence module of a plug-in. The stand-in neither checks nor grants any licence.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginLicenseModuleIdAttribute(int moduleId) : Attribute
    {
        public int ModuleId { get; } = moduleId;
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
    }
}

namespace Resto.Front.Api.Data.Devices
{
    public interface IReceiptPrinter
    {
    }
}
