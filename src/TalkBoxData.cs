/// <summary>
/// Holds one talk box entry made of a string id, a vNum and a Key.
/// </summary>
public class TalkBoxData
{
	public string id;
	public int vNum;
	public string Key;
}
