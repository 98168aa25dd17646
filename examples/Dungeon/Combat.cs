// The example's combat prefabs with blank placeholder art: the troopers (LevelInfo.enemyPrefabs), the crate (barrelPrefabs),
// the barrel with a light (lightBarrelPrefabs) and the explosive barrel (BattleGround.explBarrelPrefab).
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

public static class Combat
{
    public static GameObject[] enemyPrefabs()
    {
        GameObject alert = Art.Effect("Alert Effect");
        GameObject blaster = Art.Effect("Blaster Effect");
        return new[] {
            trooper<AHPTrooper>("AHPTrooper", 10, alert, blaster),
            trooper<BatonTrooper>("BatonTrooper", 10, alert, blaster),
            trooper<BurstTrooper>("BurstTrooper", 15, alert, blaster),
            trooper<DualieTrooper>("DualieTrooper", 30, alert, blaster),
        };
    }

    // a trooper: body, collider, sprite, animator and script, and its gun(s): "FireObject" -> "Weapon"
    static GameObject trooper<T>(string name, float difficulty, GameObject alert, GameObject blaster) where T : Enemy
    {
        GameObject go = Host.Prefab(new GameObject(name));
        go.tag = "Enemy";
        go.AddComponent<Rigidbody2D>().drag = 10; // what a shove leaves dies away
        go.AddComponent<CircleCollider2D>().radius = 0.4f;
        go.AddComponent<SpriteRenderer>().sprite = Art.Sprite();
        go.AddComponent<Animator>();
        T enemy = go.AddComponent<T>();
        Host.Set(enemy, "alertEffectPrefab", alert);
        Host.Set(enemy, "blasterEffectPrefab", blaster);
        Host.Set(enemy, "Difficulty", difficulty);
        gun(go, "FireObject");
        if (enemy is DualieTrooper) {
            gun(go, "FireObject 2");
        }
        return go;
    }

    static void gun(GameObject trooper, string name)
    {
        GameObject fireObject = new GameObject(name);
        fireObject.transform.SetParent(trooper.transform, false);
        fireObject.transform.localPosition = new Vector3(0, 0.5f, 0); // turned around the trooper towards its aim
        GameObject weapon = new GameObject("Weapon");
        weapon.transform.SetParent(fireObject.transform, false);
        weapon.AddComponent<Animator>();
        weapon.AddComponent<SpriteRenderer>().sprite = Art.Sprite();
    }

    public static GameObject[] barrelPrefabs()
    {
        return new[] { crate("Crate", 3, SoundManager.Sound.defaultBreak) };
    }

    // BattleGround turns the Light2D of barrels named "Bar..." off and on with their room
    public static GameObject[] lightBarrelPrefabs()
    {
        GameObject barrel = crate("Barrel", 2, SoundManager.Sound.metalBreak);
        GameObject light = new GameObject("Light");
        light.transform.SetParent(barrel.transform, false);
        light.AddComponent<Light2D>();
        return new[] { barrel };
    }

    public static GameObject explBarrelPrefab()
    {
        GameObject barrel = crate("ExplBarrel", 1, SoundManager.Sound.metalBreak);
        Object obj = barrel.GetComponent<Object>();
        Host.Set(obj, "explosive", true);
        Host.Set(obj, "explosionEffectPrefab", Art.Effect("Explosion Effect"));
        return barrel;
    }

    // a crate or barrel: one cell, held, pushed and shot to pieces
    static GameObject crate(string name, int health, SoundManager.Sound breakSound)
    {
        GameObject go = Host.Prefab(new GameObject(name));
        go.tag = "Object";
        Rigidbody2D body = go.AddComponent<Rigidbody2D>();
        body.mass = 10; // held, it comes to rest at the pointer
        body.drag = 10;  // let go, it soon stops
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        go.AddComponent<SpriteRenderer>().sprite = Art.Sprite();
        Object obj = go.AddComponent<Object>();
        Host.Set(obj, "health", health);
        Host.Set(obj, "breakSound", breakSound);
        return go;
    }
}
