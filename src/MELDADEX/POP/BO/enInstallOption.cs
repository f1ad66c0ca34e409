/*
 * Two values, Install (zero, and so the default) and UnInstall.
 */
namespace MELDADEX.POP.BO {
	public enum enInstallOption {
		Install,
		UnInstall
	}
}
