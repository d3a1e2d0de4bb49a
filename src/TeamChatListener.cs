/*
 * Relays team events over Photon Chat as hashtables keyed by bytes counting up from 1: message
 * type at key 1, event at key 2, then the payload, and both callbacks read keys back in that same
 * order. Broadcast events go to a channel named from the player's team id, while kicks and invites
 * go privately to one nickname. Incoming invites collect in TeamInvites, and leave or join events
 * update the cached team or refetch it from the server.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Команды
/// </summary>
public class TeamChatListener : MonoBehaviour
{
    /// <summary>
    /// Экземпляр
    /// </summary>
    public static TeamChatListener Instance { get; set; }

    /// <summary>
    /// Полученные входящие приглашения
    /// </summary>
    public System.Collections.Generic.List<TeamInfo> TeamInvites { get; set; }

    /// <summary>
    /// Имя канала для обмена сообщениями между игроками в команде
    /// </summary>
    public string TeamChannelName { get { return "team_" + WebClient.Instance.CharacterData.ProfileInfo.Team.Id; } }

    /// <summary>
    /// Создать
    /// </summary>
    private void Awake()
    {
        TeamInvites = new System.Collections.Generic.List<TeamInfo>();

        // Both handlers receive every chat message, so each checks the type at key 1 and ignores
        // anything that is not team traffic.
        PhotonChat.Instance.PublishMessageEvent += PublishMessageCallBack;
        PhotonChat.Instance.PrivateMessageEvent += PrivateMessageCallback;

        Instance = this;
    }

    /// <summary>
    /// Подписаться на канал в сети
    /// </summary>
    public void Subscribe()
    {
        PhotonChat.Instance.Subscribe(this.TeamChannelName);
    }

    /// <summary>
    /// Отписаться от канала в сети
    /// </summary>
    public void UnSubscribe()
    {
        PhotonChat.Instance.UnSubscribe(this.TeamChannelName);
    }

    /// <summary>
    /// Входящие сообщения в общий чат
    /// </summary>
    public void PublishMessageCallBack(string channel, string[] senders, object[] messages)
    {
        foreach (var message in messages)
        {
            // The casts below unbox, so each value must arrive as the exact boxed int or string
            // the senders here write; any other numeric type would throw.
            var hash = (ExitGames.Client.Photon.Hashtable)message;

            byte index = 1;

            var messageType = (PhotonChat.MessageTypeEnum)(int)hash[index++];
            if (messageType != PhotonChat.MessageTypeEnum.TeamInfo)
                continue;

            var eventType = (EventEnum)(int)hash[index++];

            switch (eventType)
            {
                case EventEnum.MemberLeave:

                    // A broadcast leave carries the member id, then the name, so a sender must
                    // call SendInfoMessage(EventEnum.MemberLeave, id, name).
                    var idLeave = (int)hash[index++];
                    var nameLeave = (string)hash[index++];

                    // The member is dropped from the cached team locally; if no member has that
                    // id, FirstOrDefault yields null and Remove changes nothing.
                    WebClient.Instance.CharacterData.ProfileInfo.Team.Members.Remove(WebClient.Instance.CharacterData.ProfileInfo.Team.Members.FirstOrDefault(o => o.Id == idLeave));
                    ChatGUI.Instance.AddTeamChatRecord("chat_left", new[] { nameLeave });

                    break;

                case EventEnum.MemberNew:

                    var nameJoin = (string)hash[index++];
                    ChatGUI.Instance.AddTeamChatRecord("chat_joined", new[] { nameJoin });

                    // A joining member is not added locally; the whole team is refetched instead,
                    // which is why MemberNew carries only the name.
                    WebClient.GetSelfTeam();

                    break;

                case EventEnum.InfoChanged:
                    WebClient.GetSelfTeam();
                    break;
            }
        }
    }

    /// <summary>
    /// Входящие приватные сообщения
    /// </summary>
    private void PrivateMessageCallback(string channel, string sender, object message)
    {
        var hash = (ExitGames.Client.Photon.Hashtable)message;

        byte index = 1;

        var messageType = (PhotonChat.MessageTypeEnum)(int)hash[index++];
        if (messageType != PhotonChat.MessageTypeEnum.TeamInfo)
            return;

        var eventType = (EventEnum)(int)hash[index++];

        switch (eventType)
        {
            case EventEnum.InviteRequest:

                // An invite sent under this player's own name is ignored; the five payload values
                // are read in the order SendInviteRequest writes them.
                if (sender != WebClient.Instance.CharacterData.Name)
                {
                    var info = new TeamInfo();
                    info.Id = (int)hash[index++];
                    info.Badge = (int)hash[index++];
                    info.Name = (string)hash[index++];
                    info.Rating.League = (int)hash[index++];
                    info.Rating.Division = (int)hash[index++];

                    this.TeamInvites.Add(info);
                }

                break;

            case EventEnum.MemberLeave:

                // A private MemberLeave is the kick from SendKickMessage and has no payload; it
                // makes this client leave its team unless this player sent it.
                if (sender != WebClient.Instance.CharacterData.ProfileInfo.Name)
                {
                    TeamProfile.Instance.OnLeaveTeam(true);
                }

                break;
        }
    }

    /// <summary>
    /// Отправить информационное сообщение
    /// </summary>
    public void SendInfoMessage(EventEnum eventType, params object[] parametres)
    {
        var message = new ExitGames.Client.Photon.Hashtable();

        byte tag = 1;

        message[tag++] = (int)PhotonChat.MessageTypeEnum.TeamInfo;
        message[tag++] = (int)eventType;

        foreach (var parametr in parametres)
        {
            message[tag++] = parametr;
        }

        PhotonChat.Instance.PublishMessage(this.TeamChannelName, message);
    }

    /// <summary>
    /// Отправить сообщение об кике из команды
    /// </summary>
    public void SendKickMessage(string nickname)
    {
        var message = new ExitGames.Client.Photon.Hashtable();

        byte tag = 1;

        message[tag++] = (int)PhotonChat.MessageTypeEnum.TeamInfo;
        message[tag++] = (int)EventEnum.MemberLeave;

        PhotonChat.Instance.SendPrivateMessage(nickname, message);
    }

    /// <summary>
    /// Отправить сообщение о приглашении на ник
    /// </summary>
    public void SendInviteRequest(string nickname, TeamInfo team)
    {
        var message = new ExitGames.Client.Photon.Hashtable();

        byte tag = 1;

        message[tag++] = (int)PhotonChat.MessageTypeEnum.TeamInfo;
        message[tag++] = (int)EventEnum.InviteRequest;
        message[tag++] = team.Id;
        message[tag++] = team.Badge;
        message[tag++] = team.Name;
        message[tag++] = team.Rating.League;
        message[tag++] = team.Rating.Division;

        PhotonChat.Instance.SendPrivateMessage(nickname, message);
    }

    /// <summary>
    /// Типы сообщений
    /// </summary>
    public enum EventEnum
    {
        /// <summary>
        /// Events travel as ints (Notification 0 through InfoChanged 5), so reordering or inserting
        /// members would make clients misread each other's events.
        /// </summary>
        Notification,
        InviteRequest,
        InviteAccept,
        MemberNew,
        MemberLeave,
        InfoChanged
    }
}
