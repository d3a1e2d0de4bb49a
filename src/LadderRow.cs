/*
 * Data holder for one ladder row; the constructor creates empty Rating and Team objects so both
 * start non-null.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class LadderRow
{
    public LadderRow()
    {
        Rating = new RatingInfo();
        Team = new TeamInfo();
    }

    public int Id { get; set; }

    public string Name { get; set; }

    public RatingInfo Rating { get; set; }
    public TeamInfo Team { get; set; }

    public int Place { get; set; }
}
