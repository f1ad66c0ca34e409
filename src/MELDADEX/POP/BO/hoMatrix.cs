/*
 * Build turns an item class record into a horMatrix. It first fills each dimension with the
 * distinct detail texts read from the database. Resize then sizes a three-dimensional cell array
 * from those text counts. Each item row is placed at the cell given by the positions of its detail
 * texts. A horMatrix indexes its cells both by item ID and by coordinates, while horMatrixLayout
 * maps displayed axes onto stored dimensions. Fields must be added before Resize, and pointers
 * after it, because Resize clears all pointers.
 */
using System;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.APP.Resources.DB;
using MELDADEX.APP.Core.Shared.Contracts;
using System.Data.SqlClient;
using System.Data;
using System.Collections;

namespace MELDADEX.POP.BO
{
    public class hoMatrix : hoBase
    {
        internal hoMatrix(BusinessRule br) : base(br)
        {
        }
        
        public horMatrix Build(int ID)
        {
            recItemClass rec=BRule.DbRms.Record.GetItemClass(ID);

			// A missing record, a differing ID, zero dimensions or another class type all make
			// Build return null.
			if(rec != null && rec.ID == ID && rec.Dimensions>0 && (rec.ClassType==ItemClassType.InvItemMatrix || rec.ClassType==ItemClassType.InvLotMatrix))
			{
				horMatrix mtx=new horMatrix(rec);

				// One connection serves every detail and item query and is disposed when the block
				// ends.
				using(SqlConnection cn=new SqlConnection(((SessionRMS)BRule.Session).ConnectionString))
				{
					cn.Open();
					int dim, i;

					for(dim=0;dim<mtx.Dimensions;dim++)
					{
						horMatrixDim hd=mtx.Dimension(dim);

						// With AdvancedMatrix on, item matrices look up a title ID by the title
						// text; lot matrices keep ID 0.
						if(BRule.Session.Config.AdvancedMatrix && mtx.ClassType==ItemClassType.InvItemMatrix)
							hd.Title.SetId(BRule.DbApp.GW.MatrixFindTitleID(cn, hd.Title.Title));

						DataSet ds;

						// A zero title ID selects the query without a title ID. Dimensions are
						// passed one-based, as dim+1.
						if(hd.Title.ID==0)
							 ds=BRule.DbApp.GW.MatrixListDetail(cn, mtx.ID, dim+1);
						else ds=BRule.DbApp.GW.MatrixListDetail(cn, mtx.ID, hd.Title.ID, dim+1);

						for(i=0;i<ds.Tables[0].Rows.Count;i++)
						{
							DataRow dr=ds.Tables[0].Rows[i];
							// AddField skips texts it already holds, so each distinct detail gets
							// one index in row order, and that index is its coordinate on this
							// axis.
							hd.AddField((string)dr["Detail"]);
						}
					}

					// Must follow the field loop, because the array sizes come from the field
					// counts.
					mtx.Resize();
					DataSet det=BRule.DbApp.GW.MatrixListItem(cn, mtx.ID);

					for(i=0;i<det.Tables[0].Rows.Count;i++)
					{
						DataRow dr=det.Tables[0].Rows[i];
						// AddPointer returns null for a repeated item ID, an unknown detail or an
						// occupied cell, so such rows are skipped.
						horMatrixPointer ptr=mtx.AddPointer((int)dr["ItemID"], (string)dr["Detail1"], (string)dr["Detail2"], (string)dr["Detail3"]);

						if(ptr != null)
						{
							ptr.ItemLookupCode = (string)dr["ItemLookupCode"];
							ptr.Description    = (string)dr["Description"];
							ptr.Cost           = (decimal)dr["Cost"];
							ptr.Price          = (decimal)dr["Price"];
							ptr.Quantity       = Convert.ToDouble(dr["Quantity"]);
						}
					}
				}

				return mtx;
			}

			return null;
        }
    }

    
    /// <summary>
    /// Stores each cell twice: in _ptr keyed by item ID, and in _markup indexed by field positions.
    /// Enumeration yields the pointers from _ptr in no set order.
    /// </summary>
    public class horMatrix : IEnumerable
    {
        /// <summary>
        /// There are always three slots, even when fewer dimensions are in use.
        /// </summary>
        horMatrixDim[] _dim   =new horMatrixDim[3];
        Hashtable _ptr=new Hashtable();

        int _id;
        string _lookupcode;
        string _description;
        ItemClassType _classType;

        
        public int RefID;
        public int LineNumber;
        
        int  _dimensions;
        /// <summary>
        /// _markup and _sizes stay null until Resize, so Resize must run before AddPointer or a
        /// coordinate lookup.
        /// </summary>
        Array _markup;
        int[] _sizes;

        public horMatrix(recItemClass rec)
        {
            _id=rec.ID;
            _lookupcode=rec.ItemLookupCode;
            _description=rec.Description;
            _classType=rec.ClassType;
           
            // Item matrices take their dimension count from the record, clamped to 0..3, so 5
            // becomes 3. Every other class type gets one dimension titled Lot.
            if(_classType==ItemClassType.InvItemMatrix)
            {
                _dimensions=rec.Dimensions;

                if(_dimensions<0)
                    _dimensions=0;

                if(_dimensions>3)
                    _dimensions=3;

                _dim[0]=new horMatrixDim(rec.Title1);
                _dim[1]=new horMatrixDim(rec.Title2);
                _dim[2]=new horMatrixDim(rec.Title3);
            }
            else
            {
                _dimensions=1;

                _dim[0]=new horMatrixDim("Lot");
                _dim[1]=new horMatrixDim(null);
                _dim[2]=new horMatrixDim(null);
            }
        }

        public int ID { get { return _id; } }
        public string ItemLookupCode { get { return _lookupcode; } }
        public string Description    { get { return _description; } }
        public ItemClassType ClassType { get { return _classType; } }

        public int Dimensions { get { return _dimensions; } }

        public horMatrixDim Dimension(int index)
        {
            if(index < 0 || index>2)
                return null;

            return _dim[index];
        }
        
        /// <summary>
        /// Picks the stored dimension that the layout assigns to a displayed axis for the current
        /// dimension count. For example, with two dimensions and Dimension2 set to 1, index 0
        /// returns stored dimension 1.
        /// </summary>
        public horMatrixDim Dimension(int index, horMatrixLayout ml)
        {
            if(index < 0 || index>2)
                return null;

            return _dim[ml.GetPos(_dimensions, index)];
        }

        public IEnumerator GetEnumerator()
        {
            return _ptr.Values.GetEnumerator();
        }

        /// <summary>
        /// Unused axes get size 1, so every pointer still has a valid index 0 there. For example,
        /// two dimensions with 4 and 3 fields give a 4 by 3 by 1 array.
        /// </summary>
        public void Resize()
        {
            _sizes=new int[3];

            for(int l=0;l<_dimensions;l++)
                _sizes[l]=_dim[l].Fields.Count;

            for(int l=_dimensions;l<3;l++)
                _sizes[l]=1;

            _markup=Array.CreateInstance(typeof(horMatrixPointer), _sizes[0], _sizes[1], _sizes[2]);

            _ptr.Clear();
        }

        /// <summary>
        /// Only the three Value fields are zeroed; item data and positions stay.
        /// </summary>
        public void Clear()
        {
            foreach(horMatrixPointer ptr in _ptr.Values)
            {
                ptr.Value   =0;
                ptr.Value1  =0;
                ptr.Value2  =0;
            }
        }

        /// <summary>
        /// Positions on unused axes stay 0, and their detail texts are replaced by empty strings.
        /// For example, one dimension with fields Red and Blue and details (Blue, x, y) gives cell
        /// (1,0,0) with details (Blue, "", "").
        /// </summary>
        public horMatrixPointer AddPointer(int ID, string detail1, string detail2, string detail3)
        {
            if(GetPointer(ID) != null)
                return null;

            string[] det=new string[3];

            det[0]=detail1;
            det[1]=detail2;
            det[2]=detail3;

            int[] pos=new int[3];

            for(int i=0;i<_dimensions;i++)
                pos[i]=_dim[i].Fields.IndexOf(det[i]);

            for(int i=_dimensions;i<3;i++)
                det[i]=string.Empty;

            // IndexOf gives -1 for a detail that is not among the fields, which rejects the item.
            if(!(pos[0] >= 0 && pos[1] >= 0 && pos[2] >= 0))
                return null;

            // An occupied cell keeps its first item, so a later item with the same details is
            // rejected.
            if(GetPointer(pos[0],pos[1],pos[2]) != null)
                return null;
            
            horMatrixPointer ptr=new horMatrixPointer(ID, det[0], det[1], det[2], pos[0], pos[1], pos[2]);

            _markup.SetValue(ptr, ptr.X, ptr.Y, ptr.Z);
            _ptr.Add(ptr.ID, ptr);

            return ptr;
        }

        public horMatrixPointer GetPointer(int ID)
        {
            // The Hashtable indexer returns null for an absent key, so an unknown ID gives null.
            return _ptr[ID] as horMatrixPointer;
        }

        public horMatrixPointer GetPointer(int X, int Y, int Z)
        {
            if(X < 0 || Y < 0 || Z < 0)
                return null;

            if(X >= _sizes[0] || Y >= _sizes[1] || Z >= _sizes[2])
                return null;

            return _markup.GetValue(X,Y,Z) as horMatrixPointer;
        }

        /// <summary>
        /// Each displayed coordinate goes to the stored axis that the layout names for it. For
        /// example, with two dimensions and Dimension2 set to 1, GetPos gives 1 for axis 0 and 0
        /// for axis 1, so (X=2, Y=5, Z) becomes x=5, y=2, z=Z.
        /// </summary>
        public horMatrixPointer GetPointer(int X, int Y, int Z, horMatrixLayout ml)
        {
            int x=0;
            int y=0;
            int z=0;

            switch(ml.GetPos(_dimensions,0)) 
            {
                case 0: x=X; break;
                case 1: y=X; break;
                case 2: z=X; break;
            }

            switch(ml.GetPos(_dimensions,1)) 
            {
                case 0: x=Y; break;
                case 1: y=Y; break;
                case 2: z=Y; break;
            }

            switch(ml.GetPos(_dimensions,2)) 
            {
                case 0: x=Z; break;
                case 1: y=Z; break;
                case 2: z=Z; break;
            }

            return GetPointer(x, y, z);
        }

        /// <summary>
        /// Uses the same position lookup as AddPointer; unused axes stay 0 whatever details are
        /// passed.
        /// </summary>
        public horMatrixPointer GetPointer(string detail1, string detail2, string detail3)
        {
            string[] det=new string[3];

            det[0]=detail1;
            det[1]=detail2;
            det[2]=detail3;

            int[] pos=new int[3];

            for(int i=0;i<_dimensions;i++)
                pos[i]=_dim[i].Fields.IndexOf(det[i]);

            if(!(pos[0] >= 0 && pos[1] >= 0 && pos[2] >= 0))
                return null;

            return GetPointer(pos[0],pos[1],pos[2]);
        }
    }

    /// <summary>
    /// Holds a dimension's title and its distinct detail texts; a text's list index is its
    /// coordinate.
    /// </summary>
    public class horMatrixDim
    {
        horMatrixTitle _l;
        ArrayList _al;

        public horMatrixDim(string title)
        {
            _l=new horMatrixTitle(title);
            _al=new ArrayList();
        }
        
        public horMatrixTitle Title { get { return _l; } }

        public ArrayList Fields { get { return _al; } }

        public void AddField(string field)
        {
            if(_al.Contains(field))
                return;

            _al.Add(field);
        }
    }

    /// <summary>
    /// ID starts at 0 and changes only through SetId.
    /// </summary>
    public class horMatrixTitle
    {
        int _id=0;
        string _title;

        public horMatrixTitle(string title)
        {
            _title=title;
        }

        public string Title { get { return _title; } }

        public int ID { get { return _id; } }
        internal void SetId(int id) { _id=id; }

    }

    /// <summary>
    /// Represents one matrix cell. Its item ID, detail texts and coordinates are fixed at
    /// construction; the item data and the three Value fields are public and writable.
    /// </summary>
    public class horMatrixPointer
    {
        int _id;
        int _x, _y, _z;
        
        string _d1, _d2, _d3;

        public int RefID;
        ArrayList _refs;
        
        public double Value;
        public double Value1;
        public double Value2;

        public string ItemLookupCode;
        public string Description;
        public decimal Cost;
        public decimal Price;
        public double Quantity;

        public horMatrixPointer(int id, string detail1, string detail2, string detail3, int X, int Y, int Z)
        {
            _id=id;
            _d1=detail1;
            _d2=detail2;
            _d3=detail3;

            _x=X;
            _y=Y;
            _z=Z;
        }

        public int ID { get { return _id; } }
        public int X { get { return _x; } }
        public int Y { get { return _y; } }
        public int Z { get { return _z; } }

        public string Detail1 { get { return _d1; } }
        public string Detail2 { get { return _d2; } }
        public string Detail3 { get { return _d3; } }

        /// <summary>
        /// Refs stays null until the first AddRef, and repeated IDs are kept.
        /// </summary>
        public ArrayList Refs { get { return _refs; } }
        public void AddRef(int ID)
        {
            if(_refs==null)
                _refs=new ArrayList();

            _refs.Add(ID);
        }
    }
}
