// The host's part of the scenes the scripts load by name: each is built in code with the objects, names and tags the scripts look up.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using UnityEngine.Experimental.Rendering.Universal;
using Cinemachine;

public static class Scenes
{
    /// <summary>
    /// Put before the play scenes' names, giving "Level Dungeon" and "Level Tutorial"; "Death" is
    /// registered without it.
    /// </summary>
    public const string Prefix = "Level";

    // every scene the scripts load by name
    public static void registerAll()
    {
        Host.RegisterScene(Prefix + " Dungeon", dungeon);
        // The Death scene's builder is empty, so this host adds no objects of its own when it
        // loads.
        Host.RegisterScene("Death", () => { });
        BossScenes.register();
        Host.RegisterScene(Prefix + " Tutorial", TutorialScene.build);
    }

    // ---- helpers
    public static GameObject make(string name, Transform parent = null, bool active = true, string tag = "Untagged")
    {
        // With no tag given, the object stays "Untagged". Enemy.setup finds the hero by the
        // "Player" tag passed here, and Camera.main looks for "MainCamera".
        GameObject go = new GameObject(name) { tag = tag };
        // worldPositionStays is false, so the child keeps its zero local position and lands on the
        // parent's origin.
        if (parent != null) go.transform.SetParent(parent, false);
        // GameObject.Find skips an inactive object, and components added to it later do not run
        // Awake until it is switched on.
        go.SetActive(active);
        return go;
    }

    public static GameObject ui(string name, Transform parent, bool active = true)
    {
        GameObject go = make(name, parent, active);
        // Swaps the plain Transform for a RectTransform, which the UI components added to these
        // objects work within. The parent was already set in make, so the object still sits at the
        // parent's origin.
        go.AddComponent<RectTransform>();
        return go;
    }

    public static Text text(string name, Transform parent, bool active = true, string content = "")
    {
        // The text starts empty unless content is given, as with the Timer and StatusBar texts.
        Text t = ui(name, parent, active).AddComponent<Text>();
        t.text = content;
        return t;
    }

    // a button wired, as in the Inspector, to what it calls when clicked
    public static Button button(string name, Transform parent, params Action[] onClick)
    {
        Button button = ui(name, parent).AddComponent<Button>();
        // Each action is its own listener, run in the order given, so the Options button hides the
        // first page before showing the Options page.
        foreach (Action call in onClick) button.onClick.AddListener(call);
        return button;
    }

    public static GameObject bulletPrefab(string name, string tag, GameObject hitEffect)
    {
        // The bullet's tag marks whose shot it is: player shots and the exploding shot use
        // "Projectile", enemy shots use "EnemyProjectile".
        GameObject bullet = Host.Prefab(make(name, null, true, tag));
        bullet.AddComponent<Rigidbody2D>();
        CircleCollider2D collider = bullet.AddComponent<CircleCollider2D>();
        collider.radius = 0.1f;
        // A trigger collider reports overlaps without pushing or bouncing off what it meets.
        collider.isTrigger = true;
        bullet.AddComponent<SpriteRenderer>().sprite = Art.Sprite();
        // Every bullet prefab carries a Bomb holding its hit effect, the exploding shot included.
        bullet.AddComponent<Bomb>().hitEffect = hitEffect;
        return bullet;
    }

    // ---- what every play scene holds: the run's singletons, the hero, the camera and the screen
    public static GameObject common(bool tutorial = false)
    {
        // the tiles and prefabs LevelInfo hands out
        LevelInfo levelInfo = (tutorial ? (LevelInfo)make("LevelInfo", null, true, "LevelInfo").AddComponent<TutorialManager>()
            : make("LevelInfo", null, true, "LevelInfo").AddComponent<LevelInfo>());
        // Only the wall tile is solid: Art.Tile gives it a grid collider, while the floor, minimap
        // and exit tiles get none.
        levelInfo.floorTile = Art.Tile("floor", false);
        levelInfo.wallTile = Art.Tile("wall_0", true);
        levelInfo.minimapTile = Art.Tile("minimap_0", false);
        levelInfo.exitMinimapTile = Art.Tile("minimap_exit", false);
        levelInfo.exitTile = Art.Tile("exit_stairs", false);
        levelInfo.font = new Font();
        levelInfo.spawnEffectPrefab = Art.Effect("Spawn Effect");
        levelInfo.dodgeEffectPrefab = textEffect("Dodge Text", "Dodge!");
        levelInfo.critEffectPrefab = textEffect("Crit Text", "Crit!");
        levelInfo.blockEffectPrefab = textEffect("Block Text", "Block!");
        levelInfo.haloPrefab = Art.Effect("Halo");
        levelInfo.barrelSpawnFactor = 0.2f;
        levelInfo.explBarrelSpawnFactor = 0.3f;
        levelInfo.lightBarrelSpawnFactor = 0.3f;
        levelInfo.enemySpawnFactor = 0.8f;
        levelInfo.enemySpread = 0.3f;
        levelInfo.enemyFireRate = 1f;
        levelInfo.bulletSpeed = 12f;
        levelInfo.enemyBulletSpeed = 6f;
        levelInfo.enemySight = 6f;
        levelInfo.maxForceBar = 150;
        levelInfo.enemySpeed = 150f;
        levelInfo.playerSpeed = 250f;
        levelInfo.playerFireRate = 4f;
        levelInfo.playerReloadSpeed = 1f;
        levelInfo.maxRooms = 6;
        levelInfo.minibossFloor = 3;
        levelInfo.bossFloor = 5;

        GameObject hitEffect = Art.Effect("Hit Effect");
        GameObject blasterEffect = Art.Effect("Blaster Effect");
        // The pistol's 12 rounds match the 12 set on the hero's Shooting below. Its automatic fire
        // rate is 1 and its ability cooldown 5.
        Pistol pistol = weapon<Pistol>("pistol", "SEMI", 12, 1, 5, blasterEffect);
        pistol.spread = 0.1f;
        // Tagged like a player bullet, but it carries an explosion effect in place of the common
        // hit effect.
        pistol.explBullet = bulletPrefab("Exploding Shot", "Projectile", Art.Effect("Explosion"));
        levelInfo.currWeapon = pistol.gameObject;

        PlayerStats stats = make("PlayerStats").AddComponent<PlayerStats>();
        // Both speed fields start at 250, like levelInfo.playerSpeed above. Fields set by name
        // through Host.Set must match the names in the script.
        foreach (string field in new[] { "baseSpeed", "origSpeed" }) Host.Set(stats, field, 250);
        Host.Set(stats, "baseHealth", 5);
        Host.Set(stats, "baseForce", 150);

        SoundManager sound = make("SoundManager").AddComponent<SoundManager>();
        // Builds one entry per enum value, so every Sound and every Music gets a blank half-second
        // clip at individual volume 1.
        sound.soundArray = Enum.GetValues(typeof(SoundManager.Sound)).Cast<SoundManager.Sound>()
            .Select(s => new SoundManager.SoundAudioClip { sound = s, clip = Art.Clip(), indVolume = 1 }).ToArray();
        sound.musicArray = Enum.GetValues(typeof(SoundManager.Music)).Cast<SoundManager.Music>()
            .Select(m => new SoundManager.MusicAudioClip { music = m, clip = Art.Clip(), indVolume = 1 }).ToArray();
        sound.volume = 1;
        // The menu volume is a quarter of the default volume of 1.
        Host.Set(sound, "DefaultVolume", 1f);
        Host.Set(sound, "MenuVolume", 0.25f);

        GameObject lights = make("LightManager");
        // The Animator, the Light2D and the LightManager all sit on this one object.
        lights.AddComponent<Animator>();
        lights.AddComponent<Light2D>();
        LightManager lightManager = lights.AddComponent<LightManager>();
        lightManager.alarmActiveTime = 1;
        lightManager.alarmInactiveTime = 1;
        Host.Set(lightManager, "AlarmColor", new Color(1, 0.2f, 0.2f));
        Host.Set(lightManager, "DefaultColor", Color.white);
        Host.Set(lightManager, "AlarmGlobalColor", new Color(0.6f, 0.2f, 0.2f));
        Host.Set(lightManager, "AlarmActivationChance", 0.1f);
        Host.Set(lightManager, "alarmActivationChanceIncrement", 0.05f);

        BulletPool pool = make("BulletPool").AddComponent<BulletPool>();
        // Pool keys differ from the bullets' tags: Enemy.shoot asks for "EnemyBullet" and gets a
        // bullet tagged "EnemyProjectile". Each pool holds 30.
        pool.pools.Add(new BulletPool.Pool { tag = "PlayerBullet", prefab = bulletPrefab("PlayerBullet", "Projectile", hitEffect), size = 30 });
        pool.pools.Add(new BulletPool.Pool { tag = "EnemyBullet", prefab = bulletPrefab("EnemyBullet", "EnemyProjectile", hitEffect), size = 30 });
        // The critical bullet is a separate prefab, kept outside both pools.
        pool.criticalBullet = bulletPrefab("CriticalBullet", "Projectile", hitEffect);

        make("Pathfinding").AddComponent<Pathfinding>();

        // camera
        GameObject mainCamera = make("Main Camera", null, true, "MainCamera");
        Camera cam = mainCamera.AddComponent<Camera>();
        // The view follows a CameraTarget, not the hero: the virtual camera tracks the target's
        // transform, and the target holds the real Camera.
        CameraTarget target = make("CameraPos").AddComponent<CameraTarget>();
        target.cam = cam;
        target.threshold = 2;
        GameObject virtualCamera = make("Virtual Camera");
        virtualCamera.AddComponent<CinemachineVirtualCamera>().Follow = target.transform;
        // ScreenShake sits on the virtual camera's object, so its jitter moves that object's local
        // position.
        virtualCamera.AddComponent<ScreenShake>();

        // The hero is built before the canvas. common returns it so dungeon can place the start.
        GameObject hero = Scenes.hero(tutorial, blasterEffect);
        screen(tutorial);

        make("Cursor").AddComponent<CursorScript>();
        // Find picks up the Cursor made on the line above, since that object is active.
        Host.Set(GameObject.Find("Cursor").GetComponent<CursorScript>(), "cursorTexture", new Texture2D(16, 16) { name = "cursor" });
        make("Debugger").AddComponent<DebugStuff.Debugger>();
        return hero;
    }

    // a weapon prefab the hero can hold
    public static T weapon<T>(string name, string type, int maxAmmo, float autoFireRate, float abilityCooldown, GameObject blasterEffect) where T : Weapon
    {
        // Every weapon is built the same way, varying only in name, fire type, ammo, fire rate,
        // cooldown and effect. The ability cost is 30 for all.
        GameObject prefab = Host.Prefab(make(name));
        prefab.AddComponent<SpriteRenderer>().sprite = Art.Sprite();
        prefab.AddComponent<Animator>();
        T weapon = prefab.AddComponent<T>();
        weapon.weaponName = name;
        weapon.type = type;
        weapon.maxAmmo = maxAmmo;
        weapon.autoFireRate = autoFireRate;
        weapon.UISprite = Art.Sprite();
        weapon.abilityIcon = Art.Sprite();
        weapon.uniqueAbilityCost = 30;
        weapon.uniqueAbilityCD = abilityCooldown;
        Host.Set(weapon, "blasterEffectPrefab", blasterEffect);
        // One effect serves both normal and critical shots.
        Host.Set(weapon, "critBlasterEffectPrefab", blasterEffect);
        return weapon;
    }

    static GameObject textEffect(string name, string content)
    {
        // A parentless UI object turned into a prefab, carrying its fixed word and a DodgeText.
        GameObject effect = Host.Prefab(ui(name, null));
        effect.AddComponent<Text>().text = content;
        effect.AddComponent<DodgeText>();
        return effect;
    }

    static GameObject hero(bool tutorial, GameObject blasterEffect)
    {
        GameObject hero = make("hero1", null, true, "Player");
        hero.AddComponent<Rigidbody2D>();
        hero.AddComponent<CircleCollider2D>().radius = 0.3f;
        hero.AddComponent<SpriteRenderer>().sprite = Art.Sprite();
        hero.AddComponent<Animator>();
        // The tutorial swaps in its own controller and abilities. TutorialAbilities fits an
        // Abilities variable, so it is a kind of Abilities.
        if (tutorial) hero.AddComponent<TutorialController>(); else hero.AddComponent<PlayerController>();
        Abilities abilities = tutorial ? hero.AddComponent<TutorialAbilities>() : hero.AddComponent<Abilities>();
        Shooting shooting = hero.AddComponent<Shooting>();
        shooting.maxAmmo = 12;
        Host.Set(shooting, "blasterEffectPrefab", blasterEffect);
        abilities.forceStrength = 500;
        // Each effect prefab is named after the field it is stored in.
        foreach (string effect in new[] { "blinkEffectPrefab", "echoEffectPrefab", "reEchoEffectPrefab", "reverseBlinkEffectPrefab", "shockwavePrefab" })
            Host.Set(abilities, effect, Art.Effect(effect));

        // The same FireObject then Weapon shape that Combat gives the troopers and that
        // Enemy.setup looks for.
        GameObject fireObject = make("FireObject", hero.transform);
        GameObject weapon = make("Weapon", fireObject.transform);
        weapon.AddComponent<SpriteRenderer>();
        weapon.AddComponent<Animator>();
        weapon.AddComponent<Weapon>();
        // The reload bar and the player light start switched off.
        GameObject reloadBar = make("Reload Bar", hero.transform, false);
        reloadBar.AddComponent<SpriteRenderer>();
        make("Bar", reloadBar.transform).AddComponent<SpriteRenderer>();
        make("PlayerLight", hero.transform, false).AddComponent<Light2D>();
        return hero;
    }

    // the canvas: menus, texts, bars and icons
    static void screen(bool tutorial)
    {
        Transform canvas = ui("Canvas", null).transform;

        // the pause menu's pages: the first with Resume and Options, the Options page with the volume and Back
        // (wired to the LevelInfo and SoundManager kept from the first floor)
        GameObject pauseMenu = ui("PauseMenu", canvas, false);
        MenuNav pauseNav = pauseMenu.AddComponent<MenuNav>();
        GameObject main = text("Main", pauseMenu.transform, true, "Paused").gameObject;
        GameObject options = text("Options", pauseMenu.transform, false, "Options").gameObject;
        // The lambda reads LevelInfo.Instance when the button is clicked, not when the menu is
        // built.
        button("Resume", main.transform, () => LevelInfo.Instance.pauseGame());
        button("Options", main.transform, () => main.SetActive(false), () => options.SetActive(true));
        Slider volume = ui("Volume", options.transform).AddComponent<Slider>();
        // Starts at 1, matching the SoundManager's starting volume.
        volume.value = 1;
        volume.onValueChanged.AddListener(value => SoundManager.Instance.setVolume(value));
        // The method group binds Back to this pause menu's MenuNav.
        button("Back", options.transform, pauseNav.switchBack);

        // Later children of the canvas draw over earlier ones, so the skill trees lie under
        // everything added after them.
        skillTrees(canvas);

        text("Tip Text", canvas, false).gameObject.AddComponent<TipText>();
        // The halo image starts fully transparent.
        ui("Halo", canvas).AddComponent<Image>().color = new Color(1, 1, 1, 0);
        text("Alarm Text", canvas, false, "ALARM");
        text("Timer", canvas).gameObject.AddComponent<Timer>();
        text("StatusBar", canvas).gameObject.AddComponent<StatusBar>();

        GameObject weaponIcon = ui("Weapon Icon", canvas);
        text("Ammo", weaponIcon.transform);
        ui("Weapon", weaponIcon.transform).AddComponent<Image>();
        weaponIcon.AddComponent<WeaponUI>();

        Transform icons = ui("Ability Icons", canvas).transform;
        foreach (string ability in new[] { "Recall", "Blink", "Hold", "Weapon", "Ult" })
        {
            // Outside the tutorial, the four basic icons start shown and Ult starts hidden. In the
            // tutorial, all five start hidden.
            GameObject icon = ui(ability + " Ability", icons, !tutorial && ability != "Ult");
            icon.AddComponent<Animator>();
            // Each icon's cooldown text and fill start hidden under its shown icon image.
            text("Cooldown", icon.transform, false);
            ui("CooldownFill", icon.transform, false).AddComponent<Image>();
            ui("Icon", icon.transform).AddComponent<Image>();
        }

        GameObject forceBar = ui("ForceBar", canvas);
        forceBar.AddComponent<Slider>();
        ui("Fill", forceBar.transform).AddComponent<Image>();
        // ForceBar is added after its slider and fill child exist.
        forceBar.AddComponent<ForceBar>();

        // Added last, the black fade screen draws over everything else on the canvas.
        GameObject fade = ui("FadeScreen", canvas);
        fade.AddComponent<Image>().color = Color.black;
        fade.AddComponent<FadeScreen>();

        TextManager textManager = make("TextManager").AddComponent<TextManager>();
        // TextManager sits outside the canvas but holds the hidden text box placed on it.
        textManager.textBox = ui("Text Box", canvas, false);
        text("Text", textManager.textBox.transform);
        textManager.letterSpeed = 40;
        textManager.newTextTime = 0.5f;
    }

    // the upgrade screen: the tree menu and the Resolve, Power and Agility trees with their buttons
    static void skillTrees(Transform canvas)
    {
        // This object is the parent of the essence text, the tree menu, the exit button and all
        // three trees.
        GameObject managerObject = ui("SkillTreeManager", canvas);
        SkillTreeManager manager = managerObject.AddComponent<SkillTreeManager>();
        manager.unlockedColor = new Color(0.4f, 1, 0.4f);
        manager.lockedColor = new Color(0.4f, 0.4f, 0.4f);
        text("Essence", managerObject.transform);
        // The tree menu starts shown and each tree starts hidden. The buttons added in the loop
        // swap one for the other.
        manager.treeMenuObject = ui("TreeMenu", managerObject.transform);
        button("Exit", managerObject.transform, manager.exitButton);
        // Each tree lists first the skill that bears the tree's own name, which gives it the
        // lowest cost below.
        var trees = new (SkillTree.Tree tree, SkillTree.Skill[] skills)[]
        {
            (SkillTree.Tree.Resolve, new[] { SkillTree.Skill.Resolve, SkillTree.Skill.HealthI, SkillTree.Skill.HealthII, SkillTree.Skill.Retaliate, SkillTree.Skill.Sturdy,
                SkillTree.Skill.KillShield, SkillTree.Skill.HealthIII, SkillTree.Skill.Shockwave, SkillTree.Skill.Lifesteal, SkillTree.Skill.SecondChance }),
            (SkillTree.Tree.Power, new[] { SkillTree.Skill.Power, SkillTree.Skill.CriticalStrikes, SkillTree.Skill.FireRateI, SkillTree.Skill.MoreForceI, SkillTree.Skill.OneShot,
                SkillTree.Skill.FireRateII, SkillTree.Skill.MoreForceII, SkillTree.Skill.Knockback, SkillTree.Skill.OneKill, SkillTree.Skill.TwoTap, SkillTree.Skill.PowerPush,
                SkillTree.Skill.PiercingShots, SkillTree.Skill.UltimateAbility, SkillTree.Skill.PrecisionMastery }),
            (SkillTree.Tree.Agility, new[] { SkillTree.Skill.Agility, SkillTree.Skill.MovementI, SkillTree.Skill.BlinkSpeedI, SkillTree.Skill.MovementII, SkillTree.Skill.BlinkSpeedII,
                SkillTree.Skill.CooldownReductionI, SkillTree.Skill.MovementIII, SkillTree.Skill.BlinkSpeedIII, SkillTree.Skill.CooldownReductionII, SkillTree.Skill.DodgeSense,
                SkillTree.Skill.KillRefresh }),
        };
        foreach (var (tree, skills) in trees)
        {
            GameObject treeObject = ui(tree + " Tree", managerObject.transform, false);
            // treeObject is declared inside the loop, so each menu button's lambda opens its own
            // tree.
            button(tree.ToString(), manager.treeMenuObject.transform, () => manager.treeMenuObject.SetActive(false), () => treeObject.SetActive(true));
            // Back calls manager.openUI rather than hiding the tree itself.
            button("Back", treeObject.transform, manager.openUI);
            SkillTree skillTree = treeObject.AddComponent<SkillTree>();
            skillTree.currTree = tree;
            Host.Set(skillTree, "treeCost", 10f);
            skillTree.popup = ui("Popup", treeObject.transform, false);
            // The popup gets three texts, Title, Description and Cost, in that order.
            foreach (string part in new[] { "Title", "Description", "Cost" }) text(part, skillTree.popup.transform);
            skillTree.skillButtonGameObjects = skills.Select((skill, i) =>
            {
                GameObject buttonObject = ui(skill.ToString(), treeObject.transform);
                buttonObject.AddComponent<Button>();
                SkillButton button = buttonObject.AddComponent<SkillButton>();
                button.skillTreeManagerObject = managerObject;
                button.skill = skill;
                button.skillName = skill.ToString();
                button.description = "Unlocks " + skill;
                // The first skill costs 1 and each later one 2 plus its index divided by 3,
                // rounded down. Indices 1 and 2 cost 2, indices 3 to 5 cost 3, and the Power
                // tree's last, index 13, costs 6.
                button.essenceCost = i == 0 ? 1 : 2 + i / 3;
                // Buttons sit in one row 40 apart, so the Power tree's fourteenth button is at
                // 520.
                buttonObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(40 * i, 0);
                return buttonObject;
            }).ToArray();
            // Any tree other than Resolve and Power is taken as Agility.
            if (tree == SkillTree.Tree.Resolve) manager.resolveTreeObject = treeObject;
            else if (tree == SkillTree.Tree.Power) manager.powerTreeObject = treeObject;
            else manager.agilityTreeObject = treeObject;
            if (tree == SkillTree.Tree.Resolve) manager.resolveTree = skillTree;
            else if (tree == SkillTree.Tree.Power) manager.powerTree = skillTree;
            else manager.agilityTree = skillTree;
        }
    }

    // ---- a dungeon floor: RoomTemplates builds it from the room prefabs
    public static void dungeon()
    {
        common().transform.position = new Vector3(0.5f, 0.5f, 0); // the starting room's centre cell, on the openings' row
        // Found by name: the LevelInfo object made in common.
        LevelInfo levelInfo = GameObject.Find("LevelInfo").GetComponent<LevelInfo>();
        // LevelInfo was added to an active object in common, so its Awake has already run before
        // these prefab lists are set. Its Start comes later.
        levelInfo.enemyPrefabs = Combat.enemyPrefabs();
        levelInfo.barrelPrefabs = Combat.barrelPrefabs();
        levelInfo.lightBarrelPrefabs = Combat.lightBarrelPrefabs();
        GameObject grid = make("Grid");
        grid.AddComponent<Grid>();
        // The templates get the grid before Rooms.fill is given both the templates and levelInfo.
        RoomTemplates templates = make("RoomTemplates").AddComponent<RoomTemplates>();
        templates.grid = grid;
        Rooms.fill(templates, levelInfo);
    }
}
