/*
 * Holds squad and team invitations and squad members, and converts invitations to and from Photon
 * hashtables keyed by consecutive bytes. In each hashtable, key 1 holds a fixed number that the
 * parse methods do not read, and the fields follow from key 2 in a fixed order. Both sides must
 * use that same order. Times are sent as invariant-culture strings. SquadMember records a player's
 * equipment ids and the time of their last status change.
 */
using System;
using ExitGames.Client.Photon;
using System.Globalization;

public class InviteTeam
{
    public InviteTeam()
    {
        Status = InviteStateEnum.Wait;
    }

    /// <summary>
    /// Unlike the parameterless constructor, this one does not set Status, so it stays at the
    /// enum's default value.
    /// </summary>
    public InviteTeam(int avgLevel, int tier, DateTime time, int teamId, float elo)
    {
        AvgLevel = avgLevel;
        Tier = tier;
        Time = time;
        TeamId = teamId;
        Elo = elo;
    }

    public int AvgLevel { get; private set; }
    public int Tier { get; private set; }
    public DateTime Time { get; private set; }
    public InviteStateEnum Status { get; private set; }
    public int TeamId { get; set; }
    public float Elo { get; set; }

    public void UpdateState(InviteStateEnum state)
    {
        Status = state;
    }

    /// <summary>
    /// The keys run from 1 to 6 because the byte counter is incremented after each use.
    /// </summary>
    public Hashtable GetHastable()
    {
        byte i = 1;
        return new Hashtable()
        {
            {i++, 4},
            {i++, AvgLevel},
            {i++, Tier},
            {i++, Time.ToString(CultureInfo.InvariantCulture)},
            {i++, TeamId},
            {i++, Elo},
        };
    }

    /// <summary>
    /// Reads keys 2 to 6 in the same order GetHastable writes them. Each cast unboxes, so the
    /// stored values must be exactly an int, a string and a float, or an InvalidCastException is
    /// thrown. The result gets the Wait status from the parameterless constructor.
    /// </summary>
    public static InviteTeam ParseHasthable(Hashtable data)
    {
        byte i = 2;
        return new InviteTeam()
        {
            AvgLevel = (int)data[i++],
            Tier = (int)data[i++],
            Time = DateTime.Parse((string)data[i++], CultureInfo.InvariantCulture),
            TeamId = (int)data[i++],
            Elo = (float)data[i++]
        };
    }
}

public class SquadInfo : IChatRecord
{
    public SquadInfo(int sessionId, string from, string to, DateTime time)
    {
        SessionId = sessionId;
        Master = from;
        Target = to;
        Time = time;
        Status = InviteStateEnum.Wait;
    }

    public bool IsShowed { get; set; }

    public int SessionId { get; private set; }
    public string Master { get; private set; }
    public string Target { get; private set; }
    public DateTime Time { get; private set; }
    public InviteStateEnum Status { get; private set; }

    /// <summary>
    /// Key 1 holds the fixed number 2, and keys 2 to 5 carry the session, sender, target and time
    /// that ParseHashtable reads back. Status and IsShowed are not sent, so a parsed invite starts
    /// again at Wait and unshown.
    /// </summary>
    public Hashtable GetHastable()
    {
        return new Hashtable()
        {
            {(byte)1, 2},
            {(byte)2, SessionId},
            {(byte)3, Master},
            {(byte)4, Target},
            {(byte)5, Time.ToString(CultureInfo.InvariantCulture)}
        };
    }

    public void UpdateStatus(InviteStateEnum status)
    {
        Status = status;
    }

    public static SquadInfo ParseHashtable(Hashtable data)
    {
        // Time is written with ToString and read with DateTime.Parse, both using the invariant
        // culture, so the sides agree whatever their regional settings.
        return new SquadInfo((int)data[(byte)2], (string)data[(byte)3], (string)data[(byte)4], DateTime.Parse((string)data[(byte)5], CultureInfo.InvariantCulture));
    }
}

public class SquadMember
{
    private SquadMemberStatus stat;

    /// <summary>
    /// Time starts as the UTC creation time. Leave later overwrites it with the UTC leave time.
    /// </summary>
    public SquadMember()
    {
        Time = System.DateTime.UtcNow;
    }

    public SquadMember(AccountInfo info, SquadMemberStatus status)
        : this()
    {
        Info = info;
        Status = status;
    }

    public AccountInfo Info { get; set; }
    public SquadMemberStatus Status { get { return stat; } set { stat = value; } }
    public System.DateTime Time { get; set; }

    public int GunId { get; set; }
    public int Helm { get; set; }
    public int Body { get; set; }
    public int Legs { get; set; }

    #region methods

    /// <summary>
    /// Records both the leaving status and when it happened, so Time marks the most recent
    /// departure.
    /// </summary>
    public void Leave(SquadMemberStatus leaveStatus)
    {
        Time = System.DateTime.UtcNow;
        Status = leaveStatus;
    }

    /// <summary>
    /// Returns the name followed by the gun, helm, body and legs ids in a fixed order that whoever
    /// reads the array must follow. Info must be set before this is called.
    /// </summary>
    public object[] GetInfo()
    {
        return new object[] { Info.Name, GunId, Helm, Body, Legs };
    }

    #endregion
}
