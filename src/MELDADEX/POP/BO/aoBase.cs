/*
 * Base class that keeps the business rule given at construction and exposes it read-only.
 */
namespace MELDADEX.POP.BO
{
    public abstract class aoBase
    {
        private BusinessRule rule;

        internal aoBase(BusinessRule br)
        {
            this.rule = br;
        }

        public BusinessRule BRule
        {
            get { return this.rule; }
        }
    }
}
