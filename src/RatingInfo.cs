/*
 * Holds a player's league, division and Elo rating, and computes how much the rating changes after
 * a match.
 */
using UnityEngine;
using System;
using UniLinq;

public class RatingInfo {
    string[] divisions = { string.Empty, "I", "II", "III" };
    public int League { get; set; }
    public int Division { get; set; }
    public float Elo { get; set; }
    public string EloFormated { get { return Mathf.RoundToInt(Elo).ToString(); } }
    public Texture2D Icon { get { return Loader.GetTexture("Divisions/" + League + "_" + Division); } }
    public string RankName { get { return L._("league_" + League) + " " + divisions[Division]; } }
    /// <summary>
    /// Division 1 ranks highest within a league, so League 2, Division 1 gives 3 + 2 = 5.
    /// </summary>
    public int Index { get { return (League - 1) * 3 + (3 - Division); } }
    public float GetEloDelta(float enemyElo, bool isWinner)
    {
        float normalElo = (enemyElo + Elo) / 2;
        // This defaults to the player's own Index. It is replaced by the Index of the ladder band
        // that contains the average of both ratings.
        float gameScore = Index;

        var score = StuffManager.Instance.LadderScores.FirstOrDefault(o => o.IsInInterval(normalElo));
        if (score == null)
        {
        }
        else
        {
            gameScore = score.Index;
        }

        float delta = 0;
        float bet = 6;
        // With gameScore 17 the stake is 6, and with 16 it is 7.2.
        bet *= Mathf.Pow(1.2f, 17 - gameScore);
        // With equal ratings the expected score is 0.5, so the winner gains half the stake and the
        // loser loses half.
        float expect = 1.0f / (1.0f + Mathf.Pow(10, (enemyElo - Elo) / 400));
        
        if (isWinner) {
            delta = bet * (1 - expect);
        } else {
            delta = bet * (0 - expect);
        }

        return delta;
    }
}
