namespace PatSrch
{
	/// <summary>
	/// How GetMonthName writes a month: its first three letters, or the whole name.
	/// </summary>
	public enum enumMonthFormat
	{
		MONTH_SHORT,
		MONTH_LONG
	}
}
