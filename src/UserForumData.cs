using System;

/// <summary>
/// One post of a stage, hero or guild comment board.
/// </summary>
public struct UserForumData
{
	public long Id;
	public long nfguid;
	public string nickname;
	public int level;
	public string content;
	public DateTime createdTime;
	public int likeCount;
	public int dislikeCount;
	public bool isBest;
}

/// <summary>
/// Rating of one board's subject: voters and the summed points.
/// </summary>
public struct UserForumInformation
{
	public long Id;
	public int Point_UserCount;
	public int Point_TotalCount;
}
