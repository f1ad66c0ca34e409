using System;
using System.Linq;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class WorksheetTests {
        private readonly string cs;

        public WorksheetTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(WorksheetTests));
        }

        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        private int Supplier(string code, int taxGroup, decimal minOrder) {
            int id = Insert($"INSERT INTO Supplier (Code, SupplierName) VALUES ('{code}', 'Supplier {code}')");
            SqlServerFixture.Exec(cs, $"INSERT INTO POA_Supplier (ID, TaxGroupID, MinOrderValue) VALUES ({id}, {taxGroup}, {minOrder})");
            return id;
        }

        [Fact]
        public void J38_SupplierWorksheetLoad() {
            int w1 = Supplier("WKA1", 0, 50), w2 = Supplier("WKA2", 3, 0);
            int plain = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('WKB1', 'No purchase row')");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            boSupplierWksh ws = br.Activator.CreateSupplierWksh();
            var query = new rrFilterQuery { Where = "[Code] LIKE @Code" };
            query.Parameters.Add("@Code", "WKA%");
            var batch = new bohSupplierBatch(boSupplierWkshTask.TaxExempt, query) { TaxExempt = true };
            var job = br.JobMngt.CreateSupplierWksh(ws);
            int progress = 0;
            job.Progress += (s, e) => progress = e.Percent;
            job.Run(batch);

            Assert.Equal(2, ws.Suppliers.Count);
            Assert.Equal(20, progress);   // 10% per row below ten rows
            Assert.Equal("Task: Tax Exempt", ws.Caption);
            Assert.True(ws.Suppliers.Load(w1));
            Assert.False(ws.Suppliers.Current.TaxExempt);
            Assert.True(ws.Suppliers.Current.TaxExemptNew);
            Assert.True(ws.Suppliers.Current.Modified);
            Assert.Equal(50m, ws.Suppliers.Current.MinOrderValue);
            Assert.True(ws.Suppliers.Load(w2));
            Assert.False(ws.Suppliers.Current.Modified);

            // One by one: a supplier without a purchase row, a duplicate, an unknown one.
            Assert.True(ws.AddSupplier(plain));
            Assert.Equal(3, ws.Suppliers.Count);
            Assert.Throws<ValidationException>(() => ws.AddSupplier(w1));
            Assert.False(ws.AddSupplier(plain + 100));
        }
    }
}
