/*
 * Base for level scripts: Awake registers the level as Level.Instance, reads the respawn points
 * and, by the active mission type, adds mission components, sets the NPC mode and builds an
 * on-screen progress panel. Service then keeps that panel placed and updated on each call, so
 * subclasses that override Awake and Service must call the base versions to keep this.
 * OnDrawGizmos and SpecialEvent are empty hooks for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class Level : MonoBehaviour
{
	public Texture2D MaskTexture;

	public Texture2D ShadowTexture;

	public Vector4 MaskVector;

	public GameObject respawnPointsParent;

	/// <summary>
	/// Created only for Zombie missions or missions with more than one action; Service does nothing
	/// while it is null.
	/// </summary>
	private ProgressPanel panel;

	private BossHealthBehaviour bossHealth;

	public static Level Instance
	{
		get;
		protected set;
	}

	public Vector2[] respawnPoints
	{
		get;
		protected set;
	}

	public virtual void Awake()
	{
		Level.Instance = this;
		List<Vector2> list = new List<Vector2>();
		// Each direct child of respawnPointsParent becomes one point; z is dropped.
		foreach (Transform obj in this.respawnPointsParent.transform)
		{
			list.Add(new Vector2(obj.position.x, obj.position.y));
		}
		this.respawnPoints = list.ToArray();
		if (MissionManager.Instance.ActiveMission != null)
		{
			if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Collect)
			{
				base.gameObject.AddComponent<CollectManager>();
			}
			if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Capture)
			{
				base.gameObject.AddComponent<CaptureManager>();
			}
			if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Teamdeatmatch)
			{
				// Team deathmatch and IronShell set a new NPC mode and call Init right away;
				// ranked team deathmatch only adds the score manager.
				NpcManager.Instance.NpcMode = new TdmMode();
				NpcManager.Instance.NpcMode.Init();
				base.gameObject.AddComponent<TeamScoreManager>();
			}
			if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.RankedTDM)
			{
				base.gameObject.AddComponent<TeamScoreManager>();
			}
			if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.IronShell)
			{
				NpcManager.Instance.NpcMode = new IronShellMode();
				NpcManager.Instance.NpcMode.Init();
			}
			if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Zombie)
			{
				// The boss bar starts at y 1000 and the counter at y 100; Service moves whichever
				// one is needed under the camera.
				this.bossHealth = BossHealthBehaviour.Init();
				this.bossHealth.transform.position = new Vector3(0f, 1000f, 0f);
				GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("missions/Counter/prefab")) as GameObject;
				this.panel = gameObject.GetComponent<ProgressPanel>();
				this.panel.Icon.material.mainTexture = Loader.GetTexture("PlayerInterface/zombie_timer");
				// Parenting to the main camera makes the localPosition values set in Service
				// camera-relative.
				gameObject.transform.parent = Camera.main.transform;
				gameObject.transform.position = Vector3.up * 100f;
			}
			else if (MissionManager.Instance.ActiveMission.Mission.ActionCount > 1)
			{
				GameObject gameObject2 = UnityEngine.Object.Instantiate(Resources.Load("missions/progress/panel_prefab")) as GameObject;
				this.panel = gameObject2.GetComponent<ProgressPanel>();
				this.panel.Icon.material.mainTexture = MissionManager.Instance.ActiveMission.Mission.Icon;
				gameObject2.transform.parent = Camera.main.transform;
				gameObject2.transform.position = Vector3.up * 100f;
			}
		}
	}

	public virtual void Service()
	{
		if (this.panel == null)
		{
			return;
		}
		if (GUIManager.Instance.HideInterface)
		{
			// Hiding the interface moves the panel to local y 100 instead of disabling it.
			this.panel.transform.localPosition = new Vector3(0f, 100f, 0f);
			return;
		}
		if (MissionManager.Instance.ActiveMission != null)
		{
			if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Zombie)
			{
				// A Zombie mission's NpcMode is a ZombieMode once the master has joined (GetModeRoom); until
				// then it is null, as GameRoom.Service allows.
				if (NpcManager.Instance.NpcMode == null)
				{
					return;
				}
				BotZombie boss = (NpcManager.Instance.NpcMode as ZombieMode).Boss;
				// With no boss the panel shows the remaining zombies and the boss bar is moved
				// away; once a boss exists the panel is moved away instead.
				if (boss == null)
				{
					this.panel.transform.localScale = Vector3.one * Camera.main.orthographicSize * 0.2f;
					this.panel.transform.localPosition = new Vector3(0f, -Camera.main.orthographicSize * 0.9f, 5f);
					this.panel.Text.text = (NpcManager.Instance.NpcMode as ZombieMode).LeftZombies.ToString();
					this.bossHealth.transform.position = new Vector3(0f, 1000f, 0f);
				}
				else
				{
					this.panel.transform.position = new Vector3(0f, 1000f, 0f);
					// The bar fills as the boss loses health: 300 of 1200 hp left gives 0.75.
					this.bossHealth.Progress = 1f - boss.CurrentHp / boss.MaxHealth;
					this.bossHealth.transform.localScale = Vector3.one * Camera.main.orthographicSize * 0.2f;
					this.bossHealth.transform.localPosition = new Vector3(0f, -Camera.main.orthographicSize * 0.9f, 5f);
				}
			}
			else if (MissionManager.Instance.ActiveMission.Mission.ActionCount > 1)
			{
				// Size and place scale with orthographicSize: at size 5 the panel is scaled 1 and
				// sits 4.5 units below the camera centre, 5 units in front.
				this.panel.transform.localScale = Vector3.one * Camera.main.orthographicSize * 0.2f;
				this.panel.transform.localPosition = new Vector3(0f, -Camera.main.orthographicSize * 0.9f, 5f);
				// The bar takes the remaining share, and the text reads as progress over target,
				// such as 3/10.
				this.panel.Bar.material.SetFloat("_progress", 1f - MissionManager.Instance.ActiveMission.ProgressPercent);
				this.panel.Text.text = string.Concat(new object[]
				{
					MissionManager.Instance.ActiveMission.Progress,
					"/",
					MissionManager.Instance.ActiveMission.Mission.ActionCount
				});
			}
		}
	}

	public virtual void OnDrawGizmos()
	{
	}

	public virtual void SpecialEvent(int id)
	{
	}
}
