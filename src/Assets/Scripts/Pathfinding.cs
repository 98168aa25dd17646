/*
 * Finds routes on the current room's grid. generateArray must run first: it records which cells of
 * the given minimap tilemap hold a tile. findVectorPath then searches breadth first over eight
 * neighbours on that grid, turning world points into cells and the route's cells back into world
 * centres. Each generateArray replaces the map and grid, so paths follow the last room passed in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class Pathfinding : MonoBehaviour
{
    public static Pathfinding Instance;

    private Tilemap map;
    private Vector3Int origin;
    private bool[,] walkable;

    private Vector3Int[] directions = {
        new Vector3Int(1,0,0), new Vector3Int(-1,0,0), new Vector3Int(0,1,0), new Vector3Int(0,-1,0),
        new Vector3Int(1,1,0), new Vector3Int(1,-1,0), new Vector3Int(-1,1,0), new Vector3Int(-1,-1,0)
    };

    void Awake()
    {
        Instance = this;
    }

    //Builds the grid of the room: a cell with a minimap tile is walkable
    public void generateArray(Tilemap minimap)
    {
        map = minimap;
        BoundsInt bounds = minimap.cellBounds;
        origin = bounds.min;
        // cellBounds.max is exclusive, so a room spanning x = -3 to 3 gives 7 columns, indexed 0
        // to 6 after subtracting origin.
        walkable = new bool[bounds.max.x - bounds.min.x, bounds.max.y - bounds.min.y];
        foreach (Vector3Int pos in bounds.allPositionsWithin)
        {
            walkable[pos.x - origin.x, pos.y - origin.y] = minimap.HasTile(pos);
        }
    }

    bool isWalkable(Vector3Int cell)
    {
        Vector3Int pos = cell - origin;
        // Cells outside the grid count as walls, so a search never indexes past the array.
        return pos.x >= 0 && pos.y >= 0 && pos.x < walkable.GetLength(0) && pos.y < walkable.GetLength(1) && walkable[pos.x, pos.y];
    }

    //A shortest path on the grid (breadth first search): the centres of its cells, empty if there is none
    public List<Vector2> findVectorPath(Vector2 from, Vector2 to)
    {
        List<Vector2> path = new List<Vector2>();
        Vector3Int start = map.WorldToCell(from);
        Vector3Int end = map.WorldToCell(to);
        if (!isWalkable(start) || !isWalkable(end))
        {
            return path;
        }

        Dictionary<Vector3Int, Vector3Int> cameFrom = new Dictionary<Vector3Int, Vector3Int>();
        Queue<Vector3Int> queue = new Queue<Vector3Int>();
        cameFrom[start] = start;
        queue.Enqueue(start);
        while (queue.Count > 0 && !cameFrom.ContainsKey(end))
        {
            Vector3Int cell = queue.Dequeue();
            foreach (Vector3Int dir in directions)
            {
                Vector3Int next = cell + dir;
                //Diagonal steps don't cut corners past walls
                if (cameFrom.ContainsKey(next) || !isWalkable(next) || !isWalkable(cell + new Vector3Int(dir.x, 0, 0)) || !isWalkable(cell + new Vector3Int(0, dir.y, 0)))
                {
                    continue;
                }
                cameFrom[next] = cell;
                queue.Enqueue(next);
            }
        }
        if (!cameFrom.ContainsKey(end))
        {
            return path;
        }

        // Walks back from end through cameFrom, inserting at the front so the list runs from start
        // to end. start is its own parent only to mark it visited.
        for (Vector3Int cell = end; cell != start; cell = cameFrom[cell])
        {
            path.Insert(0, map.GetCellCenterWorld(cell));
        }
        path.Insert(0, map.GetCellCenterWorld(start));
        return path;
    }
}
