namespace MELDADEX.POP.BO {
/// <summary>
/// Empty base for header objects; only derived types can construct it.
/// </summary>
public abstract class bohBase {
	protected bohBase() { }
}
} // ROOT NAMESPACE
