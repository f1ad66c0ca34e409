/*
 * Runs a supplier worksheet job in two stages. Run(batch) fills the worksheet from the rows its
 * batch query returns. Run() writes each modified worksheet line back to its supplier, changing
 * the one field chosen by the worksheet's task. Both stages open the BusinessRule connection only
 * inside try/finally and report progress in steps of ten percent.
 */
using System.Data;
using MELDADEX.RMSPOP.Common;
namespace MELDADEX.POP.BO {
public class joSupplierWksh : joBaseOne {
	boSupplierWksh worksheet;

	internal joSupplierWksh(BusinessRule br, boSupplierWksh bo) : base(br) {
		// When no worksheet is given, a new one is made on the same BusinessRule.
		if(bo==null) worksheet=new boSupplierWksh(br);
		else worksheet=bo;
	}

	public void CopyTo(boSupplierWksh bo) { bo.Batch(worksheet); }

	public void Run(bohSupplierBatch batch) {
		worksheet.Init(batch);
		// The worksheet is initialised even when there is no query, and in that case it stays
		// unfilled.
		if(batch.Query==null) return;

        DoProgress(0, string.Empty);
		try { worksheet.BRule.OpenConnection();
        DataSet ds=worksheet.DB.LoadSupplier(batch.Query, worksheet.BRule.CN);
        int rec=(ds.Tables.Count>0) ? ds.Tables[0].Rows.Count : 0;
        int iProg=1, iProgIndic=rec/10;
        for(int iRec=0; iRec<rec; iRec++) {
            SupplierWorksheetLoader.ApplyWorksheetSupplier(worksheet, ds.Tables[0].Rows[iRec]);
            // Progress example: with 100 rows the first mark is 10, so 10 is reported at row 9,
            // the mark moves to 20, and 20 is reported at row 19. With fewer than ten rows the
            // mark starts at 0, and every row reports.
            if(iRec>(iProgIndic-2)) {
                DoProgress(iProg*10);
                iProg++;
                iProgIndic=rec*iProg/10;
            }
        }
        } finally { worksheet.BRule.CloseConnection(); }
	}

	public override int MyRun() {
    	return 0;
    }
	public override int Run() {
		int count=worksheet.Suppliers.Count;
		if(count==0) return 0;

        bool b=false;
        int i, iRec, iProgreso, iProgIndic;
        i=0; iRec=0; iProgreso=1; iProgIndic=count/10;
        DoProgress(0, string.Empty);
        boSupplier s=worksheet.BRule.Activator.CreateSupplier();
		try { worksheet.BRule.OpenConnection();
		foreach(boSupplierWksh.borWkshSupplier r in worksheet.Suppliers) {
            if(r.Modified) {
                if(s.Load(r.ID, boSupplierEditMode.Supplier))
                {
                    switch(worksheet.Task)
                    { case boSupplierWkshTask.TaxExempt:
                        s.Current.Purchase.TaxExempt=r.TaxExemptNew;
                        break;
                      case boSupplierWkshTask.MinAmount:
                        s.Current.Purchase.MinOrderValue=r.MinOrderValueNew;
                        break;
                      case boSupplierWkshTask.Inactive:
                        s.Current.Purchase.Inactive=r.InactiveNew;
                        break;
                    }
                    s.Save();
                    i++;
                }
            }
            // Each line is removed once handled. A line whose supplier fails to load is still
            // removed, but it is not saved or counted.
            r.Row.Delete();
            iRec++;
            if(iRec>(iProgIndic-2)) {
                DoProgress(iProgreso*10);
                iProgreso++;
                iProgIndic=count*iProgreso/10;
            }
        }
        b=true;
        } finally { 
        worksheet.BRule.CloseConnection();
        if(b) {
        	worksheet.Clear();
    	} else {
            // On failure the changes are accepted instead of the worksheet being cleared; in
            // Storage, AcceptChanges removes rows marked deleted and keeps the others.
            worksheet.Suppliers.AcceptAll();
            worksheet.Storage.AcceptChanges();
        }
        }
		return i;
	}

	public override int RunReq() { return 0; }
	public override int MyRunReq() { return 0; }
	public override int MyRunReqTO() { return 0; }
}
} // ROOT NAMESPACE
