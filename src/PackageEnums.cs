/// <summary>
/// Currency a shop package is paid with; read by name from server JSON.
/// </summary>
public enum PACKAGE_PRICE_TYPE
{
	GOLD,
	CASH,
	FRIENDSHIP,
}

/// <summary>
/// Shop package state; read by name from server JSON.
/// </summary>
public enum PACKAGE_STATUS_TYPE
{
	DISPLAY,
	SOLDOUT,
	LOCKED,
}
