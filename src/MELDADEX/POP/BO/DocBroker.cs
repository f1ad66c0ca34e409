/*
 * Creates the order, matrix, invoice and receipt documents. Each call returns a new document
 * object bound to the owning BusinessRule and the requested document type.
 */
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.Common;

namespace MELDADEX.POP.BO {
    public class DocBroker {

        private BusinessRule bru;

        /// <summary>
        /// Internal, so only code in this assembly, such as BusinessRule.Init, creates it.
        /// </summary>
        internal DocBroker(BusinessRule br) {
            this.bru = br;
        }

        public soOrder CreateOrder(PurchaseOrderType docType) {
            return new soOrder(this.bru, docType);
        }

        public soMatrix CreateMatrix (PurchaseOrderType docType) {
            return new soMatrix(this.bru, docType);
        }

        public soInvoice CreateInvoice(InvoiceType docType) {
            return new soInvoice(this.bru, docType);
        }

        public soReceipt CreateReceipt(ReceiptType docType) {
            return new soReceipt(this.bru, docType);
        }
    }
}
