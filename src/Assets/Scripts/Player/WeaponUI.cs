/*
 * Drives the weapon HUD: an ammo label, a weapon icon fitted to a 48-unit box, and a reload bar
 * found under the Player-tagged object; Start caches these, so the ammo and reload methods need it
 * run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponUI : MonoBehaviour
{
    Text ammo;
    GameObject reloadBar;
    GameObject player;

    void Start()
    {
        ammo = transform.Find("Ammo").GetComponent<Text>();
        player = GameObject.FindGameObjectWithTag("Player");
        reloadBar = player.transform.Find("Reload Bar").gameObject;

        updateAmmo(player.GetComponent<Shooting>().maxAmmo);
    }

    public void updateSprite(Sprite sp) {
        Image weaponImage = transform.Find("Weapon").GetComponent<Image>();
        weaponImage.sprite = sp;
        // The larger side becomes 48 and the aspect is kept, e.g. a 96x32 sprite gives resize 0.5
        // and size 48x16.
        float resize = 48f / Mathf.Max(sp.rect.width,sp.rect.height);
        weaponImage.GetComponent<RectTransform>().sizeDelta = new Vector2(sp.rect.width,sp.rect.height) * resize;
    }

    public void readyReloadBar() {
        SpriteRenderer main = reloadBar.GetComponent<SpriteRenderer>();
        Color c = main.color;
        // Makes the bar and all its child sprites fully opaque.
        foreach (SpriteRenderer sprite in reloadBar.GetComponentsInChildren(typeof(SpriteRenderer))) {
            Color tempC = sprite.color;
            tempC.a = 1;
            sprite.color = tempC;
        }
        c.a = 1;
        main.color = c;
    }

    public void updateReloadBar(float amount, bool isEnded) {
        SpriteRenderer bar = reloadBar.transform.Find("Bar").GetComponent<SpriteRenderer>();
        if (isEnded) {
            // Resets scale and position for the next reload.
            bar.transform.localScale = new Vector3(1,1,1);
            bar.transform.localPosition = new Vector3(0,0,2);
            reloadBar.SetActive(false);
            return;
        }
        reloadBar.SetActive(true);
        // Shrinking x scale by amount while moving left by half of it keeps the left edge fixed
        // for a one-unit-wide sprite, so the bar empties from the right.
        bar.transform.localScale -= new Vector3(1f * amount, 0, 0);
        bar.transform.localPosition -= new Vector3(0.5f * amount, 0, 0);
    }

    public void updateAmmo(int newAmmo) {
        ammo.text = newAmmo + "/..";
    }
}
