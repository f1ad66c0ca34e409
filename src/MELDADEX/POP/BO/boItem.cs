using System;
using System.Collections;
using System.Data;
using MELDADEX.POP.DB;

namespace MELDADEX.POP.BO {
    /// <summary>
    /// Purchase data of one item: the RMS Item row and its module row ("PItem") in Storage, saved through aoItem.
    /// </summary>
    public class boItem : boBase {
        borItem current = null;
        ArrayList suppArray = new ArrayList();

        internal boItem(BusinessRule br) : base(br) {
        }

        public borItem Current {
            get { return current; }
        }

        /// <summary>
        /// Open order lines (clsSuppUp) whose unit cost follows the item's new cost.
        /// </summary>
        public ArrayList SuppArray {
            get { return suppArray; }
        }

        public bool Load(int id, boItemEditMode em) {
            this.Clear();
            aoItem.Load(this, id, em);
            if (RecordCount == 0) return false;
            current = new borItem(CurrentTable.Rows[0]);
            return true;
        }

        public void Save(boItemEditMode em) {
            aoItem.Update(this, em);
        }

        public recItemStat CalcStat(int id) {
            return aoItem.CalcStat(BRule, id);
        }

        public override void Clear() {
            current = null;
            base.Clear();
        }

        /// <summary>"Item": the RMS item (ID, ItemLookupCode, Description, Cost); "PItem": its POA_Item row, new rows with the table's defaults.</summary>
        public override DataSet GetSchema() {
            DataSet ds = new DataSet("Item");
            DataTable item = ds.Tables.Add("Item");
            item.Columns.Add("ID", typeof(int));
            item.Columns.Add("ItemLookupCode", typeof(string));
            item.Columns.Add("Description", typeof(string));
            item.Columns.Add("Cost", typeof(decimal));
            item.PrimaryKey = new DataColumn[] { item.Columns["ID"] };

            DataTable pitem = ds.Tables.Add("PItem");
            pitem.Columns.Add("ID", typeof(int));
            foreach (string name in new[] { "TaxGroupID", "UnitOfMeasure", "PurchaseUOM", "PurchUOMID1", "PurchUOMID2", "PurchUOMID3" })
                pitem.Columns.Add(name, typeof(int)).DefaultValue = 0;
            foreach (string name in new[] { "PurchQtyUOM1", "PurchQtyUOM2", "PurchQtyUOM3" })
                pitem.Columns.Add(name, typeof(double)).DefaultValue = 1d;
            pitem.PrimaryKey = new DataColumn[] { pitem.Columns["ID"] };
            return ds;
        }

        public class borItem : borBase {
            internal borItem(DataRow dr) : base(dr) {
            }

            public int ID {
                get { return (int)Row["ID"]; }
            }
        }
    }
}
