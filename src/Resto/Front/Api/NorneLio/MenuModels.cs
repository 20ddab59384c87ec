/*
 * Shapes menu data: MenuGroup wraps a tree of MenuGroupWriteModel nodes holding child groups and
 * MenuItem products, while MenuItemRequest wraps a flat product list. MenuItem and the modifier
 * types build on SimpleItem, and ToTables turns ITable objects into Table records.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
 using System.Linq;
 using Resto.Front.Api.Data.Organization.Sections;
 namespace Resto.Front.Api.NorneLio
{
    public class MenuGroup
    {
        public List<MenuGroupWriteModel> Groups { get; set; }
        public string Language { get; set; } = "RU";
    }

    public class MenuGroupWriteModel
    {
        public Guid id { get; set; }
        public Guid parentId { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        /// <summary>
        /// Recursive: each group nests child groups here, to any depth; nothing initialises this
        /// list or items, so either may be null.
        /// </summary>
        public List<MenuGroupWriteModel> categories { get; set; }
        public List<MenuItem> items { get; set; }
    }

    public class MenuItemRequest
    {
        public List<MenuItem> products { get; set; }
        public string language { get; set; } = "RU";
    }

    public class MenuItem : SimpleItem
    {
        public Guid group { get; set; }
        public List<SimpleModificator> simpleModificators { get; set; }
        public List<GroupModificator> groupModificators { get; set; }
        public string category { get; set; }
        public TimeSpan? expiration_time { get; set; }
        public bool open_price { get; set; }
        public string description { get; set; }
        public string description_foreign { get; set; }
        public byte[] image { get; set; }
        public string full_name { get; set; }
        public bool active { get; set; }
        public string unit_name { get; set; }
        public string article { get; set; }
        public decimal? tax { get; set; }
        public Scale scale { get; set; }
        /// <summary>
        /// Internal because FoodValue is an internal class; a public property of that type would be
        /// inconsistent accessibility and would not build.
        /// </summary>
        internal FoodValue food_value { get; set; }
        public bool image_exists { get; set; }
        public List<IProductSize> sizes { get; set; }
    }

    public class Scale
    {
        public string name { get; set; }
        public string size { get; set; }
    }
    
    internal class FoodValue
    {
        public decimal caloricity { get; set; }
        public decimal carbohydrate { get; set; }
        public decimal fat { get; set; }
        public decimal protein { get; set; }
    }

    public class SimpleItem
    {
        public Guid id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// MenuItem redeclares article, hiding this one: a value set through a MenuItem variable is
        /// not seen through a SimpleItem reference.
        /// </summary>
        public string article { get; set; }
        public decimal price { get; set; }
        public string type { get; set; }
    }

    public class GroupModificator : SimpleModificator
    {
        /// <summary>
        /// A field, not a property, initialised to an empty list so it starts non-null.
        /// </summary>
        public List<SimpleModificator> modificators = new List<SimpleModificator>();
    }

    public class SimpleModificator : SimpleItem
    {
        public Guid group { get; set; }
        public int min { get; set; }
        public int max { get; set; }
    }

    public static class Extensions
    {
        /// <summary>
        /// Keeps order and count, copies Id and stores Number as text via ToString; an empty list
        /// gives an empty list, and a null one throws ArgumentNullException from Select.
        /// </summary>
        public static List<Table> ToTables(this List<ITable> list)
            =>
                list.Select(a => new Table()
                {
                    id = a.Id,
                    number = a.Number.ToString()
                }).ToList();
    }
}
