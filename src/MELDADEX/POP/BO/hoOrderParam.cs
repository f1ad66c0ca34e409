/*
 * Returns a supplier's minimum order value in a requested currency, caching the supplier's stored
 * amount and currency in fields so the database is read only when the supplier changes. Amounts
 * stored in a different currency are converted through local currency.
 */
using System.Data;
using System.Data.SqlClient;


namespace MELDADEX.POP.BO
{
	public class hoOrderParam : hoBase
	{
		internal hoOrderParam(BusinessRule br) : base(br) { }

		/// <summary>
		/// Cache key for the fields below; supplier 0 returns 0 before the cache is consulted.
		/// </summary>
		private int _supplierID;
		private int _currencyID;
		private decimal _minOrderAmount;

        public decimal MinOrderAmount(int supplierID, int currencyID)
        {
            decimal fcAmt;
            decimal ret;
            bool recalc;
            DataSet dsOrderParam;
            DataRow drOrderParam;

            if (supplierID == 0)
            {
                ret = 0;
            }
            else
            {
                // Repeated calls for the same supplier reuse the cached amount and currency.
                recalc = (_supplierID != supplierID);
                if (recalc)
                {
                    using (SqlConnection sqlConn = new SqlConnection(((MELDADEX.RMSPOP.Common.SessionRMS)BRule.Session).ConnectionString))
                    {
                        sqlConn.Open();
                        dsOrderParam = BRule.DbApp.DO.Supplier.GetOrderParam(supplierID, sqlConn);
                        _supplierID = supplierID;
                        if (dsOrderParam.Tables[0].Rows.Count > 0)
                        {
                            drOrderParam = dsOrderParam.Tables[0].Rows[0];
                            _currencyID = (int)drOrderParam["CurrencyID"];
                            _minOrderAmount = (decimal)drOrderParam["MinOrderValue"];
                        }
                        else
                        {
                            _currencyID = 0;
                            _minOrderAmount = 0;
                        }
                    }
                }
                if (_currencyID == currencyID)
                {
                    ret = _minOrderAmount;
                }
                else
                {
                    // Cached currency to local, then local to requested; a zero ID skips its step,
                    // so requested 0 with cached 5 converts once.
                    fcAmt = _minOrderAmount;
                    if (_currencyID != 0)
                        fcAmt = BRule.Shared.Currency.ExchangeAmtFCtoLC(_currencyID, fcAmt);
                    if (currencyID != 0)
                        fcAmt = BRule.Shared.Currency.ExchangeAmtLCtoFC(currencyID, fcAmt);
                    ret = fcAmt;
                }
            }
            return ret;
        }
	}
}
