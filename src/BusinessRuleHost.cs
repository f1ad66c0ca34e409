using MELDADEX.POP.BO;

/// <summary>
/// Base class for Business Rule objects.
/// </summary>
internal class BusinessRuleHost
{
	/// <summary>
	/// Set once by the constructor; derived hosts reach shared services through this.
	/// </summary>
	private BusinessRule				businessRule;

	#region Internal New
	internal BusinessRuleHost(BusinessRule br)
	{
		businessRule = br;
	}
	#endregion

	#region Public Properties
	/// <summary>
	/// The Business Rule object.
	/// </summary>
	public BusinessRule BusinessRule
	{
		get {return businessRule;}
	}
	#endregion
}
