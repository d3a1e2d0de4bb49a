/*
 * Runs the in-game scene. Awake resets per-match state, prepares the player and audio, loads the
 * ambient clips that match the active mission type, and starts two coroutines: one plays ambient
 * sound, the other watches the connection's round-trip time. Each frame, Update drives the death
 * post-effect and joins a team-invite room once the client is back in the lobby. Pausing or
 * quitting disconnects and returns to the login scene unless iapInProgress is set. StartSoundCross
 * is the signal that makes SoundControl stop the ambient loop and fade in the win or lose clip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

class MapScene : MonoBehaviour
{
    /// <summary>
    /// Static so that it survives across callers. While it is true, a pause keeps the session
    /// instead of tearing it down, and the next resume clears it.
    /// </summary>
    public static bool iapInProgress;
    AudioSource soundEndLevel;
    AudioSource soundFon;
    public static MapScene Instance;
    AudioClip[] ambient;
    SelectedColorPostEffect deathEffect;

    bool isEndLevel;
    bool isWin;
    float musicVolume = 0.2f;

    void Awake()
    {
        Helper.SetCamera(Camera.main);
        EffectPool.Init();
        Instance = this;
        iapInProgress = false;

        Client.Instance.CallServiceType = Client.CallServiceTypeEnum.CallOnlySendOutgoingPacket;
        Client.Instance.Player.Init();
        LocalAccount.Instance.isWinner = false;

        StartCoroutine(CheckPing());
        GUIManager.Instance.IsAfterGameSession = true;

        soundEndLevel = Camera.main.gameObject.AddComponent<AudioSource>();
        soundFon = Camera.main.gameObject.AddComponent<AudioSource>();
        soundFon.volume = musicVolume;
        soundFon.loop = false;

        MapGui.Instance.EndGame = false;

        deathEffect = Camera.main.GetComponent<SelectedColorPostEffect>();

        FunzayManager.Instance.SetOffersAllowed(false);

        // Zombie missions use their own ambient folder; every other mission type shares the
        // general in-game folder.
        if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Zombie)
            ambient = Resources.LoadAll("Sounds/zombie/ambient", typeof(AudioClip)).Cast<AudioClip>().ToArray();
        else
            ambient = Resources.LoadAll("Sounds/ingame_ambient", typeof(AudioClip)).Cast<AudioClip>().ToArray();
        StartCoroutine(SoundControl());
    }

    void Start()
    {
        AnalyticsManager.Instance.LogEvent("ping", "ping", "enter");
    }

    void OnDestroy()
    {
        NpcManager.Instance.StopBots();
    }

    void Update()
    {
        if (!SelectedColorPostEffect.Disabled)
        {
            // The effect is off with progress at 1 unless a started game is running and the local
            // player is dead. In that case progress is moved toward 0 each frame through
            // GUIPlus.Lerp.
            if (Client.Instance.CurrentRoom == null || Client.Instance.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started)
            {
                deathEffect.enabled = false;
                deathEffect.progress = 1;
            }
            else if (!Client.Instance.Player.Alive)
            {
                deathEffect.enabled = true;
                deathEffect.progress = GUIPlus.Lerp(deathEffect.progress, 0, Time.deltaTime);
            }
            else
            {
                deathEffect.enabled = false;
                deathEffect.progress = 1;
            }
        }

        // This check runs every frame, so JoinRoom is called on each frame in which both states
        // still hold.
        if (TeamInviteManager.Instance.State == TeamInviteManager.ManagerStateEnum.Joined 
            && Client.Instance.State == ClientState.JoinedLobby)
        {
            Client.Instance.JoinRoom(TeamInviteManager.Instance.RoomName);
        }
    }

    void OnApplicationQuit()
    {
        // Quitting goes through the same teardown as a pause.
        OnApplicationPause(true);
    }

    void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            if (!MapScene.iapInProgress)
            {
                Client.Instance.Disconnect();
                GameObject.Destroy(GUIManager.Instance.gameObject);
                Application.LoadLevel("login");
            }
        }
        else
        {
            MapScene.iapInProgress = false;
        }
    }

    public void StartSoundCross(bool isEndLevel, bool isWin)
    {
        this.isEndLevel = isEndLevel;
        this.isWin = isWin;
    }

    IEnumerator SoundControl()
    {
        // Options.Sound is read only once, at start. When it is off, neither ambient nor
        // end-of-level sound plays for the whole scene.
        if (Options.Sound)
        {
            while (!isEndLevel)
            {
                // The clip is checked once a second, and a new random ambient clip starts only
                // after the previous one has finished, since loop is off.
                if (!soundFon.isPlaying)
                {
                    soundFon.clip = ambient.GetRandomValue();
                    soundFon.Play();
                }
                yield return new WaitForSeconds(1);
            }

            float fadeDuration = 0.5f;
            soundEndLevel.clip = Loader.GetSound(isWin ? "win" : "lose");
            soundEndLevel.volume = 0;
            soundEndLevel.Play();
            float fade = fadeDuration;
            // This crossfades over 0.5 s in 0.05 s steps. At fade 0.25 the ratio is 0.5, so the
            // ambient volume is 0.1 (half of 0.2) and the end clip is at 0.5. The final values are
            // then set explicitly.
            while (fade > 0)
            {
                soundFon.volume = Mathf.Lerp(0, musicVolume, fade / fadeDuration);
                soundEndLevel.volume = Mathf.Lerp(1, 0, fade / fadeDuration);
                fade -= 0.05f;
                yield return new WaitForSeconds(0.05f);
            }
            soundFon.volume = 0;
            soundEndLevel.volume = 1;
            soundFon.Stop();
        }
        else
            yield break;
    }

    IEnumerator CheckPing()
    {
        var leave = false;
        // Checks begin only after a 10 s grace period.
        yield return new WaitForSeconds(10);
        int c = 0;
        while (Application.isPlaying && !leave)
        {
            float sum = 0;
            // Each round sums ten RoundTripTime samples taken one second apart, so a sum above
            // 2000 means the average sample is above 200.
            for (int i = 0; i < 10; i++)
            {
                sum += Client.Instance.RoundTripTime;
                yield return new WaitForSeconds(1);
            }

            if (sum > 2000)
                c++;
            else
                c = 0;

            // c counts consecutive bad rounds, so the game drops only after four slow rounds in a
            // row, about 40 s. When only one real player is present, the counter is reset instead
            // of leaving.
            if (c > 3)
            {
                if (PhotonProxy.Instance.RealPlayersCount == 1)
                    c = 0;
                else
                {
                    GUIManager.Instance.PingError();
                    leave = true;
                    AnalyticsManager.Instance.LogEvent("ping", "ping", "drop");
                }
            }

            yield return new WaitForSeconds(0.1f);
        }
        yield break;
    }
}
