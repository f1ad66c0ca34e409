/*
 * Holds a licence status that starts as TrialDue and changes only through SetStatus; Registered is
 * true only for the Registered status.
 */
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO
{
    public class hoLicence : hoBase
    {
        LicenceStatus _status;

        internal hoLicence(BusinessRule br)
            : base(br)
        {
            _status = LicenceStatus.TrialDue;
        }

        public LicenceStatus Status { get { return _status; } }

        public bool Registered { get { return _status == LicenceStatus.Registered; } }

        internal void SetStatus(LicenceParam param)
        {
            _status = param.Status;
        }
    }
}
