/*
 * Exercises the supplier business object against the SQL Server replacement. Each test seeds rows
 * with raw SQL, gets a BusinessRule logged on as administrator, drives boSupplier and its discount
 * rules, then reads the tables back to check what was written. All tests in the class share one
 * database named after the class, so each uses its own supplier codes, and a count that other
 * tests could change is read rather than fixed. Input the rules refuse surfaces as
 * ValidationException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    /// <summary>
    /// Joining the "SqlServer" collection gives the class the one server fixture of the run, and
    /// xUnit runs the tests of one collection one at a time, so the shared database is never used
    /// by two tests at once.
    /// </summary>
    [Collection("SqlServer")]
    public class SupplierTests {
        private readonly string cs;

        public SupplierTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(SupplierTests));
        }

        /// <summary>
        /// Appending SELECT SCOPE_IDENTITY() makes the scalar the identity given to the inserted
        /// row; SQL Server returns it as numeric, hence Convert.ToInt32 rather than a cast.
        /// </summary>
        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        /// <summary>
        /// The raw scalar is returned, so assertions compare against the column's .NET type:
        /// decimal for MinOrderValue, int for COUNT(*), bool for Inactive and double for Discount.
        /// </summary>
        private object Value(string sql) {
            return SqlServerFixture.Exec(cs, sql);
        }

        /// <summary>A new supplier with its purchase settings, saved as the supplier screen does it.</summary>
        private int NewSupplier(BusinessRule br, string code, decimal minOrder) {
            boSupplier sup = br.Activator.CreateSupplier();
            Assert.True(sup.InitRec(code, boSupplierEditMode.Supplier));
            sup.Current.SupplierName = code + " Ltd";
            sup.Current.Purchase.MinOrderValue = minOrder;
            Assert.True(sup.Save());
            // Save fills in the ID of the new row, which callers then use in their SQL checks.
            return sup.Current.ID;
        }

        [Fact]
        public void J10_Supplier() {
            int euro = Insert("INSERT INTO Currency (Code, Description) VALUES ('EUR', 'Euro')");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            boSupplier sup = br.Activator.CreateSupplier();
            // The code is given in lower case; the SQL check below finds it stored as ACME.
            Assert.True(sup.InitRec("acme", boSupplierEditMode.Supplier));
            // With a fresh code and a name, checkValidation returns false instead of throwing; an
            // empty name makes it throw, as the duplicate-code test shows.
            Assert.False(sup.checkValidation(sup.Current.Code, "Acme Ltd"));
            sup.Current.SupplierName = "Acme Ltd";
            sup.Current.City = "Leeds";
            sup.Current.CurrencyID = euro;
            sup.Current.Purchase.ExtCode = "A-1";
            sup.Current.Purchase.MinOrderValue = 250m;
            sup.Current.Purchase.TaxExempt = true;
            Assert.True(sup.Save());
            int id = sup.Current.ID;
            // General fields go to Supplier and purchase settings to POA_Supplier under the same
            // ID, so one Save writes two tables; TaxExempt is found there as TaxGroupID 1.
            Assert.Equal("Acme Ltd", Value($"SELECT SupplierName FROM Supplier WHERE ID = {id} AND Code = 'ACME'"));
            Assert.Equal(250m, Value($"SELECT MinOrderValue FROM POA_Supplier WHERE ID = {id} AND ExtCode = 'A-1' AND TaxGroupID = 1"));

            sup = br.Activator.CreateSupplier();
            // A new object reads the saved record back: CurrencyCode is filled in from CurrencyID,
            // and the purchase settings come from their own row.
            Assert.True(sup.Load(id, boSupplierEditMode.Supplier));
            Assert.Equal("EUR", sup.Current.CurrencyCode);
            Assert.Equal("Leeds", sup.Current.City);
            Assert.True(sup.Current.Purchase.TaxExempt);
            sup.Current.SupplierName = "Acme Limited";
            sup.Current.LastUpdated = new DateTime(2026, 1, 2);
            sup.Current.Purchase.Inactive = true;
            Assert.True(sup.Save());
            Assert.Equal("Acme Limited", Value($"SELECT SupplierName FROM Supplier WHERE ID = {id}"));
            // A LastUpdated set by the caller is written as given.
            Assert.Equal(new DateTime(2026, 1, 2), Value($"SELECT LastUpdated FROM Supplier WHERE ID = {id}"));
            Assert.Equal(true, Value($"SELECT Inactive FROM POA_Supplier WHERE ID = {id}"));

            // A copy is a new supplier with the same purchase settings; the source keeps its own.
            Assert.True(sup.InitCopy(id, boSupplierEditMode.Supplier));
            // InitCopy reads the saved supplier into a new unsaved record; the code is changed
            // before Save because a duplicate code makes Save throw.
            sup.Current.Code = "ACME2";
            sup.Current.Purchase.MinOrderValue = 300m;
            Assert.True(sup.Save());
            int copy = sup.Current.ID;
            Assert.NotEqual(id, copy);
            Assert.Equal("Acme Limited", Value($"SELECT SupplierName FROM Supplier WHERE ID = {copy} AND Code = 'ACME2'"));
            Assert.Equal(300m, Value($"SELECT MinOrderValue FROM POA_Supplier WHERE ID = {copy}"));
            Assert.Equal(250m, Value($"SELECT MinOrderValue FROM POA_Supplier WHERE ID = {id}"));

            // Emptied purchase settings drop the module's row.
            Assert.True(sup.Load(copy, boSupplierEditMode.Supplier));
            // With all four purchase settings back to empty, zero or false, Save removes the
            // POA_Supplier row rather than keeping a blank one.
            sup.Current.Purchase.ExtCode = "";
            sup.Current.Purchase.MinOrderValue = 0m;
            sup.Current.Purchase.Inactive = false;
            sup.Current.Purchase.TaxExempt = false;
            Assert.True(sup.Save());
            Assert.Equal(0, Value($"SELECT COUNT(*) FROM POA_Supplier WHERE ID = {copy}"));

            Assert.True(sup.Load(copy, boSupplierEditMode.NewSupplier));
            // Loaded in NewSupplier mode the discount collection stays null; Discount mode is the
            // one that fills it.
            Assert.Null(sup.Current.Discounts);
            Assert.True(sup.Delete());
            Assert.Null(sup.Current);
            Assert.Equal(0, Value($"SELECT COUNT(*) FROM Supplier WHERE ID = {copy}"));
        }

        [Fact]
        public void Supplier_DuplicateCodeAndDeleteRefused() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            // ORD gets a minimum order of 10, so it has a POA_Supplier row whose survival is
            // checked at the end.
            int ordered = NewSupplier(br, "ORD", 10m);
            int stocked = NewSupplier(br, "STK", 0m);

            boSupplier sup = br.Activator.CreateSupplier();
            // Codes are stored in upper case, so "ord" clashes with ORD: Save throws and no second
            // row appears.
            Assert.True(sup.InitRec("ord", boSupplierEditMode.Supplier));
            Assert.Throws<ValidationException>(() => sup.Save());
            Assert.Equal(1, Value("SELECT COUNT(*) FROM Supplier WHERE Code = 'ORD'"));
            Assert.Throws<ValidationException>(() => sup.checkValidation("NEW", ""));

            // A purchase order and an item that point at a supplier each make its Delete throw;
            // both rows and ORD's purchase settings survive.
            Insert($"INSERT INTO POD_Order (SupplierID) VALUES ({ordered})");
            Insert($"INSERT INTO Item (ItemLookupCode, SupplierID) VALUES ('S1', {stocked})");
            Assert.True(sup.Load(ordered, boSupplierEditMode.Supplier));
            Assert.Throws<ValidationException>(() => sup.Delete());
            Assert.True(sup.Load(stocked, boSupplierEditMode.Supplier));
            Assert.Throws<ValidationException>(() => sup.Delete());
            Assert.Equal(2, Value($"SELECT COUNT(*) FROM Supplier WHERE ID IN ({ordered}, {stocked})"));
            Assert.Equal(10m, Value($"SELECT MinOrderValue FROM POA_Supplier WHERE ID = {ordered}"));
        }

        [Fact]
        public void Supplier_DiscountRules() {
            int dept = Insert("INSERT INTO Department (Code, Name) VALUES ('HW', 'Hardware')");
            int cat = Insert($"INSERT INTO Category (DepartmentID, Code, Name) VALUES ({dept}, 'NAILS', 'Nails')");
            int item = Insert($"INSERT INTO Item (ItemLookupCode, Description, DepartmentID, CategoryID) VALUES ('N100', 'Nail 100', {dept}, {cat})");
            int box = Insert("INSERT INTO POA_UOM (Code, Name) VALUES ('BOX', 'Box')");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            int id = NewSupplier(br, "DISC", 0m);

            boSupplier sup = br.Activator.CreateSupplier();
            Assert.True(sup.Load(id, boSupplierEditMode.Discount));
            boSupplier.bocSupplierDiscounts discounts = sup.Current.Discounts;
            // Init starts a new rule of the given entry type as the collection's Current;
            // SetEntryCode looks the code up and throws for one that does not exist.
            Assert.True(discounts.Init(SupplierDiscountEntryType.Dept));
            Assert.Throws<ValidationException>(() => discounts.Current.SetEntryCode("XX"));
            discounts.Current.SetEntryCode("HW");
            discounts.Current.Discount = 5;
            // Saving the collection adds the rule to it, whose Count reaches 3 below; the table is
            // checked only after the supplier's own Save.
            Assert.True(discounts.Save());

            Assert.True(discounts.Init(SupplierDiscountEntryType.Dept));
            // The entry type can change after Init; the code is then looked up as an item, and
            // EntryName takes the item's description.
            discounts.Current.SetEntryType(SupplierDiscountEntryType.Item);
            discounts.Current.SetEntryCode("N100");
            Assert.Equal("Nail 100", discounts.Current.EntryName);
            // A unit ID with no POA_UOM row is refused.
            Assert.Throws<ValidationException>(() => discounts.Current.SetUnitofMeasure(box + 99));
            discounts.Current.SetUnitofMeasure(box);
            discounts.Current.MinQuantity = 10;
            discounts.Current.Discount = 12.5;
            discounts.Current.SetStartingDate(DateTime.Today.AddDays(-1));
            discounts.Current.SetEndingDate(DateTime.Today.AddDays(30));
            Assert.True(discounts.Save());

            Assert.True(discounts.Init(SupplierDiscountEntryType.Cat));
            Assert.Throws<ValidationException>(() => discounts.Save());
            discounts.Current.SetEntryCode("NAILS");
            discounts.Current.Discount = 7;
            // An ending date two days back keeps the category rule out of today's rules, yet it is
            // still saved and counted.
            discounts.Current.SetEndingDate(DateTime.Today.AddDays(-2));
            Assert.True(discounts.Save());
            Assert.Equal(3, discounts.Count);
            Assert.True(sup.Save());
            Assert.Equal(3, Value($"SELECT COUNT(*) FROM POA_SupplierDiscount WHERE SupplierID = {id}"));
            Assert.Equal(12.5, Value($"SELECT Discount FROM POA_SupplierDiscount WHERE EntryType = 3 AND EntryID = {item} AND UOMID = {box} AND MinQuantity = 10"));

            // The rules that run today for the item: its own and its department's, not the category's ended one.
            DataTable today = br.DbApp.DO.Supplier.GetDiscounts(id, item, DateTime.Today, new SqlConnection(cs)).Tables[0];
            // Sorting by EntryType fixes the order of the returned rules, so they can be compared
            // as one string.
            Assert.Equal("1 3", string.Join(" ", today.Select("", "EntryType").Select(r => r["EntryType"])));

            sup = br.Activator.CreateSupplier();
            // Reloading proves the rules were written: the item rule returns with its code and
            // unit resolved and its ending date set.
            Assert.True(sup.Load(id, boSupplierEditMode.Discount));
            int itemRule = 0;
            foreach (boSupplier.borSupplierDiscount d in sup.Current.Discounts)
                if (d.EntryType == SupplierDiscountEntryType.Item) {
                    itemRule = d.ID;
                    Assert.Equal("N100", d.EntryCode);
                    Assert.Equal("BOX", d.UOMCode);
                    Assert.False(d.IsEndingDateNull());
                }
            Assert.True(sup.Current.Discounts.Load(itemRule));
            sup.Current.Discounts.Current.Discount = 15;
            Assert.True(sup.Current.Discounts.Save());
            // Loading the rule again before the supplier's Save does not lose the edit; the table
            // holds 15 afterwards.
            Assert.True(sup.Current.Discounts.Load(itemRule));
            Assert.True(sup.Save());
            Assert.Equal(15d, Value($"SELECT Discount FROM POA_SupplierDiscount WHERE ID = {itemRule}"));
            // Delete drops the Current rule, still the item rule; the supplier's Save then removes
            // its row, leaving 2.
            Assert.True(sup.Current.Discounts.Delete());
            Assert.True(sup.Save());
            Assert.Equal(2, Value($"SELECT COUNT(*) FROM POA_SupplierDiscount WHERE SupplierID = {id}"));
        }

        [Fact]
        public void Supplier_ScreenHelpers() {
            Insert("INSERT INTO Currency (Code, Description) VALUES ('USD', 'US Dollar')");
            // Of the three captions, only two are returned for the supplier screen; the one whose
            // text says it is not a supplier field is left out.
            Insert("INSERT INTO CustomCaption (Style, Caption) VALUES (18, 'Not a supplier field')");
            Insert("INSERT INTO CustomCaption (Style, Caption) VALUES (19, 'Region')");
            Insert("INSERT INTO CustomCaption (Style, Caption) VALUES (33, 'Rating')");
            int item = Insert("INSERT INTO Item (ItemLookupCode) VALUES ('R1')");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            int id = NewSupplier(br, "RONUM", 0m);
            Insert($"INSERT INTO SupplierList (ItemID, SupplierID, ReorderNumber) VALUES ({item}, {id}, 'RO-77')");
            boSupplier sup = br.Activator.CreateSupplier();

            // FillCurrrency puts a row with ID 0 labelled Default Currency beside the Currency
            // rows.
            DataTable currencies = aoSupplier.FillCurrrency(sup);
            Assert.Equal("Default Currency", currencies.Select("ID = 0")[0]["description"]);
            // The expected count is read from the table, since another test in this class's
            // database may already have added a currency.
            Assert.Equal((int)Value("SELECT COUNT(*) FROM Currency") + 1, currencies.Rows.Count);
            Assert.Single(currencies.Select("description = 'US Dollar'"));
            DataTable captions = aoSupplier.GetCustomCaption(sup);
            Assert.Equal(2, captions.Rows.Count);
            // Suppliers are found through the reorder number of a SupplierList row; an unknown
            // number gives an empty table rather than null.
            DataTable found = sup.Load_SupplierByRONum("RO-77").Tables[0];
            Assert.Equal(1, found.Rows.Count);
            Assert.Equal("RONUM", found.Rows[0]["Code"]);
            Assert.Empty(sup.Load_SupplierByRONum("RO-78").Tables[0].Rows);
        }
    }
}
