/*
 * Holds a room opening's corridor, which grows the floor in one of four directions. Awake finds
 * the Activator on the "Filter" child, and changeState passes states straight to it. spawnCorridor
 * draws room prefabs from RoomTemplates at random and places the first whose box overlaps none of
 * RoomTemplates.rooms. Otherwise seal turns the parent room's cells behind the corridor into
 * walls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class Corridor : MonoBehaviour
{
    public string direction;
    public int length;

    private Activator activator;

    private void Awake()
    {
        activator = transform.Find("Filter").GetComponent<Activator>();
    }

    //spawns a room at the far end of the corridor, or seals the corridor off
    public void spawnCorridor()
    {
        RoomTemplates templates = RoomTemplates.Instance;
        Vector3 dir = getDirection();
        // The far end lies length units along the corridor: facing RIGHT from (2, 0) with length
        // 5, it is (7, 0).
        Vector3 end = transform.position + dir * length;

        if (!LevelInfo.Instance.getMaxRoomsReached())
        {
            //rooms that open back toward this corridor
            List<GameObject> options = new List<GameObject>();
            if (direction == "RIGHT") options.AddRange(templates.left);
            else if (direction == "LEFT") options.AddRange(templates.right);
            else if (direction == "UP") options.AddRange(templates.down);
            else options.AddRange(templates.up);

            while (options.Count > 0)
            {
                GameObject room = options[Random.Range(0, options.Count)];
                // A tried room is dropped from the list, so each candidate is tried once and the
                // loop ends when none fits.
                options.Remove(room);

                //the room's opening meets the corridor's end
                Vector3 size = room.transform.Find("Filter").localScale;
                // The Filter child's scale is taken as the room's size, and the centre is pushed
                // half a room past the end: a 9 by 7 room to the RIGHT of (7, 0) is centred at
                // (11.5, 0).
                Vector3 pos = end + new Vector3(dir.x * size.x, dir.y * size.y, 0) / 2;
                if (fits(pos, size))
                {
                    Instantiate(room, pos, Quaternion.identity, templates.grid.transform);
                    return;
                }
            }
        }
        // Reached when the floor already has its rooms or no candidate fits.
        seal();
    }

    public void changeState(string state)
    {
        activator.changeState(state);
    }

    private bool fits(Vector3 pos, Vector3 size)
    {
        foreach (GameObject room in RoomTemplates.Instance.rooms)
        {
            Vector2[] area = room.transform.Find("Filter").GetComponent<Activator>().getArea();
            // The comparisons read area[0] as the top-left corner and area[1] as the bottom-right.
            // They are strict, so rooms that only share an edge still fit.
            if (pos.x - size.x / 2 < area[1].x && pos.x + size.x / 2 > area[0].x &&
                pos.y - size.y / 2 < area[0].y && pos.y + size.y / 2 > area[1].y)
            {
                return false;
            }
        }
        return true;
    }

    //walls up the room's opening and removes the corridor
    private void seal()
    {
        Tile wallTile;
        if (direction == "RIGHT") wallTile = RoomTemplates.Instance.wallTileR;
        else if (direction == "LEFT") wallTile = RoomTemplates.Instance.wallTileL;
        else if (direction == "UP") wallTile = RoomTemplates.Instance.wallTileU;
        else wallTile = RoomTemplates.Instance.wallTileD;

        Tilemap map = GetComponent<Tilemap>();
        Tilemap roomMap = transform.parent.GetComponent<Tilemap>();
        Tilemap roomMinimap = transform.parent.Find("Minimap").GetComponent<Tilemap>();
        foreach (Vector3Int cell in map.cellBounds.allPositionsWithin)
        {
            //the room's cells just behind the corridor's first row
            Vector3Int behind = roomMap.WorldToCell(map.GetCellCenterWorld(cell) - getDirection());
            if (map.HasTile(cell) && roomMap.HasTile(behind))
            {
                roomMap.SetTile(behind, wallTile);
                // The walled cell is also cleared from the room's minimap.
                roomMinimap.SetTile(behind, null);
            }
        }
        Destroy(gameObject);
    }

    private Vector3 getDirection()
    {
        if (direction == "RIGHT") return Vector3.right;
        if (direction == "LEFT") return -Vector3.right;
        if (direction == "UP") return Vector3.up;
        // Any other value, not only "DOWN", counts as down.
        return -Vector3.up;
    }
}
