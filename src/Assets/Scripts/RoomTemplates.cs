/*
 * Generates the dungeon layout. Start places a random starting room under the grid, then a
 * coroutine takes corridors from the list one at a time and calls spawnCorridor on each, with a
 * short real-time wait between them. addRoom and addCorridor feed the lists while this runs, and
 * addRoom tells LevelInfo whether the room limit has been reached. Once no corridors remain, exits
 * are placed in randomly chosen rooms.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class RoomTemplates : MonoBehaviour
{
    public static RoomTemplates Instance;

    public GameObject[] left, right, up, down, boss, starting;
    public GameObject grid;

    public List<GameObject> rooms = null;
    public List<GameObject> corridors = null;

    //Tiles per room type
    [field: SerializeField] public Tile wallTileL { get; private set; }
    [field: SerializeField] public Tile wallTileR { get; private set; }
    [field: SerializeField] public Tile wallTileU { get; private set; }
    [field: SerializeField] public Tile wallTileD { get; private set; }
    [field: SerializeField] public Tile wallTileUR { get; private set; }
    [field: SerializeField] public Tile wallTileUL { get; private set; }
    [field: SerializeField] public Tile wallTileDL { get; private set; }
    [field: SerializeField] public Tile wallTileDR { get; private set; }

    [field: SerializeField] public Tile floorTile { get; private set; }
    [field: SerializeField] public Tile minimapTile { get; private set; }

    LevelInfo levelInfo;

    int rand;

    void Awake() {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start() {
        rooms = new List<GameObject>();

        levelInfo = LevelInfo.Instance;

        //Spawn one of the starting rooms
        rand = Random.Range(0, starting.Length);
        var spawnedRoom = Instantiate(starting[rand], transform.position, Quaternion.identity);
        spawnedRoom.transform.SetParent(grid.transform);
        spawnedRoom.GetComponent<RoomManager>().setEntry();

        //Rooms and corridors creation
        StartCoroutine(spawnDungeon(0.1f));
    }

    public void addRoom(GameObject room) {
        rooms.Add(room);
        // The check runs on every add; with a maximum of 8, the eighth room sets the flag to true.
        if (rooms.Count >= levelInfo.getMaxRooms()) {
            levelInfo.setMaxRoomsReached(true);
        }
        else {
            levelInfo.setMaxRoomsReached(false);
        }
    }


    public void addCorridor(GameObject corridor) {
        corridors.Add(corridor);
    }

    private void spawnExit() {
        // This gives about one exit per four rooms, with at least one: 10 rooms give (10 + 2) / 4
        // = 3 exits, and 1 room gives max(1, 0) = 1.
        int exitCount = Mathf.Max(1, (rooms.Count + 2) / 4);

        for (int i = 0; i < exitCount; i++) {
            //choose a room to spawn the exit
            rand = Random.Range(1, rooms.Count);
            rooms[rand].GetComponent<RoomManager>().spawnExit();
        }
    }

    //Rooms and corridors spawning
    private IEnumerator spawnDungeon(float delay) {

        //wait for Instantiate to take place
        yield return new WaitForSecondsRealtime(delay);
        // Corridors are taken first in, first out, and any added during spawnCorridor join the
        // end, so the loop continues until none are left.
        while (corridors.Count != 0) {
            var spawnedCorridor = corridors[0];
            corridors.RemoveAt(0);
            spawnedCorridor.GetComponent<Corridor>().spawnCorridor();
            yield return new WaitForSecondsRealtime(delay);
        }
        
        // This runs only after the corridor list is empty, so exits are picked from the rooms
        // present once corridor spawning has ended.
        spawnExit();
    }
}
