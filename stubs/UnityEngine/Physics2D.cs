// Stand-in for Unity: plain 2D physics. Rigidbody2D moves by its velocity (or MovePosition) each fixed step and is stopped by solid colliders, its own aside;
// circle, box and tilemap colliders (axis-aligned, scaled by the transform) raise trigger and collision messages; ray and overlap queries.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    /// <summary>
    /// Bodies get no gravity in this stub, and mass is never read, whereas Unity pulls dynamic
    /// bodies by Physics2D.gravity times gravityScale and takes mass into account in collisions.
    /// </summary>
    public class Rigidbody2D : Component
    {
        internal Vector2 vel;
        [NonSerialized] internal Vector2? moveTarget;
        public float mass = 1, drag;
        public Vector2 velocity { get { check(); return vel; } set { check(); vel = value; } }
        public Vector2 position { get { check(); return transform.position; } set { check(); var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); } }
        public void MovePosition(Vector2 p) { check(); moveTarget = p; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => go.GetComponentInParent<Rigidbody2D>();
        internal Vector2 center { get { var t = go.tr; var s = t.lossyScale; return (Vector2)t.position + new Vector2(offset.x * s.x, offset.y * s.y); } }
        internal virtual Vector2 half => Vector2.zero;
        internal virtual bool isCircle => false;
        internal virtual float radiusWorld => 0;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override bool isCircle => true;
        internal override float radiusWorld { get { var s = go.tr.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
        internal override Vector2 half => new Vector2(radiusWorld, radiusWorld);
    }

    /// <summary>
    /// The box stays aligned with the world axes here and ignores the transform's rotation, whereas
    /// Unity turns a BoxCollider2D with its transform.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 half { get { var s = go.tr.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x) / 2, Mathf.Abs(size.y * s.y) / 2); } }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector2 point { get; internal set; }
        public Transform transform => collider?.transform;
        public static implicit operator bool(RaycastHit2D h) => !(h.collider is null);
    }

    public static class Physics2D
    {
        public static bool queriesStartInColliders = true;
        public static bool queriesHitTriggers = true;
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        internal static void reset() { touching.Clear(); queriesStartInColliders = true; queriesHitTriggers = true; }

        static List<Collider2D> colliders() => Engine.sceneObjects().Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.isEnabled).ToList();

        // ---- shapes
        static bool overlap(Collider2D a, Collider2D b)
        {
            if (a is TilemapCollider2D ta) return b is TilemapCollider2D ? false : ta.overlaps(b.center, b.half, b.isCircle);
            if (b is TilemapCollider2D tb) return tb.overlaps(a.center, a.half, a.isCircle);
            return shapeOverlap(a.center, a.half, a.isCircle, b.center, b.half, b.isCircle);
        }

        internal static bool shapeOverlap(Vector2 ca, Vector2 ha, bool circleA, Vector2 cb, Vector2 hb, bool circleB)
        {
            if (circleA && circleB) return (ca - cb).magnitude < ha.x + hb.x;
            if (circleA || circleB)
            {
                Vector2 c = circleA ? ca : cb, bc = circleA ? cb : ca, bh = circleA ? hb : ha; float r = circleA ? ha.x : hb.x;
                var nearest = new Vector2(Mathf.Clamp(c.x, bc.x - bh.x, bc.x + bh.x), Mathf.Clamp(c.y, bc.y - bh.y, bc.y + bh.y));
                return (nearest - c).magnitude < r;
            }
            return Mathf.Abs(ca.x - cb.x) < ha.x + hb.x && Mathf.Abs(ca.y - cb.y) < ha.y + hb.y;
        }

        static bool contains(Collider2D c, Vector2 p)
        {
            if (c is TilemapCollider2D t) return t.overlaps(p, Vector2.zero, false);
            if (c.isCircle) return (p - c.center).magnitude <= c.radiusWorld;
            Vector2 d = p - c.center, h = c.half;
            return Mathf.Abs(d.x) <= h.x && Mathf.Abs(d.y) <= h.y;
        }

        // distance along the ray to the shape, or -1
        static float rayDistance(Collider2D c, Vector2 o, Vector2 d, float max)
        {
            if (c is TilemapCollider2D t) return t.raycast(o, d, max);
            if (c.isCircle)
            {
                Vector2 m = o - c.center; float r = c.radiusWorld;
                float b = Vector2.Dot(m, d), q = m.sqrMagnitude - r * r;
                if (q > 0 && b > 0) return -1;
                float disc = b * b - q;
                if (disc < 0) return -1;
                float dist = Mathf.Max(0, -b - Mathf.Sqrt(disc));
                return dist <= max ? dist : -1;
            }
            return slab(c.center - c.half, c.center + c.half, o, d, max);
        }

        internal static float slab(Vector2 min, Vector2 max, Vector2 o, Vector2 d, float maxDist)
        {
            float tmin = 0, tmax = maxDist;
            for (int i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, lo = i == 0 ? min.x : min.y, hi = i == 0 ? max.x : max.y;
                if (Mathf.Abs(di) < 1e-8f) { if (oi < lo || oi > hi) return -1; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Mathf.Max(tmin, t1); tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return -1;
            }
            return tmin;
        }

        /// <summary>
        /// A collider on layer 2 is skipped whatever the mask in this stub, whereas Unity leaves
        /// that layer out only of its default mask and hits it when a given mask includes it.
        /// </summary>
        static bool queryable(Collider2D c, int layerMask) =>
            (queriesHitTriggers || !c.isTrigger) && c.go.layer != 2 && ((1 << c.go.layer) & layerMask) != 0;

        // ---- queries
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -1)
        {
            Vector2 d = direction.normalized;
            // An infinite distance is cut to 1000 units in this stub, whereas Unity casts without
            // such a limit.
            float max = float.IsInfinity(distance) ? 1000f : distance;
            var best = new RaycastHit2D();
            float bestDist = float.MaxValue;
            foreach (var c in colliders())
            {
                if (!queryable(c, layerMask)) continue;
                if (!queriesStartInColliders && contains(c, origin)) continue;
                float dist = rayDistance(c, origin, d, max);
                if (dist >= 0 && dist < bestDist) { bestDist = dist; best = new RaycastHit2D { collider = c, distance = dist, point = origin + d * dist }; }
            }
            return best;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) =>
            colliders().Where(c => queryable(c, layerMask) && (c is TilemapCollider2D t ? t.overlaps(point, new Vector2(radius, radius), true)
                : shapeOverlap(point, new Vector2(radius, radius), true, c.center, c.half, c.isCircle))).ToArray();

        // ---- the fixed step: move bodies, then send enter/exit messages for pairs that began or ended touching
        internal static void simulate(float dt)
        {
            var all = colliders();
            var body = all.ToDictionary(c => c, c => c.attachedRigidbody); // each collider's body, looked up once a step
            var solid = all.Where(c => !c.isTrigger).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (var rb in Engine.sceneObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Rigidbody2D>()).Where(r => r != null).ToList())
            {
                var own = solid.Where(c => body[c] == rb).ToList();
                var others = solid.Where(c => body[c] != rb).ToList();
                // MovePosition's step is stopped by solid colliders as a velocity move is
                Vector2 step = rb.moveTarget.HasValue ? rb.moveTarget.Value - rb.position : rb.vel * dt;
                bool moved = rb.moveTarget.HasValue;
                rb.moveTarget = null;
                if (step == Vector2.zero) continue;
                // in steps short enough that nothing passes through a thin collider; an axis once blocked is not tried again this step
                int n = (int)Math.Ceiling(step.magnitude / 0.1f);
                bool blockedX = false, blockedY = false;
                for (int i = 0; i < n; i++)
                {
                    blockedX = blockedX || !tryMove(rb, new Vector2(step.x / n, 0), own, others, body, now);
                    blockedY = blockedY || !tryMove(rb, new Vector2(0, step.y / n), own, others, body, now);
                }
                if (rb.drag > 0 && !moved) rb.vel *= 1f / (1f + rb.drag * dt);
            }

            var dynamic = all.Where(c => body[c] != null).ToList();
            foreach (var a in dynamic)
                foreach (var b in all)
                {
                    if (a == b || body[a] == body[b] || pair(a, b, body) != (a, b)) continue;
                    if (overlap(a, b)) now.Add((a, b));
                }
            foreach (var p in now) if (!touching.Contains(p)) contact(p.Item1, p.Item2, true);
            foreach (var p in touching) if (!now.Contains(p) && p.Item1.isEnabled && p.Item2.isEnabled && p.Item1.go.activeInHierarchy && p.Item2.go.activeInHierarchy) contact(p.Item1, p.Item2, false);
            touching = now;
        }

        // a move into a solid collider is taken back; the two touch, as far as messages go.
        // A body that already overlaps another collider, a wall included, may still move away from it.
        static bool tryMove(Rigidbody2D rb, Vector2 delta, List<Collider2D> own, List<Collider2D> solid, Dictionary<Collider2D, Rigidbody2D> body,
            HashSet<(Collider2D, Collider2D)> touched)
        {
            if (delta == Vector2.zero) return true;
            var t = rb.go.tr;
            var before = t.position;
            var overlapping = own.SelectMany(c => solid.Where(s => overlap(c, s)).Select(s => (c, s, gap(c, s)))).ToList();
            t.position = before + (Vector3)delta;
            var hits = own.SelectMany(c => solid.Where(s => s.go != c.go && overlap(c, s)).Select(s => (c, s))).Where(h => !overlapping.Any(o =>
                o.c == h.c && o.s == h.s && gap(h.c, h.s) > o.Item3)).ToList();
            if (hits.Count == 0) return true;
            t.position = before;
            foreach (var (c, s) in hits) touched.Add(pair(c, s, body));
            return false;
        }

        // how far apart two overlapping colliders are: centre to centre, or from a wall's nearest cell
        static float gap(Collider2D c, Collider2D s) => s is TilemapCollider2D t ? t.gap(c.center, c.half, c.isCircle) : (c.center - s.center).magnitude;

        // a touching pair in one order only: a body's collider first, and of two bodies' colliders the one with the lower hash
        static (Collider2D, Collider2D) pair(Collider2D a, Collider2D b, Dictionary<Collider2D, Rigidbody2D> body) =>
            body[b] != null && b.GetHashCode() < a.GetHashCode() ? (b, a) : (a, b);

        /// <summary>
        /// Solid pairs get only enter messages here: no OnCollisionExit2D is sent, and no Stay
        /// message of either kind, all of which Unity sends.
        /// </summary>
        static void contact(Collider2D a, Collider2D b, bool enter)
        {
            if (a.isTrigger || b.isTrigger)
            {
                string m = enter ? "OnTriggerEnter2D" : "OnTriggerExit2D";
                tell(a, m, b); tell(b, m, a);
            }
            else if (enter)
            {
                tell(a, "OnCollisionEnter2D", new Collision2D { collider = b });
                tell(b, "OnCollisionEnter2D", new Collision2D { collider = a });
            }
        }

        static void tell(Collider2D self, string message, object arg)
        {
            if (self.destroyed || !self.go.activeInHierarchy) return;
            // Disabled MonoBehaviours get nothing in this stub, whereas Unity sends trigger and
            // collision messages to disabled behaviours as well.
            foreach (var mb in self.go.components.OfType<MonoBehaviour>().ToList())
                if (mb.isEnabled && !mb.destroyed) Engine.send(mb, message, arg);
        }
    }
}
