/*
 * Connects the front-office plugin host to a remote menu and order service through TelroriaClient.
 * The constructor sets the process-wide TLS protocol from settings, adds four plugin-menu buttons
 * and three change subscriptions, then authorizes and opens a web socket. The buttons rebuild the
 * whole menu into a tree of groups with dish leaves, or push restaurant sections with tables, or
 * push users in batches. Product, group and remaining-amount notifications are turned into
 * single-item webhook messages, and the remaining-amount handler keeps a stop list. CreateOrder
 * builds an order from an external model in two edit sessions, and Dispose releases every stored
 * disposable.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Devices;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WebSocketSharp;
using Resto.Front.Api.NorneLio.Properties;

namespace Resto.Front.Api.NorneLio
{
    /// <summary>
    /// Plugin entry point that acts as the observer for its own product, product-group and
    /// remaining-amount subscriptions, so each notification arrives through one of the three OnNext
    /// overloads below.
    /// </summary>
    [PluginLicenseModuleId(21039618)]
    public class NorneLio : IFrontPlugin, IDisposable, IObserver<IProduct>, IObserver<EntityChangedEventArgs<IProductGroup>>, IObserver<VoidValue>
    {
        /// <summary>
        /// Holds the menu buttons, the notification subscriptions and, when one was opened, the web
        /// socket, in the order they were registered, so Dispose releases them last-in first-out.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions;

        /// <summary>
        /// Pops and disposes entries until the stack is empty, so a second call finds nothing left
        /// to pop.
        /// </summary>
        public void Dispose()
        {
            while(subscriptions.Count > 0)
            {
                subscriptions.Pop().Dispose();
            }
            // The client's socket is closed here whether or not it was also pushed onto the stack
            // by the constructor.
            TelroriaClient.Socket?.Close();
        }
        /// <summary>
        /// Every setup step runs inside one try block, so an exception logs and skips the remaining
        /// steps; anything pushed before the failure is still released by Dispose.
        /// </summary>
        public NorneLio()
        {
            subscriptions = new Stack<IDisposable>();
            try
            {
                // Assigns ServicePointManager.SecurityProtocol, which applies to the whole process
                // and not only to this plugin; a setting that matches none of the four cases
                // leaves the current protocol as it was.
                switch (Settings.Default.security_protocol_type)
                {
                    case "Tls12":
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                        break;
                    case "Ssl3":
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3;
                        break;
                    case "Tls":
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls;
                        break;
                    case "Tls11":
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11;
                        break;
                }
                PluginContext.Operations.GetOrders(false, false);
                // The client gets the operations object before Authorize and StartSocket run
                // below.
                TelroriaClient.Operations = PluginContext.Operations;
                // Each button handler receives the view manager and printer tuple but does not use
                // it.
                subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu("Telroria - обновить меню (блюда)", ResendMenuItems));
                subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu("Telroria - обновить меню (группы)", ResendMenuGroups));
                subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu("Telroria - обновить столы", SendTables));
                subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu("Telroria - обновить пользователей", SendUsers));
                // Overload resolution picks OnNext(IProduct) here,
                // OnNext(EntityChangedEventArgs<IProductGroup>) for group changes and
                // OnNext(VoidValue) for remaining-amount changes.
                subscriptions.Push(PluginContext.Notifications.ProductChanged.Subscribe(this));
                subscriptions.Push(PluginContext.Notifications.ProductGroupChanged.Subscribe(this));
                subscriptions.Push(PluginContext.Notifications.ProductsRemainingAmountsChanged.Subscribe(this));
                subscriptions.Push(PluginContext.Notifications.CashChequePrinting.Subscribe(cashChequePrinting));

                // Authorization comes before the socket is started; the socket is pushed only when
                // StartSocket returns one, so Dispose can release it.
                TelroriaClient.Authorize();
                WebSocket ws = TelroriaClient.StartSocket();
                if (ws != null) {
                    subscriptions.Push(ws);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Returns null for every order id, so nothing is added to the cheque being printed.
        /// </summary>
        public CashCheque cashChequePrinting(Guid orderId)
        {
            return null;
        }

        /// <summary>
        /// Runs the group sync on a thread-pool task so the button returns at once; any exception
        /// is logged inside SendMenuAsync rather than reaching the caller.
        /// </summary>
        public void ResendMenuGroups((IViewManager, IReceiptPrinter) ctx)
        {
            Task.Run(() => SendMenuAsync(Synctype.Group));
        }
        /// <summary>
        /// Same as ResendMenuGroups but passes Synctype.Item, so the same tree is sent with the
        /// item sync type.
        /// </summary>
        public void ResendMenuItems((IViewManager, IReceiptPrinter) ctx)
        {
            Task.Run(() => SendMenuAsync(Synctype.Item));
        }

        /// <summary>
        /// Builds one root group whose id is the configured parent_id with an empty parent, and
        /// sends it as a one-element list; failures from the menu read or the send are logged and
        /// swallowed.
        /// </summary>
        public async Task SendMenuAsync(Synctype type)
        {
            try
            {
                HierarchicalMenu menu = PluginContext.Operations.GetHierarchicalMenu();
                // The root's own items are dishes that have no parent group, and the menu's
                // product groups become the root's child groups, expanded recursively by
                // GetMenuGroup.
                MenuGroupWriteModel group = GetMenuGroup(Settings.Default.parent_id, Guid.Empty, menu.Products.Where(a => a.TryGetParent() == null && a.Type == ProductType.Dish).ToList() , menu.ProductGroups.ToList());
                await TelroriaClient.SendGroupAsync(new List<MenuGroupWriteModel>() { group }, type);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Converts each restaurant section with its tables through ToTables and sends them all in
        /// one request.
        /// </summary>
        public void SendTables((IViewManager, IReceiptPrinter) ctx)
        {
            try
            {
                IReadOnlyList<IRestaurantSection> sections = PluginContext.Operations.GetRestaurantSections();
                List<Section> apiSections = new List<Section>();
                foreach (IRestaurantSection section in sections)
                {
                    apiSections.Add(new Section() { id = section.Id, name = section.Name, tables = section.Tables.ToList().ToTables() });
                }
                IntegrationResponse reply = null;
                int attempts = 0;
                // Repeats the send until the first reply reports success, with a null response or
                // null reply counted as failure; attempts goes 0→1→2→3 after each failure, so at
                // most three requests are made.
                do
                {
                    reply = TelroriaClient.SendTables(apiSections)?.FirstOrDefault();
                } while (reply?.IsSuccessfull != true && ++attempts < 3);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Sends users in batches of ten; for example 23 users go out as 10, 10 and 3, and an empty
        /// list sends nothing.
        /// </summary>
        public void SendUsers((IViewManager, IReceiptPrinter) ctx)
        {
            try
            {
                IReadOnlyList<IUser> items = PluginContext.Operations.GetUsers();
                while (items.Count > 0) {
                    // The conditional count equals taking up to ten, and the Skip below drops the
                    // same number, so items shrinks until the loop ends.
                    List<IUser> batch = items.Take(items.Count > 10 ? 10 : items.Count).ToList();
                    items = items.Skip(items.Count > 10 ? 10 : items.Count).ToList();
                    TelroriaClient.SendUsers(batch);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Recursive depth-first build: each child group gets this node's id as its parentId and
        /// the group's name, and this node's items are filled after all its subgroups; the root's
        /// name is left unset here.
        /// </summary>
        private MenuGroupWriteModel GetMenuGroup(Guid id,Guid parent, IReadOnlyList<IProduct> products, IReadOnlyList<IProductGroup> categories)
        {
            MenuGroupWriteModel result = new() { id = id, parentId = parent };
            result.categories = [];
            foreach (IProductGroup item in categories)
            {
                MenuGroupWriteModel child = GetMenuGroup(item.Id, result.id, item.TryGetChildProducts(), item.GetChildGroups());
                if (child != null)
                {
                    child.name = item.Name;
                    result.categories.Add(child);
                }
            }
            result.items = GetMenuProducts(products, result.id);
            return result;
        }

        /// <summary>
        /// Keeps only products that are active, of type Dish and not selling-restricted, and maps
        /// each one to a MenuItem whose group is the given parent id.
        /// </summary>
        private List<MenuItem> GetMenuProducts(IReadOnlyList<IProduct> products, Guid parent)
        {
            List<MenuItem> result = [];
            foreach (IProduct item in products.Where(a => a.IsActive).Where(a => a.Type == ProductType.Dish).Where(a => !PluginContext.Operations.IsProductSellingRestricted(a)))
            {
                // A product is included only when at least one of the menu sections it belongs to
                // is among the restaurant sections.
                if (PluginContext.Operations.GetIncludedInMenuSectionsByProduct(item).Any(a => PluginContext.Operations.GetRestaurantSections().Contains(a)))
                {
                    // Category falls back to an empty string; scale and sizes stay null when the
                    // product has no scale.
                    MenuItem product = new() {
                        group = parent,
                        id = item.Id,
                        name = item.Name,
                        price = item.Price,
                        category = item.Category?.Name ?? "",
                        description = item.Description,
                        description_foreign = item.DescriptionForeign,
                        expiration_time = item.ExpirationTime,
                        food_value = new FoodValue
                        {
                            caloricity = item.FoodValueCaloricity,
                            carbohydrate = item.FoodValueCarbohydrate,
                            fat = item.FoodValueFat,
                            protein = item.FoodValueProtein,
                        },
                        full_name = item.FullName,
                        active = item.IsActive,
                        article = item.Number,
                        tax = item.TaxPercent,
                        type = item.Type.ToString(),
                        scale = item.Scale != null ? new Scale()
                        {
                            name = item.Scale.Name,
                            size = item.Scale.DefaultSize?.Name
                        } : null,
                        sizes = item.Scale != null ? PluginContext.Operations.GetProductScaleSizes(item.Scale)?.ToList() : null
                    };
                    // Uses the product's own simple-modifier extension, unlike FromProduct, which
                    // asks Operations; the list field stays null rather than empty when there are
                    // none.
                    IReadOnlyList<ISimpleModifier> simpleModifiers = item.GetSimpleModifiers();
                    if (simpleModifiers != null && simpleModifiers.Count > 0)
                    {
                        product.simpleModificators = [];
                        foreach (ISimpleModifier sm in simpleModifiers)
                        {
                            SimpleModificator simpleModificator = new SimpleModificator();
                            simpleModificator.id = sm.Product.Id;
                            simpleModificator.name = sm.Product.Name;
                            simpleModificator.article = sm.Product.Number;
                            simpleModificator.price = sm.Product.Price;
                            simpleModificator.max = sm.MaximumAmount;
                            simpleModificator.min= sm.MinimumAmount;
                            simpleModificator.type = sm.Product.Type.ToString();
                            // Every simple modifier is placed in the configured parent_id group,
                            // not in the modifier product's own group.
                            simpleModificator.group = Settings.Default.parent_id;
                            product.simpleModificators.Add(simpleModificator);
                        }
                    }
                    // Each group modifier becomes a GroupModificator carrying its own min and max
                    // plus a list of its child modifiers.
                    IReadOnlyList<IGroupModifier> groupModifiers = PluginContext.Operations.GetGroupModifiers(item, null);
                    if (groupModifiers != null && groupModifiers.Count > 0)
                    {
                        product.groupModificators = [];
                        foreach (IGroupModifier gm in groupModifiers)
                        {
                            GroupModificator groupModificator = new GroupModificator();
                            groupModificator.id = gm.ProductGroup.Id;
                            groupModificator.name = gm.ProductGroup.Name;
                            groupModificator.min = gm.MinimumAmount;
                            groupModificator.max = gm.MaximumAmount;
                            groupModificator.group = Settings.Default.parent_id;
                            groupModificator.modificators = [];
                            foreach (IChildModifier cm in gm.Items)
                            {
                                groupModificator.modificators.Add(new SimpleModificator()
                                {
                                    group = gm.ProductGroup.Id != Guid.Empty ? Settings.Default.parent_id : Guid.NewGuid(),
                                    max = cm.MaximumAmount,
                                    min = cm.MinimumAmount,
                                    id = cm.Product.Id,
                                    article = cm.Product.Number,
                                    price = cm.Product.Price,
                                    name = cm.Product.Name,
                                    type = cm.Product.Type.ToString()
                                });
                            }
                            product.groupModificators.Add(groupModificator);
                        }
                    }
                    result.Add(product);
                }
            }
            return result;
        }

        public static List<Guid> orders = new List<Guid>();

        /// <summary>
        /// Works in two phases: the first session creates the order with one guest so a real IOrder
        /// exists, the second adds all items against that order and its first guest; only the
        /// logging call is guarded, so other exceptions reach the caller.
        /// </summary>
        public static IOrder CreateOrder(IikoOrderModel order)
        {
            IEditSession session = PluginContext.Operations.CreateEditSession();
            ITable table = null;
            // A table is attached only when Table parses as a Guid and matches a known table;
            // otherwise the order is created with no table.
            if (!string.IsNullOrEmpty(order.Table)&& Guid.TryParse(order.Table, out Guid table_id))
            {
                table = PluginContext.Operations.GetTables().FirstOrDefault(a => a.Id == table_id);
            }
            INewOrderStub orderStub = session.CreateOrder(table);
            session.AddOrderGuest("Guest", orderStub);
            // Uses the first order type with courier-delivery service; when none exists, the order
            // type is left unset.
            if(PluginContext.Operations.GetOrderTypes().FirstOrDefault(a => a.OrderServiceType == OrderServiceTypes.DeliveryByCourier) != null)
            {
                session.SetOrderType(PluginContext.Operations.GetOrderTypes().FirstOrDefault(a => a.OrderServiceType == OrderServiceTypes.DeliveryByCourier), orderStub);
            }

            // Get maps the new-order stub to the order created by this submit; a null result stops
            // the method with an exception before any item is added.
            IOrder createdOrder = PluginContext.Operations.SubmitChanges(PluginContext.Operations.AuthenticateByPin("YOUR_PIN_HERE"), session).Get(orderStub);
            if (createdOrder == null)
            {
                throw new Exception("Ошибка при создании/модификации заказа");
            }

            // A fresh session is needed because the items below refer to createdOrder, which
            // exists only after the first submit.
            session = PluginContext.Operations.CreateEditSession();

            foreach (IikoOrderItem order_item in order.items)
            {
                // Comments longer than 250 characters are cut to their first 250, and the change
                // is written back into the input model.
                if (order_item.comment != null && order_item.comment.Length > 250)
                {
                    order_item.comment = order_item.comment.Substring(0, 250);
                }
                // An amount of zero is treated as one; other values pass through unchanged.
                if(order_item.amount == 0)
                {
                    order_item.amount = 1;
                }
                IProduct product = PluginContext.Operations.GetProductById(order_item.productId);
                try
                {
                    // A failure to serialize the product for the log is only logged and does not
                    // stop the order.
                    PluginContext.Log.Info(JsonConvert.SerializeObject(product));
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error(ex.ToString());
                }
                // Products with a template become compound items, one per unit: an amount of 3
                // makes three separate compound items, each given its own comment and modifiers.
                if (product.Template != null)
                {
                    for (int i = 0; i < order_item.amount; i++)
                    {
                        INewOrderCompoundItemStub compoundStub = session.AddOrderCompoundItem(product, createdOrder, createdOrder.Guests.FirstOrDefault(), null, OrderItemCourse.Unspecified);
                        if (!string.IsNullOrEmpty(order_item.comment))
                        {
                            session.ChangeOrderItemComment(order_item.comment, createdOrder, compoundStub);
                        }
                        if (order_item.modificators != null && order_item.modificators.Count > 0)
                        {
                            foreach (var mod in order_item.modificators)
                            {
                                // A modifier id is first matched among the simple modifiers and
                                // then against the first group modifier that has a child with that
                                // id; an id matching neither is skipped.
                                ISimpleModifier modifier = product.GetSimpleModifiers().FirstOrDefault(a => a.Product.Id == mod.modificatorId);
                                if (modifier != null)
                                {
                                    // Simple modifiers are added with a null product group, while
                                    // group children below pass their parent group.
                                    session.AddOrderModifierItem(mod.amount, modifier.Product, null, createdOrder, compoundStub);

                                }
                                else
                                {
                                    IGroupModifier groupModifier = product.GetGroupModifiers().FirstOrDefault(a => a.Items.Any(b => b.Product.Id == mod.modificatorId));
                                    if (groupModifier != null)
                                    {
                                        IChildModifier childModifier = groupModifier.Items.FirstOrDefault(a => a.Product.Id == mod.modificatorId);
                                        session.AddOrderModifierItem(mod.amount, childModifier.Product, groupModifier.ProductGroup, createdOrder, compoundStub);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The scale's default size applies unless the item gives a size id, which
                    // replaces it.
                    IProductSize size = product.Scale?.DefaultSize;
                    if (order_item.size.HasValue)
                    {
                        size = PluginContext.Operations.GetProductSizeById(order_item.size.Value);
                    }
                    // The format placeholders are reversed, so the product name fills {1} and the
                    // size fills {0}.
                    PluginContext.Log.InfoFormat("Creating product {1} with size {0}", size?.ToString(), product.Name);
                    // Unlike the compound branch, the whole amount goes into a single product
                    // item.
                    INewOrderProductItemStub productStub = session.AddOrderProductItem(order_item.amount, product, createdOrder, createdOrder.Guests.FirstOrDefault(), size, OrderItemCourse.Unspecified);
                    if (!string.IsNullOrEmpty(order_item.comment))
                    {
                        session.ChangeOrderItemComment(order_item.comment, createdOrder, productStub);
                    }
                    if (order_item.modificators != null && order_item.modificators.Count > 0)
                    {
                        foreach (var mod in order_item.modificators)
                        {
                            ISimpleModifier modifier = product.GetSimpleModifiers().FirstOrDefault(a => a.Product.Id == mod.modificatorId);
                            if (modifier != null)
                            {
                                session.AddOrderModifierItem(mod.amount, modifier.Product, null, createdOrder, productStub);

                            }
                            else
                            {
                                IGroupModifier groupModifier = product.GetGroupModifiers().FirstOrDefault(a => a.Items.Any(b => b.Product.Id == mod.modificatorId));
                                if(groupModifier != null)
                                {
                                    IChildModifier childModifier = groupModifier.Items.FirstOrDefault(a => a.Product.Id == mod.modificatorId);
                                    session.AddOrderModifierItem(mod.amount, childModifier.Product, groupModifier.ProductGroup, createdOrder, productStub);
                                }
                            }
                        }
                    }
                }
            }
            // The result of this submit is not used; the order is read again by id so the returned
            // object includes the added items.
            PluginContext.Operations.SubmitChanges(PluginContext.Operations.AuthenticateByPin("YOUR_PIN_HERE"), session);
            return PluginContext.Operations.GetOrderById(createdOrder.Id);
        }

        /// <summary>
        /// Sends only the changed group's id, parent and name, with no items; a group without a
        /// parent is reported under the configured parent_id.
        /// </summary>
        public void OnNext(EntityChangedEventArgs<IProductGroup> value)
        {
            MenuGroupWriteModel group = new() { id = value.Entity.Id, parentId = value.Entity.TryGetParent()?.Id ?? Settings.Default.parent_id, name = value.Entity.Name};
            TelroriaClient.SendGroupRequestMessageToWebhook(new MenuGroup() { Groups = [group] }, TelroriaClient.bearerToken);
        }

        /// <summary>
        /// Errors from the subscribed streams are ignored.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        /// <summary>
        /// Completion of the subscribed streams needs no action.
        /// </summary>
        public void OnCompleted()
        {

        }

        /// <summary>
        /// Changes to non-dish products are ignored; for a dish, Wait blocks the notification
        /// callback until the webhook send finishes.
        /// </summary>
        public void OnNext(IProduct product)
        {
            if (product.Type != ProductType.Dish)
            {
                return;
            }
            MenuItem menuItem = FromProduct(product);
            TelroriaClient.SendItemRequestMessageToWebhookAsync(new MenuItemRequest() { products = [menuItem] }, TelroriaClient.bearerToken).Wait();
        }

        /// <summary>
        /// Dishes that had an entry in the remaining-amounts table at the previous notification.
        /// </summary>
        private List<IProduct> stoplist = [];

        /// <summary>
        /// Every dish with an entry in the remaining amounts, whatever its value, is sent with
        /// price 0, then dishes that have left the list are sent again at their real price; for
        /// example old {A,B} and new {B,C} send B and C at 0 and A at full price.
        /// </summary>
        public void OnNext(VoidValue value)
        {
            Dictionary<IProduct, decimal> remainings = PluginContext.Operations.GetProductsRemainingAmounts();
            List<IProduct> stoplist_new = [];
            if (remainings != null && remainings.Count > 0)
            {
                foreach (var remain in remainings)
                {
                    IProduct product = remain.Key;
                    if (product.Type == ProductType.Dish)
                    {
                        stoplist_new.Add(product);
                        MenuItem menuItem = FromProduct(product);
                        menuItem.price = 0;
                        TelroriaClient.SendItemRequestMessageToWebhookAsync(new MenuItemRequest() { products = [menuItem] }, TelroriaClient.bearerToken).Wait();
                    }
                };
            }

            foreach (IProduct item in stoplist)
            {
                // Matched by Id rather than by reference, so a new product instance for the same
                // dish still counts as already listed.
                if(stoplist_new.FirstOrDefault(a=> a.Id == item.Id) == null)
                {
                    TelroriaClient.SendItemRequestMessageToWebhookAsync(new MenuItemRequest() { products = [FromProduct(item)] }, TelroriaClient.bearerToken).Wait();

                }
            }
            // The new list replaces the old one only after every send has finished, and it is
            // empty when no remaining amounts were returned.
            stoplist = stoplist_new;
        }

        /// <summary>
        /// Builds the same shape as GetMenuProducts, but the group comes from the product's parent,
        /// or parent_id when it has none, and no active, restriction or section filter is applied.
        /// </summary>
        public MenuItem FromProduct(IProduct product)
        {
            MenuItem menuItem = new()
            {
                group = product.TryGetParent()?.Id ?? Settings.Default.parent_id,
                id = product.Id,
                name = product.Name,
                price = product.Price,
                category = product.Category?.Name ?? "",
                description = product.Description,
                description_foreign = product.DescriptionForeign,
                expiration_time = product.ExpirationTime,
                food_value = new FoodValue
                {
                    caloricity = product.FoodValueCaloricity,
                    carbohydrate = product.FoodValueCarbohydrate,
                    fat = product.FoodValueFat,
                    protein = product.FoodValueProtein,
                },
                full_name = product.FullName,
                active = product.IsActive,
                article = product.Number,
                tax = product.TaxPercent,
                type = product.Type.ToString(),
                scale = product.Scale != null ? new Scale()
                {
                    name = product.Scale.Name,
                    size = product.Scale.DefaultSize?.Name
                } : null,
                sizes = product.Scale != null ? PluginContext.Operations.GetProductScaleSizes(product.Scale)?.ToList() : null
            };
            // Simple modifiers are read through Operations here, and the list field stays null
            // when there are none.
            IReadOnlyList<ISimpleModifier> simpleModifiers = PluginContext.Operations.GetSimpleModifiers(product, null);
            if(simpleModifiers != null && simpleModifiers.Count > 0)
            {
                menuItem.simpleModificators = [];
                foreach (ISimpleModifier sm in simpleModifiers)
                {
                    SimpleModificator simpleModificator = new SimpleModificator();
                    simpleModificator.id = sm.Product.Id;
                    simpleModificator.name = sm.Product.Name;
                    simpleModificator.article = sm.Product.Number;
                    simpleModificator.price = sm.Product.Price;
                    simpleModificator.max = sm.MaximumAmount;
                    simpleModificator.min = sm.MinimumAmount;
                    simpleModificator.type= sm.Product.Type.ToString();
                    simpleModificator.group = Settings.Default.parent_id;
                    menuItem.simpleModificators.Add(simpleModificator);
                }
            }
            IReadOnlyList<IGroupModifier> groupModifiers = PluginContext.Operations.GetGroupModifiers(product, null);
            if (groupModifiers != null && groupModifiers.Count > 0)
            {
                menuItem.groupModificators = [];
                foreach (IGroupModifier gm in groupModifiers)
                {
                    GroupModificator groupModificator = new GroupModificator();
                    groupModificator.id = gm.ProductGroup.Id;
                    groupModificator.name = gm.ProductGroup.Name;
                    groupModificator.min = gm.MinimumAmount;
                    groupModificator.max = gm.MaximumAmount;
                    groupModificator.group = Settings.Default.parent_id;
                    groupModificator.modificators = [];
                    foreach (IChildModifier cm in gm.Items)
                    {
                        groupModificator.modificators.Add(new SimpleModificator() {
                            group = gm.ProductGroup.Id != Guid.Empty ? Settings.Default.parent_id : Guid.NewGuid(),
                            max = cm.MaximumAmount,
                            min = cm.MinimumAmount,
                            id = cm.Product.Id,
                            article = cm.Product.Number,
                            price = cm.Product.Price,
                            name = cm.Product.Name,
                            type = cm.Product.Type.ToString()
                        });
                    }
                    menuItem.groupModificators.Add(groupModificator);
                }
            }

            return menuItem;
        }
    }
}
