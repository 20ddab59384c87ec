// Stand-in for the POS terminal's plug-in API: the menu, the hall, the staff and the orders, as the
// plug-in reads them. The classes are also the shape of the terminal's data file.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization.Sections;

namespace Resto.Front.Api.Data.Assortment
{
    public enum ProductType
    {
        Dish, Modifier
    }

    public interface IProductGroup
    {
        Guid Id { get; }
        string Name { get; }
    }

    public class ProductGroup : IProductGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The parent group's id; null at the root of the menu.
        /// </summary>
        public Guid? Parent { get; set; }
    }

    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string FullName { get; }
        string Number { get; }
        decimal Price { get; }
        ProductType Type { get; }
        ProductCategory Category { get; }
        string Description { get; }
        string DescriptionForeign { get; }
        TimeSpan? ExpirationTime { get; }
        decimal FoodValueCaloricity { get; }
        decimal FoodValueCarbohydrate { get; }
        decimal FoodValueFat { get; }
        decimal FoodValueProtein { get; }
        bool IsActive { get; }
        decimal? TaxPercent { get; }
        ProductScale Scale { get; }
        /// <summary>
        /// Set for a compound dish, which is ordered from its template.
        /// </summary>
        ProductTemplate Template { get; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Number { get; set; }
        public decimal Price { get; set; }
        public ProductType Type { get; set; }
        public ProductCategory Category { get; set; }
        public string Description { get; set; }
        public string DescriptionForeign { get; set; }
        public TimeSpan? ExpirationTime { get; set; }
        public decimal FoodValueCaloricity { get; set; }
        public decimal FoodValueCarbohydrate { get; set; }
        public decimal FoodValueFat { get; set; }
        public decimal FoodValueProtein { get; set; }
        public bool IsActive { get; set; }
        public decimal? TaxPercent { get; set; }
        public ProductScale Scale { get; set; }
        public ProductTemplate Template { get; set; }
        /// <summary>
        /// The parent group's id; null at the root of the menu.
        /// </summary>
        public Guid? Parent { get; set; }
        public bool SellingRestricted { get; set; }
        /// <summary>
        /// Ids of the restaurant sections whose menu holds the product.
        /// </summary>
        public List<Guid> MenuSections { get; set; } = [];
        public List<Modifier> SimpleModifiers { get; set; } = [];
        public List<GroupModifier> GroupModifiers { get; set; } = [];
    }

    public class ProductCategory
    {
        public string Name { get; set; }
    }

    public class ProductTemplate
    {
    }

    public class ProductScale
    {
        public string Name { get; set; }
        public List<ProductSize> Sizes { get; set; } = [];
        public ProductSize DefaultSize => Sizes.FirstOrDefault(size => size.IsDefault);
    }

    public interface IProductSize
    {
    }

    public class ProductSize : IProductSize
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }

        public override string ToString() => Name;
    }

    public interface ISimpleModifier
    {
        IProduct Product { get; }
        int MinimumAmount { get; }
        int MaximumAmount { get; }
    }

    /// <summary>
    /// One of the modifiers that a group modifier offers.
    /// </summary>
    public interface IChildModifier : ISimpleModifier
    {
    }

    public class Modifier : IChildModifier
    {
        /// <summary>
        /// The modifier product's id.
        /// </summary>
        public Guid Product { get; set; }
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; }
        IProduct ISimpleModifier.Product => PluginContext.Operations.GetProductById(Product);
    }

    public interface IGroupModifier
    {
        IProductGroup ProductGroup { get; }
        int MinimumAmount { get; }
        int MaximumAmount { get; }
        IReadOnlyList<IChildModifier> Items { get; }
    }

    public class GroupModifier : IGroupModifier
    {
        /// <summary>
        /// The id of the group that holds the modifier products.
        /// </summary>
        public Guid ProductGroup { get; set; }
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; }
        public List<Modifier> Items { get; set; } = [];
        IProductGroup IGroupModifier.ProductGroup => Terminal.Current.FindGroup(ProductGroup);
        IReadOnlyList<IChildModifier> IGroupModifier.Items => Items;
    }

    /// <summary>
    /// The root of the menu: the products and the groups that have no parent.
    /// </summary>
    public record HierarchicalMenu(IReadOnlyList<IProduct> Products, IReadOnlyList<IProductGroup> ProductGroups);
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface ITable
    {
        Guid Id { get; }
        int Number { get; }
    }

    public class Table : ITable
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
    }

    public interface IRestaurantSection
    {
        Guid Id { get; }
        string Name { get; }
        IReadOnlyList<ITable> Tables { get; }
    }

    public class RestaurantSection : IRestaurantSection
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<Table> Tables { get; set; } = [];
        IReadOnlyList<ITable> IRestaurantSection.Tables => Tables;
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
        string CellPhone { get; }
    }

    public class User : IUser
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string CellPhone { get; set; }
        public string Pin { get; set; }
    }

    /// <summary>
    /// Who submits an edit session.
    /// </summary>
    public record Credentials(IUser User);
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderServiceTypes
    {
        Common, DeliveryByCourier
    }

    public enum OrderItemCourse
    {
        Unspecified
    }

    public class OrderType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        IReadOnlyList<OrderGuest> Guests { get; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public ITable Table { get; set; }
        public OrderType OrderType { get; set; }
        public List<OrderGuest> Guests { get; } = [];
        public List<OrderItem> Items { get; } = [];
        IReadOnlyList<OrderGuest> IOrder.Guests => Guests;
    }

    public class OrderGuest
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class OrderItem
    {
        public IProduct Product { get; set; }
        public decimal Amount { get; set; }
        public IProductSize Size { get; set; }
        public string Comment { get; set; }
        public bool IsCompound { get; set; }
        public OrderGuest Guest { get; set; }
        public List<OrderModifier> Modifiers { get; } = [];
    }

    public class OrderModifier
    {
        public IProduct Product { get; set; }
        public IProductGroup ProductGroup { get; set; }
        public decimal Amount { get; set; }
    }
}

namespace Resto.Front.Api.Data.Cheques
{
    /// <summary>
    /// What a plug-in adds to a cheque before it is printed.
    /// </summary>
    public class CashCheque
    {
    }
}

namespace Resto.Front.Api.Data.Common
{
    public record EntityChangedEventArgs<T>(T Entity);

    /// <summary>
    /// The value of a notification that carries none.
    /// </summary>
    public readonly struct VoidValue
    {
    }
}
