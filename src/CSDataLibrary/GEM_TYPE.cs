namespace CSDataLibrary
{
	/// <summary>
	/// Gem colour, parsed from names such as "red" + "_GEM". NONE is 0 like REWARD_TYPE.NONE.
	/// </summary>
	public enum GEM_TYPE
	{
		NONE = 0,
		RED_GEM,
		BLUE_GEM,
		GREEN_GEM,
		YELLOW_GEM,
		GRAY_GEM,
		RAINBOW_GEM,
	}
}
