namespace VelraDor.Models
{
	/// <summary>
	/// TabState for each search type. Only one search can be active at a time.
	/// </summary>
	public enum TabState
	{
		/// <summary>
		/// Location search tab state.
		/// </summary>
		LocationSearch,
		/// <summary>
		/// Address search tab state.
		/// </summary>
		AddressSearch
	}

	/// <summary>
	/// Possible app searching states. This is used to track search type, and prevent tapping of the parent searching unit.
	/// </summary>
	public enum SearchingState
	{
		/// <summary>
		/// The location search is running.
		/// </summary>
		LocationSearching,
		/// <summary>
		/// The address search is running.
		/// </summary>
		AddressSearching,
		/// <summary>
		/// No search is running.
		/// </summary>
		Idle
	}
}
