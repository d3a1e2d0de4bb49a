/*
 * Keeps a vertical stack of per-player score cards on screen, each a PlayerCardPlane keyed by its
 * GamePlayer, and slides them between hidden, short and full layouts. A caller passes the current
 * player list to UpdateCards, which matches players to cards by Name, creates, refreshes or
 * destroys cards, and then lays them out. Adding or destroying a card sets NeedUpdateCards, so the
 * next layout pass re-sorts sortedCards before placing cards. Layout also computes TablePosition
 * and ArrowPosition and shows the toggle arrow once the cards have settled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerCardsManager : MonoBehaviour
{
    /// <summary>
    /// Target x offset of each card as a fraction of Screen.height, so layout scales with screen
    /// height; with a height of 1000, Short puts cards at x = -320 and Hide at x = -800.
    /// </summary>
    private Dictionary<StateCard, float> positions = new Dictionary<StateCard, float>()
    {
        { StateCard.Hide, -0.8f },
        { StateCard.Short, -0.32f },
        { StateCard.Full,  -0.0f }
    };

    public Dictionary<GamePlayer, PlayerCardPlane> Cards;

    public Rect TablePosition;

    public Rect ArrowPosition;

    public bool NeedUpdateCards { get; set; }

    public enum StateCard
    {
        Short,
        Full,
        Hide
    }

    private StateCard state;

    public StateCard State
    {
        get { return state; }
        set
        {
            // The slide animation is timed from changeTime, so assigning the same state again does
            // not restart it.
            if (value != state)
            {
                changeTime = Time.time;
            }
            state = value;
        }
    }

    private GameObject Arrow;
    private bool needShowArrow;

    private List<KeyValuePair<GamePlayer, PlayerCardPlane>> sortedCards;

    private float changeTime;

    void Awake()
    {
        Cards = new Dictionary<GamePlayer, PlayerCardPlane>();
        SortCards();
        TablePosition = new Rect();
        Arrow = transform.FindChild("ingame_arrow").gameObject;
    }

    public void SetKillStreak(int id, int streak)
    {
        // With no match, FirstOrDefault returns a default pair whose Value is null, so an unknown
        // id does nothing.
        var card = Cards.Where(p => p.Key.ID == id).FirstOrDefault().Value;
        if (card != null)
            card.StreakCount += streak;
    } 

    public void UpdateCards(List<GamePlayer> players)
    {
        // An empty list returns before the removal pass, so existing cards stay when no players
        // are reported.
        if (players.Count == 0)
        {
            return;
        }
        if (Cards.Count > 0)
        {
            foreach (var card in Cards.ToList())
            {
                // Players are matched by Name rather than by reference, so a new GamePlayer object
                // with a known name keeps its card.
                if (!players.Any(p => p.Name == card.Key.Name))
                {
                    RemoveCard(card.Key);
                }
            }
        }

        foreach (var player in players)
        {
            if (!Cards.Any(c => c.Key.Name == player.Name))
            {
                // In Zombie missions bots never get a card, though their stale cards are still
                // removed above.
                if (MissionManager.Instance.ActiveMission != null && MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Zombie)
                {
                    if (!player.IsBot)
                    {
                        AddCard(player);
                    }
                }
                else
                {
                    AddCard(player);
                }
            }
            else
            {
                UpdateCard(player);
            }
        }
        UpdatePositions();
    }

    private void AddCard(GamePlayer player)
    {
        // Cards.Count is read before the new entry is stored, so the first card gets index 0.
        Cards[player] = PlayerCardPlane.InitPlayerCard(player.Name, (string)player.CustomProperties["Head"], Cards.Count, DestroyCard, "0/0/0");
        NeedUpdateCards = true;
    }

    private void UpdateCard(GamePlayer player)
    {
        if (player == null || Client.Instance == null || Client.Instance.CurrentRoom == null)
        {
            return;
        }
        var head = (string) player.CustomProperties["Head"];
        var card = Cards.FirstOrDefault(c => c.Key.Name == player.Name).Value;
        if (card == null)
        {
            return;
        }
        // A dead player keeps the armor icon while the game is stopped, and gets the skull only
        // while the end-game screen is not up.
        if (player.Alive || Client.Instance.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Stopped)
        {
            if (card.CurrentTextureName != head)
            {
                card.SetTextureIcon(Loader.GetTexture("ArmorIcons/" + head));
            }
        }
        else if (!MapGui.Instance.EndGame)
        {
            card.SetTextureIcon(Loader.GetTexture("skull"));
        }
        if (State == StateCard.Full)
        {
            card.KdaText = string.Format("{0}/{1}/{2}", player.Frags.Value, player.Deaths.Value, player.Assists.Value);
        }
        else
        {
            card.KdaText = player.Frags.Value.ToString();
        }
        card.UpdateStreak();
        card.UpdateTeamColor(player.PlayerTeam, player.IsLocal);
    }

    private void RemoveCard(GamePlayer card)
    {
        // Only the game object is destroyed here; the dictionary entry is removed by DestroyCard,
        // the callback given to each card when it is created.
        Destroy(Cards[card].gameObject);
    }

    private void SortCards()
    {
        // In team games the team with more frags goes first, with blue first on a tie.
        if (Client.Instance.CurrentGameType == GameTypeEnum.Team)
        {
            var blueFrags = Cards.Where(p => p.Key.PlayerTeam == BasePlayer.TeamEnum.Blue).Sum(p => p.Key.Frags.Value);
            var redFrags = Cards.Where(p => p.Key.PlayerTeam == BasePlayer.TeamEnum.Red).Sum(p => p.Key.Frags.Value);
            if (blueFrags >= redFrags)
            {
                sortedCards = Cards.OrderBy(c => c.Key.Name).OrderByDescending(c => c.Key.Deaths.Value).OrderBy(c => c.Key.Assists.Value).OrderByDescending(c => c.Key.Frags.Value).OrderBy(c => c.Key.PlayerTeam).ToList();
            }
            else
            {
                sortedCards = Cards.OrderBy(c => c.Key.Name).OrderByDescending(c => c.Key.Deaths.Value).OrderBy(c => c.Key.Assists.Value).OrderByDescending(c => c.Key.Frags.Value).OrderByDescending(c => c.Key.PlayerTeam).ToList();
            }
        }
        else
        {
            sortedCards = Cards.OrderBy(c => c.Key.Name).OrderByDescending(c => c.Key.Deaths.Value).OrderBy(c => c.Key.Assists.Value).OrderByDescending(c => c.Key.Frags.Value).ToList();
        }
    }

    private void UpdatePositions()
    {
        if (NeedUpdateCards)
        {
            SortCards();
            NeedUpdateCards = false;
        }
        // With a screen height of 1000, cards are 120 px square and rows are 81.6 px apart, so
        // card 0 sits at y = 875 and card 1 at y = 793.4.
        var cardSize = Screen.height * 0.125f;
        var size = Screen.height * 0.12f;
        var height = size * 0.68f;

        var prevCard = new KeyValuePair<GamePlayer, PlayerCardPlane>();
        var i = 0;
        foreach (var card in sortedCards)
        {
            // Skips entries whose card object has already been destroyed but is still listed in
            // sortedCards.
            if (card.Value == null || card.Value.transform == null)
                continue;
            if (State != StateCard.Hide && card.Value.transform.localScale == Vector3.zero)
            {
                State = State;
                // A card with zero scale gets its slide timer restarted so that it animates in.
                changeTime = Time.time;
            }
            // Each change of team between neighbouring cards adds a gap of 5% of screen height.
            if(Client.Instance.CurrentGameType == GameTypeEnum.Team && prevCard.Key != null && prevCard.Key.PlayerTeam !=  card.Key.PlayerTeam)
                cardSize += Screen.height*0.05f;
            var position = new Rect(card.Value.Position.x, Screen.height - cardSize - (height * i), size, size);
            // The player name is shown only in Full, once the card is within 10% of screen height
            // of its target x.
            if(State == StateCard.Full && Math.Abs(Screen.height * positions[State] - card.Value.Position.x) < Screen.height * 0.1f)
                card.Value.PlayerNameEnabled(true);
            else
                card.Value.PlayerNameEnabled(false);
            if (State != StateCard.Hide)
            {
                // The interpolation factor stays 0 until 0.1 s × i after the change, which
                // staggers the cards; for card 2 at 0.25 s it is 0.5 × deltaTime × 5.
                position.x = Mathf.Lerp(
                    card.Value.Position.x,
                    Screen.height*positions[State],
                    Mathf.Clamp01((Time.time - changeTime)*10 - i)*Time.deltaTime*5);
            }
            else
            {
                // Hidden cards jump straight to their off-screen x with no animation.
                position.x = Screen.height * positions[State];
            }
            position.y = Mathf.Lerp(card.Value.Position.y, position.y, Time.deltaTime * 10);


            card.Value.Position = new Vector2(position.x, position.y);
            Helper.ScreenToLocal(card.Value.transform, position, -0.99f);
            prevCard = card;
            i += 1;
        }
        // The table height counts every entry in Cards, including ones skipped above, plus 10% of
        // screen height in team games.
        var scoreHeight = Cards.Count*height;
        if (Client.Instance.CurrentGameType == GameTypeEnum.Team)
        {
            scoreHeight += Screen.height*0.1f;
        }
        var tableWidth = 0f;
        if (State == StateCard.Short)
            tableWidth = Screen.height*0.17f;
        else if (State == StateCard.Full)
            tableWidth = Screen.height*0.5f;
        TablePosition = new Rect(0, Screen.height - Screen.height * 0.105f - scoreHeight, tableWidth ,scoreHeight);
        if (State != StateCard.Hide)
        {
            var card = prevCard.Value;
            if (card != null)
            {
                // The arrow appears only once the last placed card has reached its target x after
                // rounding, meaning the slide has finished.
                if (
                    Math.Round(card.Position.x) ==
                    Math.Round(Screen.height*positions[State]))
                {
                    var arrowSize = Screen.height*0.06f;
                    var position = new Rect(TablePosition.xMax,
                        TablePosition.center.y - arrowSize*0.2f, arrowSize,
                        arrowSize);
                    Helper.ScreenToLocal(Arrow.transform, position, -0.99f);
                    var scale = Arrow.transform.localScale;
                    // In Full the x scale is negated so the arrow points the other way.
                    scale.x *= State == StateCard.Short ? 1 : -1;
                    Arrow.transform.localScale = scale;
                    Helper.UpdateEnabled(Arrow.renderer, true);
                    var arrowTouchSize = Screen.height*0.1f;
                    // The touch area is a square 10% of screen height on a side, centred on the
                    // arrow rect's x,y corner.
                    ArrowPosition = new Rect(position.x - arrowTouchSize/2, position.y - arrowTouchSize/2, arrowTouchSize, arrowTouchSize);
                }
                else
                {
                    Helper.UpdateEnabled(Arrow.renderer, false);
                }
            }
        }
        else
        {
            Helper.UpdateEnabled(Arrow.renderer, false);
        }
    }

    public void ShowAllCards(StateCard state)
    {
        State = state;
    }

    private void DestroyCard(PlayerCardPlane card)
    {
        // The flag is set even when the card is not found, which still forces a re-sort on the
        // next layout.
        if (Cards.ContainsValue(card))
        {
            Cards.Remove(Cards.FirstOrDefault(c => c.Value == card).Key);
        }
        NeedUpdateCards = true;
    }

}
