/*
 * Contract for loading and saving a horMatrix under an integer mode, plus two checks that take an
 * ID, mode, value and no-warning flag and return a double.
 */
namespace MELDADEX.POP.BO {
	public interface biMatrixEdit {
		bool LoadMatrix(horMatrix matrix, int mode);
		bool SaveMatrix(horMatrix matrix, int mode);
		double TestMatrixQty(int ID, int mode, double val, bool nowarning);
		double TestMatrixItem(int ID, int mode, double val, bool nowarning);
	}
}
