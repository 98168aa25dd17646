// Blank placeholder art and sound for the example's scenes: the game's real sprites, animations and clips are not part of its scripts.
using UnityEngine;
using UnityEngine.Tilemaps;

public static class Art
{
    // an effect prefab: a blank sprite with an animator
    public static GameObject Effect(string name)
    {
        GameObject effect = Host.Prefab(new GameObject(name));
        effect.AddComponent<SpriteRenderer>().sprite = Sprite();
        effect.AddComponent<Animator>();
        return effect;
    }

    public static Tile Tile(string name, bool solid)
    {
        return new Tile { name = name, colliderType = solid ? UnityEngine.Tilemaps.Tile.ColliderType.Grid : UnityEngine.Tilemaps.Tile.ColliderType.None };
    }

    public static Sprite Sprite()
    {
        return UnityEngine.Sprite.Create(new Rect(0, 0, 16, 16));
    }

    public static AudioClip Clip()
    {
        return AudioClip.Create("blank", 0.5f);
    }
}
