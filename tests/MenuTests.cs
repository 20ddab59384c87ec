/*
 * Checks that the plug-in uploads dishes, groups, tables and users to the service when each
 * terminal button is pressed, and uploads single dishes and groups when the terminal raises change
 * notifications. Every test starts from a freshly started plug-in and an emptied request log, so
 * the order of requests seen is that test's own. Press runs a registered button by position, and
 * Posted waits for requests on one upload path and parses the named list out of each body. The
 * last test raises the stop-list notification twice and expects the second upload to depend on the
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Xunit;

namespace Resto.Front.Api.NorneLio.Tests;

public class MenuTests : PluginTest
{
    private const string Root = "00000000-0000-0000-0000-000000000000";

    /// <summary>
    /// Reads each element's "name" as a string; an element without one gives a null entry.
    /// </summary>
    private static string[] Names(JsonArray list) => list.Select(entity => (string)entity["name"]).ToArray();

    [Fact]
    public void Dishes_button_posts_the_active_menu_dishes_group_by_group_four_per_request()
    {
        Press(1);

        // Waits for at least five requests to the menu item path and returns each request's
        // "products" array.
        List<JsonArray> batches = Posted("menuitem", "products", 5);
        // The batch sizes add up to the nine names checked below, and none is above four.
        Assert.Equal([1, 4, 1, 2, 1], batches.Select(batch => batch.Count));
        // Inactive, selling-restricted, in no section's menu, and not dishes: left out.
        JsonArray items = [.. batches.SelectMany(batch => batch).Select(item => item.DeepClone())];
        // Dishes come out in group order: the dish in the root group first, then the groups below
        // it.
        Assert.Equal(["Хлеб", "Борщ", "Цезарь", "Стейк", "Пельмени", "Оливье", "Маргарита", "Пицца 50/50", "Морс"], Names(items));
        // A dish placed directly in the root group reports Root as its group.
        Assert.Equal(Root, (string)items[0]["group"]);
        JsonNode borscht = items[1];
        // Values are compared as JSON text, so the price and tax must be posted with one decimal
        // place, as 350.0 and 10.0.
        Assert.Equal(["10000000-0000-0000-0000-000000000001", "350.0", "101", "Супы", "Со сметаной и зеленью", "Borscht with sour cream", "10.0"],
            new[] { "group", "price", "article", "category", "description", "description_foreign", "tax" }.Select(key => borscht[key].ToString()));
        Assert.Equal("Сухарики", (string)items[2]["simpleModificators"][0]["name"]);
        // The steak's group modifier is posted with its choices in order.
        Assert.Equal(["Перечный соус", "Грибной соус"], Names(items[3]["groupModificators"][0]["modificators"].AsArray()));
        Assert.Equal("25 см", (string)items[6]["scale"]["size"]);
        // The size list uses the key "Name", while the chosen size under "scale" uses "size".
        Assert.Equal(["25 см", "30 см"], items[6]["sizes"].AsArray().Select(size => (string)size["Name"]));
    }

    [Fact]
    public void Groups_button_posts_the_group_tree_level_by_level()
    {
        Press(2);

        // One request per tree level: the root alone, then its children, then theirs.
        List<JsonArray> levels = Posted("menugroup", "Groups", 3);
        Assert.Equal([Root], levels[0].Select(group => (string)group["id"]));
        Assert.Equal(["Кухня", "Напитки", "Соусы"], Names(levels[1]));
        Assert.All(levels[1], group => Assert.Equal(Root, (string)group["parentId"]));
        Assert.Equal(["Пицца"], Names(levels[2]));
        // The pizza group's parent is the same id the borscht reports as its group.
        Assert.Equal("10000000-0000-0000-0000-000000000001", (string)levels[2][0]["parentId"]);
    }

    [Fact]
    public void Tables_button_posts_each_section_with_its_tables_in_one_request()
    {
        Press(3);

        // All sections and their tables go in a single request.
        JsonArray sections = Posted("tables", "restaurantSections", 1).Single();
        Assert.Equal(["Основной зал: 1 2 3", "Веранда: 10 11"],
            sections.Select(section => $"{section["name"]}: {string.Join(" ", section["tables"].AsArray().Select(table => (string)table["number"]))}"));
        Assert.Equal("41000000-0000-0000-0000-000000000010", (string)sections[1]["tables"][0]["id"]);
    }

    [Fact]
    public async Task Uploads_that_keep_failing_end_and_are_logged()
    {
        // With no sections the answer lists nothing, which is no success.
        Terminal.Sections.Clear();
        // WaitAsync throws after 20 seconds, so the test fails if the plug-in keeps retrying
        // without ending.
        await Task.Run(() => Press(3)).WaitAsync(TimeSpan.FromSeconds(20));
        Service.Down = true;
        try
        {
            await Task.Run(() => Press(4)).WaitAsync(TimeSpan.FromSeconds(20));
            // Raises a group change as well, so a notification upload that fails is also checked.
            PluginContext.Notifications.ProductGroupChanged.Raise(new EntityChangedEventArgs<IProductGroup>(Terminal.Groups[0]));
        }
        finally
        {
            // The service object is static and shared by every test, so it must be brought back up
            // even if the calls above throw.
            Service.Down = false;
        }

        Assert.Contains("HttpRequestException", LogText());
        // Failed uploads reach the log with their exception type, but not as errors.
        Assert.DoesNotContain("ERROR", LogText());
    }

    [Fact]
    public void Users_button_posts_the_users_ten_per_request()
    {
        Press(4);

        List<JsonArray> batches = Posted("employee", "employees", 2);
        // Eleven users go out as ten, then one.
        Assert.Equal([10, 1], batches.Select(batch => batch.Count));
        Assert.Equal(["50000000-0000-0000-0000-000000000011", "Онлайн-заказы", "+79000000011"],
            new[] { "id", "name", "phone" }.Select(key => (string)batches[1][0][key]));
    }

    [Fact]
    public void Product_changed_posts_that_dish_alone_and_nothing_for_a_modifier()
    {
        PluginContext.Notifications.ProductChanged.Raise(Product("Цезарь"));
        // A modifier's change posts nothing of its own, so one request is expected in all.
        PluginContext.Notifications.ProductChanged.Raise(Product("Сухарики"));

        JsonArray posted = Posted("menuitem", "products", 1).Single();
        Assert.Equal(["Цезарь"], Names(posted));
        Assert.Equal("Сухарики", (string)posted[0]["simpleModificators"][0]["name"]);
    }

    [Fact]
    public void Product_group_changed_posts_the_group_with_its_parent_or_the_root_id()
    {
        foreach (string name in new[] { "Пицца", "Напитки" })
        {
            PluginContext.Notifications.ProductGroupChanged.Raise(new EntityChangedEventArgs<IProductGroup>(Terminal.Groups.Single(group => group.Name == name)));
        }

        List<JsonArray> posted = Posted("menugroup", "Groups", 2);
        // A top-level group reports Root as its parent.
        Assert.Equal(["Пицца:10000000-0000-0000-0000-000000000001", $"Напитки:{Root}"],
            posted.Select(groups => $"{groups.Single()["name"]}:{groups.Single()["parentId"]}"));
    }

    [Fact]
    public void Stop_list_posts_its_dishes_at_price_zero_and_a_dish_that_left_it_at_its_price()
    {
        Terminal.RemainingAmounts = new() { [Product("Борщ")] = 0, [Product("Цезарь")] = 0 };
        // Both dishes have 0 left, so each is posted with price 0.
        PluginContext.Notifications.ProductsRemainingAmountsChanged.Raise(new VoidValue());
        // The borscht has left the stop list: it is posted once at its menu price, after the
        // cheese salad, which stays at 0.
        Terminal.RemainingAmounts = new() { [Product("Цезарь")] = 0 };
        PluginContext.Notifications.ProductsRemainingAmountsChanged.Raise(new VoidValue());

        Assert.Equal(["Борщ 0.0", "Цезарь 0.0", "Цезарь 0.0", "Борщ 350.0"],
            Posted("menuitem", "products", 4).Select(posted => $"{posted.Single()["name"]} {posted.Single()["price"].ToJsonString()}"));
    }
}
