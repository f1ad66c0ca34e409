/*
 * Adds one supplier to a supplier worksheet. LoadWorksheetSupplier rejects an id already present
 * in bo.Suppliers, reads the supplier from the database, and hands the first returned row to
 * ApplyWorksheetSupplier. That method copies the row into a new worksheet row and seeds the
 * editable New columns from the current values. Unless the batch is manual, it then applies the
 * batch's preset change for its task, and finally it saves.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using MELDADEX.POP.Common.View;
using MELDADEX.POP.DB;
using MELDADEX.POP.BO;
using MELDADEX.POP.BO.Generic;
using MELDADEX.RMSPOP.Forms;
using MELDADEX.RMSPOP.Common;

internal class SupplierWorksheetLoader
{
    private SupplierWorksheetLoader()
    {
    }

    public static Boolean LoadWorksheetSupplier(boSupplierWksh bo, Int32 id)
    {
        // A true result from Suppliers.Load is treated as the id already being in the worksheet,
        // and it is reported as a duplicate before any database access.
        if (bo.Suppliers.Load(id))
        {
            throw new ValidationException(
                ((SessionRMS) bo.BRule.Session).TextRms["MSG_VAL_DUPLICATE"]);
        }

        Boolean result = false;
        using (SqlConnection cn = new SqlConnection(((SessionRMS) bo.BRule.Session).ConnectionString))
        {
            cn.Open();
            DataSet ds = bo.DB.LoadSupplier(id, cn);
            // A result with no tables or no rows returns false without adding anything.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                result = ApplyWorksheetSupplier(bo, ds.Tables[0].Rows[0]);
        }

        return result;
    }

    internal static Boolean ApplyWorksheetSupplier(boSupplierWksh bo, DataRow row)
    {
        if (!bo.Suppliers.AddNew())
            return false;

        boSupplierWksh.borWkshSupplier dr = bo.Suppliers.Current;
        dr.Row.BeginEdit();
        dr.Row["ID"] = row["ID"];
        dr.Row["LastUpdated"] = row["LastUpdated"];
        dr.Row["Code"] = row["Code"];
        dr.Row["AccountNumber"] = row["AccountNumber"];
        dr.Row["SupplierName"] = row["SupplierName"];
        dr.Row["ContactName"] = row["ContactName"];
        dr.Row["Address1"] = row["Address1"];
        dr.Row["Address2"] = row["Address2"];
        dr.Row["City"] = row["City"];
        dr.Row["Zip"] = row["Zip"];
        dr.Row["State"] = row["State"];
        dr.Row["Country"] = row["Country"];
        dr.Row["PhoneNumber"] = row["PhoneNumber"];
        dr.Row["FaxNumber"] = row["FaxNumber"];
        dr.Row["EmailAddress"] = row["EmailAddress"];
        dr.Row["WebPageAddress"] = row["WebPageAddress"];
        dr.Row["TaxNumber"] = row["TaxNumber"];
        dr.Row["CurrencyID"] = row["CurrencyID"];
        // The status columns are copied only when ID2 is non-null, and each value goes into both
        // the current and the New column. TaxGroupID must then hold an Int32 for the unboxing
        // cast: 0 gives TaxExempt false, and 5 gives true.
        if (!Convert.IsDBNull(row["ID2"]))
        {
            dr.Row["Inactive"] = row["Inactive"];
            dr.Row["InactiveNew"] = row["Inactive"];
            dr.Row["TaxExempt"] = ((Int32) row["TaxGroupID"] != 0);
            dr.Row["TaxExemptNew"] = ((Int32) row["TaxGroupID"] != 0);
            dr.Row["MinOrderValue"] = row["MinOrderValue"];
            dr.Row["MinOrderValueNew"] = row["MinOrderValue"];
        }

        bohSupplierBatch batch = bo.CurrentBatch;
        // For a manual batch the New columns keep the copied values. Otherwise only the field that
        // matches batch.Task is overwritten; for example, MinAmount sets MinOrderValueNew to
        // batch.MinOrderValue and leaves the other fields alone.
        if (!batch.ManualUpdate)
        {
            switch (batch.Task)
            {
                case boSupplierWkshTask.TaxExempt:
                    dr.TaxExemptNew = batch.TaxExempt;
                    break;

                case boSupplierWkshTask.MinAmount:
                    dr.MinOrderValueNew = batch.MinOrderValue;
                    break;

                case boSupplierWkshTask.Inactive:
                    dr.InactiveNew = batch.Inactive;
                    break;
            }
        }

        dr.Row.EndEdit();
        // The caller gets whatever Suppliers.Save reports; a failed AddNew has already returned
        // false with nothing copied.
        return bo.Suppliers.Save();
    }
}
