/*
 * Transfer types for orders, staff and integration replies. An IikoOrderModel holds IikoOrderItem
 * lines, each with its own ModificatorItem list; ResponseType reports an order's Status, and
 * IntegrationResponse reports an operation's outcome tagged with the Type enum.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.NorneLio
{
    public class Table
    {
        public Guid id { get; set; }
        public string number { get; set; }
    }   
    
    public class Section
    {
        public Guid id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Typed as object, so it accepts any value, for example the List&lt;Table&gt; that
        /// ToTables returns; readers must cast it back.
        /// </summary>
        public object tables { get; set; }
    }

    public class IikoOrderModel
    {
        public Guid id { get; set; }
        public List<IikoOrderItem> items { get; set; }
        /// <summary>
        /// Table id as text; an order whose text is no known table id gets no table.
        /// </summary>
        public string Table { get; set; }
        public bool isCash { get; set; }
        public string TeamId { get; set; }
        public string OrderDate { get; set; }
        public int OrderNumber { get; set; }
        public string Description { get; set; }
        public int OrderStatus { get; set; }
        public string TrackingNumber { get; set; }
        public int OrderType { get; set; }
    }
    

    public class EmployeeRequest
    {
        public List<Employee> employees { get; set; }
        public string language { get; set; } = "RU";
    }

    public enum Status
    {
        /// <summary>
        /// Unnumbered members take values 0 to 4 in order, so Received is 0 and Cancelled is 4;
        /// reordering them changes any stored or sent integer.
        /// </summary>
        Received, Error,Delayed, Pending, Cancelled
    }

    public class Employee
    {
        public string id { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public bool sex { get; set; }
    }

    public class ResponseType
    {
        public Guid OrderId { get; set; }
        public Status Status { get; set; }

        /// <summary>
        /// Text here, while IikoOrderModel.OrderNumber is an int, so copying one to the other needs
        /// a conversion such as ToString.
        /// </summary>
        public string OrderNumber { get; set; }
    }

    public class IntegrationResponse
    {
        public Type MessageType { get; set; }
        public Guid Id { get; set; }
        public bool IsSuccessfull { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class IikoOrderItem
    {
        public string id { get; set; }
        public Guid productId { get; set; }
        public string comment { get; set; }
        public int amount { get; set; }
        public List<ModificatorItem> modificators { get; set; }
        /// <summary>
        /// Nullable: null means the line names no size.
        /// </summary>
        public Guid? size { get; set; }
    }

    public class ModificatorItem
    {
        public Guid modificatorId { get; set; }
        public int amount { get; set; }
        public Guid productId { get; set; }
    }
}
