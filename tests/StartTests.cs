/*
 * Checks in one test what starting the plug-in sets up and that unloading removes it: four
 * buttons, one handler on each of three change notifications, and a cheque printing handler that
 * adds nothing. It also checks the sign-in, a password grant followed by a refresh grant, then the
 * socket opened with the current token.
 */
using System;
using System.Linq;
using Xunit;

namespace Resto.Front.Api.NorneLio.Tests;

public class StartTests : PluginTest
{
    [Fact]
    public void Start_signs_in_opens_the_socket_and_registers_buttons_and_subscriptions_until_unloaded()
    {
        Notifications notifications = PluginContext.Notifications;
        Assert.Equal(["Telroria - обновить меню (блюда)", "Telroria - обновить меню (группы)", "Telroria - обновить столы", "Telroria - обновить пользователей"],
            Terminal.Buttons.Select(button => button.Caption));
        Assert.Equal([1, 1, 1], new[] { notifications.ProductChanged.Count, notifications.ProductGroupChanged.Count, notifications.ProductsRemainingAmountsChanged.Count });
        // Invoke collects one result per handler, so a single handler giving null yields a list
        // with one null.
        Assert.Equal([null], notifications.CashChequePrinting.Invoke(Guid.NewGuid()));
        Assert.Equal(["grant_type=password", "grant_type=refresh_token"],
            Service.Requests.Where(request => request.Path == "/connect/token").Select(request => request.Body.Split('&')[0]));
        Assert.Contains(("/?access_token=" + TelroriaClient.bearerToken, ""), Service.Requests);
        Assert.DoesNotContain("ERROR", LogText());

        Plugin.Dispose();

        Assert.Empty(Terminal.Buttons);
        Assert.Equal([0, 0, 0], new[] { notifications.ProductChanged.Count, notifications.ProductGroupChanged.Count, notifications.ProductsRemainingAmountsChanged.Count });
        // With no handler left, the result list is empty.
        Assert.Empty(notifications.CashChequePrinting.Invoke(Guid.NewGuid()));
        WaitFor(() => Service.Connections == 0);
    }
}
