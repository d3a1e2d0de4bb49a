/*
 * Runs an orbital laser console as a state machine stepped in FixedUpdate. The phases are a
 * cooldown, a connecting phase while players stand at userConsole, a pause while the shot is
 * announced, and a damage phase while the hit animation plays. The float progress is the timer for
 * every phase, so each phase either resets it or carries it over. StartOrbitalHit pauses the
 * machine and has the master client send special event 1. SpecialEvent resets the timer, arms the
 * cooldown and queues the hit animation, which FixedUpdate then watches to apply distance-scaled
 * damage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;


public class OrbitalLaserLevel : Level
{
    public GameObject userConsole;
    public Animation rayAnimation;
    public Transform sphereOfDamage;
    public Renderer indicator;
    public Renderer progressBox;
    public GameObject hitEffect;

    float useDistance = 2f;
    float connectingDuration = 5f;
    float cooldownDuration = 30f;

    float maxDamageDist = 3f;
    float nullDamageDist = 14f;

    string connectingAnima = "wireless";
    string hitAnima = "orbital_laser_action";
    string cancelConnectingAnima = "wireless_stop";
    /// <summary>
    /// Starts true, so the console first waits out a full cooldown before anyone can connect.
    /// </summary>
    bool disabled = true;

    BasePlayer currentUser;
    List<BasePlayer> activeUsers;
    /// <summary>
    /// Players already damaged by the current shot, so each one is hit at most once until
    /// SpecialEvent clears the list.
    /// </summary>
    List<BasePlayer> hittedPlayers;

    AudioSource connectingSound;
    AudioSource laserSound;

    float progress;

    GameObject explosion;
    float explProgress;

    bool paused;

    public override void Awake()
    {
        base.Awake();
        activeUsers = new List<BasePlayer>();
        hittedPlayers = new List<BasePlayer>();

        progressBox.material.SetFloat("_progress", Mathf.Clamp01(progress / connectingDuration));

        connectingSound = Camera.main.gameObject.AddComponent<AudioSource>();
        laserSound = Camera.main.gameObject.AddComponent<AudioSource>();

        connectingSound.clip = Loader.GetSound("progress2");
        laserSound.clip = Loader.GetSound("lasercharge");
    }

    void FixedUpdate()
    {
        // Set by StartOrbitalHit; the whole machine freezes until SpecialEvent clears it.
        if (paused)
        {
            return;
        }

        if (rayAnimation.IsPlaying(hitAnima))
        {
            // SpecialEvent reset progress, so here it counts time since the shot began; the effect
            // and boom sound fire once after 10 s because activeSelf then guards them.
            progress += Time.deltaTime;
            if (progress > 10f && !hitEffect.activeSelf)
            {
                hitEffect.SetActive(true);
                laserSound.Stop();

                EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("laserboom"), 1f);
            }
            indicator.material.SetColor("_color", Color.red);

            Vector3 zone = sphereOfDamage.position;
            zone.z = 0;
            foreach (var player in Client.Instance.Players)
            {
                if (player == null || hittedPlayers.Contains(player) || player.AttachedAvatar == null)
                {
                    continue;
                }
                if (!player.Alive || player.Invulnerable)
                {
                    continue;
                }
                float dist = Vector3.Distance(player.AttachedAvatar.transform.position, zone);
                // Only players within localScale.x of the zone are hit, so the sphere's x scale
                // acts as the damage radius.
                if (dist <= sphereOfDamage.localScale.x)
                {
                    // f is 1 up to maxDamageDist, 0 at nullDamageDist and linear in between: at
                    // dist 8.5, (8.5 - 3) / 11 = 0.5, so half of TotalDurability is dealt.
                    float f = 1f - Mathf.Clamp(dist - maxDamageDist, 0f, nullDamageDist - maxDamageDist) / (nullDamageDist - maxDamageDist);
                    float damage = player.TotalDurability * f;
                    player.TakeDamage(player, damage, BattleDamageTypeEnum.Suicide, false, Vector3.zero);
                    hittedPlayers.Add(player);
                }
            }
        }
        else
            if (disabled)
        {
            // Cooldown: progress keeps counting on from the hit phase, so the 30 s are measured
            // from SpecialEvent, not from the end of the hit animation.
            indicator.material.SetColor("_color", new Color(0, 0, 0, 0));

            progress += Time.deltaTime;
            if (progress > cooldownDuration)
            {
                progress = 0;
                disabled = false;
            }
        }
        else
        {
            // Connecting phase: activeUsers holds alive players within useDistance of the console,
            // drops those who walk away and, below, those no longer in the room.
            foreach (var p in Client.Instance.Players)
            {
                if (p.Alive && p.AttachedAvatar != null && Vector3.Distance(p.AttachedAvatar.transform.position, userConsole.transform.position) < useDistance)
                {
                    if (!activeUsers.Contains(p))
                    {
                        activeUsers.Add(p);
                    }
                }
                else
                {
                    activeUsers.Remove(p);
                }
            }
            activeUsers.RemoveAll(u => !Client.Instance.Players.Contains(u));
            if (activeUsers.Count > 0)
            {
                if (!rayAnimation.IsPlaying(connectingAnima) && !connectingSound.isPlaying)
                {
                    connectingSound.Play();
                    if (Options.Sound)
                    {
                        rayAnimation.Play(connectingAnima);
                    }
                }
                // Only the current user's continuous presence counts; if they leave, progress
                // restarts and the first remaining active user takes over.
                if (currentUser != null && activeUsers.Contains(currentUser))
                {
                    progress += Time.deltaTime;
                    if (progress > connectingDuration)
                    {
                        progress = 0;
                        StartCoroutine(StartOrbitalHit());
                        connectingSound.Stop();
                    }
                    indicator.material.SetColor("_color", Color.blue);
                }
                else
                {
                    progress = 0;
                    currentUser = activeUsers[0];
                    indicator.material.SetColor("_color", Color.green);
                }
            }
            else
            {
                indicator.material.SetColor("_color", Color.green);
                progress = 0;
                rayAnimation.Play(cancelConnectingAnima, PlayMode.StopSameLayer);
                connectingSound.Stop();
            }
            progressBox.material.SetFloat("_progress", Mathf.Clamp01(progress / connectingDuration));
        }
    }

    IEnumerator StartOrbitalHit()
    {
        EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("bwong"), 1f);

        // Freezes FixedUpdate, so no second hit can start while waiting for SpecialEvent.
        paused = true;

        if (Client.Instance.Player.IsMasterClient)
        {
            Client.Instance.SendSpecialEvent(1);
        }

        yield return new WaitForSeconds(2f);

        if (Options.Sound)
        {
            laserSound.Play();
        }
    }


    public override void SpecialEvent(int id)
    {
        // Resets the shared timer so the hit phase and then the cooldown count from now; disabled
        // sends the console into cooldown once the hit animation ends.
        progress = 0f;
        paused = false;
        disabled = true;

        rayAnimation.Play(cancelConnectingAnima);
        rayAnimation.PlayQueued(hitAnima);
        hittedPlayers.Clear();
        hitEffect.SetActive(false);
    }
}
