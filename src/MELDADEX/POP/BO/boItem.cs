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

        public override DataSet GetSchema() {
            throw new NotImplementedException();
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
