// Starts a scene of the example as the game would be started, and plays typed lines through the example's host.
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests share the host, the scene and static singletons, which is why the assembly disables
/// parallel test runs.
/// </summary>
public static class Play
{
    public static void start(string scene = "Dungeon", int seed = 1)
    {
        // Seeded after the reset and before loading, so generation in the new scene starts from
        // the same random state.
        Host.Reset();
        UnityEngine.Random.InitState(seed);
        Scenes.registerAll();
        Host.LoadScene(Scenes.Prefix + " " + scene);
    }

    // a typed line, as the example takes it
    public static void line(string typed) => Assert.Null(Program.play(typed));

    // a dungeon floor, built and playing
    public static RoomTemplates floor(int seed = 1)
    {
        start("Dungeon", seed);
        // The floor counts as ready only when corridors are resolved, an exit exists and the hero
        // can shoot; one more frame follows.
        until(() => !LevelInfo.Instance.getPaused() && RoomTemplates.Instance.corridors.Count == 0 && exits().Length > 0 && hero.GetComponent<Shooting>().enabled);
        Host.Step();
        return RoomTemplates.Instance;
    }

    // the cells of every room that hold the exit tile
    public static (GameObject room, Vector3Int cell)[] exits() => RoomTemplates.Instance.rooms
        .SelectMany(r => r.GetComponent<UnityEngine.Tilemaps.Tilemap>().cellBounds.allPositionsWithin
            .Where(c => r.GetComponent<UnityEngine.Tilemaps.Tilemap>().GetTile(c) == LevelInfo.Instance.getExitTile()).Select(c => (r, c))).ToArray();

    // from the starting room's centre along its right corridor into the first room
    public static RoomManager enterFirstRoom()
    {
        line("D x110");
        return RoomTemplates.Instance.rooms[1].GetComponent<RoomManager>();
    }

    // a private field of a script, as the Inspector's debug view shows it
    public static T field<T>(object target, string name)
    {
        // GetField does not return private fields declared on a base type, so each type in the
        // chain is searched.
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new System.ArgumentException(name);
    }

    // one of the floor's enemy or barrel prefabs placed in the starting room's battle ground
    public static T place<T>(GameObject prefab, Vector2 at) where T : Component
    {
        Transform room = RoomTemplates.Instance.rooms[0].transform;
        // The pathfinding grid is rebuilt for the starting room so placed enemies can find paths
        // there.
        Pathfinding.Instance.generateArray(room.Find("Minimap").GetComponent<UnityEngine.Tilemaps.Tilemap>());
        GameObject placed = Object.Instantiate(prefab, at, Quaternion.identity);
        placed.transform.SetParent(room.Find("BattleGround"));
        return placed.GetComponent<T>();
    }

    public static GameObject hero => GameObject.Find("hero1");
    public static T find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    public static string text(string name) => GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;

    // runs frames until the condition holds; fails after the limit
    public static void until(System.Func<bool> condition, int frames = 2000)
    {
        // Stops at the first frame where the condition holds; the assert re-checks it after the
        // limit.
        for (int i = 0; i < frames && !condition(); i++) Host.Step();
        Assert.True(condition(), "condition not reached in " + frames + " frames");
    }
}
