/// <summary>
/// Extra depth passed to UtilFunctions.GetLoadingProgress; a network wait uses the plain popup.
/// </summary>
public static class LOADING_TYPE
{
	public const int NETWORK = 0;
}
