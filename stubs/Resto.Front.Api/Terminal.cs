// Stand-in for the POS terminal behind its plug-in API: a plain in-memory terminal that holds the
// menu, the hall, the staff, the order types, the remaining amounts, the plug-ins' menu buttons and
// the orders, and applies edit sessions to them. Loaded from a data file by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Devices;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public class Terminal : IOperationService
    {
        public List<ProductGroup> Groups { get; set; } = [];
        public List<Product> Products { get; set; } = [];
        public List<RestaurantSection> Sections { get; set; } = [];
        public List<User> Users { get; set; } = [];
        public List<OrderType> OrderTypes { get; set; } = [];
        public List<Order> Orders { get; } = [];
        public List<PluginsMenuButton> Buttons { get; } = [];
        public Dictionary<IProduct, decimal> RemainingAmounts { get; set; } = [];

        internal static Terminal Current => (Terminal)PluginContext.Operations;

        internal ProductGroup FindGroup(Guid? id) => Groups.FirstOrDefault(group => group.Id == id);

        /// <summary>
        /// No order is ever deleted or closed here, so both flags give every order.
        /// </summary>
        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeClosed) => Orders;

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> action)
        {
            PluginsMenuButton button = new(caption, action);
            Buttons.Add(button);
            return new Disposable(() => Buttons.Remove(button));
        }

        public HierarchicalMenu GetHierarchicalMenu() =>
            new(Products.Where(product => product.Parent == null).ToList(), Groups.Where(group => group.Parent == null).ToList());

        public IReadOnlyList<IRestaurantSection> GetRestaurantSections() => Sections;

        public IReadOnlyList<ITable> GetTables() => Sections.SelectMany(section => section.Tables).ToList();

        public IReadOnlyList<IUser> GetUsers() => Users;

        public IReadOnlyList<OrderType> GetOrderTypes() => OrderTypes;

        public bool IsProductSellingRestricted(IProduct product) => ((Product)product).SellingRestricted;

        public IReadOnlyList<IRestaurantSection> GetIncludedInMenuSectionsByProduct(IProduct product) =>
            Sections.Where(section => ((Product)product).MenuSections.Contains(section.Id)).ToList();

        public IReadOnlyList<IProductSize> GetProductScaleSizes(ProductScale scale) => scale.Sizes;

        public IReadOnlyList<ISimpleModifier> GetSimpleModifiers(IProduct product, IOrder order) => ((Product)product).SimpleModifiers;

        public IReadOnlyList<IGroupModifier> GetGroupModifiers(IProduct product, IOrder order) => ((Product)product).GroupModifiers;

        public IProduct GetProductById(Guid id) => Products.FirstOrDefault(product => product.Id == id);

        public IProductSize GetProductSizeById(Guid id) =>
            Products.Where(product => product.Scale != null).SelectMany(product => product.Scale.Sizes).FirstOrDefault(size => size.Id == id);

        public IOrder GetOrderById(Guid id) => Orders.FirstOrDefault(order => order.Id == id);

        public Dictionary<IProduct, decimal> GetProductsRemainingAmounts() => RemainingAmounts;

        public Credentials AuthenticateByPin(string pin) =>
            new(Users.FirstOrDefault(user => user.Pin == pin) ?? throw new AuthenticationException("No user has this pin"));

        public IEditSession CreateEditSession() => new EditSession(this);

        public EditSessionResult SubmitChanges(Credentials credentials, IEditSession session)
        {
            ArgumentNullException.ThrowIfNull(credentials);
            EditSessionResult result = new();
            lock (Orders)
            {
                foreach (Action<EditSessionResult> change in ((EditSession)session).Changes)
                {
                    change(result);
                }
            }
            return result;
        }
    }
}

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        INewOrderStub CreateOrder(ITable table);
        void AddOrderGuest(string name, INewOrderStub order);
        void SetOrderType(OrderType orderType, INewOrderStub order);
        INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrder order, OrderGuest guest, IProductSize size, OrderItemCourse course);
        /// <summary>
        /// A compound dish goes in once, from its template.
        /// </summary>
        INewOrderCompoundItemStub AddOrderCompoundItem(IProduct product, IOrder order, OrderGuest guest, IProductSize size, OrderItemCourse course);
        void ChangeOrderItemComment(string comment, IOrder order, INewOrderItemStub item);
        void AddOrderModifierItem(decimal amount, IProduct product, IProductGroup productGroup, IOrder order, INewOrderItemStub item);
    }

    /// <summary>
    /// Gathers changes; nothing is changed until the terminal submits the session.
    /// </summary>
    public class EditSession(Terminal terminal) : IEditSession
    {
        internal List<Action<EditSessionResult>> Changes { get; } = [];

        public INewOrderStub CreateOrder(ITable table) => Add(result =>
        {
            Order order = new() { Id = Guid.NewGuid(), Number = terminal.Orders.Count + 1, Table = table };
            terminal.Orders.Add(order);
            return order;
        });

        public void AddOrderGuest(string name, INewOrderStub order) =>
            Changes.Add(result => result.Order(order).Guests.Add(new OrderGuest { Id = Guid.NewGuid(), Name = name }));

        public void SetOrderType(OrderType orderType, INewOrderStub order) => Changes.Add(result => result.Order(order).OrderType = orderType);

        public INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrder order, OrderGuest guest, IProductSize size, OrderItemCourse course) =>
            Add(result => AddItem(order, new OrderItem { Product = product, Amount = amount, Guest = guest, Size = size }));

        public INewOrderCompoundItemStub AddOrderCompoundItem(IProduct product, IOrder order, OrderGuest guest, IProductSize size, OrderItemCourse course) =>
            Add(result => AddItem(order, new OrderItem { Product = product, Amount = 1, Guest = guest, Size = size, IsCompound = true }));

        public void ChangeOrderItemComment(string comment, IOrder order, INewOrderItemStub item) => Changes.Add(result => result.Item(item).Comment = comment);

        public void AddOrderModifierItem(decimal amount, IProduct product, IProductGroup productGroup, IOrder order, INewOrderItemStub item) =>
            Changes.Add(result => result.Item(item).Modifiers.Add(new OrderModifier { Product = product, ProductGroup = productGroup, Amount = amount }));

        private NewEntity Add(Func<EditSessionResult, object> create)
        {
            NewEntity stub = new();
            Changes.Add(result => result.Created[stub] = create(result));
            return stub;
        }

        private OrderItem AddItem(IOrder order, OrderItem item)
        {
            ((Order)terminal.GetOrderById(order.Id)).Items.Add(item);
            return item;
        }
    }

    /// <summary>
    /// What a submitted session created, by the stub that stood for it.
    /// </summary>
    public class EditSessionResult
    {
        internal Dictionary<object, object> Created { get; } = [];

        public IOrder Get(INewOrderStub order) => Created.GetValueOrDefault(order) as IOrder;

        internal Order Order(INewOrderStub stub) => (Order)Created[stub];

        internal OrderItem Item(INewOrderItemStub stub) => (OrderItem)Created[stub];
    }

    internal class NewEntity : INewOrderStub, INewOrderProductItemStub, INewOrderCompoundItemStub
    {
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    /// <summary>
    /// Stands in an edit session for an order that its submission creates.
    /// </summary>
    public interface INewOrderStub
    {
    }

    public interface INewOrderItemStub
    {
    }

    public interface INewOrderProductItemStub : INewOrderItemStub
    {
    }

    public interface INewOrderCompoundItemStub : INewOrderItemStub
    {
    }
}

namespace Resto.Front.Api.Extensions
{
    /// <summary>
    /// The menu tree as seen from a product or a group.
    /// </summary>
    public static class MenuExtensions
    {
        public static IProductGroup TryGetParent(this IProduct product) => Terminal.Current.FindGroup(((Product)product).Parent);

        public static IProductGroup TryGetParent(this IProductGroup group) => Terminal.Current.FindGroup(((ProductGroup)group).Parent);

        public static IReadOnlyList<IProduct> TryGetChildProducts(this IProductGroup group) =>
            Terminal.Current.Products.Where(product => product.Parent == group.Id).ToList();

        public static IReadOnlyList<IProductGroup> GetChildGroups(this IProductGroup group) =>
            Terminal.Current.Groups.Where(child => child.Parent == group.Id).ToList();

        public static IReadOnlyList<ISimpleModifier> GetSimpleModifiers(this IProduct product) => PluginContext.Operations.GetSimpleModifiers(product, null);

        public static IReadOnlyList<IGroupModifier> GetGroupModifiers(this IProduct product) => PluginContext.Operations.GetGroupModifiers(product, null);
    }
}
