/*
 * Carries a user's identity, security level, privilege flags, and over/short and role settings.
 * The values come either from a cashier record or from defaults.
 */
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.BO
{
    public class horUser
    {
        internal int    UserId;
        internal string UserNumber;
        internal string UserName;
        internal int    SecurityLevel;
        internal int    PrivilegeFlags;
        internal string UserTelephone;
        internal string UserEmail;

        public short OverShortLimitType { get; set; }
        public decimal MaxOverShortAmount { get; set; }
        public double MaxOverShortPercent { get; set; }
        public int ManagerRoleID { get; set; }
        public int POSRoleID { get; set; }


        internal horUser(recCashier rec)
        {
            UserId          = rec.ID;
            UserNumber      = rec.Number;
            UserName        = rec.Name;
            SecurityLevel   = rec.SecurityLevel;
            PrivilegeFlags  = rec.Privileges;
            UserTelephone   = rec.Telephone;
            UserEmail       = rec.EmailAddress;

            OverShortLimitType = rec.OverShortLimitType;
            MaxOverShortAmount = rec.MaxOverShortAmount;
            MaxOverShortPercent = rec.MaxOverShortPercent;
            ManagerRoleID = rec.ManagerRoleID;
            POSRoleID = rec.POSRoleID;

        }

        /// <summary>
        /// The default user has ID 0, empty texts, level 0 and privilege flags 512, which
        /// hoLogin.IsAdmin accepts; the over/short and role properties keep their type defaults.
        /// </summary>
        internal horUser()
        {
            UserId=0;
            UserNumber=string.Empty;
            UserName=string.Empty;
            SecurityLevel=0;
            PrivilegeFlags=512;
            UserTelephone=string.Empty;
            UserEmail=string.Empty;
        }

        public int    ID { get { return UserId; } }
        public string Number { get { return UserNumber; } }
        public string Name { get { return UserName; } }
        public string Telephone { get { return UserTelephone; } }
        public string EmailAddress { get { return UserEmail; } }
        public int Privileges { get { return PrivilegeFlags; } }
    }
}
