/// <summary>
/// Holds a guild mark id and emblem file name; EMBLEM_PATH puts the emblem name after a fixed
/// texture folder path.
/// </summary>
public class CGuildMarkData
{
	public int id;
	public string emblem;

	public string EMBLEM_PATH
	{
		get
		{
			string path = "othertex/GuildMark/";

			string file = path + emblem;

			return file;
		}
	}
}
