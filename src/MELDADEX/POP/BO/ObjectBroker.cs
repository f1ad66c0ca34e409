/*
 * Acts as a factory that hands out new business objects, each built with the same BusinessRule the
 * broker was created with. Every call constructs a fresh instance, so two calls never return the
 * same object, and nothing is cached, tracked or disposed here.
 */
using System.Data;

using MELDADEX.POP.DB;

namespace MELDADEX.POP.BO
{
    public class ObjectBroker
    {
        /// <summary>
        /// Shared by every object this broker creates; it is set once in the constructor and never
        /// replaced.
        /// </summary>
        private BusinessRule _BRule;

        /// <summary>
        /// Internal, so only code in this assembly can create a broker and choose which
        /// BusinessRule it hands on.
        /// </summary>
        internal ObjectBroker(BusinessRule br)
        {
            _BRule = br;
        }

        public boOrder CreateOrder()
        {
            return new boOrder(_BRule);
        }

        public boReceipt CreateReceipt()
        {
            return new boReceipt(_BRule);
        }

        public boInvoice CreateInvoice()
        {
            return new boInvoice(_BRule);
        }

        public boInvoiceWksh CreateInvoiceWksh()
        {
            return new boInvoiceWksh(_BRule);
        }

        public boSerialNumber CreateSerialNumber()
        {
            return new boSerialNumber(_BRule);
        }

        public boCharge CreateCharge()
        {
            return new boCharge(_BRule);
        }

        public boItem CreateItem()
        {
            return new boItem(_BRule);
        }

        public boSupplier CreateSupplier()
        {
            return new boSupplier(_BRule);
        }

        public boPurchaser CreatePurchaser()
        {
            return new boPurchaser(_BRule);
        }

        public boPayTerm CreatePayTerm()
        {
            return new boPayTerm(_BRule);
        }

        public boShipVia CreateShipVia()
        {
            return new boShipVia(_BRule);
        }

        public boBaseUom CreateBaseUom()
        {
            return new boBaseUom(_BRule);
        }

        /// <summary>
        /// Returns a boGlAccount, even though the method name is shorter than the type name.
        /// </summary>
        public boGlAccount CreateAccount()
        {
            return new boGlAccount(_BRule);
        }

        public boReqWksh CreateReqWksh()
        {
            return new boReqWksh(_BRule);
        }

        public boMatrix CreateMatrix()
        {
            return new boMatrix(_BRule);
        }

        public boInvtWksh CreateInvtWksh()
        {
            return new boInvtWksh(_BRule);
        }

        public boSupplierWksh CreateSupplierWksh()
        {
            return new boSupplierWksh(_BRule);
        }

        /// <summary>
        /// Unlike the other factory methods, this one also passes the caller's DataSet to the new
        /// object along with the BusinessRule.
        /// </summary>
        public boLayout Layout(DataSet ds)
        {
            return new boLayout(ds, _BRule);
        }

        public boAdvItemUpdateWzd AdvanceItemUpdateWizard()
        {
            return new boAdvItemUpdateWzd(_BRule);
        }

        public boBatch CreateBatch()
        {
            return new boBatch(_BRule);
        }

        /// <summary>
        /// Methods without a Create prefix still build a new instance on each call.
        /// </summary>
        public boTransactionOperations TransactionOperations()
        {
            return new boTransactionOperations(_BRule);
        }

        public boDeleteTransactions DeleteTransactions()
        {
            return new boDeleteTransactions(_BRule);
        }

        public boDeleteAuditLogs DeleteAuditLogs()
        {
            return new boDeleteAuditLogs(_BRule);
        }

        public boBackupDatabase BackupDatabase()
        {
            return new boBackupDatabase(_BRule);
        }

        public boReindex ReIndex()
        {
            return new boReindex(_BRule);
        }

        public boChangeCollation ChangeCollation()
        {
            return new boChangeCollation(_BRule);
        }
    }
}
