// The host's part of the game, as Unity's scene files would give it: the scenes built in code (Battle,
// AdvScene, Title), their inspector fields set, the animators' clip events, the objects that live
// across scenes, and Boot() that prepares everything before the first frame. Program and the tests
// both use these. Art is blank placeholder sprites by name.
using System.Collections.Generic;
using Naninovel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Inspector;

public static class Scenes
{
    public const string Battle = "Battle";
    public const string Adv = "AdvScene";
    public const string Title = "Title";

    /// <summary>UnityEngine.Random's seed, so that a run plays the same way every time.</summary>
    public const int Seed = 1234;

    /// <summary>Round length that Battle's GameController gets (its battleDuration field).</summary>
    public const float BattleDuration = 10f;

    // Clip lengths, i.e. when each clip's end event fires (seconds after the state starts).
    public const float FenceClip = 0.5f, IntroClip = 1.5f, ToujouClip = 0.5f, DamageClip = 0.4f,
        ReviveClip = 0.8f, ViewClip = 1.5f;

    // Screen coordinates (pixels, origin bottom-left, 1920x1080) of the LoseSelectView buttons'
    // centres; each button is 480x100, so e.g. Retry covers x 720..1200, y 610..710.
    public static readonly Vector2 RetryButtonAt = new Vector2(960, 660);
    public static readonly Vector2 TitleButtonAt = new Vector2(960, 520);
    public static readonly Vector2 StoryButtonAt = new Vector2(960, 380);
    // The AdvScene's save/load tabs (160x60 each).
    public static readonly Vector2 Tab1At = new Vector2(200, 900);
    public static readonly Vector2 Tab2At = new Vector2(380, 900);

    /// <summary>
    /// Everything before the first input line: a fresh host and Naninovel, the seed, the scene
    /// builders, the objects that live across scenes, the Title scene (the game's first), and the
    /// fence closed as the story closes it before a battle.
    /// </summary>
    public static void Boot()
    {
        Host.Reset();
        Engine.Reset();
        UnityEngine.Random.InitState(Seed);
        Engine.Initialize();
        Register();
        CreatePersistentObjects();
        Host.LoadSceneNow(Title);
        CloseFence();
    }

    public static void Register()
    {
        Host.RegisterScene(Battle, BuildBattle);
        Host.RegisterScene(Adv, BuildAdvScene);
        Host.RegisterScene(Title, BuildTitle);
    }

    /// <summary>AdvController and the transition fence; both keep themselves with DontDestroyOnLoad.</summary>
    public static void CreatePersistentObjects()
    {
        new GameObject("AdvController").AddComponent<AdvController>();

        GameObject fence = MakeCanvas("HensenFence").gameObject;
        Img("Fence", fence.transform, "fence", 0, 0, 1920, 1080);
        Animator animator = Anim(fence, "Opened");
        animator.AddClipEvent("close", FenceClip, "CloseEnd");
        animator.AddClipEvent("open", FenceClip, "OpenCheck");
        Set(fence.AddComponent<HensenFenseControll>(), "animator", animator);
    }

    /// <summary>Closes the fence and runs frames until its close clip has ended.</summary>
    public static void CloseFence()
    {
        HensenFenseControll.Instance.Close();
        for (int i = 0; i < 600 && !HensenFenseControll.Instance.IsClosed; i++) Host.Step(1f / 60);
    }

    /// <summary>Naninovel's title screen is its own UI; the scene holds nothing of the game's.</summary>
    public static void BuildTitle() { }

    public static void BuildAdvScene()
    {
        new GameObject("AdvSceneController").AddComponent<AdvSceneController>();
        Transform canvas = MakeCanvas("Canvas");

        GameObject auto = Img("AutoButton", canvas, "btn_auto", 800, -480, 160, 60).gameObject;
        auto.AddComponent<Button>();
        Text("Label", auto.transform, "AUTO", 0, 0, 160, 60);
        var state = auto.AddComponent<NaninovelScriptPlayerStateGraphic>();
        Set(state, "playerState", NaninovelScriptPlayerStateGraphic.PlayerState.AutoPlay);
        Set(state, "targetGraphics", new Graphic[] { auto.GetComponent<Image>() });
        Set(state, "normalColor", Color.white);
        Set(state, "activeColor", Color.red);

        GameObject tabs = UI("SaveLoadTabs", canvas, 0, 0, 1920, 1080);
        SaveLoadPageTab[] pageTabs =
        {
            SaveLoadTab("Tab1", tabs.transform, Tab1At, "1"),
            SaveLoadTab("Tab2", tabs.transform, Tab2At, "2"),
        };
        // The save/load menu's part: a click on a tab selects its page and deselects the others.
        foreach (SaveLoadPageTab tab in pageTabs)
        {
            tab.Button.onClick.AddListener(() =>
            {
                foreach (SaveLoadPageTab other in pageTabs) other.SetSelected(other == tab);
            });
        }
    }

    private static SaveLoadPageTab SaveLoadTab(string name, Transform parent, Vector2 screen, string label)
    {
        Image image = Img(name, parent, "tab_off", screen.x - 960, screen.y - 540, 160, 60);
        var tab = image.gameObject.AddComponent<SaveLoadPageTab>();
        Set(tab, "tabImage", image);
        Set(tab, "button", image.gameObject.AddComponent<Button>());
        Set(tab, "offSprite", image.sprite);
        Set(tab, "onSprite", Sprite.Placeholder("tab_on"));
        Set(tab, "setSprite", Sprite.Placeholder("tab_set"));
        Text("Label", image.transform, label, 0, 0, 160, 60);
        return tab;
    }

    // ------------------------------------------------------------------------------------------
    // Battle
    // ------------------------------------------------------------------------------------------

    public static void BuildBattle()
    {
        BattlePrefabs prefabs = Prefabs();

        var gc = new GameObject("GameController").AddComponent<GameController>();
        var commandManager = new GameObject("CommandManager").AddComponent<CommandManager>();
        var sfx = new GameObject("SfxPlayControll").AddComponent<SfxPlayControll>();
        new GameObject("BgmPlayControll").AddComponent<BgmPlayControll>();

        Transform canvas = MakeCanvas("Canvas");

        // Background and crowd.
        GameObject bgRoot = UI("BattleBG", canvas, 0, 0, 1920, 1080);
        var bgSet = bgRoot.AddComponent<BattleBGSet>();
        Set(bgSet, "bg", Change(Img("Background", bgRoot.transform, null, 0, 0, 1920, 1080), "bg_street", "bg_school", "bg_riverside"));
        Set(bgSet, "gunsyuu", Change(Img("Gunsyuu", bgRoot.transform, null, 0, -300, 1920, 480), "crowd_students", "crowd_yankees"));
        Animator bgFade = Anim(Img("BGFade", canvas, "bg_fade", 0, 0, 1920, 1080).gameObject, "Idle");

        // Fighters.
        var player = Fighter<PlayerAttackControll>("Player", canvas, -560, sfx, out Animator playerIntro);
        var enemy = Fighter<YankeeAttackCycle>("Enemy", canvas, 560, sfx, out Animator enemyIntro);
        Set(player, "commandManager", commandManager);
        Set(enemy, "minSkillInterval", 2.0f);
        Set(enemy, "maxSkillInterval", 3.5f);

        // HUD: HP, names, faces, special gauges, time gauge (the intro's UI animator).
        GameObject hud = UI("HUD", canvas, 0, 0, 1920, 1080);
        Animator hudAnimator = Anim(hud, "Idle");
        Set(player, "hpGuage", HpBar("PlayerHP", hud.transform, -520));
        Set(enemy, "hpGuage", HpBar("EnemyHP", hud.transform, 520));
        Image playerName = Img("PlayerName", hud.transform, null, -700, 400, 240, 60);
        Image enemyName = Img("EnemyName", hud.transform, null, 700, 400, 240, 60);
        Image playerFace = Img("PlayerFace", hud.transform, null, -880, 460, 100, 100);
        Image enemyFace = Img("EnemyFace", hud.transform, null, 880, 460, 100, 100);
        HissatuGuage playerHissatu = Hissatu("PlayerHissatu", hud.transform, -620);
        HissatuGuage enemyHissatu = Hissatu("EnemyHissatu", hud.transform, 620);
        TimeGuageController timeGuage = TimeGuage(hud.transform);

        // Attack / defence values beside each fighter, with the icons of the skills used this round.
        KougekiChiController playerKc = Kougekichi("PlayerKougekichi", canvas, -250, prefabs.commandIcon);
        KougekiChiController enemyKc = Kougekichi("EnemyKougekichi", canvas, 250, prefabs.commandIcon);
        Set(player, "kougekichiController", playerKc);
        Set(enemy, "kougekichiController", enemyKc);

        // Punch marks: four rows, the player's grow right to left, the enemy's left to right.
        GameObject marks = UI("PunchMarks", canvas, 0, 150, 1200, 200);
        var markController = marks.AddComponent<PunchMarkController>();
        Set(markController, "playerAttackLine", MarkLine("PlayerAttackLine", marks.transform, -310, 40, prefabs.mark));
        Set(markController, "playerDefenseLine", MarkLine("PlayerDefenseLine", marks.transform, -310, -40, prefabs.mark));
        Set(markController, "enemyAttackLine", MarkLine("EnemyAttackLine", marks.transform, 310, 40, prefabs.mark));
        Set(markController, "enemyDefenseLine", MarkLine("EnemyDefenseLine", marks.transform, 310, -40, prefabs.mark));
        Set(markController, "punchMarkAtkEffectPrefab", prefabs.atkEffect);
        Set(markController, "punchMarkDefEffectPrefab", prefabs.defEffect);
        Set(markController, "punchMarkAttackShootEffectPrefab", prefabs.shootEffect);
        Set(markController, "punchMarkEffectParent", UI("MarkEffects", marks.transform, 0, 0, 1200, 200).transform);

        // Hits flying at the fighters, with their sound words.
        GameObject attackEffects = UI("AttackEffects", canvas, 0, 0, 1920, 1080);
        var attackEffect = attackEffects.AddComponent<AttackEffectController>();
        Set(attackEffect, "kakimojiPrefab", prefabs.kakimoji);
        Set(attackEffect, "playerHitPoint", UI("PlayerHitPoint", attackEffects.transform, -560, 0, 10, 10).transform);
        Set(attackEffect, "enemyHitPoint", UI("EnemyHitPoint", attackEffects.transform, 560, 0, 10, 10).transform);

        // The player's command area (shown each round, shattered at its end), the typed arrows and
        // the enemy's last command.
        GameObject shatterHolder = UI("CommandAreaFrame", canvas, 0, -330, 1100, 360);
        // The area itself starts active: its panels' arrows must have had Awake (ArrowController
        // takes its Image there) before the first StartRound resets them, which happens before
        // StartRound shows the area. In Unity its default state would hold it off screen until "toujou".
        GameObject commandArea = UI("CommandAreaPlayer", shatterHolder.transform, 0, 0, 1100, 360);
        Img("Panel", commandArea.transform, "command_area", 0, 0, 1100, 360);
        var areaController = commandArea.AddComponent<CommandAreaController>();
        Animator areaAnimator = Anim(commandArea, "Idle");
        areaAnimator.AddClipEvent("toujou", ToujouClip, "OnToujouAnimationEnd");
        Set(areaController, "commandPanel", prefabs.commandPanel);
        Set(areaController, "normalSkillParent", UI("NormalSkills", commandArea.transform, -150, 0, 760, 340).transform);
        Set(areaController, "specialSkillParent", UI("SpecialSkills", commandArea.transform, 400, 0, 280, 340).transform);
        Set(areaController, "animator", areaAnimator);
        Set(areaController, "specialFlashAnimetor", Anim(Img("SpecialFlash", commandArea.transform, "flash", 400, 0, 280, 340).gameObject, "Idle"));
        var shatter = shatterHolder.AddComponent<UIShatterEffect>();
        Set(shatter, "targetRect", commandArea.GetComponent<RectTransform>());
        Set(shatter, "shatterSEName", "GlassBreak");

        GameObject commandInput = UI("CommandInput", canvas, 0, -100, 800, 80, active: false);
        var inputController = commandInput.AddComponent<CommandInputController>();
        var slots = new List<ImageChange>();
        for (int i = 0; i < 8; i++)
            slots.Add(Change(Img("Slot" + i, commandInput.transform, null, -350 + i * 100, 0, 80, 80), ArrowSprites));
        Set(inputController, "AllowImageChangeList", slots);
        Set(inputController, "animator", Anim(commandInput, "Idle"));

        GameObject enemyArea = UI("CommandAreaEnemy", canvas, 560, 280, 500, 120, active: false);
        Set(enemy, "enemyCommandPanelPrefab", prefabs.enemyPanel);
        Set(enemy, "enemyCommandParent", enemyArea.transform);

        Set(commandManager, "allCommands", PlayerCommandList.Instance);
        Set(commandManager, "commandAreaController", areaController);
        Set(commandManager, "sfxPlay", sfx);
        Set(commandManager, "commandInputController", inputController);

        // Opening: five animators start together; the title's clip plays its sound and ends the intro.
        Image kenka = Img("KenkaJoutou", canvas, "kenka_joutou", 0, 100, 900, 300);
        Animator kenkaAnimator = Anim(kenka.gameObject, "Idle");
        kenkaAnimator.AddClipEvent("Start", 0.2f, "PlaySE", "KenkaJoutou");
        kenkaAnimator.AddClipEvent("Start", IntroClip, "AnimeEnd");
        kenka.gameObject.AddComponent<AnimationSEPlayer>();
        var ensyutu = new GameObject("BattleStartEnsyutu").AddComponent<BattleStartEnsyutuController>();
        Set(ensyutu, "BGFadeAnimator", bgFade);
        Set(ensyutu, "UIAnimator", hudAnimator);
        Set(ensyutu, "KenkaJoutouAnimator", kenkaAnimator);
        Set(ensyutu, "PlayerAnimator", playerIntro);
        Set(ensyutu, "EnemyAnimator", enemyIntro);
        // Its end also hides the title and the black fade, as the inspector wires GameObject.SetActive(false).
        GameObject fade = bgFade.gameObject;
        AnimeEnd(kenka.gameObject, ensyutu.EnsyutuEnd, () => kenka.gameObject.SetActive(false), () => fade.SetActive(false));

        TextMeshProUGUI serihu = Text("Serihu", canvas, "「上等だコラァ！ かかってこいや！」", 0, 320, 1000, 80);

        // Skip indicator (Naninovel's skip mode; the battle turns it off).
        Image skip = Img("SkipIndicator", canvas, "icon_skip", 880, -500, 120, 50);
        Text("Label", skip.transform, "SKIP", 0, 0, 120, 50);
        var skipState = skip.gameObject.AddComponent<NaninovelScriptPlayerStateGraphic>();
        Set(skipState, "playerState", NaninovelScriptPlayerStateGraphic.PlayerState.Skip);
        Set(skipState, "targetGraphics", new Graphic[] { skip });
        Set(skipState, "normalColor", Color.white);
        Set(skipState, "activeColor", Color.red);

        // End of battle: win / lose banners, results, the choices after a loss.
        GameObject winView = View("WinView", canvas, "win_banner", "Win", gc.WinEnd);
        GameObject loseView = View("LoseView", canvas, "lose_banner", "Lose", gc.LoseEnd);

        GameObject resultView = UI("ResultView", canvas, 0, 0, 1920, 1080, active: false);
        Img("Background", resultView.transform, "result_bg", 0, 0, 1400, 900);
        Text("Heading", resultView.transform, "RESULT", 0, 380, 600, 80);
        GameObject comboResult = UI("ComboResult", resultView.transform, 0, 0, 1200, 800);
        var display = comboResult.AddComponent<ComboResultDisplay>();
        Set(display, "comboListParent", UI("Rows", comboResult.transform, 0, 100, 1000, 500).transform);
        Set(display, "comboViewPrefab", prefabs.comboRow);
        Text("TotalLabel", comboResult.transform, "TOTAL", -200, -250, 300, 80);
        Set(display, "totalScoreText", Text("Total", comboResult.transform, "0", 100, -250, 300, 80));
        Text("RankLabel", comboResult.transform, "RANK", -200, -340, 300, 80);
        Set(display, "rankText", Text("Rank", comboResult.transform, "-", 100, -340, 300, 80));
        Set(display, "sfxPlay", sfx);
        Set(display, "comboAppearSE", "ResultRow");
        Set(display, "totalScoreAppearSE", "ResultTotal");

        GameObject loseSelect = UI("LoseSelectView", canvas, 0, 0, 1920, 1080, active: false);
        Img("Shade", loseSelect.transform, "shade", 0, 0, 1920, 1080).color = new Color(0, 0, 0, 0.6f);
        Button retry = ChoiceButton("RetryButton", loseSelect.transform, RetryButtonAt, "もう一度ケンカする");
        Button title = ChoiceButton("TitleButton", loseSelect.transform, TitleButtonAt, "タイトルへ戻る");
        Button story = ChoiceButton("StoryButton", loseSelect.transform, StoryButtonAt, "会話に戻る");
        story.gameObject.SetActive(false);

        // GameController: everything it drives.
        Set(gc, "playerCommandControll", player);
        Set(gc, "yankeeAttackCycle", enemy);
        Set(gc, "commandManager", commandManager);
        Set(gc, "PlayerKougekichi", playerKc);
        Set(gc, "EnemyKougekichi", enemyKc);
        Set(gc, "WinView", winView);
        Set(gc, "LoseView", loseView);
        Set(gc, "Serihu", serihu.gameObject);
        Set(gc, "ResultView", resultView);
        Set(gc, "LoseSelectView", loseSelect);
        Set(gc, "retryButton", retry);
        Set(gc, "titleButton", title);
        Set(gc, "advButton", story);
        Set(gc, "battleDuration", BattleDuration);
        Set(gc, "timeGuageController", timeGuage);
        Set(gc, "playerHissatuGuage", playerHissatu);
        Set(gc, "enemyHissatuGuage", enemyHissatu);
        Set(gc, "sfxPlay", sfx);
        Set(gc, "punchMarkController", markController);
        Set(gc, "attackEffectController", attackEffect);
        Set(gc, "commandAreaPlayer", commandArea);
        Set(gc, "commandAreaController", areaController);
        Set(gc, "commandAreaShatterEffect", shatter);
        Set(gc, "commandInputObject", commandInput);
        Set(gc, "commandAreaEnemy", enemyArea);
        Set(gc, "characterDataList", Resources.Load<BattleCharacterDataList>("BattleCharacterDataList"));
        Set(gc, "playerNameImage", playerName);
        Set(gc, "enemyNameImage", enemyName);
        Set(gc, "playerFaceIcon", playerFace);
        Set(gc, "enemyFaceIcon", enemyFace);
        Set(gc, "defaultPlayerCharacterId", 1);
        Set(gc, "defaultEnemyCharacterId", 101);
        Set(gc, "battleStartEnsyutuController", ensyutu);
        Set(gc, "comboResultDisplay", display);
        Set(gc, "titleDataList", Resources.Load<TitleDataList>("TitleDataList"));
        Set(gc, "battleBGSet", bgSet);
    }

    private static readonly string[] ArrowSprites = { "arrow_up", "arrow_down", "arrow_left", "arrow_right" };

    /// <summary>A fighter: the side's root (character script, shake, intro animator), its portrait
    /// (damage animator and event receiver), hit effect, attack effect and speech balloon.</summary>
    private static T Fighter<T>(string name, Transform canvas, float x, SfxPlayControll sfx, out Animator intro)
        where T : BattleCharacterBase
    {
        GameObject root = UI(name, canvas, x, -20, 520, 640);
        var fighter = root.AddComponent<T>();
        intro = Anim(root, "Idle");

        Image portrait = Img(name + "Portrait", root.transform, null, 0, 0, 500, 620);
        Animator damage = Anim(portrait.gameObject, "Idle");
        damage.AddClipEvent("Damage", DamageClip, "OnDamageAnimationEnd");
        damage.AddClipEvent("Revive", ReviveClip, "OnDamageAnimationEnd");
        var receiver = portrait.gameObject.AddComponent<AnimationEventReceiver>();

        GameObject hit = UI(name + "HitEffect", root.transform, 0, 60, 300, 300);
        var hitEffect = hit.AddComponent<HitEffectController>();
        // The spark is shown by the "HitEffect" clip in Unity; here it stays hidden.
        GameObject spark = Img("Effect", hit.transform, "hit_spark", 0, 0, 300, 300).gameObject;
        spark.SetActive(false);
        Set(hitEffect, "effectObject", spark);
        Set(hitEffect, "animator", Anim(hit, "Idle"));

        GameObject attackEffect = Img(name + "AttackEffect", root.transform, "attack_aura", 0, 0, 560, 680).gameObject;
        attackEffect.SetActive(false);
        Image balloon = Img(name + "Hukidashi", root.transform, "balloon", x < 0 ? 180 : -180, 280, 300, 140);
        Text("Line", balloon.transform, x < 0 ? "オラァ！" : "なめんなよ！", 0, 0, 280, 120);
        balloon.gameObject.SetActive(false);

        Set(fighter, "animator", damage);
        Set(fighter, "characterImage", portrait);
        Set(fighter, "animationEventReceiver", receiver);
        Set(fighter, "effect", hitEffect);
        Set(fighter, "shake", root.AddComponent<ShakeCanvas>());
        Set(fighter, "sfxPlay", sfx);
        Set(fighter, "AttackEffect", attackEffect);
        Set(fighter, "AttackHukidashi", balloon.gameObject);
        return fighter;
    }

    private static HpGuage HpBar(string name, Transform parent, float x)
    {
        Image frame = Img(name, parent, "hp_frame", x, 460, 640, 50);
        var gauge = frame.gameObject.AddComponent<HpGuage>();
        Set(gauge, "guage", Img("Fill", frame.transform, "hp_fill", 0, 0, 620, 40));
        return gauge;
    }

    private static HissatuGuage Hissatu(string name, Transform parent, float x)
    {
        GameObject root = UI(name, parent, x, -160, 400, 60);
        var gauge = root.AddComponent<HissatuGuage>();
        Set(gauge, "ｆireImage", Img("Fire", root.transform, "gauge_fire", 0, 0, 420, 80));
        Set(gauge, "guageImage", Change(Img("Bar", root.transform, null, 0, 0, 400, 40), "gauge_0", "gauge_1", "gauge_2"));
        Set(gauge, "numberImage", Change(Img("Stock", root.transform, null, x < 0 ? 230 : -230, 0, 50, 50), "stock_1", "stock_2", "stock_3"));
        return gauge;
    }

    private static TimeGuageController TimeGuage(Transform parent)
    {
        GameObject root = UI("TimeGuage", parent, 0, 440, 300, 200);
        var controller = root.AddComponent<TimeGuageController>();
        GameObject line = UI("TimeLine", root.transform, 0, 0, 300, 200);
        var timeLine = line.AddComponent<TimeLineControl>();
        Set(timeLine, "down", Img("Down", line.transform, "timeline_down", -140, -50, 20, 100));
        Set(timeLine, "side", Img("Side", line.transform, "timeline_side", 0, -100, 300, 20));
        Set(timeLine, "up", Img("Up", line.transform, "timeline_up", 140, -50, 20, 100));
        GameObject circle = UI("Circle", root.transform, 0, 0, 160, 160);
        var circleGuage = circle.AddComponent<CircleGuage>();
        Set(circleGuage, "guage", Img("Fill", circle.transform, "circle_fill", 0, 0, 160, 160));
        Set(controller, "timeLine", timeLine);
        Set(controller, "circleGuage", circleGuage);
        Set(controller, "timeText", Text("TimeText", root.transform, ((int)BattleDuration).ToString(), 0, 0, 120, 80));
        Set(controller, "animator", Anim(root, "Default"));
        return controller;
    }

    private static KougekiChiController Kougekichi(string name, Transform canvas, float x, GameObject iconPrefab)
    {
        GameObject root = UI(name, canvas, x, -40, 300, 260);
        Anim(root, "Idle");
        var kc = root.AddComponent<KougekiChiController>();
        TextMeshProUGUI atk = Text("ATK", root.transform, "0", 0, 80, 200, 70);
        TextMeshProUGUI def = Text("DEF", root.transform, "0", 0, 0, 200, 70);
        Set(kc, "attackText", atk);
        Set(kc, "defenseText", def);
        Set(kc, "animatorATK", Anim(atk.gameObject, "Idle"));
        Set(kc, "animatorDef", Anim(def.gameObject, "Idle"));
        Set(kc, "commandIconPrefab", iconPrefab);
        Set(kc, "skillIconPanel", UI("SkillIcons", root.transform, 0, -90, 300, 60).transform);
        return kc;
    }

    private static PunchMarkLine MarkLine(string name, Transform parent, float x, float y, GameObject markPrefab)
    {
        GameObject row = UI(name, parent, x, y, 560, 70);
        row.AddComponent<HorizontalLayoutGroup>().spacing = 4;
        var line = row.AddComponent<PunchMarkLine>();
        Set(line, "markPrefab", markPrefab);
        return line;
    }

    /// <summary>A banner whose default clip ends through AnimeEvent.AnimeEnd in the given method.</summary>
    private static GameObject View(string name, Transform canvas, string sprite, string clip, UnityAction onEnd)
    {
        GameObject view = UI(name, canvas, 0, 0, 1920, 1080, active: false);
        Img("Banner", view.transform, sprite, 0, 100, 1200, 400);
        Animator animator = Anim(view, clip);
        animator.AddClipEvent(clip, ViewClip, "AnimeEnd");
        AnimeEnd(view, onEnd);
        return view;
    }

    /// <summary>An AnimeEvent whose end action is wired to the given method, as the inspector would.</summary>
    private static void AnimeEnd(GameObject go, params UnityAction[] onEnd)
    {
        var animeEvent = go.AddComponent<AnimeEvent>();
        animeEvent.AnimeEndAction = new UnityEvent();
        animeEvent.AnimeCheckAction = new UnityEvent();
        foreach (UnityAction action in onEnd) animeEvent.AnimeEndAction.AddListener(action);
    }

    /// <summary>A LoseSelectView button centred at the given screen point, with its two hover frames.</summary>
    private static Button ChoiceButton(string name, Transform parent, Vector2 screen, string label)
    {
        Image image = Img(name, parent, "btn_choice", screen.x - 960, screen.y - 540, 480, 100);
        var button = image.gameObject.AddComponent<Button>();
        Text("Label", image.transform, label, 0, 0, 460, 90);
        GameObject outline = Img("FrameOutline", image.transform, "btn_frame", 0, 0, 500, 120).gameObject;
        GameObject marker = Img("FrameMarker", image.transform, "btn_marker", -270, 0, 40, 40).gameObject;
        outline.SetActive(false);
        marker.SetActive(false);
        Set(image.gameObject.AddComponent<HoverFrameDetector>(), "_frameObjects", new[] { outline, marker });
        return button;
    }

    // ------------------------------------------------------------------------------------------
    // Prefabs: assets outside every scene (Host.CreatePrefab), made once, instantiated by the scripts
    // ------------------------------------------------------------------------------------------

    private sealed class BattlePrefabs
    {
        public GameObject arrow, commandPanel, enemyPanel, commandIcon, mark, atkEffect, defEffect, shootEffect, kakimoji, comboRow;
    }

    private static BattlePrefabs battlePrefabs;

    /// <summary>The Battle scene's prefabs, made again after Host.Reset has destroyed them.</summary>
    private static BattlePrefabs Prefabs()
    {
        if (battlePrefabs != null && battlePrefabs.arrow) return battlePrefabs;
        var p = new BattlePrefabs();
        Image arrow = Img(null, Prefab("Arrow", 40, 40), null, 0, 0, 40, 40, onSelf: true);
        arrow.color = new Color(0.5f, 0.5f, 0.5f);
        Change(arrow, ArrowSprites);
        arrow.gameObject.AddComponent<ArrowController>();
        p.arrow = arrow.gameObject;
        p.commandPanel = CommandPanelPrefab("CommandPanel", p.arrow);
        p.enemyPanel = CommandPanelPrefab("EnemyCommandPanel", p.arrow);
        p.commandIcon = Prefab("CommandIcon", 100, 90).gameObject;
        CommandIcon(p.commandIcon);
        p.mark = Img(null, Prefab("PunchMark", 60, 60), "punch_mark", 0, 0, 60, 60, onSelf: true).gameObject;
        Img("Flash", p.mark.transform, null, 0, 0, 60, 60);
        p.atkEffect = Img(null, Prefab("PunchMarkAtkEffect", 80, 80), "effect_atk_break", 0, 0, 80, 80, onSelf: true).gameObject;
        p.defEffect = Img(null, Prefab("PunchMarkDefEffect", 80, 80), "effect_def_break", 0, 0, 80, 80, onSelf: true).gameObject;
        p.shootEffect = Img(null, Prefab("PunchMarkShootEffect", 80, 80), "effect_shoot", 0, 0, 80, 80, onSelf: true).gameObject;
        Image kakimoji = Img(null, Prefab("Kakimoji", 200, 120), null, 0, 0, 200, 120, onSelf: true);
        var effect = kakimoji.gameObject.AddComponent<KakimojiEffect>();
        Set(effect, "kakimojiSprites", new[] { Sprite.Placeholder("kakimoji_pachin"), Sprite.Placeholder("kakimoji_bashi"), Sprite.Placeholder("kakimoji_boko") });
        Set(effect, "targetImage", kakimoji);
        p.kakimoji = kakimoji.gameObject;
        p.comboRow = ComboRowPrefab();
        return battlePrefabs = p;
    }

    /// <summary>A prefab asset's root with a RectTransform of that size.</summary>
    private static Transform Prefab(string name, float w, float h)
    {
        GameObject go = Host.CreatePrefab(name);
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(w, h);
        return go.transform;
    }

    /// <summary>A command panel: icons, name, cooldown, arrows, detail label and the greyed-out cover.</summary>
    private static GameObject CommandPanelPrefab(string name, GameObject arrowPrefab)
    {
        GameObject panel = Img(null, Prefab(name, 360, 100), "command_panel", 0, 0, 360, 100, onSelf: true).gameObject;
        var control = panel.AddComponent<CommandPanelControl>();
        GameObject icon = UI("Icon", panel.transform, -130, 0, 100, 90);
        Set(control, "commandIconControl", CommandIcon(icon));
        Set(control, "skillName", Text("SkillName", panel.transform, "", 40, 25, 240, 40));
        Set(control, "recastTime", Text("RecastTime", panel.transform, "00:00", 140, 25, 80, 40));
        GameObject arrows = UI("Arrows", panel.transform, 40, -25, 240, 40);
        arrows.AddComponent<HorizontalLayoutGroup>().spacing = 4;
        var arrowControl = arrows.AddComponent<CommandPanelArrowControll>();
        Set(arrowControl, "allow", arrowPrefab);
        Set(control, "allowPanel", arrowControl);
        TextMeshProUGUI detail = Text("Syousai", panel.transform, "相手の攻撃を受け止める", 40, -25, 240, 40);
        detail.gameObject.SetActive(false);
        Set(control, "syousaiLabel", detail.gameObject);
        Image cover = Img("NotActive", panel.transform, "panel_cover", 0, 0, 360, 100);
        cover.color = new Color(0, 0, 0, 0.5f);
        cover.gameObject.SetActive(false);
        Set(control, "notActive", cover);
        return panel;
    }

    private static readonly string[] Numbers = { "num_0", "num_1", "num_2", "num_3", "num_4", "num_5", "num_6", "num_7", "num_8", "num_9" };
    private static readonly string[] AtkIcons = { "icon_none", "icon_atk", "icon_atk", "icon_atk", "icon_atk", "icon_atk", "icon_atk", "icon_atk", "icon_atk", "icon_atk" };
    private static readonly string[] DefIcons = { "icon_none", "icon_def", "icon_def", "icon_def", "icon_def", "icon_def", "icon_def", "icon_def", "icon_def", "icon_def" };

    /// <summary>Type, attack and defence icons and numbers on the given object.</summary>
    private static CommandIconControl CommandIcon(GameObject root)
    {
        var icon = root.AddComponent<CommandIconControl>();
        Set(icon, "iconType", Change(Img("Type", root.transform, null, -30, 20, 40, 40), "type_punch", "type_kick", "type_guard", "type_special"));
        Set(icon, "iconAtk", Change(Img("Atk", root.transform, null, 10, 20, 30, 30), AtkIcons));
        Set(icon, "iconAtkNum", Change(Img("AtkNum", root.transform, null, 35, 20, 20, 30), Numbers));
        Set(icon, "iconDef", Change(Img("Def", root.transform, null, 10, -20, 30, 30), DefIcons));
        Set(icon, "iconDefNum", Change(Img("DefNum", root.transform, null, 35, -20, 20, 30), Numbers));
        return icon;
    }

    private static GameObject ComboRowPrefab()
    {
        GameObject row = Prefab("ComboRow", 1000, 60).gameObject;
        var view = row.AddComponent<ResultComboViewController>();
        Set(view, "comboName", Text("ComboName", row.transform, "", -250, 0, 480, 60));
        Set(view, "coountX", Text("X", row.transform, "×", 60, 0, 40, 60).gameObject);
        Set(view, "count", Text("Count", row.transform, "0", 120, 0, 80, 60));
        Set(view, "score", Text("Score", row.transform, "0", 350, 0, 200, 60));
        return row;
    }

    // ------------------------------------------------------------------------------------------
    // Building blocks
    // ------------------------------------------------------------------------------------------

    /// <summary>A screen-space-overlay canvas covering the 1920x1080 screen (world = screen pixels).</summary>
    private static Transform MakeCanvas(string name)
    {
        GameObject go = UI(name, null, 0, 0, 1920, 1080);
        go.transform.position = new Vector3(960, 540, 0);
        go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        return go.transform;
    }

    /// <summary>A UI object centred at (x, y) from its parent's centre, w x h pixels.</summary>
    private static GameObject UI(string name, Transform parent, float x, float y, float w, float h, bool active = true)
    {
        var go = new GameObject(name);
        var rect = go.AddComponent<RectTransform>();
        if (parent != null) rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = new Vector2(w, h);
        rect.localPosition = new Vector3(x, y, 0);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>An image on a new child (or, onSelf, on the given object itself).</summary>
    private static Image Img(string name, Transform parent, string sprite, float x, float y, float w, float h, bool onSelf = false)
    {
        Image image = (onSelf ? parent.gameObject : UI(name, parent, x, y, w, h)).AddComponent<Image>();
        if (sprite != null) image.sprite = Sprite.Placeholder(sprite);
        return image;
    }

    private static TextMeshProUGUI Text(string name, Transform parent, string text, float x, float y, float w, float h)
    {
        TextMeshProUGUI label = UI(name, parent, x, y, w, h).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>An ImageChange on the image's object with these sprites; the first is shown.</summary>
    private static ImageChange Change(Image image, params string[] sprites)
    {
        var change = image.gameObject.AddComponent<ImageChange>();
        var list = new List<Sprite>();
        foreach (string s in sprites) list.Add(Sprite.Placeholder(s));
        Set(change, "itemSpriteList", list);
        change.image = image;
        image.sprite = list[0];
        return change;
    }

    private static Animator Anim(GameObject go, string defaultState)
    {
        var animator = go.AddComponent<Animator>();
        animator.defaultState = defaultState;
        return animator;
    }
}
