/*
 * Contract exposing a sign flag, a quantity and a recItemPO, and loading, returning and saving
 * serials through DataTables.
 */
using System.Data;


namespace MELDADEX.POP.BO {
	public interface biSerialNumberEdit {
		bool Positive { get; }
		double Quantity { get; }
		MELDADEX.POP.DB.recItemPO Item { get; }

		bool LoadSerial(DataTable tbl);
		DataTable GetSerial();
		bool SaveSerial(DataTable tbl);
	}
}
