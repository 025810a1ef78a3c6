namespace ZenriTia.LogicAnalyzer
{
	/// <summary>
	/// Determines if SearchEvents should be gennerated instantly or with a delay
	/// </summary>
	public enum IncrementalMode
	{
		/// <summary>
		/// Generate SearchEvents instantly
		/// </summary>
		Instant,

		/// <summary>
		/// Generate SearchEvents with a delay
		/// </summary>
		Delayed
	}
}
