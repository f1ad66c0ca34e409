/*
 * Two serial number kinds; RMSSerialNumber is zero and thus the default.
 */
namespace MELDADEX.POP.BO {
	public enum boSerialType {
		RMSSerialNumber,
		RRSerialNumber
	}
}
