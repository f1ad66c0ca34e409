/*
 * Base record wrapper around one DataRow, with empty validation hooks that subclasses override to
 * throw.
 */
using System.Data;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO {
public abstract class borBase {
	DataRow dr;

	internal borBase(DataRow dr) { this.dr=dr; }
	internal virtual void ReplaceRow(DataRow dr) { this.dr=dr; }

	internal DataRow Row { get { return dr; } }

	public virtual void CheckModify() {}
	public virtual void CheckDelete() {}

	public bool Loaded { get { return (dr!=null); } }
}
} // ROOT NAMESPACE
