/*
 * Plain data holders shaped after RMS database rows: items, item classes, suppliers and their
 * per-item terms, cashiers, customers with their addresses, plus a filter that screens hand to
 * loaders. The types carry no logic beyond construction. Those that embed an address create empty
 * nested objects in their parameterless constructors, so callers can set a field such as
 * Address.City at once. recItem and recSupplier add copy constructors that take each value from
 * another instance field by field.
 */
using System;
using System.Collections.Generic;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.RMSPOP.DB {
    /// <summary>
    /// Address parts shared by suppliers, customers and ship-to records; all are strings, so
    /// nothing here checks the format of Zip, Phone or Fax.
    /// </summary>
    public class recAddress {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
    }

    /// <summary>RMS Item row with its department and category.</summary>
    public class recItem : recBase {
        public recItem() {
        }

        /// <summary>
        /// Copies ID and each property declared below, one assignment apiece; a property added to
        /// recItem must also be added here, or a copy gets its default value.
        /// </summary>
        public recItem(recItem src) {
            ID = src.ID;
            ItemLookupCode = src.ItemLookupCode;
            Description = src.Description;
            ItemType = src.ItemType;
            ReorderPoint = src.ReorderPoint;
            RestockLevel = src.RestockLevel;
            Quantity = src.Quantity;
            QuantityCommitted = src.QuantityCommitted;
            Committed = src.Committed;
            Weight = src.Weight;
            Price = src.Price;
            Cost = src.Cost;
            DepartmentID = src.DepartmentID;
            DepartmentCode = src.DepartmentCode;
            DepartmentName = src.DepartmentName;
            CategoryID = src.CategoryID;
            CategoryCode = src.CategoryCode;
            CategoryName = src.CategoryName;
            SupplierID = src.SupplierID;
            TaxID = src.TaxID;
            Inactive = src.Inactive;
            DoNotOrder = src.DoNotOrder;
            SerialNumberCount = src.SerialNumberCount;
            IsWholeNumber = src.IsWholeNumber;
        }

        public string ItemLookupCode { get; set; }
        public string Description { get; set; }
        public ItemType ItemType { get; set; }
        public double ReorderPoint { get; set; }
        public double RestockLevel { get; set; }
        /// <summary>
        /// Quantities are double and money values decimal, so stock may hold fractional amounts
        /// while Price and Cost keep exact decimal digits.
        /// </summary>
        public double Quantity { get; set; }
        public double QuantityCommitted { get; set; }
        public double Committed { get; set; }
        public double Weight { get; set; }
        public decimal Price { get; set; }
        public decimal Cost { get; set; }
        public int DepartmentID { get; set; }
        public string DepartmentCode { get; set; }
        public string DepartmentName { get; set; }
        public int CategoryID { get; set; }
        public string CategoryCode { get; set; }
        public string CategoryName { get; set; }
        public int SupplierID { get; set; }
        public int TaxID { get; set; }
        public bool Inactive { get; set; }
        public bool DoNotOrder { get; set; }
        public int SerialNumberCount { get; set; }
        public bool IsWholeNumber { get; set; }
    }

    /// <summary>RMS ItemClass row (matrix or kit).</summary>
    public class recItemClass : recBase {
        public string ItemLookupCode { get; set; }
        public string Description { get; set; }
        public ItemClassType ClassType { get; set; }
        public int Dimensions { get; set; }
        public string Title1 { get; set; }
        public string Title2 { get; set; }
        public string Title3 { get; set; }
    }

    /// <summary>RMS Supplier row.</summary>
    public class recSupplier : recBase {
        public recSupplier() {
            // Starts with an empty address so Address is not null on a new record; the copy
            // constructor below does not run this and takes src.Address instead.
            Address = new recAddress();
        }

        /// <summary>
        /// Takes ID and each of the ten properties below from src; if src.Address is null, so is
        /// the copy's.
        /// </summary>
        public recSupplier(recSupplier src) {
            ID = src.ID;
            Code = src.Code;
            Name = src.Name;
            Contact = src.Contact;
            // Address is a reference, so the copy and src share one recAddress object: changing
            // Address.City on either shows in both, while assigning a new recAddress to one leaves
            // the other alone.
            Address = src.Address;
            AccountNumber = src.AccountNumber;
            TaxNumber = src.TaxNumber;
            CurrencyID = src.CurrencyID;
            Terms = src.Terms;
            Email = src.Email;
            WebPage = src.WebPage;
        }

        public string Code { get; set; }
        public string Name { get; set; }
        public string Contact { get; set; }
        public recAddress Address { get; set; }
        public string AccountNumber { get; set; }
        public string TaxNumber { get; set; }
        public int CurrencyID { get; set; }
        public string Terms { get; set; }
        public string Email { get; set; }
        public string WebPage { get; set; }
    }

    /// <summary>RMS SupplierList row: an item's terms with one supplier.</summary>
    public class recSupplierItem : recBase {
        public int ItemID { get; set; }
        public int SupplierID { get; set; }
        public decimal Cost { get; set; }
        public double TaxRate { get; set; }
        public string ReorderNumber { get; set; }
        public int MasterPackQuantity { get; set; }
        public double MinimumOrder { get; set; }
    }

    /// <summary>RMS Cashier row.</summary>
    public class recCashier : recBase {
        public string Number { get; set; }
        public string Name { get; set; }
        public int SecurityLevel { get; set; }
        public int Privileges { get; set; }
        public string Telephone { get; set; }
        public string EmailAddress { get; set; }
        public short OverShortLimitType { get; set; }
        public decimal MaxOverShortAmount { get; set; }
        public double MaxOverShortPercent { get; set; }
        public int ManagerRoleID { get; set; }
        public int POSRoleID { get; set; }
    }

    /// <summary>RMS Customer row with its first shipping address.</summary>
    public class recCustomer : recBase {
        /// <summary>
        /// Creates both nested objects, so a new customer has an empty Address and an empty
        /// firstShippingAddress, which gets its own empty recAddress from recShippingAddress's
        /// constructor.
        /// </summary>
        public recCustomer() {
            Address = new recAddress();
            firstShippingAddress = new recShippingAddress();
        }

        public string Code { get; set; }
        public string Name { get; set; }
        public recAddress Address { get; set; }
        public recShippingAddress firstShippingAddress { get; set; }
    }

    /// <summary>RMS ShipTo row of a customer; Setprimary 0 = not primary.</summary>
    public class recShippingAddress : recBase {
        public recShippingAddress() {
            rAddress = new recAddress();
        }

        public string Name { get; set; }
        public recAddress rAddress { get; set; }
        public int Setprimary { get; set; }
    }

    /// <summary>A filter chosen on a screen, passed through to the loaders: a condition on the loader's
    /// query (SQL naming its values as @parameters; "" selects all) and the values of those parameters.</summary>
    public class rrFilterQuery {
        public rrFilterQuery() {
            Where = "";
            Parameters = new Dictionary<string, object>();
        }

        public string Where { get; set; }
        public Dictionary<string, object> Parameters { get; private set; }
    }
}
