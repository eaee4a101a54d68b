// The engine's part, scene by scene: builds "Splash" and "Game" as the editor's scenes would hold them, with every
// field the scripts read set and every button wired as shared/JOBS.md lists. Art is a blank placeholder.
using System;
using UnityEngine;
using UnityEngine.UI;
using EZCameraShake;

/// <summary>
/// Each builder runs while Engine.building is set, so AddComponent and SetActive do not call Awake.
/// Every script wakes only after the builder returns, which means each field wired here is already
/// set when any Awake reads it, whatever order the lines below use.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Both obstacle arrays are built from this list in this order, so index i in obstacles and
    /// index i in lowPolyObstacles are the same shape.
    /// </summary>
    public static readonly string[] Shapes = { "K", "C", "D", "U", "S", "H", "X", "A", "W", "Z", "Q", "G", "P", "B" };

    public static void Register()
    {
        // These values are set before any scene is built, so scripts see them from their first
        // Awake.
        Application.version = "1.0.3";
        Application.identifier = "com.studio.colorball";
        Engine.RegisterScene("Splash", Splash);
        Engine.RegisterScene("Game", Game);
    }

    /// <summary>
    /// The object is parented without keeping its world position, so x, y and z are relative to the
    /// parent. With no parent they are world coordinates.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>
    /// Puts each component on a new object of its own with the given name.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component, new() => Make(name, parent).AddComponent<T>();

    /// <summary>
    /// Each button gets its own object with an Image and a Button. Hide relies on both, and the
    /// onClick listener added here is what Host.Click invokes.
    /// </summary>
    static Button Btn(string name, Transform parent, Action onClick)
    {
        var go = Make(name, parent);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// The listeners drop the string they receive and pass the field itself, so handlers read
    /// field.text. Host.Type sets that text before invoking, so the string and the field agree.
    /// </summary>
    static InputField Inp(string name, Transform parent, Action<InputField> onEndEdit, Action<InputField> onValueChanged = null)
    {
        var field = Add<InputField>(name, parent);
        field.onEndEdit.AddListener(_ => onEndEdit(field));
        if (onValueChanged != null) field.onValueChanged.AddListener(_ => onValueChanged(field));
        return field;
    }

    /// <summary>
    /// The Image is the background that Host.Show checks when it lists shown panels.
    /// </summary>
    static GameObject Panel(string name, Transform parent)
    {
        var go = Make(name, parent);
        go.AddComponent<Image>();
        return go;
    }

    // A hidden panel: its shown buttons, images and texts disabled and transparent, as the fades leave them.
    static void Hide(GameObject panel)
    {
        // The chained assignment sets both flags to false, which makes Host.Click refuse these
        // buttons.
        foreach (var b in panel.GetComponentsInChildren<Button>()) b.enabled = b.interactable = false;
        foreach (var i in panel.GetComponentsInChildren<Image>()) { i.enabled = false; i.color.a = 0; }
        // GetComponentsInChildren collects nothing on an inactive panel and skips children whose
        // own activeSelf is false. Anything under such a child keeps its state: btn_submit,
        // inp_review and txt_review on pnl_rate were deactivated before Hide runs, so they stay
        // enabled and visible.
        foreach (var t in panel.GetComponentsInChildren<Text>()) { t.enabled = false; t.color.a = 0; }
    }

    /// <summary>
    /// Builds root → body → trigger. The body holds the Obstacle script, the Rigidbody, the
    /// renderer and a solid collider, and the trigger child holds a trigger collider. Prefab
    /// removes the whole tree from the scene, so only copies made by Instantiate get messages, and
    /// Clone points each copy's rigid at that copy's own Rigidbody.
    /// </summary>
    static GameObject Obstacle(string name)
    {
        var root = Make(name);
        var body = Make("body", root.transform);
        var obstacle = body.AddComponent<Obstacle>();
        obstacle.rigid = body.AddComponent<Rigidbody>();
        body.AddComponent<MeshRenderer>();
        body.AddComponent<Collider>();
        Make("trigger", body.transform).AddComponent<Collider>().isTrigger = true;
        return Engine.Prefab(root);
    }

    static void Splash()
    {
        Make("FirebaseManager").AddComponent<FirebaseManager>();
        Make("QualityController").AddComponent<QualityController>();
        Make("FacebookSDK").AddComponent<FacebookSDK>();
        Make("AdManager").AddComponent<AdManager>();
        // adminIndicator is created inactive and hands only its reference to SceneTransmission.
        var transmission = Make("SceneTransmission").AddComponent<SceneTransmission>();
        transmission.adminIndicator = Make("adminIndicator");
        transmission.adminIndicator.AddComponent<SpriteRenderer>();
        transmission.adminIndicator.SetActive(false);
        var canvas = Make("Canvas").transform;
        // Both tap buttons call SceneTransmission directly; the Splash scene has no other wiring.
        Btn("btn_threeTap", canvas, transmission.OnThreeTapButton);
        Btn("btn_oneTap", canvas, transmission.OnOneTapButton);
    }

    static void Game()
    {
        // The camera sits at z -10, in front of the objects built at z 0.
        var camera = Make("Main Camera", null, 0, 0, -10);
        camera.tag = "MainCamera";
        // The orthographic size is half the visible height: 7.5 × 1920 / 1080 × 0.5 ≈ 6.667, which
        // leaves a visible width of 2 × 6.667 × 1080 / 1920 = 7.5 units.
        camera.AddComponent<Camera>().orthographicSize = 7.5f * Screen.height / Screen.width * 0.5f;
        var cameraController = camera.AddComponent<CameraController>();
        cameraController.rigid = camera.AddComponent<Rigidbody>();
        camera.AddComponent<CameraShaker>();
        // bottomLimit, bottomDestroyer and motionTrigger are children of the camera, and a child's
        // world position is the parent's plus its own, so all three move with the camera.
        cameraController.bottomLimit = Make("bottomLimit", camera.transform).transform;
        cameraController.bottomDestroyer = Make("bottomDestroyer", camera.transform).transform;
        cameraController.bottomDestroyer.gameObject.AddComponent<Collider>().isTrigger = true;
        cameraController.bottomDestroyer.gameObject.AddComponent<ObstacleDestroyer>();
        cameraController.motionTrigger = Make("motionTrigger", camera.transform).transform;
        cameraController.motionTrigger.gameObject.AddComponent<Collider>().isTrigger = true;
        cameraController.motionTrigger.gameObject.AddComponent<MotionTrigger>();
        // lineSpawner sits 8 units above the camera centre, at world (0, 8, -10). Its
        // LevelGenerator reference is set further down, once that object exists.
        var lineSpawner = Make("lineSpawner", camera.transform, 0, 8);
        lineSpawner.AddComponent<Collider2D>();

        var gameManager = Make("GameManager").AddComponent<GameManager>();
        gameManager.cameraController = cameraController;
        // The RateManager sits on the GameManager object itself. The star, rate, submit and review
        // controls below call into it.
        gameManager.rateManager = gameManager.gameObject.AddComponent<RateManager>();
        gameManager.endLevelParticle = Add<ParticleSystem>("endLevelParticle", null);
        var ui = gameManager.uiManager = Make("UIManager").AddComponent<UIManager>();
        var levelGenerator = gameManager.levelGenerator = Make("LevelGenerator").AddComponent<LevelGenerator>();
        lineSpawner.AddComponent<LineSpawner>().levelGenerator = levelGenerator;

        // Each prefab name is "obstacle_" plus the list entry, with "_lowPoly" added for the
        // second set, giving two arrays of equal length.
        levelGenerator.obstacles = Array.ConvertAll(Shapes, s => Obstacle("obstacle_" + s));
        levelGenerator.lowPolyObstacles = Array.ConvertAll(Shapes, s => Obstacle("obstacle_" + s + "_lowPoly"));
        levelGenerator.materials = new[] { new Material(), new Material() };
        levelGenerator.floorMaterial = new Material();
        // The two physic materials are told apart only by their names here.
        levelGenerator.physMats = new[] { new PhysicMaterial { name = "bouncy" }, new PhysicMaterial { name = "stopped" } };
        // The finish line is a trigger carrying EndLevelTrigger; Host.Finish sends it
        // OnTriggerEnter.
        levelGenerator.finishLine = Make("finishLine");
        levelGenerator.finishLine.AddComponent<Collider>().isTrigger = true;
        levelGenerator.finishLine.AddComponent<EndLevelTrigger>();
        // The floor carries only its tag and its position; no collider is added to it.
        Make("floor", null, 0, -7).tag = "Floor";

        // The "Player" tag is what Host.Player, Host.Hit and Host.Finish search for. The Collider
        // added below is the one Host.Finish passes to the trigger.
        var player = Make("Player");
        player.tag = "Player";
        var playerController = levelGenerator.playerController = player.AddComponent<PlayerController>();
        var touch = playerController.touchController = player.AddComponent<NewTouchController>();
        touch.rb = player.AddComponent<Rigidbody>();
        player.AddComponent<MeshRenderer>();
        player.AddComponent<Collider>();
        playerController.playerMaterials = new[] { new Material(), new Material() };
        playerController.flatTrail = Make("flatTrail", player.transform);
        playerController.sprayParticle1 = Make("sprayParticle1", player.transform);
        playerController.sprayParticle2 = Make("sprayParticle2", player.transform);
        var shattered = Make("fracturedBall");
        // Integer division places the four shards at (-0.5, -0.5), (0.5, -0.5), (-0.5, 0.5) and
        // (0.5, 0.5): i % 2 picks the column and i / 2 picks the row.
        for (int i = 0; i < 4; i++) Make("shard" + i, shattered.transform, i % 2 - 0.5f, i / 2 - 0.5f).AddComponent<Rigidbody>();
        playerController.fracturedBallPref = Engine.Prefab(shattered);

        // These texts are TextMesh objects with no parent, so they stand in the world rather than
        // on the canvas.
        var texts = ui.txts = new UIManager.Texts();
        texts.txt_welcome = Add<TextMesh>("txt_welcome", null);
        texts.line25 = Add<TextMesh>("line25", null);
        texts.line50 = Add<TextMesh>("line50", null);
        texts.line75 = Add<TextMesh>("line75", null);
        texts.bestLine = Add<TextMesh>("bestLine", null);
        texts.successRate = Add<TextMesh>("successRate", null);
        texts.line25.text = "25%";
        texts.line50.text = "50%";
        texts.line75.text = "75%";
        // The markers start inactive, which keeps them out of Host.Show's text list until
        // something activates them.
        foreach (var marker in new Component[] { texts.line25, texts.line50, texts.line75, texts.bestLine, texts.successRate }) marker.gameObject.SetActive(false);
        // Only handAnimation is stored in a field; txt_swipe and the two arrows are reached
        // through the hierarchy alone.
        var hand = Make("handGroup");
        ui.handAnimation = Make("handAnimation", hand.transform);
        Make("txt_swipe", hand.transform).AddComponent<TextMesh>();
        Make("arrowLeft", hand.transform);
        Make("arrowRight", hand.transform);

        var canvas = Make("Canvas").transform;
        var panels = ui.panels = new UIManager.Panels();
        var images = ui.imgs = new UIManager.Images();
        var buttons = ui.btns = new UIManager.Buttons();
        // pnl_inGame is made with Make, not Panel, so it has no background Image. img_bar starts
        // empty at fillAmount 0, and Host.Show prints that value as "bar".
        panels.pnl_inGame = Make("pnl_inGame", canvas);
        var bar = Make("bar", panels.pnl_inGame.transform).transform;
        images.img_bar = Add<Image>("img_bar", bar);
        images.img_bar.fillAmount = 0;
        texts.txt_lvlStart = Add<Text>("txt_lvlStart", bar);
        texts.txt_lvlEnd = Add<Text>("txt_lvlEnd", bar);

        // pnl_menu is not passed to Hide, so it starts shown, and its settings button is
        // clickable.
        panels.pnl_menu = Panel("pnl_menu", canvas);
        Btn("btn_settings", panels.pnl_menu.transform, ui.openSettingsPanel);
        texts.txt_csvCode = Add<Text>("txt_csvCode", panels.pnl_menu.transform);

        panels.pnl_settings = Panel("pnl_settings", canvas);
        Btn("btn_closeSettings", panels.pnl_settings.transform, ui.closeSettingsPanel);
        Btn("btn_rateUs", panels.pnl_settings.transform, gameManager.rateManager.Rate);
        buttons.btn_noAds = Btn("btn_noAds", panels.pnl_settings.transform, () => { });
        buttons.btn_restorePurchase = Btn("btn_restorePurchase", panels.pnl_settings.transform, () => { });

        panels.pnl_continue = Panel("pnl_continue", canvas);
        Btn("btn_continue", panels.pnl_continue.transform, gameManager.OnContinueButtonClick);
        // The "No thanks" button closes the continue panel with false. Its label is a Text on a
        // child of the button object.
        var noThanks = Btn("btn_noThanks", panels.pnl_continue.transform, () => ui.closeContinuePanel(false));
        Add<Text>("txt_noThanks", noThanks.transform).text = "No thanks";
        images.img_continueCountDownBar = Add<Image>("img_continueCountDownBar", panels.pnl_continue.transform);
        texts.txt_timer = Add<Text>("txt_timer", panels.pnl_continue.transform);
        texts.txt_continueStage = Add<Text>("txt_continueStage", panels.pnl_continue.transform);

        panels.pnl_restart = Panel("pnl_restart", canvas);
        Btn("btn_restart", panels.pnl_restart.transform, ui.closeRestartPanel);
        texts.txt_restartStage = Add<Text>("txt_restartStage", panels.pnl_restart.transform);

        panels.pnl_gameEnd = Panel("pnl_gameEnd", canvas);
        Btn("btn_gameEnd", panels.pnl_gameEnd.transform, ui.closeEndGamePanel);

        var rate = gameManager.rateManager;
        rate.filledStar = new Sprite { name = "filledStar" };
        rate.emptyStar = new Sprite { name = "emptyStar" };
        panels.pnl_rate = Panel("pnl_rate", canvas);
        rate.starHolder = Make("starHolder", panels.pnl_rate.transform).transform;
        // Five stars are created, named btn_star0 to btn_star4.
        for (int i = 0; i < 5; i++)
        {
            // star is declared, and set to null, inside the loop, so each lambda captures its own
            // variable. It is assigned after Btn returns and read only on click, so clicking
            // btn_star2 passes the third Button.
            Button star = null;
            star = Btn("btn_star" + i, rate.starHolder, () => rate.OnClickStarButton(star));
        }
        buttons.btn_rate = Btn("btn_rate", panels.pnl_rate.transform, rate.OnClickRateButton);
        buttons.btn_submit = Btn("btn_submit", panels.pnl_rate.transform, rate.OnClickSubmitButton);
        Btn("btn_closeRate", panels.pnl_rate.transform, rate.CloseAndroidPopup);
        var inps = ui.inps = new UIManager.InputFields();
        inps.inp_review = Inp("inp_review", panels.pnl_rate.transform, rate.OnInputEndReview, rate.OnInputChangeReview);
        texts.txt_rate = Add<Text>("txt_rate", panels.pnl_rate.transform);
        texts.txt_review = Add<Text>("txt_review", panels.pnl_rate.transform);
        texts.txt_rate.text = "Rate us";
        texts.txt_review.text = "Tell us why";
        // The submit button, review field and review text start inactive, hidden from Host.Find.
        foreach (var review in new Component[] { buttons.btn_submit, inps.inp_review, texts.txt_review }) review.gameObject.SetActive(false);

        images.img_flash = Add<Image>("img_flash", canvas);
        images.img_flash.enabled = false;
        // Only these five panels are hidden. pnl_menu and pnl_inGame stay as built.
        foreach (var panel in new[] { panels.pnl_settings, panels.pnl_continue, panels.pnl_restart, panels.pnl_gameEnd, panels.pnl_rate }) Hide(panel);

        ui.fpsIndicator = Make("fpsIndicator", canvas);
        ui.fpsIndicator.AddComponent<FPSIndicator>();
        var build = Make("BuildManager").AddComponent<BuildManager>();
        build.levelGenerator = levelGenerator;
        // One object serves as ui.buildButton, buttons.btn_buildMode and the image the build
        // manager reads.
        ui.buildButton = Btn("btn_build", canvas, build.BuildButtonOnClick).gameObject;
        buttons.btn_buildMode = ui.buildButton.GetComponent<Button>();
        build.buildButtonImg = ui.buildButton.GetComponent<Image>();
        ui.restartButton = Btn("btn_adminRestart", canvas, gameManager.RestartButtonOnClick).gameObject;
        build.borders = Make("borders", canvas);
        build.buildPanel = Make("buildPanel", canvas);
        var tools = build.buildPanel.transform;
        // The previous-level arrow starts non-interactable. The two arrows pass -1 and +1 to the
        // same handler, while btn_nextLevel has a separate one.
        build.prevLevelButton = Btn("btn_prevLevel", tools, () => build.ArrowButtonsOnClick(-1));
        build.prevLevelButton.interactable = false;
        build.nextLevelButton = Btn("btn_nextArrow", tools, () => build.ArrowButtonsOnClick(1));
        Btn("btn_nextLevel", tools, build.OnButtonClickNextLevel);
        Btn("btn_levelUp", tools, levelGenerator.OnLevelButtonClick);
        // Only the level-number field is stored. The camera-speed and sensitivity fields report
        // through their handlers alone.
        build.levelNoInput = Inp("inp_levelNo", tools, build.OnLevelNoInput);
        Inp("inp_cameraSpeed", tools, build.OnCameraSpeedInput);
        Inp("inp_sensitivity", tools, build.OnSensitivityInput);
        build.appVersionText = Add<Text>("txt_appVersion", tools);
        // These admin objects start inactive, so Host.Click answers "no shown button" for
        // btn_build and btn_adminRestart. buildPanel and borders are not deactivated here.
        foreach (var admin in new[] { ui.fpsIndicator, ui.buildButton, ui.restartButton }) admin.SetActive(false);
    }
}
