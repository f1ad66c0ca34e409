/*
 * Builds a matrix through hoMatrix and flattens it into two DataTables for editing: "Select" gets
 * one row per third-dimension entry, and "RowCol" gets one row per first-dimension entry with a
 * Qty{n} column per second-dimension entry. Load must run first, because it builds m and hands it
 * to the biMatrixEdit source. InitDataSource then fills Storage. UpdateMatrixQty writes each edit
 * to both the matrix pointer and its table cell, and Save passes the matrix back to the source.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO
{
	public class boMatrix: boBase
	{
		biMatrixEdit src = null;
		int mode;
		horMatrix m;
		hoMatrix b;
		horMatrixLayout l;

		internal boMatrix (BusinessRule br):base(br)
		{
			b = new hoMatrix (br);
			l = new horMatrixLayout ();
		}

		public horMatrix Matrix{
			get { return m; }
		}

		public horMatrixLayout Layout {
			get { return l; }
		}
		
		public override void Clear ()
		{
			m = null;
			src = null;
			base.Clear ();
		}

		/// <summary>
		/// Clears first, so a failed build leaves m null. Returns false when Build yields null. A
		/// null src still loads the matrix, but Save then returns false.
		/// </summary>
		public bool Load (biMatrixEdit src, int ID, int mode)
		{
			Clear();
			
			this.m = b.Build(ID);
			
			if (this.m == null)
				return false;
			
			this.src = src;
			this.mode = mode;
			
			if (this.src != null)
				src.LoadMatrix(this.m, mode);
			
			return true;
		}

		public bool Save ()
		{
			if (src == null)
				return false;

			src.SaveMatrix (m, mode);

			return true;
		}

		public void InitDataSource ()
		{
			horMatrixDim d1;
			horMatrixDim d2;
			horMatrixDim d3;
			horMatrixPointer p;
			DataTable S;
			DataTable R;
			DataRow z;
			DataRow y;
			
			base.Clear ();
			
			// GetPos maps display axes 0, 1 and 2 to matrix dimension indexes, so d1 supplies
			// rows, d2 columns and d3 the selector. This needs m set by Load.
			d1 = m.Dimension (l.GetPos (m.Dimensions, 0));
			d2 = m.Dimension (l.GetPos (m.Dimensions, 1));
			d3 = m.Dimension (l.GetPos (m.Dimensions, 2));
			
			S = Storage.Tables["Select"];
			R = Storage.Tables["RowCol"];
			
			// With no column fields, a single Qty0 column is added unless some Qty column already
			// exists, so the values still have a column to go into.
			if (d2.Fields.Count == 0) {
				if (!R.Columns.Cast<DataColumn>().Any(column => column.ColumnName.StartsWith("Qty")))
					R.Columns.Add(new DataColumn(ColNumberToText(0), typeof(double)));
			}
			
			// The Contains check lets repeated calls reuse existing columns. For example, three
			// column fields give Qty0, Qty1 and Qty2.
			for (int i = 0; (i < d2.Fields.Count); i++)
				if (!R.Columns.Contains(ColNumberToText(i)))
					R.Columns.Add(new DataColumn(ColNumberToText(i), typeof(double)));
					
			switch (m.Dimensions)
			{
				// Column and selector indexes are fixed at 0. Zero values leave the Qty cell
				// unset, and Quantity is copied only for products.
				case 1:
					// ROWCOL
					for (int rowIdx = 0; (rowIdx < d1.Fields.Count); rowIdx++)
					{
						y = R.NewRow();
						y.BeginEdit();
						y["SelID"] = 0;
						y["RowID"] = rowIdx;
						y["Detail"] = d1.Fields[rowIdx];
						
						p = m.GetPointer(rowIdx, 0, 0, l);
						if (p != null) {
							if (p.Value != 0)
								y[ColNumberToText(0)] = p.Value;
								
							if (m.ClassType == ItemClassType.Product)
								y["Quantity"] = p.Quantity;
						}
						
						y.EndEdit();
						R.Rows.Add(y);
					}
					break;
				case 2:
					// ROWCOL
					for (int rowIdx = 0; rowIdx < d1.Fields.Count; rowIdx++)
					{
						y = R.NewRow();
						y.BeginEdit();
						y["SelID"] = 0;
						y["RowID"] = rowIdx;
						y["Detail"] = d1.Fields[rowIdx];
						
						for (int colIdx = 0; colIdx < d2.Fields.Count; colIdx++) {
							p = m.GetPointer(rowIdx, colIdx, 0, l);
							if (p != null)
							{
								if (p.Value != 0)
									y[ColNumberToText(colIdx)] = p.Value;
							}
						}
						
						y.EndEdit();
						R.Rows.Add(y);
					}
					break;
				// Each selector gets one Select row plus a full block of RowCol rows keyed by
				// (selIdx, rowIdx). For example, 2 selectors and 4 rows give 2 Select rows and 8
				// RowCol rows.
				case 3:
					// SELECT
					for (int selIdx = 0; selIdx < d3.Fields.Count; selIdx++)
					{
						z = S.NewRow();
						z.BeginEdit();
						z["ID"] = selIdx;
						z["Detail"] = d3.Fields[selIdx];
						z.EndEdit();
						S.Rows.Add(z);
						
						for (int rowIdx = 0; rowIdx < d1.Fields.Count; rowIdx++)
						{
							y = R.NewRow();
							y.BeginEdit();
							y["SelID"] = selIdx;
							y["RowID"] = rowIdx;
							y["Detail"] = d1.Fields[rowIdx];
							
							for (int colIdx = 0; colIdx < d2.Fields.Count; colIdx++)
							{
								p = m.GetPointer(rowIdx, colIdx, selIdx, l);
									if (p != null)
									{
										if (p.Value != 0)
											y[ColNumberToText(colIdx)] = p.Value;
									}
							}
							
							y.EndEdit();
							R.Rows.Add(y);
						}
					}
					break;
			}
			
			// Marks the filled rows as unchanged, so only later edits show up as pending changes.
			Storage.AcceptChanges();
		}
		
		public string DataMemeber {
			// One- and two-dimensional matrices put every row under SelID 0 in RowCol, so RowCol
			// is the table to bind.
			get { return (m.Dimensions < 3)?"RowCol":"Select"; }
		}
		
		public horMatrixDim Dimension (int index)
		{
			// Indexes outside 0–2 return null instead of reaching m.
			if (index < 0 || index > 2)
				return null;
				
			return m.Dimension (index, l);
		}
		
		public void UpdateMatrixQty (int sel, int row, int col, double val, bool nowarning)
		{
			if (val < 0)
				throw(new ValidationException(string.Format ("{0} must be positive.", "Quantity")));
				
			DataTable R = Storage.Tables["RowCol"];
			DataRow r;
			horMatrixPointer p;
			
			// Looks up the row by its (SelID, RowID) primary key and returns silently if it is
			// absent.
			r = R.Rows.Find(new object[]{sel, row});
			if (r == null)
				return;
			
			p = m.GetPointer(row, col, sel, l);
			
			if (p == null)
				throw(new ValidationException("Item doesn't exist."));
			
			if (src != null) {
				// For a pointer with a RefID, the source tests only the change against Value1 and
				// the result is added back. For example, Value1 4 and val 10 means the test sees
				// 6.
				if (p.RefID != 0)
					val = src.TestMatrixQty(p.RefID, mode, val - p.Value1, nowarning) + p.Value1;
				else if (val != 0)
					val = src.TestMatrixItem(p.ID, mode, val, nowarning);
			}
			
			p.Value = val;
			
			// Zero is stored as DBNull, so the cell looks like one that InitDataSource left empty.
			if (p.Value == 0)
				r[ColNumberToText(col)] = DBNull.Value;
			else
				r[ColNumberToText(col)] = p.Value;
		}
		
		public horMatrixPointer GetMatrixPointer (int sel, int row, int col)
		{
			return m.GetPointer(row, col, sel, l);
		}
		
		public override DataSet GetSchema ()
		{
			DataColumn	c;

			// DataTables and DataColumns
			DataSet	ds = new DataSet("Matrix");
			
			// Select table
			DataTable dtSelect = new DataTable("Select");
			
			DataColumn cID = new DataColumn ("ID", typeof(int));
			cID.AllowDBNull = false;
			dtSelect.Columns.Add(cID);
			
			// Passing true makes ID the table's primary key.
			dtSelect.Constraints.Add(new UniqueConstraint("SelectKey", new DataColumn[]{cID}, true));
			
			c = new DataColumn ("Detail", typeof(string));
			c.AllowDBNull = false;
			dtSelect.Columns.Add(c);
			
			c = new DataColumn ("Total", typeof(double));
			c.AllowDBNull = false;
			c.DefaultValue = 0;
			dtSelect.Columns.Add(c);
			
			// RowCol table
			DataTable dtRowCol = new DataTable("RowCol");
			
			DataColumn cSelID = new DataColumn ("SelID", typeof(int));
			cSelID.AllowDBNull = false;
			dtRowCol.Columns.Add(cSelID);
			
			DataColumn c2 = new DataColumn ("RowID", typeof(int));
			c2.AllowDBNull = false;
			dtRowCol.Columns.Add(c2);
			
			// The composite (SelID, RowID) primary key is what Rows.Find uses in UpdateMatrixQty.
			dtRowCol.Constraints.Add(new UniqueConstraint("RowColKey", new DataColumn[]{cSelID, c2}, true));
			
			c = new DataColumn ("Detail", typeof(string));
			c.AllowDBNull = false;
			dtRowCol.Columns.Add(c);
			
			c = new DataColumn ("Quantity", typeof(double));
			c.AllowDBNull = false;
			c.DefaultValue = 0;
			dtRowCol.Columns.Add(c);
			
			c = new DataColumn ("Total", typeof(double));
			c.AllowDBNull = false;
			c.DefaultValue = 0;
			dtRowCol.Columns.Add(c);
			
			ds.Tables.Add(dtSelect);
			ds.Tables.Add(dtRowCol);
			// No constraints are created, so RowCol rows with SelID 0 can exist without a matching
			// Select row, as in the one- and two-dimensional layouts.
			ds.Relations.Add(new DataRelation ("Matrix", new DataColumn[]{cID}, new DataColumn[]{cSelID}, false));
			
			return ds;
		}
		
		public static string ColNumberToText (int index)
		{
			return string.Format("Qty{0}", index);
		}
		
		public static int ColTextToNumber (string index)
		{
			// Names without the Qty prefix give -1, and "Qty12" gives 12. A non-numeric suffix
			// makes int.Parse throw.
			int i = -1;
			if (index.StartsWith("Qty"))
				i = int.Parse(index.Substring(3));
			return i;
		}
	}
}
