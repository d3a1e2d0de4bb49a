/*
 * A ladder row that also carries a chat message, its time and a shown flag, with Team and Rating
 * created up front.
 */
using System;

public class ChatRecord : LadderRow, IChatRecord
{
    public ChatRecord()
    {
        Team = new TeamInfo();
        Rating = new RatingInfo();
    }

    public bool IsShowed { get; set; }
    public string Message { get; set; }
    public DateTime Timestamp { get; set; }
}
