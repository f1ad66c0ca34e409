/*
 * Defines three internal modes, Incremental, Complete and None, as a plain enum.
 */
using System.Data.SqlClient;

using MELDADEX.RMSPOP.DB;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.BO
{
    internal enum boOrderRmsUpdate
    {
        Incremental,
        Complete,
        None
    }
}
