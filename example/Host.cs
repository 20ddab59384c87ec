// The host's part: loads a terminal data file into the stand-in terminal, sets PluginContext,
// creates the plug-in as the terminal does, and takes typed commands that press its buttons and
// raise the terminal's notifications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;

namespace Example;

public static class Host
{
    /// <summary>
    /// Fills all three PluginContext properties before creating the plug-in, so they are in place
    /// when its parameterless constructor runs. The Terminal read from the JSON file becomes the
    /// object behind Operations, which Host later reads back and which Terminal.Current casts.
    /// </summary>
    public static IFrontPlugin Start(string dataFile, ILog log)
    {
        PluginContext.Operations = JsonConvert.DeserializeObject<Terminal>(File.ReadAllText(dataFile));
        PluginContext.Notifications = new Notifications();
        PluginContext.Log = log;
        // The plug-in assembly must hold exactly one type assignable to IFrontPlugin; with none or
        // with several, Single throws and nothing is started.
        Type plugin = typeof(Resto.Front.Api.NorneLio.NorneLio).Assembly.GetTypes().Single(type => typeof(IFrontPlugin).IsAssignableFrom(type));
        return (IFrontPlugin)Activator.CreateInstance(plugin);
    }

    public static void Main(string[] args)
    {
        // With no command-line argument, the bundled example data file is loaded.
        IFrontPlugin plugin = Start(args.Length > 0 ? args[0] : "example/terminal.json", new Log(Console.Out));
        // Start stored a Terminal in Operations, so this is the same object that the plug-in sees
        // through PluginContext.
        Terminal terminal = (Terminal)PluginContext.Operations;
        PrintButtons(terminal);
        // The loop stops at end of input or at a line that is "quit" once surrounding spaces are
        // trimmed.
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
        {
            Run(terminal, line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }
        plugin.Dispose();
        // Printing again after Dispose shows which menu buttons are still registered.
        PrintButtons(terminal);
    }

    /// <summary>
    /// words[0] is the command and words[1] its argument, or null when absent. A blank line splits
    /// into no words at all, which gives the null case.
    /// </summary>
    private static void Run(Terminal terminal, string[] words)
    {
        string argument = words.ElementAtOrDefault(1);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "press":
                // Buttons are numbered from 1, as PrintButtons shows them, so "press 2" runs
                // Buttons[1]. A missing, non-numeric or out-of-range number only prints a message.
                if (int.TryParse(argument, out int number) && number >= 1 && number <= terminal.Buttons.Count)
                {
                    // The action gets a tuple with a null view manager and a null receipt printer.
                    terminal.Buttons[number - 1].Action((null, null));
                }
                else
                {
                    Console.WriteLine($"No button {argument}");
                }
                break;
            case "product":
                // When no product matches, Find has already printed why, and no notification is
                // raised.
                if (Find(terminal.Products, argument, product => product.Id) is Product product)
                {
                    PluginContext.Notifications.ProductChanged.Raise(product);
                }
                break;
            case "group":
                if (Find(terminal.Groups, argument, group => group.Id) is ProductGroup group)
                {
                    PluginContext.Notifications.ProductGroupChanged.Raise(new EntityChangedEventArgs<IProductGroup>(group));
                }
                break;
            case "remains":
                // Each further word is ID=AMOUNT; "remains <id>=2.5" sets that product to 2.5. Any
                // bad pair ends the command before anything changes. A repeated id keeps its last
                // amount. The new dictionary replaces the old one, so products left out lose their
                // amounts, and a bare "remains" clears them all.
                Dictionary<IProduct, decimal> amounts = [];
                foreach (string[] pair in words.Skip(1).Select(word => word.Split('=')))
                {
                    if (Find(terminal.Products, pair[0], product => product.Id) is not Product remaining)
                    {
                        return;
                    }
                    // A word such as "x=1=2" splits into three parts and is rejected.
                    // decimal.TryParse uses the current culture's number format.
                    if (pair.Length != 2 || !decimal.TryParse(pair[1], out decimal amount))
                    {
                        Console.WriteLine($"No amount for {pair[0]}");
                        return;
                    }
                    amounts[remaining] = amount;
                }
                terminal.RemainingAmounts = amounts;
                PluginContext.Notifications.ProductsRemainingAmountsChanged.Raise(new VoidValue());
                break;
            case "orders":
                foreach (var order in terminal.Orders.ToList())
                {
                    Console.WriteLine($"Order {order.Number}: table {order.Table?.Number.ToString() ?? "none"}, order type {order.OrderType?.Name ?? "none"}, guests {string.Join(", ", order.Guests.Select(guest => guest.Name))}");
                    foreach (var item in order.Items)
                    {
                        string modifiers = string.Concat(item.Modifiers.Select(modifier => $" + {modifier.Amount} x {modifier.Product.Name}"));
                        // An item prints as, for example, "2 x Soup [Large] + 1 x Bread "no
                        // salt"". The size is shown through its ToString, which for ProductSize is
                        // its name.
                        Console.WriteLine($"  {item.Amount} x {item.Product.Name}{(item.IsCompound ? " (compound)" : "")}{(item.Size != null ? $" [{item.Size}]" : "")}{modifiers}{(item.Comment != null ? $" \"{item.Comment}\"" : "")}");
                    }
                }
                break;
            default:
                // words[0] exists here, because an empty array matched the null case.
                Console.WriteLine($"Unknown command {words[0]}; commands: press N, product ID, group ID, remains ID=AMOUNT ..., orders, quit");
                break;
        }
    }

    /// <summary>
    /// Compares the Guid's default string form, lowercase with hyphens, against the typed text. An
    /// id typed in uppercase or in braces matches nothing, and so does a null id.
    /// </summary>
    private static T Find<T>(List<T> items, string id, Func<T, Guid> key) where T : class
    {
        T found = items.FirstOrDefault(item => key(item).ToString() == id);
        if (found == null)
        {
            // The message uses the lowercased type name, so a missing group prints "No
            // productgroup …".
            Console.WriteLine($"No {typeof(T).Name.ToLowerInvariant()} {id}");
        }
        return found;
    }

    private static void PrintButtons(Terminal terminal)
    {
        Console.WriteLine($"Plug-in menu buttons: {terminal.Buttons.Count}");
        for (int i = 0; i < terminal.Buttons.Count; i++)
        {
            Console.WriteLine($"  {i + 1}. {terminal.Buttons[i].Caption}");
        }
    }
}

/// <summary>
/// Prints each line of the plug-in's log with its level.
/// </summary>
public class Log(TextWriter writer) : ILog
{
    public void Info(string message) => writer.WriteLine("INFO  " + message);

    public void Error(string message) => writer.WriteLine("ERROR " + message);

    public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));
}
