/// <summary>
/// Internal enum outside any namespace; Unspecified is 0 and so the default, then Primary 1 and
/// Secondary 2.
/// </summary>
internal enum ResultKind {
	Unspecified=0,
	Primary=1,
	Secondary=2
}
