/*
 * Base for business objects that keep their data in a DataSet built by the subclass's GetSchema
 * and work on its first table. It passes column-change and confirm-action events on to subscribers
 * and releases the DataSet on Dispose, after which any member that touches storage fails.
 */
using System;
using System.Data;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO {
public abstract class boBase : IDisposable {
	BusinessRule br;
	DataSet ds;

    #region CTOR, Schema, Properties
	public abstract DataSet GetSchema();

	internal boBase(BusinessRule br) {
		this.br=br;
		// GetSchema is virtual and runs here, before the derived constructor body, so overrides
		// must not depend on state set there.
		ds=GetSchema();
	}

	public DataSet Storage {
		get { return ds; }
		set { ds=value; }
	}

	public BusinessRule BRule { get { return br; } }
	internal DataTable CurrentTable {
		get {
			DataTable dt=ds.Tables[0];
			if(dt==null) throw new Exception("Invalid storage object.");
			return dt;
		}
	}
	public int RecordCount { get { return CurrentTable.Rows.Count; } }
	public bool HasChanges { get { return ds.HasChanges(); } }
    #endregion

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	ColumnChangeEventHandler ColumnChangeEventHandler;
	public event ColumnChangeEventHandler ColumnChanged {
		add { ColumnChangeEventHandler+=value; }
		remove { ColumnChangeEventHandler-=value; }
	}
	protected virtual void OnColumnChange(string table, string column) {
		if(ColumnChangeEventHandler!=null) ColumnChangeEventHandler(this, new boColumnChangeEventArgs(table, column));
	}

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	ConfirmActionEventHandler ConfirmActionEventHandler;
	public event ConfirmActionEventHandler ConfirmAction {
		add { ConfirmActionEventHandler+=value; }
		remove { ConfirmActionEventHandler-=value; }
	}
	internal virtual void RaiseConfirmAction(boConfirmActionEventArgs args) {
		if(ConfirmActionEventHandler!=null) ConfirmActionEventHandler(this, args);
	}
	/// <summary>
	/// A null list raises nothing; otherwise one ColumnChanged event is raised for each column, in
	/// the order given.
	/// </summary>
	internal void RaiseColumnChanges(string s, params string[] columns) {
		if(columns==null) return;
		for(int n=0; n<columns.Length; n++) { string c=columns[n];
			OnColumnChange(s, c);
		}
	}
	/// <summary>
	/// Removes the rows from every table but keeps the schema.
	/// </summary>
	public virtual void Clear() { ds.Clear(); }
	public void Dispose() {
		ds.Dispose();
		ds=null;
		br=null;
	}
}
} // ROOT NAMESPACE
