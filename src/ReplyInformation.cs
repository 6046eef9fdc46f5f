/*
 * Data shapes that ForumScript parses a board response into: one page of replies plus the total
 * page count.
 */
using System.Collections.Generic;

public class ReplyInformation
{
	public int id;
	public string author;
	public int author_level;
	public string reply;
	public int positive;
	public bool is_best;
}

public class CommunityBoard
{
	public List<ReplyInformation> reply;
	public int total_pages;
}
