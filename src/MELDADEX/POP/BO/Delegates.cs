/*
 * Declares GetRecordCount, a void callback type that takes a single GetRecordCountArg parameter.
 */
using System;
using System.Security.Permissions;
namespace MELDADEX.POP.BO {
	public delegate void GetRecordCount(GetRecordCountArg EventArgs);
}
