/*
 * Runs the main menu scene. Awake sets up the GUI, the menu music, the hangar model and a
 * coroutine that polls for user data. Start builds the preview doll on the pedestal and registers
 * the instance. Each frame, Update turns and places the pedestal from the GUI's RotateRect, hides
 * it while the wheel window is open, keeps the Photon client connected through the Connector
 * coroutine and follows the music option. SetupTeam swaps the preview for a lineup of squad dolls
 * with a search caption and a shadow overlay, and UpdateSkinItems re-dresses the preview from the
 * inventory and removes that lineup. The static afterBattle flag is read by Awake and Start and
 * set true at the end of Start, so every later load opens Missions and refreshes data first.
 */
using ExitGames.Client.Photon.LoadBalancing;
using PelraRel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharScene : MonoBehaviour {
	/// <summary>
	/// Assigned in Start, not Awake, so it is still unset while Awake callbacks run.
	/// </summary>
	public static CharScene Instance { get; private set; }
	/// <summary>
	/// Null until the first SetupTeam; UpdateSkinItems destroys these dolls and clears the list.
	/// </summary>
	private List<Customizator> squadDolls;
	public Customizator selectedSkin;
	public Transform pedestal;
	private GameObject searchTextObject;
	private GameObject screenShadowObject;
	/// <summary>
	/// Static, so it keeps its value across scene loads; it is false only until the first Start
	/// sets it.
	/// </summary>
	public static bool afterBattle = false;
	private AudioSource menuMusicSource;
	private float testLen;
	/// <summary>
	/// True while Connector runs, so Update never starts a second connection coroutine on top of
	/// it.
	/// </summary>
	private bool isConnecting;
	private GameObject currentHangar;
	/// <summary>
	/// Disconnecting, Disconnected and Uninitialized all count as offline; Update reconnects
	/// whenever this is true and no attempt is running.
	/// </summary>
	private bool PhotonOffline {
		get {
			if (Client.Instance.State == ClientState.Disconnecting || 
				Client.Instance.State == ClientState.Disconnected || 
				Client.Instance.State == ClientState.Uninitialized)
				return true;
			return false;
		}
	}
	
	void OnApplicationPause(bool isPause) {
		// Disconnecting on pause leaves the client offline, so Update's reconnection path picks it
		// up after resume.
		if(isPause) {
			Client.Instance.Disconnect();
		}
	}
	void Awake() {
		Helper.SetCamera(Camera.main);
		WheelWindow.Init();
		GUIManager.Init();
		menuMusicSource = gameObject.AddComponent<AudioSource>();
		menuMusicSource.clip = Loader.GetSound("main_menu");
		menuMusicSource.volume = 1f;
		FacebookPlugin.Instance.Logout();
		UpdateHangar();
		WebClient.GetTopTeams();
		try {
			// Counts purchased guns whose currency type is Hard; one or more unlocks the
			// achievement.
			int rageCount = WebClient.Instance.CharacterData.PurchasedGuns.Select(o => StuffManager.Instance.GetGun(o)).Count(o => o.CurrencyType == CurrencyEnum.Hard);
			if (rageCount > 0)
				Achievements.Unlock("CgkI6crzy40BEAIQFw");
		} catch(Exception ex) {
			Debug.LogError(ex.Message);
		}
		
		// On the very first load this is still false, because Start is what sets it.
		if(afterBattle) {
			GUIManager.Instance.window = GUIManager.WindowEnum.Missions;
		}
		StartCoroutine(GetData());
	}

    /// <summary>
    /// Requests user data, then polls up to 20 times at 0.5 s intervals (about 10 s), stopping as
    /// soon as a non-empty string arrives.
    /// </summary>
    IEnumerator GetData()
    {
        Funzay.RequestUserData();
        string data = string.Empty;
        int c = 0;

        while (String.IsNullOrEmpty(data) && c < 20)
        {
            yield return new WaitForSeconds(0.5f);
            data = Funzay.GetUserData();
            c++;
        }

        if (!String.IsNullOrEmpty(data))
        {
            Dictionary<string, object> values = (Dictionary<string, object>)PelraRel.MiniJSON.Json.Deserialize(data);

            // A missing or null key is skipped, so a stored value is never overwritten with
            // nothing.
            if(values.ContainsKey("email") && values["email"] != null)
                PlayerPrefs.SetString("fz_email", (string)values["email"]);

            if (values.ContainsKey("fbEmail") && values["fbEmail"] != null)
                PlayerPrefs.SetString("fz_fbEmail", (string)values["fbEmail"]);

            PlayerPrefs.Save();
        }
    }
	
	void Start () {
		Instance = this;
		selectedSkin = Customizator.CreateSkin();
		// The preview doll loses its collider and rigidbody and sits at the pedestal's local
		// origin, so it turns with the pedestal.
		Destroy(selectedSkin.collider);
		pedestal = GameObject.Find("pedestal").transform;
		selectedSkin.transform.parent = pedestal.transform;
		selectedSkin.transform.localPosition = Vector3.zero;
		selectedSkin.transform.localRotation = Quaternion.identity;
		// Both shop clips blend on layer 1 instead of replacing lower-layer animation.
		selectedSkin.Animator["idle_on_shop"].blendMode = AnimationBlendMode.Blend;
		selectedSkin.Animator["idle_on_shop"].layer = 1;
		selectedSkin.Animator["melee_on_shop"].blendMode = AnimationBlendMode.Blend;
		selectedSkin.Animator["melee_on_shop"].layer = 1;
		selectedSkin.Animator.Play("idle_on_shop");
		Destroy(selectedSkin.gameObject.rigidbody);
		UpdateSkinItems();
		WebClient.RequestLadder();
		WebClient.GetSelfTeam();

		// After a battle, start events are checked in the data callback whatever its success flag;
		// otherwise they are checked at once.
		if(afterBattle) {
			WebClient.RequestData(delegate(bool success) {
				GUIManager.Instance.CheckStartEvents();
				StuffManager.Instance.UpdateOnReciveAllData();
			});
		} else
			GUIManager.Instance.CheckStartEvents();
		// Set only now, after Awake and the branch above have read it, so later loads take the
		// after-battle path.
		afterBattle = true;
		blackFon = GameObject.Find("blackFon").gameObject;
	}
	
	public void UpdateHangar() {
		Destroy(currentHangar);
		GameObject holder;
		// Premium players get the premium hangar prefab, everyone else the standard one; the old
		// instance is destroyed first.
		if(WebClient.Instance.CharacterData.IsPremiumPlayer) {
			holder = Resources.Load("char_fon/premium_hangar") as GameObject;
		} else {
			holder = Resources.Load("char_fon/standart_hangar") as GameObject;
		}
		currentHangar = Instantiate(holder) as GameObject;
	}
	
	public void ShowCustomSkin(Gun gun, ArmorItem helm, ArmorItem body, ArmorItem legs) {
		selectedSkin.EquipGun(gun);
		selectedSkin.EquipNewItem(helm, false);
		selectedSkin.EquipNewItem(body, false);
		selectedSkin.EquipNewItem(legs, false);
	}
	
	/// <summary>
	/// Destroys any earlier dolls, creates the caption and shadow overlay once, then builds one
	/// dressed doll per non-null member, spread across the screen.
	/// </summary>
	public void SetupTeam(List<SquadMember> infos) {
		if (squadDolls != null) {
			foreach (Customizator doll in squadDolls) {
				Destroy(doll.gameObject);
			}
		}
		if(searchTextObject == null) {
			searchTextObject = Instantiate(Resources.Load("party_scene/wait_prefab")) as GameObject;
			Vector3 textPos = Vector3.zero;
			textPos.x = 0;
			textPos.y = Camera.main.orthographicSize * 0.65f;
			searchTextObject.transform.position = textPos;
			searchTextObject.transform.localScale = Vector3.one * 0.07f;
			searchTextObject.GetComponentInChildren<TextMesh>().text = L._("search_opponent_squad");
		}
		if(screenShadowObject == null) {
			screenShadowObject = Instantiate(Resources.Load("party_scene/screen_shadow_prefab")) as GameObject;
			screenShadowObject.transform.position = new Vector3(0, 0, 1.5f);
		}
		// A copy, so reordering never touches the caller's list.
		List<SquadMember> team = new List<SquadMember>(infos);
		SquadMember self = team.FirstOrDefault(o => o != null && o.Info.Id == WebClient.Instance.CharacterData.ProfileInfo.Id);
		if (self != null) {
			// Moves the local player to the middle: with five members, removing self leaves four
			// and Insert(2) puts self at the centre of five.
			team.Remove(self);
			team.Insert(team.Count / 2, self);
		}
		squadDolls = new List<Customizator>();
		int index = 0;
		// Null entries are skipped without advancing index, but they still count in team.Count
		// when spacing is worked out.
		foreach (var info in team) {
			if (info == null)
				continue;
			Customizator newDoll = Customizator.CreateSkin();
			Destroy(newDoll.collider);
			squadDolls.Add(newDoll);
			newDoll.Animator["idle_on_shop"].blendMode = AnimationBlendMode.Blend;
			newDoll.Animator["idle_on_shop"].layer = 1;
			newDoll.Animator["melee_on_shop"].blendMode = AnimationBlendMode.Blend;
			newDoll.Animator["melee_on_shop"].layer = 1;
			newDoll.Animator.Play("idle_on_shop");
			Gun gun = StuffManager.Instance.Guns.FirstOrDefault(o => o.Id == info.GunId);
			ArmorItem helm = StuffManager.Instance.Armors.FirstOrDefault(o => o.Id == info.Helm && o.Slot == EquipItem.SlotEnum.Headgear);
			ArmorItem body = StuffManager.Instance.Armors.FirstOrDefault(o => o.Id == info.Body && o.Slot == EquipItem.SlotEnum.Body);
			ArmorItem legs = StuffManager.Instance.Armors.FirstOrDefault(o => o.Id == info.Legs && o.Slot == EquipItem.SlotEnum.Legs);
			// Missing or unknown items fall back to the lowest-level item for that slot; First
			// throws if the catalogue has none for a slot.
			if (gun == null) {
				gun = StuffManager.Instance.Guns.OrderBy(o => o.Level).First();
			}
			if (helm == null) {
				helm = StuffManager.Instance.Armors.OrderBy(o => o.Level).First(o => o.Slot == EquipItem.SlotEnum.Headgear);
			}
			if (body == null) {
				body = StuffManager.Instance.Armors.OrderBy(o => o.Level).First(o => o.Slot == EquipItem.SlotEnum.Body);
			}
			if (legs == null) {
				legs = StuffManager.Instance.Armors.OrderBy(o => o.Level).First(o => o.Slot == EquipItem.SlotEnum.Legs);
			}
			
			newDoll.EquipGun(gun);
			newDoll.EquipNewItem(helm, false);
			newDoll.EquipNewItem(body, false);
			newDoll.EquipNewItem(legs, false);
			// Integer division: width 1000 and 3 members give interval 250, so index 0 lands at
			// (250/1000 − 0.5) = −0.25 of the visible world width, index 1 at 0 and index 2 at
			// +0.25, then everything is widened by 1.1.
			float interval = Screen.width / (team.Count + 1);
			Vector3 pos = Vector3.zero;
			pos.x = ((interval + interval * index) / Screen.width - 0.5f) * Camera.main.orthographicSize * Camera.main.aspect * 2;
			pos.x *= 1.1f;
			// Dolls further from centre sit higher (0.23·|x|) and get smaller (scale 1 − 0.2·|x|),
			// which suggests depth.
			pos.y = -0.75f * Camera.main.orthographicSize + 0.001f + Mathf.Abs(pos.x * 0.23f);
			newDoll.transform.position = pos;
			newDoll.transform.localScale = Vector3.one * (1 - Mathf.Abs(pos.x * 0.2f));
			newDoll.transform.rotation = Quaternion.Euler(0, 60, 0);
			GameObject shadowBase = Instantiate(Resources.Load("party_scene/shadow_base")) as GameObject;
			shadowBase.transform.parent = newDoll.transform;
			shadowBase.transform.localPosition = Vector3.zero;
			GameObject textObj = Instantiate(Resources.Load("party_scene/name_prefab")) as GameObject;
			TextMesh text = textObj.GetComponentInChildren<TextMesh>();
			text.text = info.Info.Name;
			textObj.transform.parent = newDoll.transform;
			textObj.transform.localPosition = new Vector3(0, -Camera.main.orthographicSize * 0.15f, 0);
			// The name is placed under the doll in local space first, then its world Z is forced
			// to −2.
			textObj.transform.position = new Vector3(textObj.transform.position.x, textObj.transform.position.y, -2);
			textObj.transform.localScale = Vector3.one * 0.3f;
			index++;
		}
	}

	
	/// <summary>
	/// Equips the first weapon slot and every armor entry on the preview, then removes any squad
	/// lineup and its overlays. Start calls it, and so does Update when the pedestal becomes
	/// visible again.
	/// </summary>
	public void UpdateSkinItems() {
		selectedSkin.EquipGun(GUIManager.Instance.Inventory.Weapon[Inventory.SlotEnum.First]);
		foreach (var armor in GUIManager.Instance.Inventory.Armor) {
			selectedSkin.EquipNewItem(armor.Value, false);
		}
		if (squadDolls != null) {
			foreach (Customizator doll in squadDolls) {
				Destroy(doll.gameObject);
			}
			squadDolls.Clear();
		}

		if (searchTextObject != null) {
			Destroy(searchTextObject);
			searchTextObject = null;
		}
		if (screenShadowObject != null) {
			Destroy(screenShadowObject);
			screenShadowObject = null;
		}
	}
	
	
	GameObject blackFon;
	void Update () {
		if (TouchHelper.Instance.IsSliding && !GUIManager.Instance.message.IsOpened) {
			if (GUIManager.Instance.RotateRect.Contains(TouchHelper.Instance.StartPos)  && !GUIManager.Instance.LockRotate) {
				pedestal.Rotate(Vector3.up, -TouchHelper.Instance.scroll.x);
			}
		}
		// Maps RotateRect's horizontal centre to world X across the orthographic view: a centre at
		// 75% of the screen width gives +0.25 of the view width. Y follows the rect's bottom edge,
		// and scale is 1.4 times the rect's share of the screen height.
		Vector3 pedestalPos = pedestal.parent.position;
		pedestalPos.x = (GUIManager.Instance.RotateRect.center.x / Screen.width - 0.5f) * Camera.main.orthographicSize * Camera.main.aspect * 2;
		pedestalPos.y = -(GUIManager.Instance.RotateRect.yMax / Screen.height) * Camera.main.orthographicSize * 2 + 0.001f;
		pedestal.parent.position = pedestalPos;
		pedestal.localScale = Vector3.one * GUIManager.Instance.RotateRect.height / Screen.height * 1.4f;
		// The pedestal is hidden while the wheel window is open, except in its reward state, and
		// is re-dressed on the frame it comes back.
		bool isWheel = GUIManager.Instance.window == GUIManager.WindowEnum.Wheel && WheelWindow.Instance.status != WheelWindow.StateEnum.Reward;
		bool isPededtalActive = pedestal.gameObject.activeSelf;
		pedestal.gameObject.SetActive(!isWheel);
		if (!isPededtalActive && !isWheel) {
			UpdateSkinItems();
		}
		Helper.UpdateActive(blackFon, isWheel);
		WheelWindow.Instance.Update();
		
		// The client is serviced every frame; a connection attempt starts only when it is offline
		// and none is running.
		if (Client.Instance != null) {
			if (PhotonOffline) {
				if (!isConnecting) {
					StartCoroutine(Connector());
				}
			}
			Client.Instance.Service();
		}
		
		
		if (Options.Music) {
			if (!menuMusicSource.isPlaying)
				menuMusicSource.Play();
		} else {
			if (menuMusicSource.isPlaying)
				menuMusicSource.Stop();
		}
	}
	
	private IEnumerator Connector()
	{
	    // Sets the client's service-call mode to NoCall, then makes up to five one-second rounds,
	    // calling Connect only in rounds where the client is offline, until it reaches
	    // JoinedLobby.
	    Client.Instance.CallServiceType = Client.CallServiceTypeEnum.NoCall;
	    Debug.Log("Connector start");
		isConnecting = true;
		int c = 0;
        while (Client.Instance.State != ClientState.JoinedLobby && c < 5)
        {
            c++;

            if (PhotonOffline)
            {
                Client.Instance.Connect(WebClient.Instance.CharacterData.Name);
            }
            yield return new WaitForSeconds(1f);
        }

        // The outcome is only logged. isConnecting is cleared either way, so Update can start
        // another attempt as soon as it sees the client offline.
        if (c > 3)
        {
            Debug.Log("Connector fail");
        }
        else
        {
            Debug.Log("Connector success");
        }

		isConnecting = false;
	}
}
