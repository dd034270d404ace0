// The scene "Main" as the Inspector holds it: every object, prefab and value that the game's
// scripts look up or are handed. Sprites and clips are named blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds every object of the scene "Main" in code and wires the references that the game's scripts
/// read. Build runs the steps in an order where each value exists before it is assigned. For
/// example, the cherry text prefab is made before the cherry that holds it, and the main menu's
/// share button is made before the settings section attaches its script.
/// </summary>
public static class MainScene
{
    /// <summary>
    /// Cache behind Spr. A name always maps to one Sprite object, so the ball prefab,
    /// BallSpawn.ballNormal and the spawn point all hold the same instance for "Ball_Default".
    /// </summary>
    static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
    /// <summary>
    /// Normal is white and Active is (1, 0.8, 0.2). They are handed to the menu, the gift button,
    /// the shop tabs and the KING letters as their idle and highlighted colours.
    /// </summary>
    static readonly Color Normal = new Color(1, 1, 1), Active = new Color(1, 0.8f, 0.2f);
    /// <summary>
    /// Locked (0.3 grey) is used for locked shop items, for inactive KING letters and as the
    /// starting colour of the four KING images. Unlocked is plain white.
    /// </summary>
    static readonly Color Locked = new Color(0.3f, 0.3f, 0.3f), Unlocked = new Color(1, 1, 1);

    /// <summary>
    /// One threshold per power-up kind, by index 0 to 4. BallSpawn gets a copy as
    /// powerUpUnlockInts, and the power-ups row for kind i gets entry i as unlockOnBossWinCount
    /// (row 3 gets 7). Both read this one array, so changing a value changes both.
    /// </summary>
    public static readonly int[] PowerUpUnlockInts = { 1, 3, 5, 7, 10 };

    /// <summary>
    /// Creates a sprite on the first request for a name and returns the cached one afterwards.
    /// </summary>
    static Sprite Spr(string name)
    {
        Sprite s;
        if (!sprites.TryGetValue(name, out s)) sprites[name] = s = new Sprite { name = name };
        return s;
    }

    /// <summary>
    /// The tag is set before parenting. The position is set after SetParent, so x and y are local
    /// to the parent, or world coordinates when there is no parent.
    /// </summary>
    static GameObject Obj(string name, GameObject parent = null, string tag = null, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        if (tag != null) go.tag = tag;
        if (parent != null) go.transform.SetParent(parent.transform);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>
    /// Every UI element gets a RectTransform of 470 by 40. An element asked to be inactive is still
    /// created and wired, only switched off, so scripts holding it can enable it later.
    /// </summary>
    static GameObject UI(string name, GameObject parent, bool active = true)
    {
        var go = Obj(name, parent);
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(470, 40);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Prefabs are created with no parent and handed to Engine.Prefab, whose result is returned.
    /// </summary>
    static GameObject Prefab(string name, string tag = null)
    {
        return Engine.Prefab(Obj(name, null, tag));
    }

    /// <summary>Adds a script, with an event path in each of its [EventRef] fields.</summary>
    static T Add<T>(GameObject go) where T : MonoBehaviour, new()
    {
        // Each field of T that carries FMOD's EventRef attribute, public or private, gets the path
        // "event:/" + type name + "/" + the field name with "m_sound" removed. A field m_soundHit
        // on Bouncer would become "event:/Bouncer/Hit".
        var script = go.AddComponent<T>();
        foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (f.IsDefined(typeof(FMODUnity.EventRefAttribute), false))
                f.SetValue(script, "event:/" + typeof(T).Name + "/" + f.Name.Replace("m_sound", ""));
        return script;
    }

    /// <summary>
    /// The active flag goes to UI, so hidden texts already carry their text when they are shown
    /// later.
    /// </summary>
    static Text Txt(string name, GameObject parent, string text = "", bool active = true)
    {
        var t = UI(name, parent, active).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// With no sprite name the Image stays empty, as with Image_Pin, which the shop and menu fill
    /// at run time.
    /// </summary>
    static Image Img(string name, GameObject parent, string sprite = null, bool active = true)
    {
        var i = UI(name, parent, active).AddComponent<Image>();
        if (sprite != null) i.sprite = Spr(sprite);
        return i;
    }

    /// <summary>
    /// onClick may be null. Buttons whose handler lives on a script added afterwards (gift, pop-up
    /// close, buy, share) get their listener after that script exists.
    /// </summary>
    static GameObject Btn(string name, GameObject parent, UnityAction onClick, string sprite = null)
    {
        var go = Img(name, parent, sprite).gameObject;
        var b = go.AddComponent<Button>();
        if (onClick != null) b.onClick.AddListener(onClick);
        return go;
    }

    /// <summary>
    /// x and y are local to the parent, as in Obj.
    /// </summary>
    static SpriteRenderer Sprite(string name, GameObject parent, string sprite, string tag = null, float x = 0, float y = 0)
    {
        var r = Obj(name, parent, tag, x, y).AddComponent<SpriteRenderer>();
        r.sprite = Spr(sprite);
        return r;
    }

    /// <summary>
    /// Trigger colliders are used for pickups (collectibles, cherries, power-ups). Solid ones are
    /// used for the ball, bouncers, hazards, pins, the box and the drain.
    /// </summary>
    static Collider2D Body(GameObject go, bool trigger)
    {
        var c = go.AddComponent<Collider2D>();
        c.isTrigger = trigger;
        return c;
    }

    /// <summary>
    /// A spawn region whose collider is centred at (x, y) with size w by h and zero depth.
    /// </summary>
    static Collider Area(string name, GameObject parent, float x, float y, float w, float h)
    {
        var c = Obj(name, parent, null, x, y).AddComponent<Collider>();
        c.size = new Vector3(w, h, 0);
        return c;
    }

    /// <summary>
    /// Calls make with 0 to count-1 in order. ToList runs the lazy Select at once, so objects built
    /// inside make exist as soon as Each returns.
    /// </summary>
    static List<T> Each<T>(int count, Func<int, T> make)
    {
        return Enumerable.Range(0, count).Select(make).ToList();
    }

    /// <summary>
    /// Registered with SceneManager by Host.Start and run when the scene "Main" loads. Steps that
    /// read an earlier result (explosions, bs, share, cherryMenuText) depend on the order of the
    /// sections below.
    /// </summary>
    public static void Build()
    {
        // ---- managers ----
        var gameplay = Add<Gameplay>(Obj("Gameplay"));
        // Gets no references; it is only added to its own object.
        Add<ES2AutoSaveManager>(Obj("ES2 Auto Save Manager"));
        var iaps = Add<IAPs>(Obj("IAPs"));
        var ads = Add<UnityAds>(Obj("UnityAds"));
        // Tagged MainCamera at the origin. It also carries the frame-rate script and the preview
        // render texture.
        var camera = Obj("Main Camera", null, "MainCamera", 0, 0);
        camera.AddComponent<Camera>();
        Add<TargetFrameRate>(camera);
        // A fresh RenderTexture named PreviewTexture.
        Add<GetRenderTexture>(camera).renderTexture = new RenderTexture { name = "PreviewTexture" };
        gameplay.iaps = iaps;
        gameplay.ua = ads;

        // ---- sprite lists: the shop's skins, the first of each owned from the start ----
        string[] pinNames = { "Pin_Default", "Pin_Cherry1", "Pin_Cherry2", "Pin_Video1", "Pin_Video2", "Pin_Stage1", "Pin_Stage2", "Pin_Stage3",
                              "Pin_Boss1", "Pin_Boss2", "Pin_PackA1", "Pin_PackA2", "Pin_PackB1", "Pin_PackB2" };
        // Index layout is relied on by the shop's Skip/Take slices. For balls, 0 is default, 1 to
        // 2 cherry, 3 to 4 video and 5 to 8 packs. For pins, 0 is default, 1 to 2 cherry, 3 to 4
        // video, 5 to 7 stage, 8 to 9 boss and 10 to 13 packs. Reordering moves skins between shop
        // pages.
        string[] ballNames = { "Ball_Default", "Ball_Cherry1", "Ball_Cherry2", "Ball_Video1", "Ball_Video2", "Ball_PackA1", "Ball_PackA2", "Ball_PackB1", "Ball_PackB2" };
        gameplay.pinSpriteList = pinNames.Select(Spr).ToList();
        gameplay.ballSpriteList = ballNames.Select(Spr).ToList();
        // The unlocked lists hold names, not sprites; the starting entries match pinNames[0] and
        // ballNames[0].
        gameplay.s_flippersUnlocked = new List<string> { "Pin_Default" };
        gameplay.s_ballsUnlocked = new List<string> { "Ball_Default" };

        // ---- tables ----
        var layoutItems = new Dictionary<int, int> { { 5, 5 }, { 10, 8 }, { 20, 10 }, { 35, 12 } };
        // Fifty levels; levels[0] is level 1.
        for (int n = 1; n <= 50; n++)
        {
            // Hand-placed levels take the table count, others 4 + n: level 7 has 11 items, level
            // 10 has 8.
            int items = layoutItems.ContainsKey(n) ? layoutItems[n] : 4 + n;
            // A hand-placed layout is placed as one turn, so no batch follows it.
            int turns = layoutItems.ContainsKey(n) ? 1 : 1 + (n - 1) / 10;
            // Splits the items evenly, giving the remainder to the earliest turns, so the batches
            // always sum to items. Level 44 has 48 items over 5 turns: 48/5 = 9 with remainder 3,
            // giving [10, 10, 10, 9, 9].
            var batches = Each(turns, t => items / turns + (t < items % turns ? 1 : 0));
            // The second value is 3 + n/10 in integer division: 3 for levels 1 to 9, 4 for 10 to
            // 19, and 8 for level 50.
            gameplay.levels.Add(new Gameplay.Levels(items, 3 + n / 10, batches));
        }
        // Twenty-seven challenges, matching the 27 buttons in the challenge grid. Challenge 1 gets
        // (6, 3), challenge 9 gets (14, 4) and challenge 27 gets (32, 6).
        for (int n = 1; n <= 27; n++) gameplay.challenges.Add(new Gameplay.Challenges(5 + n, 3 + n / 9));

        // ---- themes ----
        gameplay.normalBackground = Spr("Background_Normal");
        gameplay.bossBackground = Spr("Background_Boss");
        gameplay.bossObstacleBackground = Spr("Background_BossObstacle");
        gameplay.challengeBackground = Spr("Background_Challenge");
        gameplay.lavaNormal = Spr("Lava_Normal");
        gameplay.lavaBoss = Spr("Lava_Boss");
        gameplay.lavaBossObstacle = Spr("Lava_BossObstacle");
        gameplay.lavaChallenge = Spr("Lava_Challenge");
        gameplay.ballHolderNormal = Spr("BallHolder_Normal");
        gameplay.ballHolderBoss = Spr("BallHolder_Boss");
        gameplay.ballHolderChallenge = Spr("BallHolder_Challenge");
        gameplay.flipperPartNormal = Spr("FlipperPart_Normal");
        gameplay.flipperPartBoss = Spr("FlipperPart_Boss");
        gameplay.flipperPartBossObstacle = Spr("FlipperPart_BossObstacle");
        gameplay.flipperPartChallenge = Spr("FlipperPart_Challenge");
        gameplay.collectibleCountNormal = Spr("ItemCount_Normal");
        gameplay.collectibleCountBoss = Spr("ItemCount_Boss");
        gameplay.collectibleCountChallenge = Spr("ItemCount_Challenge");
        gameplay.splitBallSprite = Spr("Ball_Split");
        gameplay.extraBallSprite = Spr("Ball_Extra");

        // ---- prefabs ----
        var explosions = Each(4, i => Prefab(new[] { "Explosion", "Explosion_Boss", "Explosion_Purple", "Explosion_Orange" }[i], "Explosion_Lava"));
        // The ball has physics, a solid collider, 0.4 scale and the default ball sprite, and goes
        // to BallSpawn as ballPrefab.
        var ball = Prefab("Ball", "Ball");
        ball.AddComponent<Rigidbody2D>();
        ball.AddComponent<SpriteRenderer>().sprite = Spr("Ball_Default");
        Body(ball, false);
        ball.transform.localScale = Vector3.one * 0.4f;

        // Each collectible variant is a prefab tagged Collectible with its own sprite, a trigger
        // collider and the Collectible script.
        GameObject Collectible(string name, string sprite)
        {
            var c = Prefab(name, "Collectible");
            c.AddComponent<SpriteRenderer>().sprite = Spr(sprite);
            Body(c, true);
            Add<Collectible>(c);
            return c;
        }
        gameplay.collectiblePrefab = Collectible("Collectible", "Diamond");
        gameplay.collectiblePrefabBoss = Collectible("Collectible_Boss", "Diamond_Boss");
        // The box sits as a child at local (0, 0) of the boss collectible prefab, so every spawned
        // boss collectible carries one, with a solid body that explodes with explosions[1].
        var box = Sprite("Box", gameplay.collectiblePrefabBoss, "Box").gameObject;
        Body(box, false);
        Add<BossLevel_CollectibleBox>(box).explosion = explosions[1];
        gameplay.collectiblePrefabBossObstacle = Collectible("Collectible_BossObstacle", "Diamond_BossObstacle");
        gameplay.collectiblePrefabChallenge = Collectible("Collectible_Challenge", "Diamond_Challenge");
        gameplay.collectiblePrefabBossChallenge = Collectible("Collectible_BossChallenge", "Diamond_BossChallenge");

        // Built before the cherry because the Cherry script is handed this prefab as its floating
        // "+1" text.
        var cherryText = Prefab("CherryAnimText");
        cherryText.AddComponent<TextMesh>().text = "+1";
        cherryText.AddComponent<SpriteRenderer>().sprite = Spr("Cherry_Plus");
        Add<CherryAnimText>(cherryText);
        var cherry = Prefab("Cherry", "Cherry");
        cherry.AddComponent<SpriteRenderer>().sprite = Spr("Cherry");
        Body(cherry, true);
        Add<Cherry>(cherry).cherryAnimText = cherryText;
        gameplay.cherryPrefab = cherry;

        // The sprite name equals the prefab name. RedSkull shares the tag "Skull" with the plain
        // skull, so a lookup by that tag finds both.
        GameObject Hazard<T>(string name, string tag) where T : MonoBehaviour, new()
        {
            var h = Prefab(name, tag);
            h.AddComponent<SpriteRenderer>().sprite = Spr(name);
            Body(h, false);
            Add<T>(h);
            return h;
        }
        gameplay.skullPrefab = Hazard<Skull>("Skull", "Skull");
        gameplay.redSkullPrefab = Hazard<RedSkull>("RedSkull", "Skull");
        gameplay.bossObstacle = Hazard<Obstacle_BossLevel>("Obstacle", "Obstacle");

        // Shared by the two bouncer prefabs and the six board bouncers. The force is 8, and the
        // glow child uses the sprite "<sprite>_Glow" and starts hidden.
        Bouncer MakeBouncer(GameObject go, string sprite)
        {
            go.AddComponent<SpriteRenderer>().sprite = Spr(sprite);
            Body(go, false);
            var b = Add<Bouncer>(go);
            b.bounceForce = 8;
            b.glow = Sprite("Glow", go, sprite + "_Glow").gameObject;
            b.glow.SetActive(false);
            return b;
        }
        gameplay.bossBouncer = MakeBouncer(Prefab("Bouncer_Boss"), "Bouncer_Boss").gameObject;
        gameplay.bossObstacleBouncer = MakeBouncer(Prefab("Bouncer_BossObstacle"), "Bouncer_BossObstacle").gameObject;

        // The prefab name and sprite come from the enum value's name. KINGLETTER instead gets a
        // "Letter" child showing K and the four full letter sprites in K, I, N, G order, the same
        // objects KING's activeSprites get through the cache.
        GameObject Power(PowerUps.PowerUp kind)
        {
            var p = Prefab("PowerUp_" + kind, "PowerUp");
            Body(p, true);
            var script = Add<PowerUps>(p);
            script.powerUp = kind;
            if (kind == PowerUps.PowerUp.KINGLETTER)
            {
                Sprite("Letter", p, "KING_K-full");
                script.letterSprites = new[] { "K", "I", "N", "G" }.Select(l => Spr("KING_" + l + "-full")).ToList();
            }
            else p.AddComponent<SpriteRenderer>().sprite = Spr("PowerUp_" + kind);
            return p;
        }

        // UI prefabs for the shop's selection marks and the gift animation. RectTransform is added
        // by hand because they are built with Prefab, not UI.
        var selectionBox = Prefab("SelectionBox");
        selectionBox.AddComponent<RectTransform>();
        selectionBox.AddComponent<Image>().sprite = Spr("SelectionBox");
        var selectionCircle = Prefab("SelectionCircle");
        selectionCircle.AddComponent<RectTransform>();
        selectionCircle.AddComponent<Image>().sprite = Spr("SelectionCircle");
        var giftCherry = Prefab("GiftCherry", "Cherry");
        giftCherry.AddComponent<RectTransform>();
        giftCherry.AddComponent<Image>().sprite = Spr("Cherry");
        var giftText = Prefab("GiftText");
        giftText.AddComponent<RectTransform>();
        giftText.AddComponent<Text>();

        // ---- the board ----
        var board = Obj("Board");
        gameplay.background = Sprite("Background", board, "Background_Normal").gameObject;
        gameplay.lava = Sprite("Lava", board, "Lava_Normal", null, 0, -5).gameObject;
        gameplay.ballHolder = Sprite("BallHolder", board, "BallHolder_Normal", null, 2, 4).gameObject;
        // Area takes the centre, then the size. The easy variants are smaller regions:
        // SpawnAreaEasy is 3 by 3 at y 1.5 against SpawnArea's 4 by 5 at y 1.
        gameplay.spawnArea = Area("SpawnArea", board, 0, 1, 4, 5);
        gameplay.spawnAreaEasy = Area("SpawnAreaEasy", board, 0, 1.5f, 3, 3);
        gameplay.splitBallSpawnArea = Area("SplitBallSpawnArea", board, 0, 3, 3, 1);
        gameplay.obstacleSpawnArea = Area("ObstacleSpawnArea", board, 0, 0, 3, 2);
        gameplay.obstacleSpawnAreaEasy = Area("ObstacleSpawnAreaEasy", board, 0, -0.5f, 2, 1);
        // Kept local; it goes to the gift button script, not to gameplay.
        var giftArea = Area("GiftSpawnArea", board, 0, 0, 3, 3);

        // BallSpawn lives on the drain, a solid body at y -4.5, half a unit below the floor power
        // at -4.
        var drain = Obj("Drain", board, null, 0, -4.5f);
        Body(drain, false);
        var bs = Add<BallSpawn>(drain);
        gameplay.bs = bs;
        bs.ballPrefab = ball;
        bs.ballNormal = Spr("Ball_Default");
        bs.ballBoss = Spr("Ball_Boss");
        bs.ballBossObstacle = Spr("Ball_BossObstacle");
        bs.ballChallenge = Spr("Ball_Challenge");
        // Casts 0 to 4 to power-up kinds in order. The count of 5 matches PowerUpUnlockInts and
        // the five power-up rows.
        bs.powerPrefabs = Each(5, i => Power((PowerUps.PowerUp)i));
        bs.letterPrefabs = new List<GameObject> { Power(PowerUps.PowerUp.KINGLETTER) };
        bs.explosionPrefab = explosions[0];
        bs.explosionPrefabBoss = explosions[1];
        bs.explosionPrefabPurple = explosions[2];
        bs.explosionPrefabOrange = explosions[3];
        // A list copy of the shared thresholds.
        bs.powerUpUnlockInts = PowerUpUnlockInts.ToList();
        // The spawn point shows the default ball sprite, and the ball count TextMesh is its child,
        // so the count moves with it.
        var spawnPoint = Sprite("SpawnPoint", board, "Ball_Default", null, 2, 4);
        bs.spawnPoint = spawnPoint.transform;
        gameplay.ballCountSpawnText = Obj("BallCount", spawnPoint.gameObject).AddComponent<TextMesh>();

        // A row of three bouncers at local x -1, 0 and 1, all starting inactive. The rows sit at y
        // 2 and y 0.
        List<GameObject> Bouncers(string name, float y)
        {
            var row = Obj(name, board, null, 0, y);
            return Each(3, i =>
            {
                var b = MakeBouncer(Obj("Bouncer", row, null, i - 1, 0), "Bouncer").gameObject;
                b.SetActive(false);
                return b;
            });
        }
        gameplay.bouncerList1 = Bouncers("Bouncers1", 2);
        gameplay.bouncerList2 = Bouncers("Bouncers2", 0);
        gameplay.floorPowerObject = Sprite("FloorPower", board, "FloorPower", null, 0, -4).gameObject;
        Body(gameplay.floorPowerObject, false);
        gameplay.floorPowerObject.SetActive(false);

        // The parent is inactive, so layouts stay hidden until a script uses them. Items fill rows
        // of four at x -1.5, -0.5, 0.5 and 1.5, with y = 3 - i/4 in integer division. Level 10's 8
        // items take rows y 3 and 2; level 35's 12 items take y 3, 2 and 1.
        var layouts = Obj("StaticLevels", board);
        layouts.SetActive(false);
        gameplay.staticLevelList = new List<GameObject>();
        foreach (int n in layoutItems.Keys)
        {
            var layout = Obj("Level" + n, layouts);
            for (int i = 0; i < layoutItems[n]; i++) Obj("Item", layout, "Collectible", (i % 4) - 1.5f, 3 - i / 4);
            // These markers are bare named objects with no components. Every layout but 20 gets a
            // boss bouncer at (1.5, -1), level 10 adds a second at (-1.5, -1), and levels 20 and
            // 35 get a skull at (0, -1).
            if (n != 20) Obj("Bouncer_Boss", layout, null, 1.5f, -1);
            if (n == 10) Obj("Bouncer_Boss", layout, null, -1.5f, -1);
            if (n >= 20) Obj("Skull", layout, null, 0, -1);
            gameplay.staticLevelList.Add(layout);
        }
        gameplay.staticSpawnedParent = Obj("StaticSpawned", board).transform;

        // ---- the foreground: pins and flipper parts, hidden behind the menu ----
        var spritesFG = Obj("SpritesFG");
        Add<HideSpritesOnStart>(spritesFG);
        // Each pin sits under a holder at y -3.5. A mirrored pin has x scale -1, so its ForcePos
        // child at local x 0.8 lands on the opposite side in world space.
        GameObject Pin(string name, float x, bool mirror)
        {
            var holder = Obj(name, spritesFG, null, x, -3.5f);
            var pin = Obj("Pin", holder);
            if (mirror) pin.transform.localScale = new Vector3(-1, 1, 1);
            pin.AddComponent<SpriteRenderer>().sprite = Spr("Pin_Default");
            pin.AddComponent<Rigidbody2D>();
            pin.AddComponent<Animation>();
            Body(pin, false);
            var movement = Add<PinMovement>(pin);
            movement.forcePos = Obj("ForcePos", pin, null, 0.8f, 0).transform;
            return pin;
        }
        gameplay.mainPin = Pin("MainPin", -0.8f, false);
        gameplay.mirrorPin = Pin("MirrorPin", 0.8f, true);
        gameplay.mirrorPin.SetActive(false);
        // The main flipper parts are children of the main pin's holder, while the mirror parts are
        // children of the mirror pin itself, so hiding the mirror pin also hides its parts.
        gameplay.flipperPart = Each(2, i => Sprite("FlipperPart", gameplay.mainPin.transform.parent.gameObject, "FlipperPart_Normal").gameObject);
        gameplay.flipperPartMirror = Each(2, i => Sprite("FlipperPart", gameplay.mirrorPin, "FlipperPart_Normal").gameObject);

        // ---- the canvas ----
        var canvas = UI("Canvas", null);
        var mb = Add<MenuButtons>(canvas);
        gameplay.mb = mb;
        mb.bs = bs;
        mb.spritesFG = spritesFG;
        mb.normalColor = Normal;
        mb.activeColor = Active;
        mb.unlockedItemColor = Unlocked;
        mb.lockedItemColor = Locked;
        mb.selectionBox = selectionBox;
        mb.selectionCircle = selectionCircle;

        // main menu
        var menu = UI("MainMenu", canvas);
        mb.mainMenu = menu;
        // Reference resolution is 1080 by 1920, portrait.
        Add<UIScaler>(menu).ReferenceResolution = new Vector2(1080, 1920);
        mb.playButton = Btn("Button_Play", menu, mb.PlayButton);
        mb.challengeButton = Btn("Button_Challenges", menu, mb.OpenChallenges);
        gameplay.highLevelTextMainMenu = Txt("Text_HighLevel", menu);
        gameplay.mainMenuStageText = Txt("Text_Stage", menu);
        gameplay.cherryMenuText = Txt("Text_Cherries", menu);
        gameplay.menuPinSprite = Img("Image_Pin", menu);
        // Fill is a child of XPBar. The cast works because UI added a RectTransform.
        gameplay.xpBar = (RectTransform)UI("Fill", UI("XPBar", menu)).transform;
        // Created without a listener, because GiveGiftWrapper exists only once Button_Gift is
        // added.
        var gift = Btn("Button_Gift", menu, null);
        var giftScript = Add<Button_Gift>(gift);
        gift.GetComponent<Button>().onClick.AddListener(giftScript.GiveGiftWrapper);
        gift.GetComponent<Image>().color = Normal;
        giftScript.normalColor = Normal;
        giftScript.activeColor = Active;
        giftScript.timeText = Txt("Text_Time", gift);
        giftScript.giftSpawnArea = giftArea;
        giftScript.cherryImage = giftCherry;
        giftScript.cherryText = giftText;
        // Gift cherries move toward the main menu's cherry text.
        giftScript.cherryMoveToTarget = gameplay.cherryMenuText.transform;
        gameplay.bGift = giftScript;
        var flipper = UI("Flipper", menu);
        flipper.AddComponent<Animation>();
        var flipperAnim = Add<MainMenuFlipperAnim>(flipper);
        flipperAnim.upAnim = new AnimationClip { name = "FlipperUp" };
        flipperAnim.downAnim = new AnimationClip { name = "FlipperDown" };
        // ButtonRandom gets the share and remove-ads buttons. Share receives its Button_Share
        // script in the settings section.
        var randomButtons = UI("RandomButtons", menu);
        var share = Btn("Button_Share", randomButtons, null);
        var removeAds = Btn("Button_RemoveAds", randomButtons, null);
        Add<HideRemoveAds>(removeAds);
        Add<ButtonRandom>(randomButtons).randomButton = new List<GameObject> { share, removeAds };
        Add<IconPreview>(UI("IconPreview", menu)).icons = new[] { Spr("Pin_Default"), Spr("Ball_Default"), Spr("Diamond") };

        // bottom row
        var bottom = UI("BottomRow", canvas);
        mb.bottomRowMenu = bottom;
        Btn("Button_Challenges", bottom, mb.OpenChallenges);
        mb.powerUpsButton = Btn("Button_Powerups", bottom, mb.OpenPowerupsPanel).GetComponent<Image>();
        mb.powerUpsButton.color = Normal;
        Btn("Button_Shop", bottom, mb.OpenShopPanel);
        Btn("Button_Settings", bottom, mb.OpenSettingsPanel);

        // HUD
        var hud = UI("HUD", canvas, false);
        mb.hud = hud;
        gameplay.ballCountText = Txt("Text_Balls", hud);
        gameplay.itemCountText = Txt("Text_Items", hud);
        gameplay.collectibleCountImage = Img("Image_Items", hud, "ItemCount_Normal");
        gameplay.highLevelText = Txt("Text_HighLevel", hud);
        gameplay.levelNoText = Txt("Text_Level", UI("LevelInfo", hud)).gameObject;
        gameplay.cherryInGameText = Txt("Text_Cherries", UI("Cherries", hud));
        var stageBar = UI("StageBar", hud);
        // Five markers named Stage1 to Stage5.
        gameplay.stageBar = Each(5, i => Img("Stage" + (i + 1), stageBar, "StageMarker").gameObject);
        gameplay.xpBarInGame = (RectTransform)UI("Fill", UI("XPBar", hud, false)).transform;
        gameplay.x2PowerupsTimeText = Txt("Text_Time", UI("X2Powerups", hud, false));
        // Letter lists run in K, I, N, G order. The inactive sprites are "KING_<letter>" and the
        // active ones "KING_<letter>-full".
        var kingObject = UI("Text_KING", hud);
        var king = Add<KING>(kingObject);
        king.letterInactiveColor = Locked;
        king.letterActiveColor = Active;
        king.inactiveSprites = new[] { "K", "I", "N", "G" }.Select(l => Spr("KING_" + l)).ToList();
        king.activeSprites = new[] { "K", "I", "N", "G" }.Select(l => Spr("KING_" + l + "-full")).ToList();
        foreach (var l in new[] { "K", "I", "N", "G" }) Img("Image_" + l, kingObject, "KING_" + l).color = Locked;
        gameplay.king = king;

        // banners
        gameplay.levelCompleteText = Img("Banner_LevelComplete", canvas, "LevelComplete", false).gameObject;
        gameplay.challengeLevelCompleteText = Img("Banner_ChallengeComplete", canvas, "ChallengeComplete", false).gameObject;
        gameplay.bossLevelCompleteText = Img("Banner_BossComplete", canvas, "BossComplete", false).gameObject;
        gameplay.bossLevelText = Img("Banner_BossLevel", canvas, "BossLevel", false).gameObject;
        gameplay.lastBallText = Txt("Banner_LastBall", canvas, "Last ball!").gameObject;
        gameplay.diamondsInARowText = Txt("Banner_Streak", canvas, "Streak!", false).gameObject;
        gameplay.gameWinText = Txt("Banner_GameWin", canvas, "You won the game!", false).gameObject;
        gameplay.flipperUnlocked = Img("Banner_FlipperUnlocked", canvas, "FlipperUnlocked", false).gameObject;
        gameplay.powerupUnlocked = Img("Banner_PowerupUnlocked", canvas, "PowerupUnlocked", false).gameObject;
        gameplay.tutorialObject = Img("Tutorial", canvas, "Tutorial", false).gameObject;
        // The pop-up starts hidden. Its close button's listener comes from Button_PopUpClose,
        // which is added inside the same statement, before AddListener runs.
        var popUp = Img("PopUp", canvas, "KingsSecret", false).gameObject;
        mb.popUp = popUp;
        var popUpClose = Btn("Button_PopUpClose", popUp, null);
        popUpClose.GetComponent<Button>().onClick.AddListener(Add<Button_PopUpClose>(popUpClose).ClosePopUp);

        // restart panel
        var restart = UI("Panel_Restart", canvas, false);
        var panelRestart = Add<Panel_Restart>(restart);
        gameplay.panelRestart = restart;
        panelRestart.rateURLAndroid = "market://details?id=com.example.flipper";
        panelRestart.rateURLIOS = "itms-apps://itunes.apple.com/app/id000000000";
        panelRestart.stageTextNo = Txt("Text_Stage", restart);
        Btn("Button_Restart", restart, panelRestart.RestartButtonWrapper);
        Btn("Button_Home", restart, panelRestart.HomeButton);
        Btn("Button_Rate", restart, panelRestart.Rate);
        Btn("Button_ShareScore", restart, panelRestart.ShareScore);
        // randButtons holds the extra-cherry and x2 power-ups buttons.
        panelRestart.randButtons = new List<GameObject> { Btn("Button_ExtraCherry", restart, panelRestart.ExtraCherry), Btn("Button_X2Powerups", restart, panelRestart.X2Powerup) };
        gameplay.fastStartButton = Btn("Button_FastStart", restart, panelRestart.FastStart);

        // revive panel
        var revive = UI("Panel_Revive", canvas, false);
        var panelRevive = Add<Panel_Revive>(revive);
        gameplay.panelRevive = revive;
        panelRevive.stageNoText = Txt("Text_Stage", revive);
        Btn("Button_MoreBalls", revive, panelRevive.MoreBalls);
        Btn("Button_NoThanks", revive, panelRevive.NoThanks);

        // challenges
        var challenges = UI("Panel_Challenges", canvas, false);
        mb.challengePanel = challenges;
        var grid = UI("Grid", challenges);
        Add<LockChallenges>(grid);
        mb.challengeButtonGrid = grid;
        // Each button gets a lock image and its number as text.
        for (int n = 1; n <= 27; n++)
        {
            // The for loop shares one n across iterations. Copying it gives each lambda its own
            // value; without the copy every button would start challenge 28.
            int no = n;
            var button = Btn("Challenge" + n, grid, () => gameplay.StartChallengeWrapper(no), "ChallengeButton");
            Img("Image", button, "Lock");
            Txt("Text", button, n.ToString());
        }
        Btn("Button_Close", challenges, mb.CloseChallenges);

        // power-ups page
        var powerups = UI("Panel_Powerups", canvas, false);
        mb.powerupsPanel = powerups;
        // Row i is named after kind i, so "Row_" plus the enum name. Its unlock threshold is
        // PowerUpUnlockInts[i], 7 for i = 3, and its unlocked sprite is that kind's power-up
        // sprite.
        for (int i = 0; i < 5; i++)
        {
            var row = Add<Panel_Row_Powerup>(UI("Row_" + (PowerUps.PowerUp)i, powerups));
            row.unlockOnBossWinCount = PowerUpUnlockInts[i];
            row.lockButton = Img("Lock", row.gameObject, "Lock");
            row.unlockedSprite = Spr("PowerUp_" + (PowerUps.PowerUp)i);
            row.unlockedColor = Unlocked;
        }
        var xpBarMenu = UI("XPBar", powerups);
        Add<XPBarHide>(xpBarMenu);
        gameplay.xpBarPowerupMenu = (RectTransform)UI("Fill", xpBarMenu).transform;
        Btn("Button_Close", powerups, mb.ClosePowerupsPanel);

        // shop
        var shop = UI("Panel_Shop", canvas, false);
        mb.shopPanel = shop;
        gameplay.cherryShopText = Txt("Text_Cherries", shop);
        gameplay.shopPinSprite = Img("Image_Pin", shop);
        gameplay.shopBallSprite = Img("Image_Ball", shop);
        var pages = UI("Pages", shop);
        // Each skin becomes a button named after it and showing its sprite, tagged ShopItemLocked.
        // Its ShopSelectPin gets the item type and video flag before the listener is attached.
        // Pack grids pass interactable false.
        GameObject Grid(string name, ShopSelectPin.ItemType type, bool video, string[] skins, bool interactable = true)
        {
            var g = UI(name, pages);
            foreach (var skin in skins)
            {
                var tile = Btn(skin, g, null, skin);
                tile.tag = "ShopItemLocked";
                tile.GetComponent<Button>().interactable = interactable;
                var select = Add<ShopSelectPin>(tile);
                select.itemType = type;
                select.watchVideo = video;
                tile.GetComponent<Button>().onClick.AddListener(select.SelectPin);
            }
            return g;
        }
        var flipperType = ShopSelectPin.ItemType.flipper;
        var ballType = ShopSelectPin.ItemType.ball;
        // Slices of the name arrays: cherry pages take indices 0 to 2 (default included), video
        // pages 3 to 4, stage flippers 5 to 7 and boss flippers 8 to 9.
        Add<CherryFlippersUnlock>(Grid("CherryFlippers", flipperType, false, pinNames.Take(3).ToArray()));
        Add<CherryBallsUnlock>(Grid("CherryBalls", ballType, false, ballNames.Take(3).ToArray()));
        Add<VideoUnlockFlippers>(Grid("VideoFlippers", flipperType, true, pinNames.Skip(3).Take(2).ToArray()));
        Add<VideoUnlockBalls>(Grid("VideoBalls", ballType, true, ballNames.Skip(3).Take(2).ToArray()));
        Add<StageFlippersUnlock>(Grid("StageFlippers", flipperType, false, pinNames.Skip(5).Take(3).ToArray()));
        Add<BossFlippersUnlock>(Grid("BossFlippers", flipperType, false, pinNames.Skip(8).Take(2).ToArray()));
        // The grid is not interactable. Reflection fills the public fields buyButton and panel on
        // T. The buy button lives in the sibling "<name>_Buy" under Pages; Find locates that
        // sibling for the panel, so it must run after the UI call that made it.
        void Pack<T>(string name, ShopSelectPin.ItemType type, string[] skins, bool withPanel) where T : MonoBehaviour, new()
        {
            var g = Grid(name, type, false, skins, false);
            var script = Add<T>(g);
            typeof(T).GetField("buyButton").SetValue(script, Btn("Button_BuyPack", UI(name + "_Buy", pages), null));
            if (withPanel) typeof(T).GetField("panel").SetValue(script, UI("Panel_Pack", pages.transform.Find(name + "_Buy").gameObject));
        }
        // Only the A packs get a panel. Ball packs take indices 5 to 6 and 7 to 8; flipper packs
        // take 10 to 11 and 12 to 13.
        Pack<BuyBallsA>("BallsA", ballType, ballNames.Skip(5).Take(2).ToArray(), true);
        Pack<BuyBallsB>("BallsB", ballType, ballNames.Skip(7).Take(2).ToArray(), false);
        Pack<BuyFlippersA>("FlippersA", flipperType, pinNames.Skip(10).Take(2).ToArray(), true);
        Pack<BuyFlippersB>("FlippersB", flipperType, pinNames.Skip(12).Take(2).ToArray(), false);
        // Hidden buy button with the text "250", stored on MenuButtons as buttonBuy.
        var buy = Btn("Button_Buy", shop, null);
        Txt("Text", buy, "250");
        buy.GetComponent<Button>().onClick.AddListener(Add<Button_ItemBuy>(buy).Buy);
        buy.SetActive(false);
        mb.buttonBuy = buy;
        // The same Button_UnlockWithVideo instance goes to the button's click and to UnityAds.
        var video = Btn("Button_UnlockWithVideo", shop, null);
        var unlockWithVideo = Add<Button_UnlockWithVideo>(video);
        video.GetComponent<Button>().onClick.AddListener(unlockWithVideo.Buy);
        video.SetActive(false);
        mb.buttonUnlockWithVideo = video;
        ads.buttonUnlockWithVideo = unlockWithVideo;
        // ScrollSnap and UITabCounter share one scrollbar. Five tabs are made, matching the five
        // snap steps.
        var scrollbar = UI("Scrollbar", shop).AddComponent<Scrollbar>();
        var snap = Add<ScrollSnap>(UI("Scroll", shop));
        snap.scrollBar = scrollbar;
        snap.steps = 5;
        var tabs = UI("Tabs", shop);
        var tabCounter = Add<UITabCounter>(tabs);
        tabCounter.scrollBar = scrollbar;
        tabCounter.activeColor = Active;
        tabCounter.inActiveColor = Normal;
        for (int i = 1; i <= 5; i++) Img("Tab" + i, tabs, "Tab");
        Btn("Button_Close", shop, mb.CloseShopPanel);

        // settings
        var settings = UI("Panel_Settings", canvas, false);
        mb.settingsPanel = settings;
        // On the main menu, so its Update applies the saved AudioOn pref from the first frame.
        var audio = Btn("Button_Audio", menu, null);
        var audioButton = Add<Button_Audio>(audio);
        audioButton.audioOn = Spr("AudioOn");
        audioButton.audioOff = Spr("AudioOff");
        audioButton.audioIcon = Img("Icon", audio, "AudioOn");
        audio.GetComponent<Button>().onClick.AddListener(audioButton.ToggleAudio);
        // The main menu's random-row share button and a new settings share button both get
        // Button_Share, with the store links copied from the restart panel.
        foreach (var s in new[] { share, Btn("Button_Share", settings, null) })
        {
            var shareButton = Add<Button_Share>(s);
            shareButton.urlAndroid = panelRestart.rateURLAndroid;
            shareButton.urlIOS = panelRestart.rateURLIOS;
            s.GetComponent<Button>().onClick.AddListener(shareButton.Share);
        }
        Btn("Button_Close", settings, mb.CloseSettingsPanel);

        // Made last, hidden, and handed only to the gift script.
        var panelGift = UI("Panel_Gift", canvas, false);
        giftScript.panelGift = panelGift;
    }
}
