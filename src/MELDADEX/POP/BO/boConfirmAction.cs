/*
 * Declares the standard sender-plus-arguments handler signature for events carrying
 * boConfirmActionEventArgs.
 */
namespace MELDADEX.POP.BO {
	public delegate void ConfirmActionEventHandler(object sender, boConfirmActionEventArgs e);
}
