using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

// The dungeon floor's room prefabs (RoomTemplates' starting/left/right/up/down lists).
// A W×H room is centred on its origin: cells x in [-W/2, W/2), y in [-H/2, H/2), a one-cell wall border.
// Every opening (the room's own gap and each corridor mouth) is the middle cell of its side:
// cell x = 0 on the UP/DOWN sides, cell y = 0 on the LEFT/RIGHT sides, so all openings and
// corridors line up on world row y in [0, 1) (horizontal) or column x in [0, 1) (vertical).
// Both starting rooms have a RIGHT corridor of length 4: from the centre (0.5, 0.5) the hero walks
// right along y = 0.5 through the opening (x 5..6), the corridor (x 6..10) and the next room's LEFT
// opening (x 10..11) into that room's floor (x >= 11), where its BattleGround starts the battle.
public static class Rooms
{
    /// <summary>
    /// These are set by fill before any room is built. room and corridor read them, so fill must
    /// assign them first.
    /// </summary>
    static Tile floor, wall, minimap;
    static GameObject explBarrel;

    public static void fill(RoomTemplates templates, LevelInfo levelInfo)
    {
        floor = levelInfo.floorTile;
        wall = levelInfo.wallTile;
        minimap = levelInfo.minimapTile;
        explBarrel = Combat.explBarrelPrefab();

        // A starting room has no opening of its own (null), only corridors.
        templates.starting = new[] {
            room("Start 12x12 LRUD", 12, 12, null, ("RIGHT", 4), ("LEFT", 5), ("UP", 4), ("DOWN", 6)),
            room("Start 12x12 RU", 12, 12, null, ("RIGHT", 4), ("UP", 5)),
        };
        templates.left = new[] {
            room("Room 10x10 L", 10, 10, "LEFT"),
            room("Room 12x12 L", 12, 12, "LEFT", ("UP", 4), ("RIGHT", 5)),
            room("Room 16x12 L", 16, 12, "LEFT", ("DOWN", 5)),
        };
        templates.right = new[] {
            room("Room 10x10 R", 10, 10, "RIGHT"),
            room("Room 14x10 R", 14, 10, "RIGHT", ("UP", 6), ("LEFT", 4)),
            room("Room 12x12 R", 12, 12, "RIGHT", ("DOWN", 4)),
        };
        templates.up = new[] {
            room("Room 10x10 U", 10, 10, "UP"),
            room("Room 12x14 U", 12, 14, "UP", ("LEFT", 5), ("DOWN", 4)),
        };
        templates.down = new[] {
            room("Room 10x10 D", 10, 10, "DOWN"),
            room("Room 16x12 D", 16, 12, "DOWN", ("UP", 4), ("RIGHT", 6)),
        };

        Host.Set(templates, "wallTileL", Art.Tile("wallL", true));
        Host.Set(templates, "wallTileR", Art.Tile("wallR", true));
        Host.Set(templates, "wallTileU", Art.Tile("wallU", true));
        Host.Set(templates, "wallTileD", Art.Tile("wallD", true));
        Host.Set(templates, "wallTileUR", Art.Tile("wallUR", true));
        Host.Set(templates, "wallTileUL", Art.Tile("wallUL", true));
        Host.Set(templates, "wallTileDL", Art.Tile("wallDL", true));
        Host.Set(templates, "wallTileDR", Art.Tile("wallDR", true));
        Host.Set(templates, "floorTile", floor);
        Host.Set(templates, "minimapTile", minimap);
    }

    // A room prefab: its own opening on side `opening` (none for a starting room),
    // corridors (direction, length) on other sides, and a Door in each opening.
    static GameObject room(string name, int w, int h, string opening, params (string dir, int length)[] corridors)
    {
        var go = new GameObject(name);
        go.tag = "Map";
        var map = go.AddComponent<Tilemap>();
        go.AddComponent<TilemapCollider2D>();
        go.AddComponent<RoomManager>();
        var mini = child(go, "Minimap", Vector3.zero).AddComponent<Tilemap>();

        var gaps = new List<Vector3Int>();
        if (opening != null) gaps.Add(edgeCell(opening, w, h));
        foreach (var c in corridors) gaps.Add(edgeCell(c.dir, w, h));

        // Integer halves: a 12-wide room gives x -6..5, border at -6 and 5. All sizes here are
        // even, so width and height come out exact.
        for (int x = -w / 2; x < w / 2; x++)
        {
            for (int y = -h / 2; y < h / 2; y++)
            {
                var cell = new Vector3Int(x, y, 0);
                bool border = x == -w / 2 || x == w / 2 - 1 || y == -h / 2 || y == h / 2 - 1;
                // An opening cell on the border gets floor and minimap like the inside.
                if (border && !gaps.Contains(cell))
                {
                    map.SetTile(cell, wall);
                }
                else
                {
                    map.SetTile(cell, floor);
                    mini.SetTile(cell, minimap);
                }
            }
        }

        // The room's cells span world -w/2..w/2 around the origin, so a w by h filter at zero
        // covers it exactly.
        filter(go, Vector3.zero, new Vector3(w, h, 1));

        var battleGround = child(go, "BattleGround", Vector3.zero);
        // The trigger is the floor inside the one-cell border: a 12x12 room gives a 10x10 area.
        battleGround.transform.localScale = new Vector3(w - 2, h - 2, 1);
        battleGround.AddComponent<BattleGround>().explBarrelPrefab = explBarrel;
        var area = battleGround.AddComponent<BoxCollider2D>();
        area.isTrigger = true;
        area.size = new Vector2(1, 1);

        foreach (var c in corridors) corridor(go, c.dir, c.length, w, h);

        // Prepend then the null filter means a starting room gets doors only in its corridor
        // mouths.
        foreach (string side in corridors.Select(c => c.dir).Prepend(opening).Where(side => side != null))
        {
            // a thin slab on the outer side of the opening cell: it never closes on a hero who has reached the floor
            var cell = edgeCell(side, w, h);
            Vector3 outward = direction(side);
            // The slab sits 0.375 outward from the cell centre. For a 12-wide room's RIGHT cell
            // (5, 0) it is centred at x 5.875, spanning x 5.75..6 with the 0.25 width.
            var d = child(go, "Door", new Vector3(cell.x + 0.5f, cell.y + 0.5f, 0) + outward * 0.375f);
            d.AddComponent<SpriteRenderer>().sprite = Art.Sprite();
            var doorCollider = d.AddComponent<BoxCollider2D>();
            // The slab is thin along the outward axis and one cell wide across it.
            doorCollider.size = outward.y == 0 ? new Vector2(0.25f, 1) : new Vector2(1, 0.25f);
            doorCollider.enabled = false; // open until a battle starts
            d.AddComponent<Door>();
        }

        return Host.Prefab(go);
    }

    // A corridor leading `dir` out of a w×h room: 3 tiles wide (wall, floor, wall), `length` long,
    // its object on the room's edge line so its first row lies just outside the room's opening cell.
    static void corridor(GameObject room, string dir, int length, int w, int h)
    {
        Vector3 d = direction(dir);
        // The room's edge line: x 6 for RIGHT of a 12-wide room, where its cells end, and x -6 for
        // LEFT, where they start.
        var go = child(room, "Corridor " + dir, new Vector3(d.x * w / 2, d.y * h / 2, 0));
        go.tag = "Corridor";
        var c = go.AddComponent<Corridor>();
        c.direction = dir;
        c.length = length;
        var map = go.AddComponent<Tilemap>();
        go.AddComponent<TilemapCollider2D>();
        var mini = child(go, "Minimap", Vector3.zero).AddComponent<Tilemap>();

        bool horizontal = d.y == 0;
        for (int i = 0; i < length; i++)
        {
            // Rightward and upward corridors use cells 0..length-1, while leftward and downward
            // ones use -1..-length. Either way the first cell is just outside the edge line.
            int along = d.x + d.y > 0 ? i : -1 - i;
            for (int side = -1; side <= 1; side++)
            {
                var cell = horizontal ? new Vector3Int(along, side, 0) : new Vector3Int(side, along, 0);
                if (side == 0)
                {
                    map.SetTile(cell, floor);
                    mini.SetTile(cell, minimap);
                }
                else
                {
                    map.SetTile(cell, wall);
                }
            }
        }

        // the filter covers the corridor's 3×length cells
        Vector3 centre = d * length / 2 + new Vector3(0.5f, 0.5f, 0) - new Vector3(Mathf.Abs(d.x), Mathf.Abs(d.y), 0) * 0.5f;
        filter(go, centre, horizontal ? new Vector3(length, 3, 1) : new Vector3(3, length, 1));
    }

    static void filter(GameObject parent, Vector3 localPosition, Vector3 scale)
    {
        var f = child(parent, "Filter", localPosition);
        f.transform.localScale = scale;
        SpriteRenderer cover = f.AddComponent<SpriteRenderer>();
        cover.sprite = Art.Sprite();
        // These filters are fully opaque, unlike the boss room's 0.3.
        cover.color = new Color(0, 0, 0, 1);
        var box = f.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        // Size 1 scaled by the transform makes the trigger cover the whole filter.
        box.size = new Vector2(1, 1);
        f.AddComponent<Activator>();
    }

    static GameObject child(GameObject parent, string name, Vector3 localPosition)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.transform.localPosition = localPosition;
        return go;
    }

    // the middle cell of a w×h room's side
    static Vector3Int edgeCell(string side, int w, int h)
    {
        // For a 12x12 room: LEFT (-6, 0), RIGHT (5, 0), UP (0, 5), any other side (0, -6).
        if (side == "LEFT") return new Vector3Int(-w / 2, 0, 0);
        if (side == "RIGHT") return new Vector3Int(w / 2 - 1, 0, 0);
        if (side == "UP") return new Vector3Int(0, h / 2 - 1, 0);
        return new Vector3Int(0, -h / 2, 0);
    }

    static Vector3 direction(string dir)
    {
        // Any name other than RIGHT, LEFT or UP counts as down, the same as edgeCell.
        if (dir == "RIGHT") return Vector3.right;
        if (dir == "LEFT") return -Vector3.right;
        if (dir == "UP") return Vector3.up;
        return -Vector3.up;
    }
}
