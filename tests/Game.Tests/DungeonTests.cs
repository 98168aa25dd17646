/*
 * Builds dungeon floors with Play.floor and checks their layout, the states of a room during and
 * after a battle, the move to the next floor through an exit, and the routing of the boss floors
 * to their scenes. The tests read the layout through each room's floor Tilemap and its Minimap
 * child, and Play.exits gives the exit cells. Floor changes are followed with Play.until until the
 * next scene has loaded and the game is unpaused.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;

public class DungeonTests
{
    [Fact]
    public void aFloorIsBuiltToTheRoomLimitWithEveryCorridorResolvedAndExitsAwayFromTheStart()
    {
        RoomTemplates templates = Play.floor();
        Assert.Equal(LevelInfo.Instance.getMaxRooms(), templates.rooms.Count);
        Assert.True(templates.rooms[0].GetComponent<RoomManager>().getIsEntry());
        foreach (Corridor corridor in Object.FindObjectsOfType<Corridor>())
        {
            // a kept corridor ends at another room's floor
            Vector3 dir = corridor.direction == "RIGHT" ? Vector3.right : corridor.direction == "LEFT" ? -Vector3.right : corridor.direction == "UP" ? Vector3.up : -Vector3.up;
            // the cell just past the corridor's end, centred across the corridor: RIGHT from
            // (10,3) with length 4 gives (10,3) + (4.5,0) + (0.5,0.5) - (0.5,0) = (14.5,3.5).
            Vector3 beyond = corridor.transform.position + dir * (corridor.length + 0.5f) + new Vector3(0.5f, 0.5f, 0) - new Vector3(Mathf.Abs(dir.x), Mathf.Abs(dir.y), 0) * 0.5f;
            // the floor tile found there must belong to a room other than the corridor's own.
            Assert.Contains(templates.rooms, r => r != corridor.transform.parent.gameObject &&
                r.GetComponent<Tilemap>().GetTile<Tile>(r.GetComponent<Tilemap>().WorldToCell(beyond)) == LevelInfo.Instance.getFloorTile());
        }
        var exits = Play.exits();
        Assert.NotEmpty(exits);
        foreach (var (room, cell) in exits)
        {
            Assert.NotSame(templates.rooms[0], room);
            Tilemap minimap = room.transform.Find("Minimap").GetComponent<Tilemap>();
            // each exit's minimap cell holds the same exit tile instance that LevelInfo returns.
            Assert.Same(LevelInfo.Instance.getExitMinimapTile(), minimap.GetTile(cell));
        }
    }

    [Fact]
    public void walkingIntoANewRoomStartsItsBattleAndLeavingItOnceClearedDimsIt()
    {
        Play.floor();
        RoomManager room = Play.enterFirstRoom();
        Assert.Equal("ACTIVE", room.getState());
        Assert.True(Play.hero.GetComponent<PlayerController>().getIsFighting());
        Enemy[] enemies = room.GetComponentsInChildren<Enemy>();
        Assert.NotEmpty(enemies);
        // the enemies have a path to the hero across the room's grid.
        Assert.NotEmpty(Pathfinding.Instance.findVectorPath(enemies[0].transform.position, Play.hero.transform.position));
        Play.line("x60");
        // 60 steps after entering, the room's filter is fully clear.
        Assert.Equal(0f, room.transform.Find("Filter").GetComponent<SpriteRenderer>().color.a);

        foreach (Enemy enemy in enemies) enemy.getHit(99, true);
        Play.until(() => room.getState() == "IDLE");
        Assert.False(Play.hero.GetComponent<PlayerController>().getIsFighting());
        Play.line("A x30");
        // walking left out of a cleared room makes it INACTIVE, which sets the filter's alpha to
        // 0.3 and the minimap's to 0.7; walking back in makes it IDLE.
        Assert.Equal("INACTIVE", room.getState());
        Play.line("x60");
        Assert.Equal(0.3f, room.transform.Find("Filter").GetComponent<SpriteRenderer>().color.a);
        Assert.Equal(0.7f, room.transform.Find("Minimap").GetComponent<Tilemap>().color.a, 3);
        Play.line("D x30");
        Assert.Equal("IDLE", room.getState());
    }

    [Fact]
    public void reachingAnExitLoadsTheNextHarderFloorWithOneSetOfSingletons()
    {
        Play.floor();
        int maxRooms = LevelInfo.Instance.getMaxRooms();
        var (room, cell) = Play.exits()[0];
        // CellToWorld gives the cell's corner, so 0.5 is added on both axes to stand on its
        // centre.
        Play.hero.GetComponent<PlayerController>().changePos(room.GetComponent<Tilemap>().CellToWorld(cell) + new Vector3(0.5f, 0.5f, 0));
        Play.line("x1");
        Assert.True(LevelInfo.Instance.getPaused());
        Play.until(() => LevelInfo.Instance.getFloor() == 2 && !LevelInfo.Instance.getPaused());
        Assert.Equal(Scenes.Prefix + " Dungeon", SceneManager.GetActiveScene().name);
        // the room limit grows by a fifth plus one: from 10 rooms, (int)(10 × 1.2) + 1 = 13.
        Assert.Equal((int)(maxRooms * 1.2f) + 1, LevelInfo.Instance.getMaxRooms());
        // loading the next floor must leave a single instance of each persistent manager.
        Assert.Single(Object.FindObjectsOfType<LevelInfo>());
        Assert.Single(Object.FindObjectsOfType<PlayerStats>());
        Assert.Single(Object.FindObjectsOfType<SoundManager>());
        Assert.Single(Object.FindObjectsOfType<LightManager>());
        Assert.Single(Object.FindObjectsOfType<BulletPool>());
        Assert.Single(Object.FindObjectsOfType<CursorScript>());
        Assert.Equal("Floor: 2\n\nEssence: 0", Play.text("StatusBar"));
    }

    [Theory]
    [InlineData("minibossFloor", "Miniboss")]
    [InlineData("bossFloor", "Finalboss")]
    public void theExitOfTheBossFloorsDungeonLeadsToTheirScene(string floorField, string scene)
    {
        Play.floor();
        // the boss floor number is read by reflection from the field named in the data and set as
        // the current floor before nextFloor.
        LevelInfo.Instance.floor = (int)typeof(LevelInfo).GetField(floorField).GetValue(LevelInfo.Instance);
        LevelInfo.Instance.nextFloor();
        Play.until(() => SceneManager.GetActiveScene().name == Scenes.Prefix + " " + scene);
        // the miniboss and final boss flags each match only their own scene.
        Assert.Equal(scene == "Miniboss", LevelInfo.Instance.onMinibossFloor);
        Assert.Equal(scene == "Finalboss", LevelInfo.Instance.onFinalbossFloor);
    }
}
