/*
 * Checks how the plug-in turns orders pushed over the service socket into terminal orders. Push
 * serializes an array of anonymous order objects with Newtonsoft.Json and blocks until the service
 * has sent it. The plug-in answers each created order with a confirmation message, which the tests
 * count in Service.Messages and wait on with WaitFor. Item builds one order line from product
 * names, looking up ids through Product. The tests also cover a repeated order, a new sign-in
 * after the socket drops, and a message that is not an array.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace Resto.Front.Api.NorneLio.Tests;

public class OrderTests : PluginTest
{
    private const string Table2 = "41000000-0000-0000-0000-000000000002";

    /// <summary>
    /// Leaves modificators null when no modifier is given; size is the id of a product size, not
    /// its name.
    /// </summary>
    private static object Item(string product, int amount, string size = null, string comment = null, string modifier = null, int modifierAmount = 1) => new
    {
        productId = Product(product).Id,
        amount,
        size,
        comment,
        modificators = modifier == null ? null : new[] { new { modificatorId = Product(modifier).Id, amount = modifierAmount } }
    };

    private static void Push(object message) => Service.PushAsync(JsonConvert.SerializeObject(message)).GetAwaiter().GetResult();

    [Fact]
    public void Pushed_orders_become_terminal_orders_and_each_is_confirmed_with_its_number()
    {
        Guid first = Guid.NewGuid(), second = Guid.NewGuid();
        Push(new object[]
        {
            new { id = first, Table = Table2, items = new[]
            {
                Item("Маргарита", 2, size: "30000000-0000-0000-0000-000000000030", comment: "Хорошо пропечь"),
                Item("Цезарь", 1, modifier: "Сухарики", modifierAmount: 2),
                Item("Стейк", 1, modifier: "Грибной соус"),
            } },
            new { id = second, items = new[] { Item("Борщ", 0, comment: new string('щ', 300)), Item("Маргарита", 1), Item("Пицца 50/50", 2) } },
        });

        WaitFor(() => Service.Messages.Count == 2);
        // Each confirmation is an array with one entry; both carry status 0 and numbers 1 and 2 in
        // the order they were pushed.
        Assert.Equal([$"{first} 0 1", $"{second} 0 2"],
            Service.Messages.Select(message => JArray.Parse(message).Single()).Select(confirmation => $"{confirmation["OrderId"]} {confirmation["Status"]} {confirmation["OrderNumber"]}"));
        Order[] orders = [.. Terminal.Orders];
        // The table id maps to terminal table 2; the second order has no table.
        Assert.Equal([2, null], orders.Select(order => order.Table?.Number));
        // Each order gets one guest named Guest and the courier delivery order type.
        Assert.All(orders, order => Assert.Equal(["Доставка курьером Guest"], order.Guests.Select(guest => $"{order.OrderType.Name} {guest.Name}")));
        string Describe(OrderItem item) => $"{item.Amount} {item.Product.Name} {item.Size} {item.IsCompound} {item.Comment?.Length}" +
            string.Concat(item.Modifiers.Select(modifier => $" +{modifier.Amount} {modifier.Product.Name} {modifier.ProductGroup?.Name}"));
        // The size id resolves to "30 см" and the 14-character comment is kept whole; the group
        // modifier also reports its group, the simple one has none.
        Assert.Equal(["2 Маргарита 30 см False 14", "1 Цезарь  False  +2 Сухарики ", "1 Стейк  False  +1 Грибной соус Соусы"], orders[0].Items.Select(Describe));
        // An amount of 0 becomes 1 and a long comment is cut to 250 characters.
        // A compound dish goes in once per unit of its amount.
        Assert.Equal(["1 Борщ  False 250", "1 Маргарита 25 см False ", "1 Пицца 50/50  True ", "1 Пицца 50/50  True "], orders[1].Items.Select(Describe));
    }

    [Fact]
    public void An_order_already_created_is_skipped()
    {
        object[] order = [new { id = Guid.NewGuid(), items = new[] { Item("Борщ", 1) } }];
        Push(order);
        // The first order is confirmed before it is pushed again, so the repeat meets an order
        // that already exists.
        WaitFor(() => Service.Messages.Count == 1);
        Push(order);
        // The next order marks the point where the repeat has been handled: two confirmations, and
        // only these two dishes on the terminal.
        Push(new object[] { new { id = Guid.NewGuid(), items = new[] { Item("Морс", 1) } } });

        WaitFor(() => Service.Messages.Count == 2);
        Assert.Equal(["Борщ", "Морс"], Terminal.Orders.Select(created => created.Items.Single().Product.Name));
    }

    [Fact]
    public void After_the_socket_drops_with_its_token_expired_the_plugin_signs_in_again_and_orders_still_arrive()
    {
        // Keeps the current token so the wait below can tell that a new sign-in took place.
        string expired = TelroriaClient.bearerToken;
        Service.Expire();

        // Signed in again, and the new socket with the new token has finished opening.
        WaitFor(() => TelroriaClient.bearerToken != expired && Service.Requests.Contains(("/?access_token=" + TelroriaClient.bearerToken, ""))
            && Regex.Count(LogText(), "Connected Open") == 2);
        Push(new object[] { new { id = Guid.NewGuid(), items = new[] { Item("Морс", 1) } } });
        WaitFor(() => Service.Messages.Count == 1);
        Assert.Equal(["Морс"], Terminal.Orders.Select(created => created.Items.Single().Product.Name));

        Plugin.Dispose();
        // Unloading the plug-in closes its socket.
        WaitFor(() => Service.Connections == 0);
    }

    [Fact]
    public void A_message_that_is_not_an_array_creates_nothing_and_is_logged()
    {
        // A single object instead of an array fails to deserialize: it is logged and neither
        // creates an order nor sends a confirmation.
        Push(new { id = Guid.NewGuid(), items = new[] { Item("Борщ", 1) } });

        WaitFor(() => LogText().Contains("JsonSerializationException"));
        Assert.Empty(Terminal.Orders);
        Assert.Empty(Service.Messages);
    }
}
