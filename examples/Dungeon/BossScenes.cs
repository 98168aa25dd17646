// The host's part of the boss floors, "Level Miniboss" and "Level Finalboss": the boss room (Minimap, Filter, lights), its door,
// the corridor up to the exit room, the bosses and their health bars, built in code.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using UnityEngine.Experimental.Rendering.Universal;

/// <summary>
/// Builds both boss floors from one method: the floor flag picks the LevelInfo floor, the manager
/// type, and whether there are one or two bosses and health bars.
/// </summary>
public static class BossScenes
{
    /// <summary>
    /// The cell centre (0, 18) lies inside the exit room carved below (x -4..4, y 14..21); the
    /// manager gets this value.
    /// </summary>
    public static readonly Vector3 exitPos = new Vector3(0, 18, 0);

    public static void register()
    {
        Host.RegisterScene(Scenes.Prefix + " Miniboss", () => build(false));
        Host.RegisterScene(Scenes.Prefix + " Finalboss", () => build(true));
    }

    static void build(bool final)
    {
        // Cell (0, -5) is in the boss room's lower half, below the bosses at y 3.5.
        GameObject hero = Scenes.common();
        hero.transform.position = new Vector3(0.5f, -4.5f, 0);
        LevelInfo levelInfo = GameObject.Find("LevelInfo").GetComponent<LevelInfo>();
        // loaded on its own, the floor's LevelInfo knows where it is
        levelInfo.onMinibossFloor = !final;
        levelInfo.onFinalbossFloor = final;
        levelInfo.floor = final ? levelInfo.bossFloor : levelInfo.minibossFloor;

        GameObject grid = Scenes.make("Grid");
        grid.AddComponent<Grid>();
        GameObject bossRoom = Scenes.make("Boss Room", grid.transform, true, "Map");
        Tilemap map = bossRoom.AddComponent<Tilemap>();
        bossRoom.AddComponent<TilemapCollider2D>();
        Tilemap minimap = Scenes.make("Minimap", bossRoom.transform).AddComponent<Tilemap>();
        // A set, so carving can be tested by membership when the walls are laid and overlapping
        // rectangles would not repeat cells.
        var floor = new HashSet<Vector3Int>();
        // Half-open ranges: x -8..7 and y -7..6 give 16×14 cells, the size the Filter is scaled
        // to.
        carve(floor, -8, 8, -7, 7);   // the boss room
        // x -1..1 makes the corridor three cells wide; it starts at row 7, right above the boss
        // room's top row 6.
        carve(floor, -1, 2, 7, 14);   // the corridor up
        carve(floor, -4, 5, 14, 22);  // the exit room
        // Each carved cell gets floor, and every one of its eight neighbours outside the set gets
        // a wall, so the walls form a one-cell ring and never cover floor.
        foreach (Vector3Int cell in floor)
        {
            map.SetTile(cell, levelInfo.floorTile);
            // Only rows below 7 reach the minimap: the boss room shows there, but the corridor and
            // exit room do not.
            if (cell.y < 7) minimap.SetTile(cell, levelInfo.minimapTile);
            for (int x = -1; x <= 1; x++)
                for (int y = -1; y <= 1; y++)
                    if (!floor.Contains(cell + new Vector3Int(x, y, 0))) map.SetTile(cell + new Vector3Int(x, y, 0), levelInfo.wallTile);
        }
        GameObject filter = Scenes.make("Filter", bossRoom.transform);
        SpriteRenderer cover = filter.AddComponent<SpriteRenderer>();
        cover.sprite = Art.Sprite();
        cover.color = new Color(0, 0, 0, 0.3f);
        filter.transform.localScale = new Vector3(16, 14, 1);
        foreach (float x in new[] { -5f, 5f })
        {
            GameObject light = Scenes.make("Light", bossRoom.transform, true, "Light");
            light.transform.localPosition = new Vector3(x, 0, 0);
            light.AddComponent<Light2D>().color = new Color(1, 0.3f, 0.3f);
        }

        GameObject door = Scenes.make("Door", bossRoom.transform);
        // Cell (0, 7) is the corridor's first row; the 3×1 collider spans x -1..2, its full width.
        door.transform.position = new Vector3(0.5f, 7.5f, 0);
        door.AddComponent<SpriteRenderer>();
        door.AddComponent<BoxCollider2D>().size = new Vector2(3, 1);
        door.AddComponent<Door>();

        GameObject manager = Scenes.make(final ? "FinalbossManager" : "MinibossManager");
        // The variable is typed MinibossManager, so FinalbossManager is a subclass of it; the cast
        // further down holds only on the final floor.
        MinibossManager bossManager = final ? manager.AddComponent<FinalbossManager>() : manager.AddComponent<MinibossManager>();
        bossManager.bossRoom = bossRoom;
        bossManager.door = door;
        bossManager.unknown = Scenes.make("Unknown", null, false);
        bossManager.exitRoom = Scenes.make("Exit Room", null, false);
        bossManager.exitPos = exitPos;
        bossManager.cameraTarget = GameObject.Find("CameraPos");
        bossManager.upgradeEffectPrefab = Art.Effect("Upgrade Effect");
        // The manager keeps the rifle's GameObject, not its Weapon component.
        bossManager.upgrade = Scenes.weapon<Weapon>("rifle", "AUTO", 30, 2, 8, Art.Effect("Rifle Blaster Effect")).gameObject;
        Transform canvas = GameObject.Find("Canvas").transform;
        if (final)
        {
            FinalbossManager finalManager = (FinalbossManager)bossManager;
            // Two bosses at x -3.5 and 4.5, each with a 25-point bar: 50 in all, against the
            // single Leper's 30.
            bossManager.boss = boss("Boss", new Vector3(-3.5f, 3.5f, 0));
            finalManager.boss2 = boss("Boss 2", new Vector3(4.5f, 3.5f, 0));
            bossManager.bossHealth = bar("Boss Health", canvas, 25);
            finalManager.bossHealth2 = bar("Boss Health 2", canvas, 25);
        }
        else
        {
            bossManager.boss = boss("Leper", new Vector3(0.5f, 3.5f, 0));
            bossManager.bossHealth = bar("Boss Health", canvas, 30);
        }
    }

    /// <summary>
    /// Adds every cell with x in [x0, x1) and y in [y0, y1); an empty range adds nothing.
    /// </summary>
    static void carve(HashSet<Vector3Int> cells, int x0, int x1, int y0, int y1)
    {
        for (int x = x0; x < x1; x++)
            for (int y = y0; y < y1; y++)
                cells.Add(new Vector3Int(x, y, 0));
    }

    static Slider bar(string name, Transform canvas, int max)
    {
        Slider slider = Scenes.ui(name, canvas).AddComponent<Slider>();
        slider.maxValue = max;
        // The bar starts full.
        slider.value = max;
        return slider;
    }

    // a boss: a Miniboss with its gun
    static GameObject boss(string name, Vector3 position)
    {
        GameObject boss = Scenes.make(name, null, true, "Enemy");
        boss.transform.position = position;
        boss.AddComponent<Rigidbody2D>();
        boss.AddComponent<CircleCollider2D>().radius = 0.5f;
        boss.AddComponent<SpriteRenderer>().sprite = Art.Sprite();
        boss.AddComponent<Animator>();
        Miniboss miniboss = boss.AddComponent<Miniboss>();
        // The effect prefabs are set by field name, one fresh pair per boss.
        Host.Set(miniboss, "alertEffectPrefab", Art.Effect("Alert Effect"));
        Host.Set(miniboss, "blasterEffectPrefab", Art.Effect("Blaster Effect"));
        // Same FireObject → Weapon layout as the troopers' guns, but at the boss's centre instead
        // of half a unit up.
        GameObject fireObject = Scenes.make("FireObject", boss.transform);
        GameObject weapon = Scenes.make("Weapon", fireObject.transform);
        weapon.AddComponent<SpriteRenderer>();
        weapon.AddComponent<Animator>();
        return boss;
    }
}
