/*
 * Loads and holds the current user as a horUser. The user is built from a cashier record fetched
 * by ID, or is the default horUser for ID zero and after a reset.
 */
using MELDADEX.RMSPOP.DB;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.Common;

namespace MELDADEX.POP.BO
{
    public class hoLogin : hoBase
    {
        horUser _user;

        internal hoLogin(BusinessRule br)
            : base(br)
        {
        }

        public horUser User { get { return _user; } }

        /// <summary>
        /// Throws if no user is loaded. The default horUser carries flags 512, so it passes this
        /// test.
        /// </summary>
        public bool IsAdmin { get { return (_user.Privileges & 512) != 0; } }

        internal bool TryLoadUser(int ID)
        {
             // TryLoadUser clears the user first, so a failed lookup leaves User null and returns
             // false. ID 0 always succeeds with the default user.
             _user=null;

            if(ID!=0)
            {
                recCashier rec=BRule.DbRms.Record.GetCashier(ID);

                if(rec != null && rec.ID == ID) 
                    _user=new horUser(rec);
            }
            else
                _user=new horUser();

            return _user != null;
        }

        internal void ResetUser()
        {
            _user=new horUser();
        }
    }
}
