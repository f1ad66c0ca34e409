namespace MELDADEX.POP.BO {
    /// <summary>
    /// Factory for the jobs (jo*), whose constructors are internal: each call returns a new job on this broker's BusinessRule.
    /// </summary>
    public class JobBroker {
        private BusinessRule _BRule;

        internal JobBroker(BusinessRule br) {
            _BRule = br;
        }

        public joRmsOrder CreateRmsOrder() {
            return new joRmsOrder(_BRule);
        }

        public joSupplierWksh CreateSupplierWksh(boSupplierWksh bo) {
            return new joSupplierWksh(_BRule, bo);
        }

        public joInvWksh CreateInvWksh(boInvoiceWksh bo) {
            return new joInvWksh(_BRule, bo);
        }
    }
}
