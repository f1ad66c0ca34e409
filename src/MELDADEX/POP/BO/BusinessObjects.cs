/*
 * Holds one charge record in a one-table DataSet and edits it through a cursor. boCharge builds
 * the schema, and its Init, Load and copy methods clear the storage, fill it through aoCharge,
 * then point Current at the last row. Save and Delete run the row's checks before passing the
 * whole object to aoCharge. borCharge wraps a single DataRow and caches the tax group that matches
 * TaxGroupID in the shared ItemTax list. boConfirmActionEventArgs carries a question to a confirm
 * handler and brings its answer back in Result.
 */
using System;
using System.Data;
using System.Windows.Forms;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO {
public class boConfirmActionEventArgs: System.EventArgs {
	public readonly string Number;
	public readonly string Message;
	public readonly MessageBoxButtons Buttons;
	public readonly MessageBoxIcon Icon;
	public readonly MessageBoxDefaultButton DefaultButton;
	DialogResult result;
	public boConfirmActionEventArgs(string number, string message, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, DialogResult result) {
		this.Number=number;
		this.Message=message;
		this.Buttons=buttons;
		this.Icon=icon;
		this.DefaultButton=defaultButton;
		this.result=result;
	}
	public boConfirmActionEventArgs(string number, string message, MessageBoxButtons buttons, DialogResult result) {
		this.Number=number;
		this.Message=message;
		this.Buttons=buttons;
		this.Icon=MessageBoxIcon.Question;
		this.DefaultButton=MessageBoxDefaultButton.Button1;
		this.result=result;
	}
	/// <summary>
	/// Settable so a handler can write the user's choice back; the raiser reads it after the event
	/// returns, and the constructor's value stands if no handler sets it.
	/// </summary>
	public DialogResult Result {
		get { return result; }
		set { result=value; }
	}
}
public class boCharge : boBase {
	internal boCharge(BusinessRule br) : base(br) { }
	/// <summary>
	/// Cursor state: iCur is the row index and oCur its wrapper; -1 and null mean no record is
	/// current, as after Clear.
	/// </summary>
	int iCur=-1;
	public int CurrentIndex { get { return iCur; } }
	borCharge oCur=null;
	public borCharge Current { get { return oCur; } }
	/// <summary>
	/// An index out of range, including -1 from an empty table, returns false and leaves the
	/// current record as it was.
	/// </summary>
	private bool MoveTo(int index) {
		bool result;
		if(index>=0 && index<RecordCount) { 
			oCur=new borCharge(CurrentTable.Rows[index], this);
			iCur=index;
			result=true;
		} else result=false;
		return result;
	}
	public bool InitRec(string code) {
		Clear();
		DataTable dt=CurrentTable;
		// NewRow fills in the schema defaults, so the row meets every AllowDBNull rule before Code
		// is set.
		DataRow dr=dt.NewRow();
		borCharge o=new borCharge(dr, this);
		o.Code=code;
		dt.Rows.Add(o.Row);
		return this.MoveTo(RecordCount-1);
	}
	public bool InitCopy(int id) {
		Clear();
        aoCharge.Load(this, id);
		// Marks the loaded row Added, so the copy is held as a new record rather than as a change
		// to record id; with nothing loaded, Rows[0] throws before MoveTo is reached.
		CurrentTable.Rows[0].SetAdded();
		return this.MoveTo(RecordCount-1);
	}
	public bool Load(int ID) {
		Clear();
        aoCharge.Load(this, ID);
		// Returns false when nothing was loaded, because RecordCount 0 leads to MoveTo(-1).
		return this.MoveTo(RecordCount-1);
	}
	public bool Save() {
		if(oCur==null) return false;
		// CheckModify throws ValidationException on a blank Code, so an invalid row never reaches
		// aoCharge.Update.
		oCur.CheckModify();
        aoCharge.Update(this);
		return true;
	}
	public bool Delete() {
		if(oCur==null) return false;
		oCur.CheckDelete();
        aoCharge.Delete(this);
		this.Clear();
		return true;
	}
	public override void Clear() {
		iCur=-1;
		oCur=null;
		base.Clear();
	}
	/// <summary>
	/// Called from the boBase constructor, so it builds a new DataSet from scratch and uses no
	/// instance state.
	/// </summary>
	public override DataSet GetSchema() {
		DataSet ds=new DataSet("Charge");
		DataTable dt=new DataTable("Charge");
		DataColumn dc=new DataColumn("ID", typeof(int), null, MappingType.Element);
		dt.Columns.Add(dc);
		// The last argument makes ID the primary key, and AutoIncrement numbers new rows so
		// InitRec rows get an ID without setting one.
		dt.Constraints.Add(new UniqueConstraint("ChargeKey", new DataColumn[]{dc}, true));
		dc.AllowDBNull=false;
		dc.Unique=true;
		dc.AutoIncrement=true;
		dc=new DataColumn("DBTimeStamp", typeof(byte[]), null, MappingType.Element);
		dc.ReadOnly=true;
		dt.Columns.Add(dc);
		dc=new DataColumn("LastUpdated", typeof(System.DateTime), null, MappingType.Element);
		dc.ReadOnly=true;
		dc.AllowDBNull=false;
		dc.DefaultValue=System.DateTime.Now;
		dt.Columns.Add(dc);
		// Text and number columns default to empty or zero so new rows never hold DBNull, which
		// the casting getters in borCharge could not convert.
		dc=new DataColumn("Code", typeof(string), null, MappingType.Element);
		dc.AllowDBNull=false;
		dc.DefaultValue=string.Empty;
		dt.Columns.Add(dc);
		dc=new DataColumn("ExtCode", typeof(string), null, MappingType.Element);
		dc.AllowDBNull=false;
		dc.DefaultValue=string.Empty;
		dt.Columns.Add(dc);
		dc=new DataColumn("Description", typeof(string), null, MappingType.Element);
		dc.AllowDBNull=false;
		dc.DefaultValue=string.Empty;
		dt.Columns.Add(dc);
		dc=new DataColumn("ExtendedDescription", typeof(string), null, MappingType.Element);
		dc.AllowDBNull=false;
		dc.DefaultValue=string.Empty;
		dt.Columns.Add(dc);
		dc=new DataColumn("TaxGroupID", typeof(int), null, MappingType.Element);
		dc.AllowDBNull=false;
		dc.DefaultValue=0;
		dt.Columns.Add(dc);
		dc=new DataColumn("Priority", typeof(int), null, MappingType.Element);
		dc.AllowDBNull=false;
		dc.DefaultValue=0;
		dt.Columns.Add(dc);
		dc=new DataColumn("Assignment", typeof(int), null, MappingType.Element);
		dc.AllowDBNull=false;
		dc.DefaultValue=0;
		dt.Columns.Add(dc);
		dc=new DataColumn("Inactive", typeof(bool), null, MappingType.Element);
		dc.AllowDBNull=false;
		dc.DefaultValue=false;
		dt.Columns.Add(dc);
		ds.Tables.Add(dt);
		return ds;
	}
	public class borCharge : borBase {
		boCharge bo;
		/// <summary>
		/// LoadTax runs only here, so the cached tax matches TaxGroupID as it stood when this
		/// wrapper was made.
		/// </summary>
		internal borCharge(DataRow dr, boCharge bo) : base(dr) { this.bo=bo; LoadTax(); }
		public boCharge BO { get { return bo; } }
		public int ID {
			get { return (int)Row["ID"]; }
			set { Row["ID"]=value; }
		}
		public DateTime LastUpdated { get { return (DateTime)Row["LastUpdated"]; } }
		public string Code {
			get { return (string)Row["Code"]; }
			// Codes are stored in upper case: setting "ab1" stores "AB1".
			set { Row["Code"]=((value==null)?value:value.ToUpper()); }
		}
		public string ExtCode {
			get { return (string)Row["ExtCode"]; }
			set { Row["ExtCode"]=value; }
		}
		public string Description {
			get { return (string)Row["Description"]; }
			set { Row["Description"]=value; }
		}
		public string ExtendedDescription {
			get { return (string)Row["ExtendedDescription"]; }
			set { Row["ExtendedDescription"]=value; }
		}
		public int Priority {
			get { return (int)Row["Priority"]; }
			set { Row["Priority"]=value; }
		}
		public int Assignment {
			get { return (int)Row["Assignment"]; }
			set {Row["Assignment"]=value; }
		}
		public bool Inactive {
			get { return (bool)Row["Inactive"]; }
			set { Row["Inactive"]=value; }
		}
		internal int TaxGroupId {
			get { return (int)Row["TaxGroupID"]; }
			set { Row["TaxGroupID"]=value; }
		}
		public int TaxID { get { return TaxGroupId; } }
		horItemTax tax;
		private void LoadTax() { 
			int val=this.TaxGroupId;
			if(val!=0) tax=BO.BRule.Shared.ItemTax[val];
			else tax=null;
		}
		/// <summary>
		/// Null or empty text clears the group (ID 0). Other text is trimmed and must match a tax
		/// group with a nonzero ID, or ValidationException is thrown and nothing changes.
		/// </summary>
		public void SetTaxCode(string val) { 
			int id=0;
			if(val!=null && val.Length>0) { horItemTax xo=BO.BRule.Shared.ItemTax[val.Trim()];
				if(xo==null || xo.ID==0) throw new ValidationException(((SessionRMS)BO.BRule.Session).TextRms["MSG_VAL_INVALID"], null);
				id=xo.ID;
			}
			this.SetTaxID(id);
		}
		/// <summary>
		/// Zero clears the group, and a nonzero ID must be found and pass ItemTax.Valid. The column
		/// and the cached tax are set together and only after the check, so TaxCode stays in step
		/// with TaxID.
		/// </summary>
		public void SetTaxID(int val) { 
			horItemTax xo=null;
			if(val!=0) { xo=BO.BRule.Shared.ItemTax[val];
				if(xo==null || !BO.BRule.Shared.ItemTax.Valid(val)) throw new ValidationException(((SessionRMS)BO.BRule.Session).TextRms["MSG_VAL_INVALID"], null);
			}
			this.TaxGroupId=val;
			this.tax=xo;
		}
		public override void CheckModify() {
			// The base checks run first, then a blank Code fails with a message that names the
			// Code field.
			base.CheckModify();
			if(Code!=string.Empty) return;
			throw new ValidationException(((SessionRMS)bo.BRule.Session).TextRms["MSG_NOT_BLANK", new object[]{"Code"}], "Code");
		}
		public string TaxCode {
			get {
				string result;
				if(tax!=null) result=tax.Code;
				else result = string.Empty;
				return result;
			}
		}
	}
}
} // ROOT NAMESPACE
