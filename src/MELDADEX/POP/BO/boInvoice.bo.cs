/*
 * sorMatrixPointer pairs a title with an index, both set once in the constructor and read only
 * through getters.
 */
using System;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Resources;
using MELDADEX.APP.Core.Shared;
using System.Data.SqlClient;
using MELDADEX.APP.Core.Shared.Reports;
using MELDADEX.APP.Core.Shared.Finance;

namespace MELDADEX.POP.BO
{
    #region sorMatrixPointer class
    internal class sorMatrixPointer
	{
		string _title;
		int _index;
		public sorMatrixPointer(string title, int index)
		{
			_title = title;
			_index = index;
		}
		public string Title
		{
			get {return _title;}
		}
		public int Index
		{
			get {return _index;}
		}
	}
    #endregion
}
