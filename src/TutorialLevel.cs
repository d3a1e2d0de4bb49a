/*
 * Scripts the tutorial map. StepByStep is one coroutine that moves GUIManager.Instance.Tutorial
 * through its stages, waiting on position, ammo, armor, health or gear state before each next
 * step, and it ends by computing the reward and ending the room. Touch events drive a virtual
 * stick: a touch inside basePosition arms it, dragging stores a clamped offset, and Update turns
 * that offset into movement, aiming or firing on Soul.Instance depending on the stage. OnGUI draws
 * the stick with an animated hint, plus the finger that DoSomething installs while it waits for a
 * button press.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

class TutorialLevel : Level
{
    public Waypoint[] waypoints;

    /// <summary>
    /// Overlay attached to the camera; SetupSelector and DoSomething write a screen position, a
    /// size and a fading colour into its material.
    /// </summary>
    Renderer selector;

    public TrainingDoll dollToExplode;

    /// <summary>
    /// Extra GUI drawing installed by DoSomething for the length of a wait and cleared afterwards;
    /// OnGUI calls it when it is not null.
    /// </summary>
    System.Action fingerDraw;

    /// <summary>
    /// True from a touch that starts inside basePosition until the touch ends or a stage step
    /// clears it.
    /// </summary>
    bool movePressed;
    Rect basePosition;
    /// <summary>
    /// Drag offset from the touch start, at most DirectionDelta long; reset to zero on touch up.
    /// </summary>
    Vector2 inputDirection;

    /// <summary>
    /// Position 0..1 within the one-second hint animation cycle, restarted when the tutorial state
    /// changes.
    /// </summary>
    float animaProgress;
    float changeStateTime;

    TutorialMain.StateEnum prewState;

    TutorialMain.StateEnum State
    {
        get { return GUIManager.Instance.Tutorial.State; }
    }

    /// <summary>
    /// Longest counted drag, 10% of screen height; dividing by it maps a full drag to length 1,
    /// e.g. a 54-pixel drag on a 1080-pixel screen gives 0.5.
    /// </summary>
    float DirectionDelta
    {
        get { return Screen.height * 0.1f; }
    }

    public override void Awake()
    {
        // Registers itself as Level.Instance and uses only the first child of respawnPointsParent
        // as a respawn point.
        Level.Instance = this;

        respawnPoints = new Vector2[] { respawnPointsParent.transform.GetChild(0).transform.position };

        // StartCoroutine runs StepByStep right away up to its first yield, so the weapon switch
        // and gear equipping happen here, before the selector exists.
        StartCoroutine(StepByStep());

        TouchHelper.Instance.OnTouchDownEvent += OnTouchDownEvent;
        TouchHelper.Instance.OnTouchUpEvent += OnTouchUpEvent;
        TouchHelper.Instance.OnDragEvent += OnDragEvent;

        // All waypoints start hidden; MoveTo and StepByStep show them one at a time.
        foreach (var waypoint in waypoints)
        {
            waypoint.gameObject.SetActive(false);
        }

        var _selector = Instantiate(Resources.Load("PlaneButtons/selector/prefab")) as GameObject;
        _selector.transform.parent = Camera.main.transform;
        // The selector sits one unit in front of the camera and, through SetupSelector, starts
        // fully transparent.
        _selector.transform.localPosition = Vector3.forward;
        selector = _selector.GetComponent<Renderer>();

        SetupSelector(Vector2.zero);

        // Initial stick area is a square 20% of screen height tall; Update moves it for each
        // stage.
        float joySize = Screen.height * 0.2f;
        basePosition = new Rect(Screen.width * 0.2f, Screen.height * 0.7f - joySize * 0.5f, joySize, joySize);
    }

    void OnDragEvent(Vector2 pos, int id)
    {
        // The offset from TouchHelper's start position is capped at DirectionDelta; in the grenade
        // stage the vertical part is dropped.
        inputDirection = Vector2.ClampMagnitude(pos.InvertY() - TouchHelper.Instance.StartPos, DirectionDelta);
        if (State == TutorialMain.StateEnum.GrenadeThrow)
        {
            inputDirection.y = 0;
        }
    }

    void OnTouchDownEvent(Vector2 pos, int id)
    {
        if (basePosition.Contains(pos.InvertY()))
        {
            movePressed = true;
        }
    }

    void OnTouchUpEvent(Vector2 pos, int id)
    {
        movePressed = false;

        // A grenade is thrown only on release, and only when the horizontal drag exceeds 0.7 of
        // DirectionDelta: with DirectionDelta 108, a drag of 80 gives 0.74 and throws, while 70
        // gives 0.65 and does not.
        if (State == TutorialMain.StateEnum.GrenadeThrow)
        {
            var vector = inputDirection / DirectionDelta;
            vector.y = 0;

            if (vector.x > 0.7f)
            {
                GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.GrenadeFly);
                Soul.Instance.Throw(vector.normalized, 0);
                WebClient.Instance.CharacterData.PurchasedGears["base_grenade"]--;
            }
        }

        inputDirection = Vector2.zero;
    }

    public override void Service()
    {
    }

    void Update()
    {
        var joySize = Screen.height * 0.2f;

        // Records when the stage changed, so each stage's hint animation starts from its
        // beginning.
        if (prewState != State)
        {
            changeStateTime = Time.time;
            prewState = State;                
        }

        // Wraps elapsed seconds into 0..1; e.g. 2.3 s after a change gives 0.3.
        animaProgress = (Time.time - changeStateTime) % 1f;

        // Movement stages put the stick at the left quarter of the screen, shooting and grenade
        // stages at the right quarter; other stages keep the last rectangle.
        if (State == TutorialMain.StateEnum.MoveToWaypoint1 || State == TutorialMain.StateEnum.MoveToWaypoint2 || State == TutorialMain.StateEnum.MoveToWaypoint3)
        {
            basePosition = new Rect(Screen.width * 0.25f - joySize * 0.5f, Screen.height * 0.7f - joySize * 0.5f, joySize, joySize);
        }
        else
            if (State == TutorialMain.StateEnum.Shoot1 || State == TutorialMain.StateEnum.GrenadeThrow)
        {
            basePosition = new Rect(Screen.width * 0.75f - joySize * 0.5f, Screen.height * 0.7f - joySize * 0.5f, joySize, joySize);
        }

        // Dividing by DirectionDelta gives a vector of length at most 1 before it is handed to
        // Soul.
        var vector = inputDirection / DirectionDelta;
        vector.y *= -1;
        // Input is applied only while a press that began inside the current stick area is held.
        if (movePressed && basePosition.Contains(TouchHelper.Instance.StartPos))
        {
            if (State == TutorialMain.StateEnum.MoveToWaypoint1 || State == TutorialMain.StateEnum.MoveToWaypoint2 || State == TutorialMain.StateEnum.MoveToWaypoint3)
            {
                Soul.Instance.InputVector = vector;
            }

            if (State == TutorialMain.StateEnum.Shoot1)
            {
                vector.y = 0;
                Soul.Instance.ShootingVector = vector;
                // Firing starts only when the horizontal value exceeds 0.7, so only a strong
                // rightward drag shoots.
                Soul.Instance.Shooting = vector.x > 0.7f;
            }

            if (State == TutorialMain.StateEnum.GrenadeThrow)
            {
                vector.y = 0;
                Soul.Instance.ShootingVector = vector.normalized;
            }
        }
        else
            if (State != TutorialMain.StateEnum.Practice1 && State != TutorialMain.StateEnum.Practice2 && State != TutorialMain.StateEnum.GrenadeThrow)
        {
            // Outside the practice and grenade stages, letting go stops movement and firing; in
            // those stages the last values are left as they were.
            Soul.Instance.InputVector = Vector2.zero;
            Soul.Instance.ShootingVector = Vector2.zero;
            Soul.Instance.Shooting = false;
        }

    }

    void OnGUI()
    {
        var joySize = Screen.height * 0.2f;

        // Each stage draws the stick with a hint that slides the knob by up to one stick size per
        // cycle: right for waypoint 1, up-right for 2, down-right for 3, and right for shooting
        // and grenades.
        if (State == TutorialMain.StateEnum.MoveToWaypoint1)
        {
            Vector2 animaPos = new Vector2(joySize * animaProgress, 0);
            DrawStick(animaPos, Loader.GetTexture("PlayerInterface/stick_move"));
        }

        if (State == TutorialMain.StateEnum.MoveToWaypoint2)
        {
            Vector2 animaPos = new Vector2(joySize * animaProgress, -joySize * animaProgress);
            DrawStick(animaPos, Loader.GetTexture("PlayerInterface/stick_move"));
        }

        if (State == TutorialMain.StateEnum.MoveToWaypoint3)
        {
            Vector2 animaPos = new Vector2(joySize * animaProgress, joySize * animaProgress);
            DrawStick(animaPos, Loader.GetTexture("PlayerInterface/stick_move"));
        }

        if (State == TutorialMain.StateEnum.Shoot1)
        {
            Vector2 animaPos = new Vector2(joySize * animaProgress, 0);
            DrawStick(animaPos, Loader.GetTexture("PlayerInterface/stick_shoot"));
        }

        if (State == TutorialMain.StateEnum.GrenadeThrow)
        {
            Vector2 animaPos = new Vector2(joySize * animaProgress, 0);
            DrawStick(animaPos, Loader.GetTexture("PlayerInterface/stick_grenade"));
        }

        if (fingerDraw != null)
        {
            fingerDraw();
        }
    }

    void DrawStick(Vector2 animaPos, Texture2D icon)
    {
        // Draws the background at basePosition, then the knob: under the finger while pressed,
        // otherwise at the hint offset with a finger icon starting at the knob's centre.
        GUI.DrawTexture(basePosition, Loader.GetTexture("PlayerInterface/stick_fon"), ScaleMode.ScaleToFit);

        var joySize = Screen.height * 0.2f;
        if (movePressed)
        {
            // StartPos plus the drag gives the finger position, and the knob rectangle is centred
            // on it.
            var pos = TouchHelper.Instance.StartPos + inputDirection;
            var joyRect = new Rect(pos.x - joySize * 0.5f, pos.y - joySize * 0.5f, joySize, joySize);
            GUI.DrawTexture(joyRect, icon, ScaleMode.ScaleToFit);
        }
        else
        {
            var joyRect = new Rect(basePosition.x + animaPos.x, basePosition.y + animaPos.y, joySize, joySize);
            GUI.DrawTexture(joyRect, icon, ScaleMode.ScaleToFit);

            var anima = new Rect(joyRect.x + joySize * 0.5f, joyRect.y + joySize * 0.5f, Screen.height * 0.2f, Screen.height * 0.2f);
            GUI.DrawTexture(anima, Loader.GetTexture("PlayerInterface/finger"));
        }
    }

    /// <summary>
    /// Runs the whole tutorial in order; each yield on a nested coroutine waits for that step to
    /// finish before the next one begins.
    /// </summary>
    IEnumerator StepByStep()
    {
        Client.Instance.Player.SwitchWeapon(Inventory.SlotEnum.First);
        GUIManager.Instance.Inventory.EquipGear(StuffManager.Instance.Gears.FirstOrDefault(o => o.Key == "base_ammo"));       
        GUIManager.Instance.Inventory.EquipGear(StuffManager.Instance.Gears.FirstOrDefault(o => o.Key == "base_grenade"));       
        GUIManager.Instance.Inventory.EquipGear(StuffManager.Instance.Gears.FirstOrDefault(o => o.Key == "base_health"));

        yield return new WaitForSeconds(1f);

        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 50, TutorialAssistant.PositionTextEnum.Top);
        yield return StartCoroutine(MoveTo(waypoints[0], TutorialMain.StateEnum.MoveToWaypoint1));

        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 60, TutorialAssistant.PositionTextEnum.Top);
        yield return StartCoroutine(MoveTo(waypoints[1], TutorialMain.StateEnum.MoveToWaypoint2));
        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 70, TutorialAssistant.PositionTextEnum.Top);
        yield return StartCoroutine(MoveTo(waypoints[2], TutorialMain.StateEnum.MoveToWaypoint3));

        GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.Shoot1);
        InputControls.ButtonRechargePos = new Vector2(0.6f, 0.7f);
        waypoints[3].gameObject.SetActive(true);
        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 80, TutorialAssistant.PositionTextEnum.Top);

        // Continues only once TotalBullets minus ElapsedBullets of the current gun reaches 7.
        while (Soul.Instance.Player.CurrentGunInfo.Gun.TotalBullets - Soul.Instance.Player.CurrentGunInfo.ElapsedBullets < 7)
        {
            yield return new WaitForFixedUpdate();
        }
        AnalyticsManager.Instance.LogEvent("tutorial", "completion", "shot");
        // Clears the stick so the next stage does not inherit a held press.
        movePressed = false;
        GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.GoodShot);

        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 100, TutorialAssistant.PositionTextEnum.Top);
        yield return new WaitForSeconds(3f);

        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 110, TutorialAssistant.PositionTextEnum.Top);

        // Waits while the gear panel is in its Short state, with the selector and finger pointing
        // at the panel's arrow.
        yield return StartCoroutine(DoSomething(TutorialMain.StateEnum.OpenGears, PlayerInterface.inst.GearButtonManager.ArrowPosition.center, PlayerInterface.inst.GearButtonManager.Arrow.renderer, PlayerInterface.inst.GearButtonManager.Arrow.renderer.material.mainTexture as Texture2D, () => PlayerInterface.inst.GearButtonManager.State == GearButtonsManager.StateEnum.Short));

        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 120, TutorialAssistant.PositionTextEnum.Top);
        var grenadeButton = PlayerInterface.inst.GearButtonManager.Slots[GearItem.SlotEnum.Grenades].Last();
        // Waits until base_grenade is present in PurchasedGears with a nonzero count.
        yield return StartCoroutine(DoSomething(TutorialMain.StateEnum.BuyGrenade, grenadeButton.ScreenPosition.center, grenadeButton.IconRenderer, grenadeButton.IconRenderer.material.mainTexture as Texture2D, () => !WebClient.Instance.CharacterData.PurchasedGears.ContainsKey("base_grenade") || WebClient.Instance.CharacterData.PurchasedGears["base_grenade"] == 0));

        grenadeButton.Select();
        PlayerInterface.inst.GearButtonManager.State = GearButtonsManager.StateEnum.Short;

        AnalyticsManager.Instance.LogEvent("tutorial", "completion", "grenade");

        dollToExplode = waypoints[3].GetComponentInChildren<TrainingDoll>();

        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 130, TutorialAssistant.PositionTextEnum.Top);
        GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.GrenadeThrow);

        // The grenade stage ends only when the player's armor value falls to 90 or below.
        while (Client.Instance.Player.CurrentArmor.Value > 90)
        {
            yield return new WaitForFixedUpdate();
        }
        yield return new WaitForSeconds(1f);

        // Grants one health gear before the heal stage; the wait below lasts while current health
        // is under 100 and ends once it reaches 100.
        WebClient.Instance.CharacterData.PurchasedGears["base_health"] = 1;

        var healButton = PlayerInterface.inst.GearButtonManager.Slots[GearItem.SlotEnum.Heal].Last();
        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 140, TutorialAssistant.PositionTextEnum.Top);

        yield return StartCoroutine(DoSomething(TutorialMain.StateEnum.NeedHeal, healButton.ScreenPosition.center, healButton.IconRenderer, healButton.IconRenderer.material.mainTexture as Texture2D, () => Client.Instance.Player.CurrentHealth.Value < 100));

        AnalyticsManager.Instance.LogEvent("tutorial", "completion", "heal");

        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 150, TutorialAssistant.PositionTextEnum.Top);
        yield return new WaitForSeconds(3f);

        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 160, TutorialAssistant.PositionTextEnum.Top);

        waypoints[3].gameObject.SetActive(false);
        waypoints[4].gameObject.SetActive(true);

        var dolls = waypoints[4].GetComponentsInChildren<TrainingDoll>();

        GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.Practice1);
        yield return new WaitForSeconds(3f);

        if (TutorialAssistant.instance.NeedDraw)
        {
           TutorialAssistant.instance.NeedDraw = false;
        }


        var ammoButton = PlayerInterface.inst.GearButtonManager.Slots[GearItem.SlotEnum.Ammo].First(o => o.Gear.Key == "base_ammo");
        ammoButton.Select();

        // Polls every second, or every two seconds after a refill. The stage switches to
        // Practice1End once every doll is destroyed, which holds at once if there are no dolls,
        // and an empty weapon is refilled automatically.
        while (State != TutorialMain.StateEnum.Practice1End)
        {
            if (dolls.All(o => o.IsDestroyed))
            {
                GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.Practice1End);
            }

            if (Client.Instance.Player.IsEmptyCurrentWeapon())
            {
                Client.Instance.Player.FillClips();
                yield return new WaitForSeconds(1f);
            }
            yield return new WaitForSeconds(1f);
        }

        // After practice the reward is computed, the room paused, the rewards window opened and
        // the game ended, with short waits in between.
        Client.Instance.Player.reward.Calc(MissionManager.Instance.ActiveMission.Mission);

        yield return new WaitForSeconds(2f);

        Client.Instance.CurrentRoom.GameStatus = GameRoom.GameStatusEnum.Paused;

        MapGui.Instance.currentWindow = MapGui.WindowInGame.Rewards;

        yield return new WaitForSeconds(1f);
        Client.Instance.CurrentRoom.OnEndGame();



        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 170, TutorialAssistant.PositionTextEnum.Top);
    }

    /// <summary>
    /// Passes a screen position to the selector shader as fractions, _left = x / width and _top = 1
    /// - y / height; e.g. (480, 270) on 1920x1080 gives 0.25 and 0.75. The colour is reset to fully
    /// transparent.
    /// </summary>
    void SetupSelector(Vector2 screenPos)
    {
        selector.material.SetFloat("_top", 1 - screenPos.y / Screen.height);
        selector.material.SetFloat("_left", screenPos.x / Screen.width);
        selector.material.SetFloat("_size", 0.1f);

        selector.material.SetColor("_color", new Color(0, 0, 0, 0));
    }

    /// <summary>
    /// Shows the target, sets the stage and waits until the avatar is within 0.3 units of the
    /// destination in x and y; it then resets the stage to Init and hides the waypoint half a
    /// second later.
    /// </summary>
    IEnumerator MoveTo(Waypoint target, TutorialMain.StateEnum state)
    {
        target.gameObject.SetActive(true);

        GUIManager.Instance.Tutorial.SetStage(state);

        animaProgress = 0f;

        while (Vector2.Distance(Soul.Instance.transform.position, target.destination.transform.position) > 0.3f)
        {
            yield return new WaitForFixedUpdate();
        }

        GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.Init);
        movePressed = false;

        yield return new WaitForSeconds(0.5f);
        target.gameObject.SetActive(false);
    }

    public delegate bool GetBool();

    /// <summary>
    /// Highlights a UI target and waits while waitWhile returns true. A pulsing finger is drawn at
    /// selectorPos, a blink material is added to blinkTarget, and the selector fades in; afterwards
    /// the finger and blink are removed and the selector fades out.
    /// </summary>
    IEnumerator DoSomething(TutorialMain.StateEnum state, Vector2 selectorPos, Renderer blinkTarget, Texture2D blinkTexture, GetBool waitWhile)
    {
        GUIManager.Instance.Tutorial.SetStage(state);

        animaProgress = 0f;

        SetupSelector(selectorPos);

        fingerDraw = () =>
        {
            var fingerScale = 1f + Mathf.Sin(Time.time * 7f) * 0.05f;
            // A negative width draws the finger mirrored, extending left of selectorPos; y is
            // measured from the bottom of the screen, and the scale pulses by 5% about 1.1 times a
            // second.
            var rect = new Rect(selectorPos.x, Screen.height - selectorPos.y, -Screen.height * 0.2f * fingerScale, Screen.height * 0.2f * fingerScale);
            GUI.DrawTexture(rect, Loader.GetTexture("PlayerInterface/finger"));
        };


        var blink = new Material(GUIManager.Instance.BlinkMaterial);
        blink.mainTexture = blinkTexture;
        // The existing material stays first, and the copied blink material is appended as a second
        // material.
        blinkTarget.materials = new[] { blinkTarget.material, blink };

        yield return new WaitForSeconds(0.5f);
        float alpha = 0;
        while (waitWhile())
        {
            alpha += Time.deltaTime * 0.3f;
            // Alpha grows 0.3 per second, so the overlay reaches its cap of 0.7 after about 3.3 s.
            selector.material.SetColor("_color", new Color(0f, 0f, 0f, Mathf.Clamp01(alpha) * 0.7f));
            yield return new WaitForFixedUpdate();
        }

        fingerDraw = null;

        blinkTarget.materials = new[] { blinkTarget.material };

        // Alpha is not capped while growing, so after a 10 s wait it is 3: the overlay holds at
        // 0.7 for about 2 s, then fades over the last second.
        while (alpha > 0)
        {
            alpha -= Time.deltaTime;
            selector.material.SetColor("_color", new Color(0f, 0f, 0f, Mathf.Clamp01(alpha) * 0.7f));
            yield return new WaitForFixedUpdate();
        }
    }

}
