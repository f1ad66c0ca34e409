/*
 * Lists four task values; None is zero, so default(boInvoiceWkshTask) is None.
 */
namespace MELDADEX.POP.BO {
	public enum boInvoiceWkshTask {
		None,
		ItemCost,
		OrderCost,
		OrderCostWithoutInvoice
	}
}
