// Stand-in for Unity's Tilemaps: Tile, Tilemap (one world unit a cell, from the tilemap's position) and TilemapCollider2D.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object { }

    public class Tile : TileBase
    {
        public enum ColliderType { None, Sprite, Grid }
        public Sprite sprite;
        public Color color = Color.white;
        public ColliderType colliderType;
    }

    public class Tilemap : Behaviour
    {
        internal Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        public Color color = Color.white;

        public T GetTile<T>(Vector3Int cell) where T : TileBase => tiles.TryGetValue(cell, out var t) ? t as T : null;
        public TileBase GetTile(Vector3Int cell) => GetTile<TileBase>(cell);
        public bool HasTile(Vector3Int cell) => tiles.ContainsKey(cell);
        public void SetTile(Vector3Int cell, TileBase tile) { if (tile == null) tiles.Remove(cell); else tiles[cell] = tile; }
        public Vector3Int WorldToCell(Vector3 world)
        {
            Vector3 p = world - transform.position;
            return new Vector3Int(Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y), 0);
        }
        public Vector3 CellToWorld(Vector3Int cell) => transform.position + new Vector3(cell.x, cell.y, 0);
        public Vector3 GetCellCenterWorld(Vector3Int cell) => CellToWorld(cell) + new Vector3(0.5f, 0.5f, 0);
        /// <summary>
        /// The bounds always fit the present tiles tightly here, whereas Unity's cellBounds does
        /// not shrink when tiles are removed, only on CompressBounds.
        /// </summary>
        public BoundsInt cellBounds
        {
            get
            {
                if (tiles.Count == 0) return new BoundsInt();
                var min = new Vector3Int(tiles.Keys.Min(k => k.x), tiles.Keys.Min(k => k.y), 0);
                var max = new Vector3Int(tiles.Keys.Max(k => k.x) + 1, tiles.Keys.Max(k => k.y) + 1, 1);
                return new BoundsInt(min, max - min);
            }
        }
    }

    // cells whose Tile has a collider type are solid one-unit boxes
    public class TilemapCollider2D : Collider2D
    {
        Tilemap map => go.GetComponent<Tilemap>();
        /// <summary>
        /// A cell with the Sprite collider type counts as a full one-unit box here, just like Grid,
        /// whereas Unity shapes such a cell by its sprite's physics shape.
        /// </summary>
        bool solid(Vector3Int cell) => map.tiles.TryGetValue(cell, out var t) && t is Tile tile && tile.colliderType != Tile.ColliderType.None;

        internal bool overlaps(Vector2 c, Vector2 h, bool circle) => map != null && overlapped(c, h, circle).Any();

        // how far the shape's centre is from the nearest solid cell it overlaps; a move out of a wall makes it grow
        internal float gap(Vector2 c, Vector2 h, bool circle) => overlapped(c, h, circle)
            .Select(p => (new Vector2(Mathf.Clamp(c.x, p.x, p.x + 1), Mathf.Clamp(c.y, p.y, p.y + 1)) - c).magnitude).DefaultIfEmpty(float.MaxValue).Min();

        // the lower left corners of the solid cells that the shape overlaps
        IEnumerable<Vector2> overlapped(Vector2 c, Vector2 h, bool circle)
        {
            Vector3 o = map.transform.position;
            int x0 = Mathf.FloorToInt(c.x - h.x - o.x), x1 = Mathf.FloorToInt(c.x + h.x - o.x);
            int y0 = Mathf.FloorToInt(c.y - h.y - o.y), y1 = Mathf.FloorToInt(c.y + h.y - o.y);
            for (int x = x0; x <= x1; x++)
                for (int y = y0; y <= y1; y++)
                    if (solid(new Vector3Int(x, y, 0)) &&
                        (h == Vector2.zero || Physics2D.shapeOverlap(c, h, circle, new Vector2(o.x + x + 0.5f, o.y + y + 0.5f), new Vector2(0.5f, 0.5f), false)))
                        yield return new Vector2(o.x + x, o.y + y);
        }

        // walks the cells along the ray (grid traversal); distance to the first solid cell or -1
        internal float raycast(Vector2 o, Vector2 d, float max)
        {
            var m = map; if (m == null || m.tiles.Count == 0) return -1;
            var b = m.cellBounds; Vector3 p0 = m.transform.position;
            float enter = Physics2D.slab(new Vector2(p0.x + b.min.x, p0.y + b.min.y), new Vector2(p0.x + b.max.x, p0.y + b.max.y), o, d, max);
            if (enter < 0) return -1;
            Vector2 p = o + d * enter - new Vector2(p0.x, p0.y);
            int x = Mathf.FloorToInt(p.x), y = Mathf.FloorToInt(p.y);
            if (enter > 0) { if (d.x < 0 && p.x - x < 1e-4f) x--; if (d.y < 0 && p.y - y < 1e-4f) y--; }
            int sx = d.x > 0 ? 1 : -1, sy = d.y > 0 ? 1 : -1;
            float tdx = Mathf.Abs(d.x) < 1e-8f ? float.MaxValue : Mathf.Abs(1 / d.x), tdy = Mathf.Abs(d.y) < 1e-8f ? float.MaxValue : Mathf.Abs(1 / d.y);
            float tx = Mathf.Abs(d.x) < 1e-8f ? float.MaxValue : ((d.x > 0 ? x + 1 - p.x : p.x - x) * tdx);
            float ty = Mathf.Abs(d.y) < 1e-8f ? float.MaxValue : ((d.y > 0 ? y + 1 - p.y : p.y - y) * tdy);
            float t = 0;
            for (int i = 0; i < 4096 && enter + t <= max; i++)
            {
                if (x < b.min.x - 1 || x > b.max.x || y < b.min.y - 1 || y > b.max.y) return -1;
                if (solid(new Vector3Int(x, y, 0))) return enter + t;
                if (tx < ty) { t = tx; tx += tdx; x += sx; } else { t = ty; ty += tdy; y += sy; }
            }
            return -1;
        }
    }
}
