/*
 * Holds one team's data, created empty by the constructor and filled from a server XML node by
 * Load. Load resolves ladder entries through StuffManager and merges the member list into existing
 * member objects. PlaceOrder assigns ranking places across a list of teams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Информация о команде
/// </summary>
public class TeamInfo : IChatRecord
{
    /// <summary>
    /// Показывалась ли информация о команде в списке
    /// </summary>
    public bool IsShowed { get; set; }

    /// <summary>
    /// Идентификатор владельца
    /// </summary>
    public int OwnerId { get; set; }

    /// <summary>
    /// Идентификатор
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Существует ли команда
    /// </summary>
    public bool Exist { get { return this.Id != 0; } }

    /// <summary>
    /// Место
    /// </summary>
    public int Place { get; set; }

    /// <summary>
    /// Наименование
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Рейтинг
    /// </summary>
    public RatingInfo Rating { get; set; }

    /// <summary>
    /// Значок
    /// </summary>
    public int Badge { get; set; }

    /// <summary>
    /// Описание
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Дата создания
    /// </summary>
    public DateTime Created { get; set; }

    /// <summary>
    /// Игры
    /// </summary>
    public int Games { get; set; }

    /// <summary>
    /// Победы
    /// </summary>
    public int Wins { get; set; }

    /// <summary>
    /// Минимальный рейтинг игроков
    /// </summary>
    public LadderScore MinimumRating { get; set; }

    /// <summary>
    /// Текущая лига
    /// </summary>
    public LadderScore CurrentLeague { get; set; }

    /// <summary>
    /// Следующая лига
    /// </summary>
    public LadderScore NextLeague { get; set; }

    /// <summary>
    /// Тип вступления в команду
    /// </summary>
    public JoinTypeEnum JoinType { get; set; }

    /// <summary>
    /// Состав
    /// </summary>
    public List<AccountInfo> Members { get; set; }

    /// <summary>
    /// Иконка значка
    /// </summary>
    public Texture2D BadgeIcon { get { return Loader.GetTexture("Badges/" + this.Badge); } }

    /// <summary>
    /// Создать
    /// </summary>
    public TeamInfo()
    {
        Name = string.Empty;
        Rating = new RatingInfo();
        MinimumRating = new LadderScore();
        Members = new List<AccountInfo>();
        // CurrentLeague, NextLeague and Description stay null until Load.
        Created = new DateTime();
    }

    /// <summary>
    /// Загрузить информацию о команде
    /// </summary>
    public void Load(XmlNode node)
    {
        Id = Helper.GetChildInt(node, "id");

        OwnerId = Helper.GetChildInt(node, "owner_id");

        Name = Helper.GetChildStr(node, "name");
        Description = Helper.GetChildStr(node, "description");

        Games = Helper.GetChildInt(node, "lifetime_games");
        Wins = Helper.GetChildInt(node, "lifetime_wins");

        // The rank maps to the first ladder entry whose interval contains it, falling back to the
        // first entry. First throws if LadderScores is empty, so the ladder must be loaded before
        // any team.
        var minScore = StuffManager.Instance.LadderScores.FirstOrDefault(o => o.IsInInterval(Helper.GetChildInt(node, "minimum_rank")));
        this.MinimumRating = minScore == null ? StuffManager.Instance.LadderScores.First() : minScore;

        this.JoinType = (JoinTypeEnum)Helper.GetChildInt(node, "join_type");
        this.Badge = Helper.GetChildInt(node, "badge");
        this.Place = Helper.GetChildInt(node, "place");

        this.Rating.Elo = Helper.GetChildFloat(node, "elo");
        this.Rating.League = Helper.GetChildInt(node, "league");
        this.Rating.Division = Helper.GetChildInt(node, "division");

        this.CurrentLeague = StuffManager.Instance.LadderScores.FirstOrDefault(o => o.League == Rating.League && o.Division == Rating.Division);

        // NextLeague is the entry with the following Index, or null at the top of the ladder; it
        // is looked up only when the league and division match an entry.
        if (this.CurrentLeague != null)
            this.NextLeague = StuffManager.Instance.LadderScores.FirstOrDefault(o => o.Index == this.CurrentLeague.Index + 1);

        DateTime date;
        // Created keeps its earlier value when the date is missing or unparsable; a parsed date is
        // converted to local time.
        if (DateTime.TryParse(Helper.GetChildStr(node, "created"), out date))
            this.Created = date.ToLocalTime();

        // Without a members element the existing list is kept; with one, the list is replaced by
        // exactly the listed members.
        if (node["members"] != null)
        {
            var result = new List<AccountInfo>();

            foreach (XmlNode member in node["members"])
            {
                var memberId = Helper.GetAttrInt(member, "id", 0);

                // An existing AccountInfo with the same id is updated in place rather than
                // replaced, so any other holder of that object sees the new values.
                var profile = this.Members.FirstOrDefault(o => o.Id == memberId);
                if (profile == null)
                {
                    profile = new AccountInfo();
                    profile.Id = memberId;
                }

                profile.Name = member.InnerText;
                profile.Level = Helper.GetAttrInt(member, "level", 0);
                profile.Rating.League = Helper.GetAttrInt(member, "league", 0);
                profile.Rating.Division = Helper.GetAttrInt(member, "division", 0);
                profile.Rating.Elo = Helper.GetAttrFloat(member, "elo");
                profile.Team = this;

                result.Add(profile);
            }

            // Members are ranked by Elo, highest first, and given 1-based places: Elo 1500, 1200
            // and 1800 get places 2, 3 and 1.
            this.Members = new List<AccountInfo>(result.OrderByDescending(o => o.Rating.Elo));

            for (int i = 0; i < this.Members.Count; i++)
            {
                this.Members[i].Place = i + 1;
            }
        }
    }

    /// <summary>
    /// Сформировать порядок мест
    /// </summary>
    public static List<TeamInfo> PlaceOrder(List<TeamInfo> list)
    {
        int place = 1;
        // The second sort is stable, so teams end up ordered by Elo descending, with equal Elo
        // broken by higher Id first. For Id 5 at Elo 1000, Id 9 at Elo 1000 and Id 2 at Elo 1200,
        // places are Id 2 first, Id 9 second and Id 5 third.
        var orderedList = list.OrderByDescending(o => o.Id).OrderByDescending(o => o.Rating.Elo);

        foreach (var item in orderedList)
        {
            item.Place = place++;
        }

        return orderedList.ToList();
    }

    /// <summary>
    /// Тип вступления в команду
    /// </summary>
    public enum JoinTypeEnum
    {
        /// <summary>
        /// Load casts the server's join_type integer, so 0 means any, 1 invite and 2 closed, and
        /// this order must stay fixed.
        /// </summary>
        any,
        invite,
        closed
    }
}
