/*
 * Keeps one purchase invoice in an in-memory DataSet of header, line and tax tables, and drives
 * loading, starting, copying, saving, posting and deleting it. Load, Init and InitCopy each begin
 * with Clear, fill the tables and then call MoveTo. MoveTo wraps the last header row in a new
 * borInvoice, and building that wrapper rebuilds the shared hoTaxCalculator from the rows, so
 * totals read through Current only hold after a move. Save and Post hand the rows to aoInvoice and
 * then rebuild the calculator from the updated rows. The calculator, the hoBaseUOM helper and the
 * lazily built hoGLAccount belong to this object, and the header and line wrappers reach them
 * through it.
 */
namespace MELDADEX.POP.BO
{
    using MELDADEX.APP.Core.Shared.Contracts;
    using MELDADEX.RMSPOP.Common;
    using System;
    using System.Data;

    public partial class boInvoice : boBase
    {
        /// <summary>
        /// Loaded once in the constructor and exposed read-only as BaseUOM.
        /// </summary>
        hoBaseUOM _baseUOM;
        /// <summary>
        /// One calculator serves every borInvoice this object creates: each new wrapper resets and
        /// refills it, and Clear resets it.
        /// </summary>
        hoTaxCalculator _taxCalc;
        /// <summary>
        /// Stays null until EnsureGLAccount first runs, then is reused for the life of this object.
        /// </summary>
        hoGLAccount _glOffsetAcct;

        #region Constructor

        /// <summary>
        /// The calculator must exist before any header is wrapped, because the borInvoice
        /// constructor reads it through TaxCalc and rebuilds it at once.
        /// </summary>
        internal boInvoice(BusinessRule br)
            : base(br)
        {
            this._taxCalc = new hoTaxCalculator(br);
            this._baseUOM = new hoBaseUOM(br);
            // The helper's data is loaded here once; nothing in this type reloads it.
            this._baseUOM.Load();
            // Refreshes the shared currency list that header wrappers, ApplySupplier and the
            // exchange-rate checks read currencies and rates from.
            br.Shared.Currency.Refresh(true);
        }
        #endregion

        #region Datasource
        /// <summary>
        /// Index of the wrapped header row in CurrentTable, or -1 when nothing is current.
        /// </summary>
        int _currentIndex = -1;
        public int CurrentIndex
        {
            get { return this._currentIndex; }
        }

        /// <summary>
        /// Null after Clear, so a Load that finds no row leaves it null, and Save, Post and Delete
        /// then return false.
        /// </summary>
        borInvoice _current = null;
        public boInvoice.borInvoice Current
        {
            get { return this._current; }
        }

        public hoBaseUOM BaseUOM
        {
            get { return this._baseUOM; }
        }

        /// <summary>
        /// Resets the calculator totals and the position along with the base data, so neither the
        /// totals nor Current describe rows that were just cleared.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            this._taxCalc.ResetTotals();
            this._currentIndex = -1;
            this._current = null;
        }

        /// <summary>
        /// Returns false and leaves Current as it was when ix is out of range. For example, a load
        /// that returns no rows gives RecordCount 0, so RecordCount - 1 is -1 and the move fails.
        /// </summary>
        internal bool MoveTo(int ix)
        {
            bool functionReturnValue = false;
            if (ix >= 0 && ix < this.RecordCount)
            {
                // A fresh wrapper is made on every move, even to the same row, and its constructor
                // rebuilds the tax calculator from that row's lines and taxes.
                this._current = new boInvoice.borInvoice(base.CurrentTable.Rows[ix], this);
                this._currentIndex = ix;
                functionReturnValue = true;
            }
            else
            {
                functionReturnValue = false;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Starts a new, unsaved invoice of the given type in a cleared table and makes it current;
        /// returns what MoveTo returns.
        /// </summary>
        public bool Init(InvoiceType invoiceType)
        {
            Clear();
            DataTable dt = base.CurrentTable;
            DataRow dr = dt.NewRow();
            // This wrapper only fills the detached row, and because the row is Detached the base
            // constructor writes the configured StoreID into it; MoveTo later builds the wrapper
            // that becomes Current.
            borInvoice bor = new borInvoice(dr, this);
            bor.docType = invoiceType;
            // Ship-to defaults to the session store's name and address.
            bor.ShipTo = Format.Address(((SessionRMS)BRule.Session).Store.Name, null, ((SessionRMS)BRule.Session).Store.Address);
            // The schema's DateCreated and DatePosted defaults were fixed when GetSchema ran, so
            // each new row sets its own creation time and dates.
            bor.RawDateCreated = DateTime.Now;
            bor.RawDatePosted = DateTime.Today;
            bor.SupplierInvDate = DateTime.Today;
            // Adding the row leaves it Added, which SetNumber requires before it writes a number.
            dt.Rows.Add(bor.Row);
            // After Clear the new row is the last, and only, row in the table.
            return MoveTo(this.RecordCount - 1);
        }

        /// <summary>
        /// Copies an invoice by loading it and then marking the header row, its lines and taxes as
        /// Added, so they are saved as new records. SetAdded throws
        /// InvalidOperationException unless the row is Unchanged, and Rows[0] throws if the load
        /// returned no rows.
        /// </summary>
        public bool InitCopy(int id)
        {
            Clear();
            aoInvoice.Load(this, id, BRule.CN);
            DataRow newRow = base.CurrentTable.Rows[0];
            // Marked Added before MoveTo, so the new header wrapper sees an Added row and writes
            // the configured StoreID into the copy.
            newRow.SetAdded();
            // The copy is a new open invoice that draws its own number.
            newRow["Number"] = string.Empty;
            // Set before MoveTo so the rebuild treats the copy as Open: totals are recomputed
            // instead of being taken from the stored figures, and tax rows unknown to the
            // calculator are deleted.
            newRow["Status"] = (int)InvoiceStatus.Open;
            // Tax rows are marked new before the rebuild because, unlike lines, the rebuild does
            // not accept them, so they stay Added.
            foreach (DataRow tax in newRow.GetChildRows("TaxEntry")) tax.SetAdded();
            // The rebuild runs on the copied rows, which still carry the line and tax IDs they
            // were loaded with.
            bool moved = MoveTo(this.RecordCount - 1);
            // The lines are marked new only now, because wrapping the header accepts them as it feeds them to the calculator.
            foreach (DataRow child in newRow.GetChildRows("InvoiceEntry")) child.SetAdded();
            return moved;
        }

        /// <summary>
        /// Replaces whatever is loaded with the invoice of the given ID and makes its header
        /// current; returns false if the load yields no header row.
        /// </summary>
        public bool Load(int ID)
        {
            Clear();
            aoInvoice.Load(this, ID, BRule.CN);
            // The last header row is used; with no rows this is MoveTo(-1) and returns false.
            return MoveTo(this.RecordCount - 1);
        }
        #endregion

        #region Record Method
        /// <summary>
        /// Saves the current invoice. Returns false only when nothing is current; validation and
        /// storage errors surface as exceptions.
        /// </summary>
        public bool Save()
        {
            bool result = false;
            if (this._current == null)
            {
                result = false;
            }
            else
            {
                // Throws before anything is written when the header has no supplier or the base
                // checks fail.
                this._current.CheckModify();
                aoInvoice.Update(this, BRule.CN);
                // New lines now carry their stored IDs, so the calculator is rebuilt on them, as Post does.
                this._current.RecalculateTaxes();
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Posts the current invoice. With update true the pending edits are saved first; with
        /// update false only the totals are recomputed from the calculator as it stands.
        /// </summary>
        public bool Post(bool update)
        {
            bool result = false;
            if (this._current == null)
            {
                result = false;
            }
            else
            {
                // Runs first, so a non-Open invoice is rejected before any write and any exchange
                // rate the user accepts is already in the totals the later checks read; a Cancel
                // answer throws CancellException and nothing is saved.
                this._current.ValidateExchangeRate();
                // update true takes the same path as Save: checks, storage update, then the
                // calculator rebuild.
                if (update)
                {
                    this._current.CheckModify();
                    aoInvoice.Update(this, BRule.CN);
                    this._current.RecalculateTaxes();
                }
                else
                    this._current.CalcTotal();

                // May throw on invalid totals or ask for confirmation through RaiseConfirmAction;
                // with update true the save above has already happened by then.
                this._current.ValidateBeforePost();
                aoInvoice.Post(this);

                result = true;
            }
            return result;
        }

        /// <summary>
        /// Deletes the current invoice in storage and then clears the tables; returns false only
        /// when nothing is current.
        /// </summary>
        public bool Delete()
        {
            bool result = false;
            if (this._current == null)
            {
                result = false;
            }
            else
            {
                // The delete checks may throw before storage is touched.
                this._current.CheckDelete();
                aoInvoice.Delete(this);
                // Clearing afterwards leaves no current header, so a second Delete returns false.
                this.Clear();
                result = true;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Null until EnsureGLAccount has run.
        /// </summary>
        internal hoGLAccount GLAccount
        {
            get { return this._glOffsetAcct; }
        }

        /// <summary>
        /// Loads the accounts on the first call only; later calls keep the first instance, and
        /// Clear does not reset it.
        /// </summary>
        internal void EnsureGLAccount()
        {
            if (this._glOffsetAcct != null)
                return;

            hoGLAccount hoGL = new hoGLAccount(this.BRule);
            hoGL.LoadAccounts();
            this._glOffsetAcct = hoGL;
        }

        #region Schema

        /// <summary>
        /// Builds the typed schema for one invoice: the header, line and tax tables, the keys that
        /// tie them together and the relations the line and tax collections read through.
        /// </summary>
        public override DataSet GetSchema()
        {
            DataTable dt;
            DataTable dtEntry;
            DataTable dtTax;
            DataColumn dc;

            //--- create a data set
            DataSet ds = new DataSet("PurchInvoice");

            //--- create Invoice
            dt = new DataTable("Invoice");
            DataColumn colInvoiceID = new DataColumn("ID", typeof(Int32));
            dt.Columns.Add(colInvoiceID);
            // Primary key of the header; both foreign keys below reference it.
            dt.Constraints.Add(new UniqueConstraint("InvoiceKey", new DataColumn[] { colInvoiceID }, true));
            // Header IDs count up from the default seed, while line and tax IDs below count down
            // from -1.
            colInvoiceID.AutoIncrement = true;
            colInvoiceID.AllowDBNull = false;
            colInvoiceID.ReadOnly = true;
            colInvoiceID.Unique = true;
            // New rows get 0 here, but wrapping a new row writes the configured store into it.
            dc = new DataColumn("StoreID", typeof(Int32));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            // Row version column; nothing here writes it.
            dc = new DataColumn("DBTimeStamp", typeof(byte[]));
            dc.ReadOnly = true;
            dt.Columns.Add(dc);
            dc = new DataColumn("LastUpdated", typeof(DateTime));
            // DateTime.Now is taken once, when the schema is built, not for each row.
            dc.DefaultValue = DateTime.Now;
            dt.Columns.Add(dc);
            // Holds an InvoiceType as int; borInvoiceBase casts it back on read.
            dc = new DataColumn("DocType", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("DocOption", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            // Empty on new rows; SetNumber writes it only while the header row is Added.
            dc = new DataColumn("Number", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;
            dt.Columns.Add(dc);
            dc = new DataColumn("Status", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("OrderID", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("OrderNo", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("SupplierID", typeof(Int32));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("SupplierCode", typeof(string));
            dt.Columns.Add(dc);
            dc = new DataColumn("SupplierName", typeof(string));
            dt.Columns.Add(dc);
            // Holds the supplier's tax exemption as 1 or 0, written through supplierTaxExempt.
            dc = new DataColumn("SupplierTaxID", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("UserID", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("DateCreated", typeof(DateTime));
            dc.AllowDBNull = false;
            dc.DefaultValue = DateTime.Now;
            dt.Columns.Add(dc);
            dc = new DataColumn("DatePosted", typeof(DateTime));
            dc.AllowDBNull = false;
            dc.DefaultValue = DateTime.Today;
            dt.Columns.Add(dc);
            dc = new DataColumn("Reference", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;
            dt.Columns.Add(dc);
            dc = new DataColumn("AddrTo", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;
            dt.Columns.Add(dc);
            dc = new DataColumn("ShipTo", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;
            dt.Columns.Add(dc);
            dc = new DataColumn("PurchaserID", typeof(Int32));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("PurchaserCode", typeof(string));
            dt.Columns.Add(dc);
            dc = new DataColumn("PurchaserName", typeof(string));
            dt.Columns.Add(dc);
            dc = new DataColumn("PayTermID", typeof(Int32));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("PayTermCode", typeof(string));
            dt.Columns.Add(dc);
            dc = new DataColumn("PayTermName", typeof(string));
            dt.Columns.Add(dc);
            dc = new DataColumn("CurrencyID", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("CurrencyCode", typeof(string));
            dt.Columns.Add(dc);
            dc = new DataColumn("ExchangeRate", typeof(double));
            dc.AllowDBNull = false;
            // Defaults to 1, the same rate ApplySupplier sets when the supplier has no valid
            // currency.
            dc.DefaultValue = 1;
            dt.Columns.Add(dc);
            dc = new DataColumn("InvDiscMode", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            // Read in the meaning set by InvDiscMode.
            dc = new DataColumn("InvDiscValue", typeof(double));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("ExternalDocNo", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;
            dt.Columns.Add(dc);
            dc = new DataColumn("SupplierInvNo", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;
            dt.Columns.Add(dc);
            dc = new DataColumn("SupplierInvDate", typeof(DateTime));
            dc.AllowDBNull = false;
            dc.DefaultValue = DateTime.Today;
            dt.Columns.Add(dc);
            // The supplier's stated total; before posting it is compared with the calculated total
            // with tax when the InvoiceCheckTotal setting is on.
            dc = new DataColumn("SupplierInvAmt", typeof(decimal));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("Comment", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;
            dt.Columns.Add(dc);
            // Stored totals. For a non-Open invoice RecalculateTaxes feeds these values into the
            // calculator instead of recomputing them.
            dc = new DataColumn("TotalAmount", typeof(decimal));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            dc = new DataColumn("TotalTax", typeof(decimal));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dt.Columns.Add(dc);
            // The ItemEntry relation matches this column against line LineType, so Items returns
            // only lines whose LineType equals it, 0 unless changed.
            DataColumn colSelectItem = new DataColumn("selectItem", typeof(int));
            colSelectItem.DefaultValue = 0;
            dt.Columns.Add(colSelectItem);
            // Defaults to 1 and plays the same role for the ChargeEntry relation and the Charges
            // collection.
            DataColumn colSelectCharge = new DataColumn("selectCharge", typeof(int));
            colSelectCharge.DefaultValue = 1;
            dt.Columns.Add(colSelectCharge);

            //--- create InvoiceEntry
            dtEntry = new DataTable("InvoiceEntry");
            DataColumn colEntryInvID = new DataColumn("ID", typeof(Int32));
            dtEntry.Columns.Add(colEntryInvID);
            // Primary key on line ID; Rows.Find in the item and charge Load methods depends on it.
            dtEntry.Constraints.Add(new UniqueConstraint("InvoiceEntryKey", new DataColumn[] { colEntryInvID }, true));
            colEntryInvID.AutoIncrement = true;
            // New lines get -1, -2 and so on, so their temporary IDs cannot clash with positive
            // stored IDs while the calculator keys lines by ID.
            colEntryInvID.AutoIncrementSeed = -1;
            colEntryInvID.AutoIncrementStep = -1;
            colEntryInvID.AllowDBNull = false;
            colEntryInvID.ReadOnly = true;
            colEntryInvID.Unique = true;
            dc = new DataColumn("StoreID", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            // Must match a header ID, which the foreign key below enforces.
            DataColumn colInvoiceIDEntry = new DataColumn("InvoiceID", typeof(Int32));
            colInvoiceIDEntry.AllowDBNull = false;
            dtEntry.Columns.Add(colInvoiceIDEntry);
            // No default: every line must be given a type, and the item and charge Init methods
            // set one.
            DataColumn colLineType = new DataColumn("LineType", typeof(int));
            colLineType.AllowDBNull = false;
            dtEntry.Columns.Add(colLineType);
            dc = new DataColumn("DBTimeStamp", typeof(byte[]));
            dc.ReadOnly = true;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("LastUpdated", typeof(DateTime));
            dc.DefaultValue = DateTime.Now;
            dtEntry.Columns.Add(dc);
            // Orders lines within a line type; MaxLineNumber reads its maximum.
            dc = new DataColumn("LineNumber", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("EntryType", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("EntryID", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("EntryCode", typeof(string));
            dtEntry.Columns.Add(dc);
            // Stored as Int16; borInvoiceEntry.itemType casts through short.
            dc = new DataColumn("ItemType", typeof(Int16));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("OrderNumber", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("Description", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("UOMID", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("UOMCode", typeof(string));
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("Quantity", typeof(double));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("QtyReceived", typeof(Double));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("QtyRecNotInv", typeof(Double));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            // Units per line unit, 1 by default; PreparePost divides unit costs by it.
            dc = new DataColumn("QtyPerUOM", typeof(Double));
            dc.AllowDBNull = false;
            dc.DefaultValue = 1;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("UnitCost", typeof(decimal));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("LineDiscRate", typeof(double));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);

            dc = new DataColumn("BIDPrice", typeof(bool));
            dc.AllowDBNull = false;
            dc.DefaultValue = false;
            dtEntry.Columns.Add(dc);

            dc = new DataColumn("UnitCharge", typeof(decimal));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("UnitCostRMS", typeof(decimal));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("UnitCostInv", typeof(decimal));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("UnitCostRMSRec", typeof(decimal));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("ExtendedCost", typeof(decimal));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);

            // 0 means no tax; ApplyTaxCode then writes a null code.
            dc = new DataColumn("ItemTaxID", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("ItemTaxCode", typeof(string));
            dtEntry.Columns.Add(dc);

            dc = new DataColumn("OrderType", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("OrderID", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("OrderEntryID", typeof(int));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            // Receipt link of a line; GetReceiptLineNumber and CaclReceiptEntryQty filter on
            // ReceiptID and ReceiptEntryID.
            dc = new DataColumn("ReceiptID", typeof(Int32));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("ReceiptEntryID", typeof(Int32));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("ReceiptNumberCode", typeof(string));
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("InvoiceEntryID", typeof(Int32));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("Comment", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("ExtendedDescription", typeof(string));
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("SubDescription1", typeof(string));
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("SubDescription2", typeof(string));
            dtEntry.Columns.Add(dc);
            dc = new DataColumn("SubDescription3", typeof(string));
            dtEntry.Columns.Add(dc);

            // Tax Entry
            dtTax = new DataTable("TaxEntry");
            DataColumn colTaxIDEntryInvID = new DataColumn("ID", typeof(Int32));
            dtTax.Columns.Add(colTaxIDEntryInvID);
            dtTax.Constraints.Add(new UniqueConstraint("TaxEntryKey", new DataColumn[] { colTaxIDEntryInvID }, true));
            colTaxIDEntryInvID.AutoIncrement = true;
            // Tax rows added by SyncTaxEntries get the same negative numbering.
            colTaxIDEntryInvID.AutoIncrementSeed = -1;
            colTaxIDEntryInvID.AutoIncrementStep = -1;
            colTaxIDEntryInvID.AllowDBNull = false;
            colTaxIDEntryInvID.ReadOnly = true;
            colTaxIDEntryInvID.Unique = true;
            DataColumn colTaxInvID = new DataColumn("InvoiceID", typeof(Int32));
            colTaxInvID.AllowDBNull = false;
            dtTax.Columns.Add(colTaxInvID);
            DataColumn colTaxID = new DataColumn("TaxID", typeof(Int32));
            colTaxID.AllowDBNull = false;
            colTaxID.DefaultValue = 0;
            dtTax.Columns.Add(colTaxID);
            dc = new DataColumn("DBTimeStamp", typeof(byte[]));
            dc.ReadOnly = true;
            dtTax.Columns.Add(dc);
            dc = new DataColumn("TaxAmount", typeof(decimal));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtTax.Columns.Add(dc);
            dc = new DataColumn("TaxBaseAmt", typeof(decimal));
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;
            dtTax.Columns.Add(dc);
            // Marks a tax amount set by hand; ApplyTaxTotals passes such rows to the calculator as
            // manual.
            dc = new DataColumn("Modified", typeof(bool));
            dc.AllowDBNull = false;
            dc.DefaultValue = false;
            dtTax.Columns.Add(dc);

            //--- add tables to the data set
            ds.Tables.Add(dt);
            ds.Tables.Add(dtEntry);
            ds.Tables.Add(dtTax);


            //--- add relations

            //InvoiceEntry
            ForeignKeyConstraint invEntryKey =
                new ForeignKeyConstraint("InvoiceInvoiceEntry", colInvoiceID, colInvoiceIDEntry);
            // Makes every line's InvoiceID refer to an existing header ID.
            dtEntry.Constraints.Add(invEntryKey);
            // None stops AcceptChanges and RejectChanges on a header from cascading to its lines,
            // so line states are set on their own, as InitCopy and ApplyTaxesToItems do.
            invEntryKey.AcceptRejectRule = AcceptRejectRule.None;
            // Deleting a header row deletes its lines as well.
            invEntryKey.DeleteRule = Rule.Cascade;
            // If a header ID changes, the new value is written into its lines' InvoiceID.
            invEntryKey.UpdateRule = Rule.Cascade;

            //TaxEntry
            ForeignKeyConstraint invTaxKey =
                new ForeignKeyConstraint("InvoiceInvoiceTax", colInvoiceID, colTaxInvID);
            // Tax rows follow the header with the same rules as lines.
            dtTax.Constraints.Add(invTaxKey);
            invTaxKey.AcceptRejectRule = AcceptRejectRule.None;
            invTaxKey.DeleteRule = Rule.Cascade;
            invTaxKey.UpdateRule = Rule.Cascade;

            // One tax row per tax per invoice; SyncTaxEntries keys its lookup on TaxId and would
            // fail on a duplicate.
            UniqueConstraint uc = new UniqueConstraint(new DataColumn[] { colTaxInvID, colTaxID });
            dtTax.Constraints.Add(uc);


            // The relations are made without constraints because the keys above already enforce
            // them; this one returns every line, as ChildEntryRows reads.
            ds.Relations.Add(new DataRelation("InvoiceEntry", new DataColumn[] {
                colInvoiceID}, new DataColumn[] { colInvoiceIDEntry}, false));
            // Two-column relation: ItemEntry returns lines with the header's ID and a LineType
            // equal to the header's selectItem.
            ds.Relations.Add(new DataRelation("ItemEntry",
                new DataColumn[] { colInvoiceID, colSelectItem }, new DataColumn[] { colInvoiceIDEntry, colLineType }, false));
            // ChargeEntry does the same with selectCharge.
            ds.Relations.Add(new DataRelation("ChargeEntry",
                new DataColumn[] { colInvoiceID, colSelectCharge }, new DataColumn[] { colInvoiceIDEntry, colLineType }, false));
            // Read by bocInvoiceTaxes and by InitCopy.
            ds.Relations.Add(new DataRelation("TaxEntry", new DataColumn[] {
                colInvoiceID }, new DataColumn[] { colTaxInvID }, false));

            //--- sort the entry table
            ds.DefaultViewManager.DataViewSettings["InvoiceEntry"].Sort = "InvoiceID, LineType, LineNumber, EntryType, EntryCode";

            //--- return the result
            return ds;
        }
        #endregion

        #region SyncGuid
        /// <summary>
        /// Reads the sync GUID of a stored invoice through the data layer with the session's
        /// connection string; it does not set the header's SyncGuid property.
        /// </summary>
        public System.Guid ReadInvoiceSyncGuid(int invoiceId)
        {
            return BRule.DbApp.DO.Invoice.GetInvoiceSyncGuid(((SessionRMS)BRule.Session).ConnectionString, invoiceId);
        }
        #endregion

    }
}
