/*
 * Exercises the purchasing master-data business objects (purchaser, pay term, ship-via, charge,
 * requisition batch, GL account and unit of measure) against the SQL Server database reached
 * through SqlServerFixture. Each test logs on with SqlServerFixture.LogOn and creates its object
 * through br.Activator. It then drives a similar cycle: InitRec with a code, set fields, Save,
 * then InitCopy, Load, edit and Delete, checking the stored rows with raw SQL after each step.
 * Rows that none of these objects create (taxes, departments, items, tenders, orders) are inserted
 * straight into their tables. The last test checks two rules shared by the five coded objects:
 * codes are unique whatever their case, and a row referenced elsewhere cannot be deleted.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    /// <summary>
    /// The xUnit collection gives the test classes one shared SqlServerFixture instance, passed to
    /// the constructor, and keeps them from running in parallel with each other.
    /// </summary>
    [Collection("SqlServer")]
    public class MasterDataTests {
        /// <summary>
        /// Connection string for this class's database, taken from the fixture for each test
        /// instance; every helper and raw query uses it.
        /// </summary>
        private readonly string cs;

        public MasterDataTests(SqlServerFixture server) {
            // The class name is the key, so OrderTests asks the same fixture for its connection
            // string under a different name.
            cs = server.ConnectionString(nameof(MasterDataTests));
        }

        /// <summary>
        /// Runs an INSERT and returns the identity it created. Appending SELECT SCOPE_IDENTITY() to
        /// the same batch makes Exec's scalar result the new ID, so Insert("INSERT INTO Tax ...")
        /// yields the Tax row's ID for use as a foreign key in the next insert.
        /// </summary>
        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        /// <summary>
        /// Returns Exec's scalar result unconverted, so assertions compare against the column's own
        /// CLR type, for example true for a bit column and an int for COUNT(*).
        /// </summary>
        private object Value(string sql) {
            return SqlServerFixture.Exec(cs, sql);
        }

        [Fact]
        public void J11_Purchaser() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boPurchaser bo = br.Activator.CreatePurchaser();
            // InitRec takes a lower-case code, and the query below shows it is stored upper-cased
            // as 'JD'.
            Assert.True(bo.InitRec("jd"));
            bo.Current.Name = "John Doe";
            bo.Current.EmailAddress = "jd@example.com";
            bo.Current.Telephone = "555-0100";
            Assert.True(bo.Save());
            int id = bo.Current.ID;
            // The WHERE clause checks ID, code and telephone at once; a mismatch in any of them
            // returns null and fails the equality.
            Assert.Equal("John Doe", Value($"SELECT Name FROM POA_Purchaser WHERE ID = {id} AND Code = 'JD' AND Telephone = '555-0100'"));

            // InitCopy starts a new record from the saved one. Only the code changes, so the save
            // must produce a different ID while the e-mail address carries over.
            Assert.True(bo.InitCopy(id));
            bo.Current.Code = "jd2";
            Assert.True(bo.Save());
            int copy = bo.Current.ID;
            Assert.NotEqual(id, copy);
            Assert.Equal("jd@example.com", Value($"SELECT EmailAddress FROM POA_Purchaser WHERE ID = {copy} AND Code = 'JD2'"));

            Assert.True(bo.Load(id));
            Assert.Equal("John Doe", bo.Current.Name);
            // Inactive is a flag, not a delete: the row stays and its bit column reads back as
            // true.
            bo.Current.Inactive = true;
            Assert.True(bo.Save());
            Assert.Equal(true, Value($"SELECT Inactive FROM POA_Purchaser WHERE ID = {id}"));
            Assert.True(bo.Load(copy));
            // After Delete, Current is null, and a Load of the same ID returns false rather than
            // throwing.
            Assert.True(bo.Delete());
            Assert.Null(bo.Current);
            Assert.False(bo.Load(copy));
        }

        [Fact]
        public void J12_PayTerm() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boPayTerm bo = br.Activator.CreatePayTerm();
            Assert.True(bo.InitRec("n30"));
            bo.Current.Name = "Net 30 days";
            bo.Current.ExtCode = "30";
            Assert.True(bo.Save());
            int id = bo.Current.ID;
            Assert.Equal("Net 30 days", Value($"SELECT Name FROM POA_PayTerm WHERE ID = {id} AND Code = 'N30' AND ExtCode = '30'"));

            // The copy takes a new code and name, but ExtCode "30" is inherited, as the query on
            // the copy checks.
            Assert.True(bo.InitCopy(id));
            bo.Current.Code = "N60";
            bo.Current.Name = "Net 60 days";
            Assert.True(bo.Save());
            int copy = bo.Current.ID;
            Assert.Equal("30", Value($"SELECT ExtCode FROM POA_PayTerm WHERE ID = {copy} AND Code = 'N60'"));

            Assert.True(bo.Load(id));
            bo.Current.Name = "Thirty days net";
            Assert.True(bo.Save());
            Assert.Equal("Thirty days net", Value($"SELECT Name FROM POA_PayTerm WHERE ID = {id}"));
            // Looks the copy up by code through the record layer, showing that renaming the
            // original left the copy's name untouched.
            Assert.Equal("Net 60 days", br.DbApp.Record.GetPayTerm("N60", (int)RecordType.Code).Name);
            Assert.True(bo.Load(copy));
            Assert.True(bo.Delete());
            Assert.Equal(0, Value($"SELECT COUNT(*) FROM POA_PayTerm WHERE ID = {copy}"));
        }

        [Fact]
        public void J13_ShipVia() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boShipVia bo = br.Activator.CreateShipVia();
            Assert.True(bo.InitRec("ups"));
            bo.Current.Name = "UPS Ground";
            Assert.True(bo.Save());
            int id = bo.Current.ID;
            Assert.Equal("UPS Ground", Value($"SELECT Name FROM POA_ShipVia WHERE ID = {id} AND Code = 'UPS'"));

            Assert.True(bo.InitCopy(id));
            bo.Current.Code = "UPSX";
            Assert.True(bo.Save());
            int copy = bo.Current.ID;
            Assert.Equal("UPS Ground", Value($"SELECT Name FROM POA_ShipVia WHERE ID = {copy} AND Code = 'UPSX'"));

            Assert.True(bo.Load(copy));
            bo.Current.Name = "UPS Express";
            Assert.True(bo.Save());
            // Reads the copy back through GetShipVia by code after the edit, and gets the newly
            // saved name.
            Assert.Equal("UPS Express", br.DbApp.Record.GetShipVia("UPSX", (int)RecordType.Code, false, null).Name);
            Assert.True(bo.Delete());
            Assert.Equal(0, Value($"SELECT COUNT(*) FROM POA_ShipVia WHERE ID = {copy}"));
        }

        [Fact]
        public void J14_Charge() {
            // A 20% Tax row and an ItemTax group pointing at it, so that the charge's tax code
            // "STD" resolves to an ID.
            int tax = Insert("INSERT INTO Tax (Code, Description, Percentage) VALUES ('V20', 'VAT 20', 20)");
            int itemTax = Insert($"INSERT INTO ItemTax (Code, Description, TaxID01) VALUES ('STD', 'Standard', {tax})");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boCharge bo = br.Activator.CreateCharge();
            Assert.True(bo.InitRec("frt"));
            bo.Current.Description = "Freight";
            bo.Current.ExtendedDescription = "Freight and packing";
            bo.Current.Priority = 2;
            // SetTaxCode resolves the code to the ItemTax group's ID and keeps it in TaxID.
            bo.Current.SetTaxCode("STD");
            Assert.Equal(itemTax, bo.Current.TaxID);
            // An unknown code, or an ID with no row, throws ValidationException and leaves the
            // earlier setting in place, so TaxCode still reads "STD".
            Assert.Throws<ValidationException>(() => bo.Current.SetTaxCode("NONE"));
            Assert.Throws<ValidationException>(() => bo.Current.SetTaxID(itemTax + 99));
            Assert.Equal("STD", bo.Current.TaxCode);
            Assert.True(bo.Save());
            int id = bo.Current.ID;
            // TaxID is stored in the column TaxGroupID.
            Assert.Equal(itemTax, Value($"SELECT TaxGroupID FROM POA_Charge WHERE ID = {id} AND Code = 'FRT' AND Priority = 2"));

            Assert.True(bo.InitCopy(id));
            bo.Current.Code = "INS";
            bo.Current.Description = "Insurance";
            // An empty tax code clears the tax. The copy's row stores 0 in TaxGroupID, while other
            // copied fields such as ExtendedDescription carry over.
            bo.Current.SetTaxCode("");
            Assert.True(bo.Save());
            int copy = bo.Current.ID;
            Assert.Equal(0, Value($"SELECT TaxGroupID FROM POA_Charge WHERE ID = {copy} AND ExtendedDescription = 'Freight and packing'"));

            Assert.True(bo.Load(id));
            Assert.Equal("STD", bo.Current.TaxCode);
            // Reads FRT through GetCharge to check that the record layer sees the same tax ID as
            // the loaded object.
            Assert.Equal(itemTax, br.DbApp.Record.GetCharge("FRT", 1, false, null).TaxID);
            Assert.True(bo.Load(copy));
            Assert.True(bo.Delete());
            Assert.Equal(0, Value($"SELECT COUNT(*) FROM POA_Charge WHERE ID = {copy}"));
        }

        [Fact]
        public void J17_RequisitionBatch() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boBatch bo = br.Activator.CreateBatch();
            Assert.True(bo.InitRec("wk1"));
            bo.Current.Name = "Weekly order";
            Assert.True(bo.Save());
            int id = bo.Current.ID;
            // Batches are stored in POH_ReqBatch rather than under the POA_ prefix used by the
            // other master tables.
            Assert.Equal("Weekly order", Value($"SELECT Name FROM POH_ReqBatch WHERE ID = {id} AND Code = 'WK1'"));

            Assert.True(bo.InitCopy(id));
            bo.Current.Code = "WK2";
            Assert.True(bo.Save());
            int copy = bo.Current.ID;
            Assert.Equal("Weekly order", Value($"SELECT Name FROM POH_ReqBatch WHERE ID = {copy} AND Code = 'WK2'"));

            Assert.True(bo.Load(copy));
            bo.Current.Inactive = true;
            Assert.True(bo.Save());
            Assert.Equal(true, Value($"SELECT Inactive FROM POH_ReqBatch WHERE ID = {copy}"));
            Assert.True(bo.Delete());
            Assert.Equal(0, Value($"SELECT COUNT(*) FROM POH_ReqBatch WHERE ID = {copy}"));
        }

        [Fact]
        public void J15_GlAccountSetup() {
            // A department inserted directly; the account is linked to it by SQL further down,
            // since no step here sets a department on the object.
            int dept = Insert("INSERT INTO Department (Code, Name) VALUES ('GLD', 'GL department')");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boGlAccount bo = br.Activator.CreateAccount();
            // GL accounts take no code: InitRec has no argument, and the account is identified by
            // its type.
            Assert.True(bo.InitRec());
            bo.Current.AccountType = NominalAccountType.Purchase;
            // Saving without an account number is refused.
            Assert.Throws<ValidationException>(() => bo.Save());
            bo.Current.AccountNo = "5000";
            bo.Current.Description = "Purchases";
            Assert.True(bo.Save());
            int id = bo.Current.ID;
            // NominalAccountType.Purchase is stored as 1 in AccountType.
            Assert.Equal("5000", Value($"SELECT AccountNo FROM POE_Accounting WHERE ID = {id} AND AccountType = 1"));
            // The department is set straight in the table, so the Load below must resolve the ID
            // to its code "GLD".
            SqlServerFixture.Exec(cs, $"UPDATE POE_Accounting SET DepartmentID = {dept} WHERE ID = {id}");

            Assert.True(bo.Load(id));
            Assert.Equal("GLD", bo.Current.DepartmentCode);
            bo.Current.Description = "Purchases of goods";
            Assert.True(bo.Save());
            // GLAccountList returns one row per account; DataTable.Select picks the row of type 1.
            DataRow purchase = br.DbApp.GW.GLAccountList(null).Tables[0].Select("AccountType = 1")[0];
            // Skip(1) drops the first column; the remaining values are type, department ID,
            // account number and description, in that order.
            Assert.Equal(new object[] { 1, dept, "5000", "Purchases of goods" }, purchase.ItemArray.Skip(1));
            // A second Purchase account is refused by Save, because one already exists for that
            // type.
            Assert.True(bo.InitRec());
            bo.Current.AccountType = NominalAccountType.Purchase;
            bo.Current.AccountNo = "5001";
            Assert.Throws<ValidationException>(() => bo.Save());

            // Saved in the caller's transaction: the account of a type is written over, else added.
            using (SqlConnection cn = new SqlConnection(cs)) {
                cn.Open();
                SqlTransaction tr = cn.BeginTransaction();
                // The 5001 record that Save refused is accepted by SaveGLAcc, and the query after
                // the commit shows it was written over the account with ID id.
                Assert.True(bo.SaveGLAcc(tr));
                Assert.True(bo.InitRec());
                // Stock has no account yet, so this record is added, stored as AccountType 3.
                bo.Current.AccountType = NominalAccountType.Stock;
                bo.Current.AccountNo = "1200";
                Assert.True(bo.SaveGLAcc(tr));
                tr.Commit();
            }
            Assert.Equal("5001", Value($"SELECT AccountNo FROM POE_Accounting WHERE ID = {id}"));
            Assert.Equal("1200", Value("SELECT AccountNo FROM POE_Accounting WHERE AccountType = 3"));
            // The caller's transaction rolled back: the edit stays pending, and a later save writes it.
            Assert.True(bo.Load(id));
            bo.Current.AccountNo = "5002";
            using (SqlConnection cn = new SqlConnection(cs)) {
                cn.Open();
                SqlTransaction tr = cn.BeginTransaction();
                Assert.True(bo.SaveGLAcc(tr));
                tr.Rollback();
            }
            Assert.True(bo.Save());
            Assert.Equal("5002", Value($"SELECT AccountNo FROM POE_Accounting WHERE ID = {id}"));

            Assert.True(bo.LoadData());
            // LoadData fills dsSelectGLAcc, and RecordCount matches the rows of its first table.
            Assert.Equal(bo.dsSelectGLAcc.Tables[0].Rows.Count, bo.RecordCount);

            Assert.True(bo.Load(id));
            Assert.True(bo.Delete());
            Assert.Equal(0, Value($"SELECT COUNT(*) FROM POE_Accounting WHERE ID = {id}"));
        }

        [Fact]
        public void J16_UnitsOfMeasure() {
            // A tender row, read back by LoadTender at the end of the test.
            Insert("INSERT INTO Tender (Code, Description) VALUES ('CASH', 'Cash')");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boBaseUom bo = br.Activator.CreateBaseUom();
            // An empty code is refused by InitRec itself, before any save.
            Assert.Throws<ValidationException>(() => bo.InitRec(""));
            Assert.True(bo.InitRec("box"));
            bo.Current.Name = "Box";
            Assert.True(bo.Save());
            int box = bo.Current.ID;
            Assert.Equal("Box", Value($"SELECT Name FROM POA_UOM WHERE ID = {box} AND Code = 'BOX'"));
            // "BOX" matches the saved code, so InitRec accepts it but Save refuses the duplicate.
            Assert.True(bo.InitRec("BOX"));
            Assert.Throws<ValidationException>(() => bo.Save());

            Assert.True(bo.Load(box));
            bo.Current.ExtCode = "BX";
            Assert.True(bo.Save());
            Assert.Equal("BX", Value($"SELECT ExtCode FROM POA_UOM WHERE ID = {box}"));

            // The screen's grid: rows changed and added are saved, rows taken out deleted, in the caller's transaction.
            Assert.True(bo.LoadData());
            // After LoadData, Current points at the BOX record.
            Assert.Equal("BOX", bo.Current.Code);
            DataTable grid = bo.dsSelectUOM.Tables[0];
            grid.Select($"ID = {box}")[0]["Name"] = "Carton";
            // Values are given by position in the grid's column order. ID 0 marks a row with no
            // database record yet, which SaveData inserts.
            grid.Rows.Add(0, null, "PAL", "", "Pallet", false);
            using (SqlConnection cn = new SqlConnection(cs)) {
                cn.Open();
                SqlTransaction tr = cn.BeginTransaction();
                // SaveData writes the changed name and inserts PAL inside the caller's
                // transaction, so none of it is visible until Commit.
                Assert.True(bo.SaveData(bo.dsSelectUOM, tr));
                tr.Commit();
            }
            Assert.Equal("Carton", Value($"SELECT Name FROM POA_UOM WHERE ID = {box}"));
            // The new row's ID is read back by code and name, because SaveData returns only
            // success.
            int pallet = Convert.ToInt32(Value("SELECT ID FROM POA_UOM WHERE Code = 'PAL' AND Name = 'Pallet'"));

            int item = Insert("INSERT INTO Item (ItemLookupCode) VALUES ('U1')");
            // Item U1 uses BOX as its second purchase unit through POA_Item.PurchUOMID2, which is
            // what makes CheckRelation refuse BOX.
            Insert($"INSERT INTO POA_Item (ID, PurchUOMID2) VALUES ({item}, {box})");
            // CheckRelation throws for a referenced unit and returns true for an unreferenced one.
            Assert.Throws<ValidationException>(() => bo.CheckRelation(box));
            Assert.True(bo.CheckRelation(pallet));
            // Clone copies the grid's columns but none of its rows; DeleteData deletes the rows of
            // the table it is given.
            DataTable gone = grid.Clone();
            gone.Rows.Add(pallet, null, "PAL", "", "Pallet", false);
            using (SqlConnection cn = new SqlConnection(cs)) {
                cn.Open();
                SqlTransaction tr = cn.BeginTransaction();
                Assert.True(bo.DeleteData(gone, tr));
                tr.Commit();
            }
            Assert.Equal(0, Value($"SELECT COUNT(*) FROM POA_UOM WHERE ID = {pallet}"));

            // LoadTender returns a DataTable of tenders, checked here through the CASH row
            // inserted at the start.
            Assert.Equal("Cash", bo.LoadTender().Select("Code = 'CASH'")[0]["Description"]);
        }

        /// <summary>Each code is unique in its table, and a row that an order (or a requisition worksheet) uses stays.</summary>
        [Fact]
        public void MasterData_DuplicateCodeAndDeleteRefused() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boPurchaser purchaser = br.Activator.CreatePurchaser();
            // Return values are not checked here; the steps only need the five rows to exist so
            // the inserts below can reference them.
            purchaser.InitRec("USED");
            purchaser.Save();
            boPayTerm payTerm = br.Activator.CreatePayTerm();
            payTerm.InitRec("USED");
            payTerm.Save();
            boShipVia shipVia = br.Activator.CreateShipVia();
            shipVia.InitRec("USED");
            shipVia.Save();
            boCharge charge = br.Activator.CreateCharge();
            charge.InitRec("USED");
            charge.Save();
            boBatch batch = br.Activator.CreateBatch();
            batch.InitRec("USED");
            batch.Save();
            // An order referencing the purchaser, pay term and ship-via, an order entry
            // referencing the charge, and a worksheet referencing the batch: each object now has a
            // row that uses it.
            int order = Insert($"INSERT INTO POD_Order (PurchaserID, PayTermID, ShipViaID) VALUES ({purchaser.Current.ID}, {payTerm.Current.ID}, {shipVia.Current.ID})");
            Insert($"INSERT INTO POD_OrderEntry (OrderID, LineType, EntryType, EntryID) VALUES ({order}, 1, 3, {charge.Current.ID})");
            Insert($"INSERT INTO POH_ReqWksh (BatchID) VALUES ({batch.Current.ID})");

            Assert.Throws<ValidationException>(() => purchaser.Delete());
            Assert.Throws<ValidationException>(() => payTerm.Delete());
            Assert.Throws<ValidationException>(() => shipVia.Delete());
            Assert.Throws<ValidationException>(() => charge.Delete());
            Assert.Throws<ValidationException>(() => batch.Delete());
            // Each refused delete left its row in place.
            foreach (string table in new[] { "POA_Purchaser", "POA_PayTerm", "POA_ShipVia", "POA_Charge", "POH_ReqBatch" })
                Assert.Equal(1, Value($"SELECT COUNT(*) FROM {table} WHERE Code = 'USED'"));

            // Lower-case "used" collides with the stored "USED", so every one of these saves is
            // refused.
            purchaser.InitRec("used");
            Assert.Throws<ValidationException>(() => purchaser.Save());
            payTerm.InitRec("used");
            Assert.Throws<ValidationException>(() => payTerm.Save());
            shipVia.InitRec("used");
            Assert.Throws<ValidationException>(() => shipVia.Save());
            charge.InitRec("used");
            Assert.Throws<ValidationException>(() => charge.Save());
            batch.InitRec("used");
            Assert.Throws<ValidationException>(() => batch.Save());
            // An empty batch code is refused at Save as well.
            batch.InitRec("");
            Assert.Throws<ValidationException>(() => batch.Save());
        }
    }
}
