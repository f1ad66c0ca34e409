/*
 * Holds the pseudo-column name that marks recomputed amounts in change notifications.
 */
namespace MELDADEX.POP.BO
{
    partial class boInvoice
    {
        public class Text
        {
            public const string RECORD_AMT = "ExtAmount";

            Text()
            {
            }
        }
    }
}
