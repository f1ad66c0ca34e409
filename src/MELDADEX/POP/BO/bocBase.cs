/*
 * Lets a set of DataRows be walked with foreach, turning each row into a record through the
 * subclass's CreateRecord.
 */
using System.Collections;
using System.Data;

namespace MELDADEX.POP.BO {
public abstract partial class bocBase : IEnumerable {
	internal abstract DataRow[] Rows { get; }
	internal abstract borBase CreateRecord(DataRow row);

	public int Count { get { return Rows.Length; } }

	public IEnumerator GetEnumerator() { return new RecordEnumerator(this); }

	class RecordEnumerator : IEnumerator {//data row enumerator
		bocBase owner;
		DataRow[] rows; int position;
		/// <summary>
		/// Rows is read once here, so the enumerator walks that snapshot array.
		/// </summary>
		public RecordEnumerator(bocBase collection) { owner=collection; rows=owner.Rows; position=-1; }
		public void Reset() { position=-1; }
		public bool MoveNext() {
			position++;
			if(position>=rows.Length) return false;
			return true;
		}
		/// <summary>
		/// Each read of Current makes a new record wrapper.
		/// </summary>
		public object Current { get { borBase record=owner.CreateRecord(rows[position]); return record; } }
	}
}
} // ROOT NAMESPACE
