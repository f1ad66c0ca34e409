/*
 * Builds a three-table DataSet of invoice header, lines and taxes, fills it from the current
 * invoice of a boInvoice, and names the print template by document type. GetSchema defines the
 * tables, keys, relations and default sort orders. Copy writes into the tables named Invoice,
 * InvoiceEntry and InvoiceTax of the inherited Storage, the names GetSchema gives. Copy uses
 * CopyRow to copy same-named columns, then fills display texts and totals, and ends by accepting
 * all changes in Storage.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Core.Shared;
using MELDADEX.POP.DB;
using MELDADEX.POP.Common;
using MELDADEX.POP.Common.Enums;

namespace MELDADEX.POP.BO
{
    public class soInvoice : soBase
    {
        /// <summary>
        /// Set once in the constructor and read only by TemplateName.
        /// </summary>
        private InvoiceType _docType;

        /// <summary>
        /// Only code in the same assembly can create this object; docType decides the template name
        /// and nothing else here.
        /// </summary>
        internal soInvoice(BusinessRule br, InvoiceType docType)
            : base(br)
        {
            _docType = docType;
        }

        /// <summary>
        /// Adds the current invoice of bo with its lines and its non-zero taxes, as the form shows them:
        /// the columns both sides have are copied, then the texts and the computed totals are set.
        /// </summary>
        public void Copy(boInvoice bo)
        {
            boInvoice.borInvoice invoice = bo.Current;
            // With no current invoice nothing is added and AcceptChanges is not called, so Storage
            // keeps any pending changes.
            if (invoice == null)
                return;

            // The detached row first gets every column whose name also exists in the source row;
            // the assignments below overwrite same-named copied values with the computed totals
            // and texts.
            DataRow row = CopyRow(invoice.Row, Storage.Tables["Invoice"]);
            row["StatusText"] = BRule.Session.TextOpt["order_invstatus", row["Status"]];
            row["SubTotal"] = invoice.TotalAmount;
            row["TaxAmount"] = invoice.TotalTax;
            row["TotalAmount"] = invoice.TotalAmtTax;
            row["InvDiscAmount"] = invoice.DiscountAmt;
            // If Storage has the unique ID key from GetSchema, copying an invoice already in the
            // table throws here, leaving the header missing and no lines added.
            Storage.Tables["Invoice"].Rows.Add(row);

            foreach (DataRow entry in invoice.ChildEntryRows)
            {
                // Each line is linked to its header only through the copied InvoiceID column,
                // because the relations in GetSchema add no constraints.
                row = CopyRow(entry, Storage.Tables["InvoiceEntry"]);
                // LineSort takes the source LineNumber, so the default view orders lines within a
                // LineType by their original numbering.
                row["LineSort"] = entry["LineNumber"];
                row["EntryTypeText"] = BRule.Session.TextOpt["orderentry_entrytype", row["EntryType"], 2];
                row["ItemTypeText"] = BRule.Session.TextOpt["item_type", row["ItemType"], 2];
                Storage.Tables["InvoiceEntry"].Rows.Add(row);
            }

            foreach (horTaxTotalEntry tax in invoice.TaxCalc)
            {
                // Taxes with an amount of exactly zero produce no row; any nonzero amount,
                // negative included, is kept.
                if (tax.Amount == 0)
                    continue;
                // Values are matched by column position, so this order must stay InvoiceID, TaxID,
                // TaxCode, TaxAmount, TaxBaseAmt, Modified as GetSchema declares; Manual lands in
                // Modified. A repeated tax ID for one invoice breaks the composite key.
                Storage.Tables["InvoiceTax"].Rows.Add(invoice.ID, tax.ID, tax.Code, tax.Amount, tax.BaseAmt, tax.Manual);
            }
            // Marks every row in Storage as Unchanged, including rows added by earlier calls, so
            // later change tracking starts from here.
            Storage.AcceptChanges();
        }

        /// <summary>
        /// Returns a new row that is not yet added to the table; the caller must add it. Target
        /// columns the source lacks keep their default, usually DBNull, and source-only columns are
        /// ignored. A value the target column type cannot hold makes the assignment throw.
        /// </summary>
        private static DataRow CopyRow(DataRow source, DataTable table)
        {
            DataRow row = table.NewRow();
            foreach (DataColumn column in table.Columns)
                if (source.Table.Columns.Contains(column.ColumnName))
                    row[column.ColumnName] = source[column.ColumnName];
            return row;
        }

        /// <summary>
        /// Builds a new DataSet on each call, so changes to one result never reach another.
        /// </summary>
        public override DataSet GetSchema()
        {
            // Create new DataTable instances.
            DataTable Table0 = new DataTable("Invoice");
            // Reused for each key column so the constraint can be built from the same instance
            // that was added to the table.
            DataColumn column;

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.    
            column = new DataColumn("ID", typeof(int));
            // Add the Column to the DataColumnCollection.
            Table0.Columns.Add(column);

            // Make the ID column the primary key column.
            Table0.Constraints.Add(new UniqueConstraint("InvoiceKey", new DataColumn[] { column }, true));

            // Create second column.
            Table0.Columns.Add(new DataColumn("LastUpdated", typeof(DateTime)));
            Table0.Columns.Add(new DataColumn("DocOption", typeof(int)));
            Table0.Columns.Add(new DataColumn("Number", typeof(string)));
            Table0.Columns.Add(new DataColumn("Status", typeof(int)));
            Table0.Columns.Add(new DataColumn("StatusText", typeof(string)));

            Table0.Columns.Add(new DataColumn("SupplierID", typeof(int)));
            Table0.Columns.Add(new DataColumn("SupplierCode", typeof(string)));
            Table0.Columns.Add(new DataColumn("SupplierName", typeof(string)));
            Table0.Columns.Add(new DataColumn("DateCreated", typeof(DateTime)));
            Table0.Columns.Add(new DataColumn("DatePosted", typeof(DateTime)));
            Table0.Columns.Add(new DataColumn("Reference", typeof(string)));
            Table0.Columns.Add(new DataColumn("AddrTo", typeof(string)));
            Table0.Columns.Add(new DataColumn("ShipTo", typeof(string)));
            Table0.Columns.Add(new DataColumn("PurchaserID", typeof(int)));
            Table0.Columns.Add(new DataColumn("PurchaserCode", typeof(string)));
            Table0.Columns.Add(new DataColumn("PurchaserName", typeof(string)));
            Table0.Columns.Add(new DataColumn("PayTermID", typeof(int)));
            Table0.Columns.Add(new DataColumn("PayTermCode", typeof(string)));
            Table0.Columns.Add(new DataColumn("PayTermName", typeof(string)));
            Table0.Columns.Add(new DataColumn("CurrencyID", typeof(int)));
            Table0.Columns.Add(new DataColumn("CurrencyCode", typeof(string)));
            Table0.Columns.Add(new DataColumn("ExchangeRate", typeof(double)));

            Table0.Columns.Add(new DataColumn("ExternalDocNo", typeof(string)));

            Table0.Columns.Add(new DataColumn("SupplierInvNo", typeof(string)));
            Table0.Columns.Add(new DataColumn("SupplierInvDate", typeof(DateTime)));
            Table0.Columns.Add(new DataColumn("SupplierInvAmt", typeof(Decimal)));

            Table0.Columns.Add(new DataColumn("Comment", typeof(string)));
            // These four totals are not copied by name; Copy sets them from the invoice's computed
            // amounts.
            Table0.Columns.Add(new DataColumn("SubTotal", typeof(decimal)));
            Table0.Columns.Add(new DataColumn("TaxAmount", typeof(decimal)));
            Table0.Columns.Add(new DataColumn("TotalAmount", typeof(decimal)));
            Table0.Columns.Add(new DataColumn("InvDiscAmount", typeof(decimal)));

            DataTable Table1 = new DataTable("InvoiceEntry");

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.    
            column = new DataColumn("ID", typeof(int));
            // Add the Column to the DataColumnCollection.
            Table1.Columns.Add(column);

            // Make the ID column the primary key column.
            Table1.Constraints.Add(new UniqueConstraint("InvoiceEntryKey", new DataColumn[] { column }, true));

            // Holds the parent invoice ID; the InvoiceEntries relation below joins on it.
            DataColumn column1 = new DataColumn("InvoiceID", typeof(int));
            Table1.Columns.Add(column1);

            Table1.Columns.Add(new DataColumn("LineType", typeof(int)));
            Table1.Columns.Add(new DataColumn("LineSort", typeof(int)));
            Table1.Columns.Add(new DataColumn("EntryType", typeof(int)));
            Table1.Columns.Add(new DataColumn("EntryTypeText", typeof(string)));
            Table1.Columns.Add(new DataColumn("EntryID", typeof(int)));
            Table1.Columns.Add(new DataColumn("EntryCode", typeof(string)));
            // Int16 rather than int, so copied ItemType values must fit a 16-bit integer.
            Table1.Columns.Add(new DataColumn("ItemType", typeof(Int16)));
            Table1.Columns.Add(new DataColumn("ItemTypeText", typeof(string)));
            Table1.Columns.Add(new DataColumn("OrderNumber", typeof(string)));
            Table1.Columns.Add(new DataColumn("Description", typeof(string)));
            Table1.Columns.Add(new DataColumn("UOMID", typeof(int)));
            Table1.Columns.Add(new DataColumn("UOMCode", typeof(string)));
            Table1.Columns.Add(new DataColumn("Quantity", typeof(double)));
            Table1.Columns.Add(new DataColumn("QtyReceived", typeof(double)));
            Table1.Columns.Add(new DataColumn("QtyPerUOM", typeof(double)));
            Table1.Columns.Add(new DataColumn("UnitCost", typeof(decimal)));
            Table1.Columns.Add(new DataColumn("LineDiscRate", typeof(double)));
            Table1.Columns.Add(new DataColumn("ExtendedCost", typeof(decimal)));
            Table1.Columns.Add(new DataColumn("UnitCostRMS", typeof(decimal)));          
            Table1.Columns.Add(new DataColumn("UnitCostInv", typeof(decimal)));
            Table1.Columns.Add(new DataColumn("ItemTaxID", typeof(int)));
            Table1.Columns.Add(new DataColumn("ItemTaxCode", typeof(string)));

            Table1.Columns.Add(new DataColumn("OrderEntryID", typeof(int)));
            Table1.Columns.Add(new DataColumn("ReceiptEntryID", typeof(int)));
            Table1.Columns.Add(new DataColumn("InvoiceEntryID", typeof(int)));
            Table1.Columns.Add(new DataColumn("ReceiptNumberCode", typeof(string)));

            Table1.Columns.Add(new DataColumn("Comment", typeof(string)));
            Table1.Columns.Add(new DataColumn("ExtendedDescription", typeof(string)));
            Table1.Columns.Add(new DataColumn("SubDescription1", typeof(string)));            
            Table1.Columns.Add(new DataColumn("SubDescription2", typeof(string)));
            Table1.Columns.Add(new DataColumn("SubDescription3", typeof(string)));

            DataTable Table2 = new DataTable("InvoiceTax");
            column = new DataColumn("InvoiceID", typeof(int));
            Table2.Columns.Add(column);

            column1 = new DataColumn("TaxID", typeof(int));
            Table2.Columns.Add(column1);

            // The key is InvoiceID and TaxID together, so each tax may appear once per invoice,
            // and the same tax may appear under different invoices.
            Table2.Constraints.Add(new UniqueConstraint("InvoiceTaxKey", new DataColumn[] { column, column1 }, true));
            Table2.Columns.Add(new DataColumn("TaxCode", typeof(string)));
            Table2.Columns.Add(new DataColumn("TaxAmount", typeof(decimal)));
            Table2.Columns.Add(new DataColumn("TaxBaseAmt", typeof(decimal)));
            Table2.Columns.Add(new DataColumn("Modified", typeof(bool)));

            DataSet ds = new DataSet("DataSet");
            ds.Tables.Add(Table0);
            ds.Tables.Add(Table1);
            ds.Tables.Add(Table2);

            // Create DataRelation.
            DataColumn parentColumn = ds.Tables["Invoice"].Columns["ID"];
            DataColumn childColumn = ds.Tables["InvoiceEntry"].Columns["InvoiceID"];
            // With createConstraints false no foreign key is made, so an entry whose InvoiceID
            // matches no invoice is accepted and deleting an invoice does not remove its entries.
            DataRelation relation = new DataRelation("InvoiceEntries", parentColumn, childColumn, false);
            // Add the relation to the DataSet.
            ds.Relations.Add(relation);

            parentColumn = ds.Tables["Invoice"].Columns["ID"];
            childColumn = ds.Tables["InvoiceTax"].Columns["InvoiceID"];
            // Same rule as the entry relation: it is used only to navigate from an invoice to its
            // tax rows, with no constraint and no cascading.
            DataRelation relationTaxes = new DataRelation("InvoiceTaxes", parentColumn, childColumn, false);
            ds.Relations.Add(relationTaxes);

			// These sorts apply to views from the default view manager, such as data binding, not
			// to the order of the Rows collections.
			ds.DefaultViewManager.DataViewSettings["Invoice"].Sort = "Number";
            // For example, two lines with equal InvoiceID, LineType and LineSort are ordered by
            // EntryType, then EntryCode.
            ds.DefaultViewManager.DataViewSettings["InvoiceEntry"].Sort = "InvoiceID, LineType, LineSort, EntryType, EntryCode";
            ds.DefaultViewManager.DataViewSettings["InvoiceTax"].Sort = "InvoiceID, TaxCode";

            return ds;
        }

        /// <summary>
        /// Overrides the base template name; only the Credit type gets the credit note template.
        /// </summary>
        public override string TemplateName
        {
            get
            {
                // Every InvoiceType value other than Credit prints with the invoice template.
                if (_docType == InvoiceType.Credit)
                    return "PurchaseCrNote";
                else
                    return "PurchaseInvoice";
            }
        }
    }
}
