/*
 * Copies the business object's current order into a report DataSet for a matrix-style print
 * template. Copy writes the order header and its plain lines, and holds back the component lines
 * that belong to matrix items. For each matrix item of the order, it folds those components into
 * one summary line per unit of measure. It also fills the item's matrix through its pointers, and
 * MatrixTotals turns that matrix into paged grid header and entry rows. GetSchema describes the
 * four tables and their relations, and TemplateName chooses the template from the document type
 * given at construction.
 */
using System;
using System.Collections;
using System.Data;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.BO
{
	public class soMatrix : soBase
	{
		/// <summary>
		/// Copy ignores any order whose DocType differs from this value, and TemplateName switches
		/// on it.
		/// </summary>
		PurchaseOrderType docType;
		/// <summary>
		/// Builds the matrix for each matrix item ID that Copy gets from the gateway; the built
		/// matrix holds the quantities accumulated per cell.
		/// </summary>
		hoMatrix hoMat;
		/// <summary>
		/// Maps the X, Y and Z axes that MatrixTotals prints onto a matrix's own dimensions, using
		/// the two layout settings taken from the session configuration.
		/// </summary>
		MELDADEX.POP.BO.horMatrixLayout layout;

		internal soMatrix(BusinessRule br, PurchaseOrderType docType) : base(br)
		{
			this.docType = docType;
			hoMat = new MELDADEX.POP.BO.hoMatrix(br);
			layout = new horMatrixLayout();
			// The second and third axis choices come from configuration, so every matrix printed
			// by this instance uses the same axis order.
			layout.Dimension2 = br.Session.Config.MatixLayout2;
			layout.Dimension3 = br.Session.Config.MatixLayout3;
		}

		/// <summary>
		/// Fills Storage in three steps: the header row, then the order lines, then one summary
		/// line per matrix item and unit of measure, each with its grid tables. Because the header
		/// row comes first, its ID already exists when entries refer to it by OrderID.
		/// </summary>
		public void Copy(boOrder bo)
		{
			// 1. Copy order header.

			boOrder.borOrder currentOrder = bo.Current;
			// With no current order, or an order of a different document type, nothing is written
			// and AcceptChanges is not called.
			if (currentOrder == null) return;
			if (currentOrder.DocType != this.docType) return;

			DataTable table = Storage.Tables["Order"];
			DataRow row = table.NewRow();
			row.BeginEdit();
			row["ID"] = currentOrder.ID;
			row["StoreID"] = currentOrder.StoreID;
			row["LastUpdated"] = currentOrder.LastUpdated;
			row["DocSource"] = currentOrder.DocSource;
			row["DocOption"] = currentOrder.DocOption;
			row["Number"] = currentOrder.Number;
			row["Status"] = (int)currentOrder.OrderStatus;
			// Each status is stored both as its int value and as the display text that TextOpt
			// returns for that value.
			row["StatusText"] = bo.BRule.Session.TextOpt["order_status", row["Status"]];
			row["DelStatus"] = (int)currentOrder.DeliveryStatus;
			row["DelStatusText"] = bo.BRule.Session.TextOpt["order_delstatus", row["DelStatus"]];
			row["InvStatus"] = (int)currentOrder.InvoiceStatus;
			row["InvStatusText"] = bo.BRule.Session.TextOpt["order_invstatus", row["InvStatus"]];
			row["SupplierID"] = currentOrder.SupplierID;
			row["SupplierCode"] = currentOrder.SupplierCode;
			row["SupplierName"] = currentOrder.SupplierName;
			row["DateCreated"] = currentOrder.DateCreated;
			row["OrderDate"] = currentOrder.OrderDate;
			row["RequiredDate"] = currentOrder.RequiredDate;
			row["DatePlaced"] = currentOrder.Row["DatePlaced"];
			row["LocationType"] = currentOrder.LocationType;
			row["LocationTypeText"] = bo.BRule.Session.TextOpt["order_loctype", row["LocationType"]];
			row["LocationID"] = currentOrder.LocationID;
			row["LocationCode"] = currentOrder.LocationCode;
			row["Reference"] = currentOrder.Reference;
			row["AddrTo"] = currentOrder.AddrTo;
			row["ShipTo"] = currentOrder.ShipTo;
			row["PurchaserID"] = currentOrder.PurchaserID;
			row["PurchaserCode"] = currentOrder.PurchaserCode;
			row["PurchaserName"] = currentOrder.PurchaserName;
			row["Requisitioner"] = currentOrder.Requisitioner;
			row["ShipViaID"] = currentOrder.ShipViaID;
			row["ShipViaCode"] = currentOrder.ShipViaCode;
			row["ShipViaName"] = currentOrder.ShipViaName;
			row["FOBPoint"] = currentOrder.FOBPoint;
			row["Freight"] = currentOrder.Freight;
			row["PayTermID"] = currentOrder.PayTermID;
			row["PayTermCode"] = currentOrder.PayTermCode;
			row["PayTermName"] = currentOrder.PayTermName;
			row["CurrencyID"] = currentOrder.CurrencyID;
			row["CurrencyCode"] = currentOrder.CurrencyCode;
			row["ExchangeRate"] = currentOrder.ExchangeRate;
			row["Comment"] = currentOrder.Comment;
			row["ExternalDocNo"] = currentOrder.ExternalDocNo;
			row["SupplierDocNo"] = currentOrder.SupplierDocNo;
			// SubTotal takes the pre-tax total, and TotalAmount adds the tax to it; for example,
			// 100 plus 15 tax gives 115.
			row["SubTotal"] = currentOrder.TotalAmount;
			row["TaxAmount"] = currentOrder.TotalTax;
			row["InvDiscAmount"] = currentOrder.InvDiscAmount;
			row["TotalAmount"] = currentOrder.TotalAmount + currentOrder.TotalTax;
			row.EndEdit();
			table.Rows.Add(row);

			// 2. Prepare preorder lines.

			Hashtable header = new Hashtable();
			// header maps a standard item's EntryID to its copied row, and preLines holds matrix
			// grid component rows that are built but not yet added to the table.
			ArrayList preLines = new ArrayList();
			table = Storage.Tables["OrderEntry"];
			// A single entry wrapper is reused, and ReplaceRow points it at each line in turn
			// instead of allocating one per line.
			boOrder.borOrderEntry ent = new MELDADEX.POP.BO.boOrder.borOrderEntry(null, currentOrder);
			foreach (DataRow line in currentOrder.EntryRows)
			{
				ent.ReplaceRow(line);
				// Only standard lines and miscellaneous debit text lines are copied; any other
				// line type is dropped from the report.
				if ((ent.LineType == MELDADEX.APP.Core.Shared.Contracts.OrderLineType.hStandardLine ||
					 ent.LineType == MELDADEX.APP.Core.Shared.Contracts.OrderLineType.hMiscDebitText))
				{
					row = table.NewRow();
					row.BeginEdit();
					row["ID"] = ent.ID;
					row["OrderID"] = ent.OrderID;
					row["LineType"] = (int)ent.LineType;
					row["LineSort"] = ent.LineNumber;
					row["EntryType"] = (int)ent.EntryType;
					row["EntryTypeText"] = bo.BRule.Session.TextOpt["orderentry_entrytype", row["EntryType"], 2];
					row["EntryID"] = ent.EntryID;
					row["EntryCode"] = ent.EntryCode;
					row["ItemType"] = ent.ItemType;
					row["ItemTypeText"] = bo.BRule.Session.TextOpt["item_type", row["ItemType"], 2];
					row["OrderNumber"] = ent.OrderNumber;
					row["Description"] = ent.Description;
					row["UOMID"] = ent.UOMID;
					row["UOMCode"] = ent.UOMCode;
					row["Quantity"] = ent.Quantity;
					// When MPQ has no value the column is left as DBNull rather than zero.
					if (ent.MPQ.HasValue)
						row["MPQ"] = (double)ent.MPQ.Value;
					row["QtyReceived"] = ent.QtyReceived;
					row["QtyInvoiced"] = ent.QtyInvoiced;
					row["QtyPerUOM"] = ent.QtyPerUOM;
					row["UnitCost"] = ent.UnitCost;
					row["LineDiscRate"] = ent.LineDiscRate;
					row["ExtendedCost"] = ent.ExtendedCost;
					row["ItemTaxID"] = ent.ItemTaxID;
					row["ItemTaxCode"] = ent.ItemTaxCode;
					row["InventoryOfflineID"] = ent.InventoryOfflineID;
					row["Comment"] = ent.Comment;
					row["ExtendedDescription"] = ent.ExtendedDescription;
					row["SubDescription1"] = ent.SubDescription1;
					row["SubDescription2"] = ent.SubDescription2;
					row["SubDescription3"] = ent.SubDescription3;
					row.EndEdit();
					// Matrix grid components with a nonzero EntryID are held back, to be folded
					// into their matrix item's summary line in step 3, and every other copied line
					// is added to the table at once.
					if (ent.LineType == MELDADEX.APP.Core.Shared.Contracts.OrderLineType.hStandardLine && ent.EntryType == MELDADEX.APP.Core.Shared.Contracts.OrderEntryType.hMatrixGrid && ent.EntryID != 0)
						preLines.Add(row);
					else
						table.Rows.Add(row);

					// A standard item line is already in the table at this point, so step 3 can
					// reuse it as its matrix item's summary row. If two lines share an EntryID,
					// the later one replaces the earlier one in the map.
					if (ent.LineType == MELDADEX.APP.Core.Shared.Contracts.OrderLineType.hStandardLine && ent.EntryType == MELDADEX.APP.Core.Shared.Contracts.OrderEntryType.hStandardItem && ent.EntryID != 0)
						header[ent.EntryID] = row;
				}
			}

			// 3. Copy order lines.

			int[] lines = this.BRule.DbApp.GW.MatrixListOrderClass(currentOrder.ID);
			for (int i = 0; i < lines.Length; i++)
			{
				MELDADEX.POP.BO.horMatrix mat = hoMat.Build(lines[i]);
				if (mat == null) continue;

				// The standard item line whose EntryID equals this matrix ID, if there is one,
				// becomes the summary row for the first unit-of-measure group.
				DataRow matrixRow = header[lines[i]] as DataRow;
				bool allMatched;
				// Each pass builds one summary row for one unit of measure. The first matching
				// component fixes the UOM, and components with another UOM set allMatched to
				// false, forcing another pass. Each pass removes at least its first match, so the
				// loop ends, and a pass with no match leaves allMatched true.
				do
				{
					row = null;
					allMatched = true;
					double totalQty = 0;
					decimal grossCost = 0;
					decimal extendedCost = 0;

					int index = 0;
					while (index < preLines.Count)
					{
						DataRow preLine = (DataRow)preLines[index];
						// A null pointer means this component's EntryID is not a cell of this
						// matrix, so the line is left for another matrix or for the final add.
						horMatrixPointer pointer = mat.GetPointer((int)preLine["EntryID"]);
						if (pointer == null)
						{
							index++;
							continue;
						}

						bool sameUom;
						if (row == null)
						{
							if (matrixRow != null)
							{
								// The existing header line is reused only once, taking the group's
								// UOM; clearing matrixRow makes later UOM groups create new rows.
								row = matrixRow;
								row.BeginEdit();
								row["UOMID"] = preLine["UOMID"];
								row["UOMCode"] = preLine["UOMCode"];
								row["QtyPerUOM"] = preLine["QtyPerUOM"];
								row.EndEdit();
								matrixRow = null;
							}
							else
							{
								// The new summary row borrows the first component's ID, order and
								// sort position, names the matrix item itself, and sets EntryType
								// to 1.
								row = table.NewRow();
								row.BeginEdit();
								row["ID"] = preLine["ID"];
								row["OrderID"] = preLine["OrderID"];
								row["LineType"] = preLine["LineType"];
								row["LineSort"] = preLine["LineSort"];
								row["EntryType"] = 1;
								row["EntryTypeText"] = bo.BRule.Session.TextOpt["orderentry_entrytype", row["EntryType"], 2];
								row["EntryID"] = mat.ID;
								row["EntryCode"] = mat.ItemLookupCode;
								row["Description"] = mat.Description;
								row["UOMID"] = preLine["UOMID"];
								row["UOMCode"] = preLine["UOMCode"];
								row["QtyPerUOM"] = preLine["QtyPerUOM"];
								row.EndEdit();
								table.Rows.Add(row);
							}
							sameUom = true;
						}
						else
						{
							// The UOMID values are compared as ints, so a component with a DBNull
							// UOMID would make this cast throw.
							sameUom = (int)row["UOMID"] == (int)preLine["UOMID"];
						}

						if (sameUom)
						{
							double qty = (double)preLine["Quantity"];
							totalQty += qty;
							grossCost += (decimal)qty * (decimal)preLine["UnitCost"];
							extendedCost += (decimal)preLine["ExtendedCost"];
							// The quantity is added to the matrix cell for this component, and
							// MatrixTotals later reads it back through the same matrix.
							pointer.Value += qty;
							// The list shifts down after RemoveAt, so index stays put to examine
							// the next line.
							preLines.RemoveAt(index);
						}
						else
						{
							allMatched = false;
							// A component with a different UOM is skipped for this pass and stays
							// in preLines for the next one.
							index++;
						}
					}

					if (row != null)
					{
						row.BeginEdit();
						row["Quantity"] = totalQty;
						// The discount rate is the share of gross cost removed by line discounts,
						// as a percentage. For example, gross 200 and extended 180 give 20/200 =
						// 0.1, rounded to CostDigits places, times 100 = 10. A zero gross cost
						// gives 0 and avoids a division by zero.
						row["LineDiscRate"] = grossCost == decimal.Zero ? decimal.Zero : Math.Round((grossCost - extendedCost) / grossCost, CurrencyDecimals.CostDigits) * 100m;
						row["ExtendedCost"] = extendedCost;
						row.EndEdit();
						// The grid rows are written while the matrix still holds this pass's
						// quantities. Clear is then called before the next pass accumulates into
						// the same matrix.
						MatrixTotals(mat, row);
						mat.Clear();
					}
				} while (!allMatched);
			}
			// Component lines that matched no matrix are added to the table as ordinary lines.
			foreach (DataRow r in preLines) table.Rows.Add(r);
			// AcceptChanges marks every row added during the copy as unchanged.
			this.Storage.AcceptChanges();
		}

		/// <summary>
		/// Writes a matrix's nonzero cells as MatrixHeader and MatrixEntry rows linked to the
		/// summary line's ID. Columns are the X cells of a one-dimensional matrix, or the Y values
		/// of a larger one; lines are the X values; each Z value gets its own set of pages.
		/// </summary>
		private void MatrixTotals(horMatrix mat, DataRow header)
		{
			horMatrixDim dimX = mat.Dimension(layout.GetPos(mat.Dimensions, 0));
			horMatrixDim dimY = mat.Dimension(layout.GetPos(mat.Dimensions, 1));
			horMatrixDim dimZ = mat.Dimension(layout.GetPos(mat.Dimensions, 2));
			ArrayList qryLines = new ArrayList();

			// One layout column is kept back for the row total, so each page holds at most
			// MatixLayoutCol - 1 data columns. The schema has 17 Detail columns, so a page plus
			// its total column must fit in 17.
			int pageSize = this.BRule.Session.Config.MatixLayoutCol - 1;

			// Matrix quantities by line.
			DataTable header2 = Storage.Tables["MatrixHeader"];
			DataTable entry2 = Storage.Tables["MatrixEntry"];

			// A matrix with fewer than three dimensions is treated as a single slice, and i stays
			// 0.
			int dimZcount = (mat.Dimensions > 2 ? dimZ.Fields.Count : 1);
			for (int i = 0; i < dimZcount; i++)
			{
				qryLines.Clear();
				double[,] values;
				if (mat.Dimensions == 1)
				{
					// A one-dimensional matrix is stored as a single row whose columns are its X
					// cells; only nonzero cells become columns, labelled by field name and keyed
					// by X index.
					values = new double[1, dimX.Fields.Count];
					for (int j = 0; j < dimX.Fields.Count; j++)
					{
						horMatrixPointer vvv = mat.GetPointer(j, 0, 0, this.layout);
						if (vvv != null && vvv.Value != 0)
						{
							values[0, j] = vvv.Value;
							qryLines.Add(new LabeledCount((string)dimX.Fields[j], j));
						}
					}
				}
				else
				{
					// values is indexed [X, Y]; a Y value becomes a column only when some X cell
					// in this Z slice is nonzero.
					values = new double[dimX.Fields.Count, dimY.Fields.Count];
					for (int k = 0; k < dimY.Fields.Count; k++)
					{
						bool empty = true;
						for (int j = 0; j < dimX.Fields.Count; j++)
						{
							horMatrixPointer vvv = mat.GetPointer(j, k, i, this.layout);
							if (vvv != null && vvv.Value != 0)
							{
								empty = false;
								values[j, k] = vvv.Value;
							}
						}

						if (!empty)
							qryLines.Add(new LabeledCount((string)dimY.Fields[k], k));
					}
				}

				int start = 0;
				int end;
				while (start < qryLines.Count) // restrict to page size.
				{
					// The columns are cut into pages. For example, pageSize 9 and 20 columns give
					// pages from 0 to 9, 9 to 18 and 18 to 20, holding 9, 9 and 2 columns.
					if (start + pageSize < qryLines.Count)
						end = start + pageSize;
					else
						end = qryLines.Count;
					int columns = end - start;

					// Create the Header
					DataRow row = header2.NewRow();
					row.BeginEdit();
					// The header is keyed by the order line's ID, which the MatrixHeaders relation
					// links to OrderEntry.ID.
					row["EntryID"] = header["ID"];
					row["Dimensions"] = mat.Dimensions;
					// A total column is added only when the page has more than one data column; a
					// single column would just repeat its own value.
					row["Columns"] = columns > 1 ? columns + 1 : columns; // extra col for total.
					if (mat.Dimensions > 2)
					{
						// Only three-dimensional matrices name their slice, giving the Z title and
						// the current Z value.
						row["DimName"] = dimZ.Title.Title;
						row["DimValue"] = (string)dimZ.Fields[i];
					}
					if (mat.Dimensions > 1)
					{
						row["Title"] = string.Format("{0}/{1}", dimX.Title.Title, dimY.Title.Title);
					}
					else
					{
						row["Title"] = dimX.Title.Title;
					}
					for (int x = start; x < end; x++)
						row[string.Format("Detail{0}", x - start + 1)] = ((LabeledCount)qryLines[x]).Label;
					if (columns > 1)
					{
						// The total column sits directly after the page's last data column.
						row[string.Format("Detail{0}", columns + 1)] = "Total";
					}
					row.EndEdit();
					header2.Rows.Add(row);

					// A one-dimensional matrix prints a single line, using values row 0.
					int lineCount = mat.Dimensions > 1 ? dimX.Fields.Count : 1;
					int linesAdded = 0;
					double[] lineTotals = new double[columns];
					double totalRow;
					double val;

					for (int line = 0; line < lineCount; line++)
					{
						bool empty = true;
						// A line is skipped when every cell on this page is zero, so each page
						// shows only lines with something in its columns.
						for (int k = start; k < end && empty; k++)
						{
							if (values[line, ((LabeledCount)qryLines[k]).Count] != 0)
								empty = false;
						}

						if (empty)
							continue;

						linesAdded++;

						DataRow row2 = entry2.NewRow();
						row2.BeginEdit();
						// The header row received its auto-increment ID when NewRow created it, so
						// entries can refer to it here.
						row2["HeaderID"] = row["ID"];
						if (mat.Dimensions > 1)
							row2["Title"] = (string)dimX.Fields[line];

						totalRow = 0;
						for (int i2 = start; i2 < end; i2++)
						{
							val = values[line, ((LabeledCount)qryLines[i2]).Count];
							totalRow += val;
							lineTotals[i2 - start] += val; // keep track of column totals for the dimension.
							// Zero cells are left as DBNull, so the template shows them blank.
							if (val != 0)
								row2[string.Format("Detail{0}", i2 - start + 1)] = val;
						}

						// row Total.
						if (totalRow != 0 && columns > 1)
							row2[string.Format("Detail{0}", columns + 1)] = totalRow;

						row2.EndEdit();
						entry2.Rows.Add(row2);
					}

					// Create the Total Line.
					if (linesAdded > 1)
					{
						// The column-totals line is added only when the page has more than one
						// line, since a single line would repeat itself.
						DataRow row2 = entry2.NewRow();
						row2.BeginEdit();
						row2["HeaderID"] = row["ID"];
						row2["Title"] = "Total";

						totalRow = 0;
						for (int i3 = start; i3 < end; i3++)
						{
							double vvv3 = lineTotals[i3 - start];
							totalRow += vvv3;

							if (vvv3 != 0)
								row2[string.Format("Detail{0}", i3 - start + 1)] = vvv3;
						}

						// Row Total.
						if (totalRow != 0 && columns > 1)
							row2[string.Format("Detail{0}", columns + 1)] = totalRow;

						row2.EndEdit();
						entry2.Rows.Add(row2);
					}

					// The next page starts where this one ended, so every column appears on
					// exactly one page.
					start = end;
				}
			}
		}

		/// <summary>
		/// Builds an empty DataSet with the Order, OrderEntry, MatrixHeader and MatrixEntry tables,
		/// their ID keys, the three parent-child relations, and default sort orders.
		/// </summary>
		public override DataSet GetSchema()
		{
			DataSet ds = new DataSet("DataSet");
			DataTable tableOrder;
			DataColumn columnOrderID;
			DataTable tableOrderEntry;
			DataColumn columnOrderOrderID;
			DataTable tableMatrixHeader;
			DataColumn columnMatrixHeaderID;
			DataTable tableMatrixEntry;
			DataColumn columnMatrixEntryID;
			DataColumn columnMatrixEntryParentID;


			// Build the Order table.
			tableOrder = new DataTable("Order");
			columnOrderID = new DataColumn("ID", typeof(int));
			tableOrder.Columns.Add(columnOrderID);
			// The ID of each table is a primary-key unique constraint, so adding two rows with the
			// same ID to one table throws.
			tableOrder.Constraints.Add(new UniqueConstraint("OrderKey", new DataColumn[] { columnOrderID }, true));
			tableOrder.Columns.Add(new DataColumn("StoreID", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("LastUpdated", typeof(DateTime)));
			tableOrder.Columns.Add(new DataColumn("DocSource", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("DocOption", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("Number", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("Status", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("StatusText", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("DelStatus", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("DelStatusText", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("InvStatus", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("InvStatusText", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("SupplierID", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("SupplierCode", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("SupplierName", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("DateCreated", typeof(DateTime)));
			tableOrder.Columns.Add(new DataColumn("OrderDate", typeof(DateTime)));
			tableOrder.Columns.Add(new DataColumn("RequiredDate", typeof(DateTime)));
			tableOrder.Columns.Add(new DataColumn("DatePlaced", typeof(DateTime)));
			tableOrder.Columns.Add(new DataColumn("LocationType", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("LocationTypeText", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("LocationID", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("LocationCode", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("Reference", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("AddrTo", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("ShipTo", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("PurchaserID", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("PurchaserCode", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("PurchaserName", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("Requisitioner", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("ShipViaID", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("ShipViaCode", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("ShipViaName", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("FOBPoint", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("Freight", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("PayTermID", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("PayTermCode", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("PayTermName", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("CurrencyID", typeof(int)));
			tableOrder.Columns.Add(new DataColumn("CurrencyCode", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("ExchangeRate", typeof(Double)));
			tableOrder.Columns.Add(new DataColumn("Comment", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("ExternalDocNo", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("SupplierDocNo", typeof(string)));
			tableOrder.Columns.Add(new DataColumn("SubTotal", typeof(decimal)));
			tableOrder.Columns.Add(new DataColumn("TaxAmount", typeof(decimal)));
			tableOrder.Columns.Add(new DataColumn("InvDiscAmount", typeof(decimal)));
			tableOrder.Columns.Add(new DataColumn("TotalAmount", typeof(decimal)));

			// Build the OrderEntry table.
			tableOrderEntry = new DataTable("OrderEntry");
			columnOrderOrderID = new DataColumn("ID", typeof(int));
			tableOrderEntry.Columns.Add(columnOrderOrderID);
			tableOrderEntry.Constraints.Add(new UniqueConstraint("OrderEntryKey", new DataColumn[] { columnOrderOrderID }, true));
			DataColumn columnOrderEntryOrderID = new DataColumn("OrderID", typeof(int));
			tableOrderEntry.Columns.Add(columnOrderEntryOrderID);
			tableOrderEntry.Columns.Add(new DataColumn("LineType", typeof(int)));
			tableOrderEntry.Columns.Add(new DataColumn("LineSort", typeof(int)));
			tableOrderEntry.Columns.Add(new DataColumn("EntryType", typeof(int)));
			tableOrderEntry.Columns.Add(new DataColumn("EntryTypeText", typeof(string)));
			tableOrderEntry.Columns.Add(new DataColumn("EntryID", typeof(int)));
			tableOrderEntry.Columns.Add(new DataColumn("EntryCode", typeof(string)));
			tableOrderEntry.Columns.Add(new DataColumn("ItemType", typeof(short)));
			tableOrderEntry.Columns.Add(new DataColumn("ItemTypeText", typeof(string)));
			tableOrderEntry.Columns.Add(new DataColumn("OrderNumber", typeof(string)));
			tableOrderEntry.Columns.Add(new DataColumn("Description", typeof(string)));
			tableOrderEntry.Columns.Add(new DataColumn("UOMID", typeof(int)));
			tableOrderEntry.Columns.Add(new DataColumn("UOMCode", typeof(string)));
			tableOrderEntry.Columns.Add(new DataColumn("Quantity", typeof(double)));
			tableOrderEntry.Columns.Add(new DataColumn("MPQ", typeof(double)));
			tableOrderEntry.Columns.Add(new DataColumn("QtyReceived", typeof(double)));
			tableOrderEntry.Columns.Add(new DataColumn("QtyInvoiced", typeof(double)));
			tableOrderEntry.Columns.Add(new DataColumn("QtyPerUOM", typeof(double)));
			tableOrderEntry.Columns.Add(new DataColumn("UnitCost", typeof(decimal)));
			tableOrderEntry.Columns.Add(new DataColumn("LineDiscRate", typeof(double)));
			tableOrderEntry.Columns.Add(new DataColumn("ExtendedCost", typeof(decimal)));
			tableOrderEntry.Columns.Add(new DataColumn("ItemTaxID", typeof(int)));
			tableOrderEntry.Columns.Add(new DataColumn("ItemTaxCode", typeof(string)));
			tableOrderEntry.Columns.Add(new DataColumn("InventoryOfflineID", typeof(int)));
			tableOrderEntry.Columns.Add(new DataColumn("Comment", typeof(string)));
			tableOrderEntry.Columns.Add(new DataColumn("ExtendedDescription", typeof(string)));
			tableOrderEntry.Columns.Add(new DataColumn("SubDescription1", typeof(string)));
			tableOrderEntry.Columns.Add(new DataColumn("SubDescription2", typeof(string)));
			tableOrderEntry.Columns.Add(new DataColumn("SubDescription3", typeof(string)));

			// Build the MatrixHeader table.
			tableMatrixHeader = new DataTable("MatrixHeader");
			columnMatrixHeaderID = new DataColumn("ID", typeof(int));
			tableMatrixHeader.Columns.Add(columnMatrixHeaderID);
			tableMatrixHeader.Constraints.Add(new UniqueConstraint("MatrixHeaderKey", new DataColumn[] { columnMatrixHeaderID }, true));
			// The IDs of the matrix tables are generated from 1 and are read-only, and
			// MatrixTotals relies on them to link entries to headers.
			columnMatrixHeaderID.AutoIncrement = true;
			columnMatrixHeaderID.AutoIncrementSeed = 1;
			columnMatrixHeaderID.AutoIncrementStep = 1;
			columnMatrixHeaderID.ReadOnly = true;
			DataColumn columnMatrixHeaderParentID = new DataColumn("EntryID", typeof(int));
			tableMatrixHeader.Columns.Add(columnMatrixHeaderParentID);
			tableMatrixHeader.Columns.Add(new DataColumn("Dimensions", typeof(int)));
			tableMatrixHeader.Columns.Add(new DataColumn("Columns", typeof(int)));
			tableMatrixHeader.Columns.Add(new DataColumn("DimName", typeof(String)));
			tableMatrixHeader.Columns.Add(new DataColumn("DimValue", typeof(String)));
			tableMatrixHeader.Columns.Add(new DataColumn("Title", typeof(String)));
			// The 17 Detail columns limit a grid page to 16 data columns plus a total column.
			// Header Detail cells hold labels, while the matching entry cells hold doubles.
			for (int i = 1; i <= 17; i++)
				tableMatrixHeader.Columns.Add(new DataColumn("Detail" + i, typeof(String)));

			// Build the MatrixEntry table.
			tableMatrixEntry = new DataTable("MatrixEntry");
			columnMatrixEntryID = new DataColumn("ID", typeof(int));
			tableMatrixEntry.Columns.Add(columnMatrixEntryID);
			tableMatrixEntry.Constraints.Add(new UniqueConstraint("MatrixEntryKey", new DataColumn[] { columnMatrixEntryID }, true));
			columnMatrixEntryID.AutoIncrement = true;
			columnMatrixEntryID.AutoIncrementSeed = 1;
			columnMatrixEntryID.AutoIncrementStep = 1;
			columnMatrixEntryID.ReadOnly = true;
			columnMatrixEntryParentID = new DataColumn("HeaderID", typeof(int));
			tableMatrixEntry.Columns.Add(columnMatrixEntryParentID);
			tableMatrixEntry.Columns.Add(new DataColumn("Title", typeof(String)));
			for (int i = 1; i <= 17; i++)
				tableMatrixEntry.Columns.Add(new DataColumn("Detail" + i, typeof(Double)));


			// add the tables to the dataset.
			ds.Tables.Add(tableOrder);
			ds.Tables.Add(tableOrderEntry);
			ds.Tables.Add(tableMatrixHeader);
			ds.Tables.Add(tableMatrixEntry);

			// add the relations to the dataset.
			ds.Relations.Add(new DataRelation("OrderEntries", new DataColumn[] { columnOrderID }, new DataColumn[] { columnOrderEntryOrderID }, false));
			// All three relations are created without constraints, so child rows whose parent key
			// is missing are accepted.
			ds.Relations.Add(new DataRelation("MatrixHeaders", new DataColumn[] { columnOrderOrderID }, new DataColumn[] { columnMatrixHeaderParentID }, false));
			ds.Relations.Add(new DataRelation("MatrixEntries", new DataColumn[] { columnMatrixHeaderID }, new DataColumn[] { columnMatrixEntryParentID }, false));

			// set the view sort orders
			ds.DefaultViewManager.DataViewSettings["Order"].Sort = "Number";
			// The default views sort orders by number and lines by order, line type, sort
			// position, entry type and code.
			ds.DefaultViewManager.DataViewSettings["OrderEntry"].Sort = "OrderID, LineType, LineSort, EntryType, EntryCode";

			return ds;
		}

		/// <summary>
		/// Return orders use the return matrix template, and every other document type falls back
		/// to the purchase order matrix template.
		/// </summary>
		public override string TemplateName
		{
			get
			{
				switch (this.docType)
				{
					case PurchaseOrderType.ReturnOrder:
						return "ReturnOrderMatrix";
					default:
						return "PurchaseOrderMatrix";
				}
			}
		}

	}
}
