/*
 * Runs the player's firing, ammo and reloading from mouse and keyboard input, and swaps the held
 * weapon. Each frame, unless the game is paused or the player can't move, Update fires the current
 * Weapon by its type: one shot per click for "SEMI", repeated shots while the button is held for
 * "AUTO". Each shot is limited by the LevelInfo fire rate, uses one round of ammo, and starts a
 * reload when the magazine empties. swapWeapon replaces the weapon object and refreshes ammo, the
 * UI and abilities; Start calls it once weaponUI is set up, because it writes to the UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Shooting : MonoBehaviour
{
    public Transform firePoint;

    public GameObject bulletPrefab;
    [SerializeField] protected GameObject blasterEffectPrefab;

    private PlayerController playerController;

    protected Animator blasterAnimator;
    [Range(0, 1)]
    public float spread;
    
    /// <summary>
    /// The earliest Time.time at which the next shot may fire.
    /// </summary>
    protected float nextFireTime = 0f;

    protected int ammo;
    public int maxAmmo;
    protected bool reloading = false;

    [SerializeField] public GameObject weaponUIObject;

    [SerializeField] public Weapon weapon;
    protected WeaponUI weaponUI;

    // Start is called before the first frame update
    void Start()
    {
        playerController = GetComponent<PlayerController>();

        // Takes the first child of "FireObject" as the weapon, which swapWeapon then replaces with
        // LevelInfo's current weapon.
        weapon = transform.Find("FireObject").GetChild(0).GetComponent<Weapon>();

        weaponUIObject = GameObject.Find("Weapon Icon");
        weaponUI = weaponUIObject.GetComponent<WeaponUI>();

        swapWeapon(LevelInfo.Instance.currWeapon);
    }

    // Update is called once per frame
    void Update()
    {
        // While paused or immobile, input is ignored entirely, including the R reload key.
        if (LevelInfo.Instance.getPaused() || !playerController.isMobile())
        {
            return;
        }


        if (weapon.type == "SEMI")
        {
            //LMB semi-auto
            if (Time.time >= nextFireTime && !reloading && ammo > 0 && Input.GetMouseButtonDown(0))
            {
                shoot();
                ammo--;
                weaponUI.updateAmmo(ammo);
                if (ammo == 0)
                {
                    reload();
                }
                // Example: a fire rate of 4 gives a cooldown of 0.25 s. In this branch a new click
                // is also needed for each shot.
                nextFireTime = Time.time + 1f / LevelInfo.Instance.getPlayerFireRate();
            }

        }
        else if (weapon.type == "AUTO")
        {
            //LMB Held down
            if (Input.GetMouseButtonDown(0))
            {
                // weapon.firing keeps its value across frames: a press sets it, and it stays set
                // until the button is seen released.
                weapon.firing = true;
            }

            //released, also while paused or unable to move
            if (!Input.GetMouseButton(0))
            {
                weapon.firing = false;
            }

            if (weapon.firing && Time.time > nextFireTime && !reloading && ammo > 0)
            {
                shoot();
                ammo--;
                weaponUI.updateAmmo(ammo);
                if (ammo == 0)
                {
                    reload();
                }
                // Auto weapons multiply the rate. Example: player rate 4 × autoFireRate 2 gives
                // 0.125 s between shots.
                nextFireTime = Time.time + 1f / (LevelInfo.Instance.getPlayerFireRate() * weapon.autoFireRate);
            }
        }


        // A manual reload is only possible when the magazine is not full and no reload is already
        // running.
        if (Input.GetKeyDown(KeyCode.R) && ammo < maxAmmo && !reloading)
        {
            reload();
        }

    }

    /// <summary>
    /// reloading blocks shooting and further reloads until doReload finishes.
    /// </summary>
    protected void reload()
    {
        reloading = true;
        weaponUI.readyReloadBar();
        StartCoroutine(doReload(LevelInfo.Instance.playerReloadSpeed));
    }

    /// <summary>
    /// Sets ammo to full and refreshes the bar and ammo display immediately, without changing the
    /// reloading flag.
    /// </summary>
    public void instantReload()
    {
        ammo = maxAmmo;
        weaponUI.updateReloadBar(0, true);
        weaponUI.updateAmmo(ammo);
    }

    protected IEnumerator doReload(float dur)
    {
        float time = 0f;
        while (time < dur)
        {
            float deltaTime = Time.deltaTime;
            // Each frame passes the fraction of dur that went by in that frame. Example: dur 2 at
            // 60 fps gives about 1/120 per frame, which adds up to about 1 over the reload.
            weaponUI.updateReloadBar(deltaTime / dur, false);
            time += deltaTime;
            yield return null;
        }
        ammo = maxAmmo;
        reloading = false;
        weaponUI.updateReloadBar(0f, true);
        weaponUI.updateAmmo(ammo);
    }

    public void swapWeapon(GameObject newWeapon)
    {
        GameObject weaponObject = weapon.gameObject;

        // The new weapon is created at the old one's position, rotation and parent, so it sits in
        // the same slot before the old one is destroyed.
        GameObject newWeaponObject =  GameObject.Instantiate(newWeapon, weaponObject.transform.position, weaponObject.transform.rotation, weaponObject.transform.parent);
        this.weapon = newWeaponObject.GetComponent<Weapon>();
        GameObject.Destroy(weaponObject);

        maxAmmo = weapon.maxAmmo;
        // Swapping refills the magazine to the new weapon's maxAmmo.
        ammo = maxAmmo;
        weaponUI.updateSprite(weapon.UISprite);
        GetComponent<Abilities>().updateWeaponAbility(weapon.abilityIcon);

        // Stores the prefab so later Shooting instances start with the same weapon.
        LevelInfo.Instance.currWeapon = newWeapon;
    }

    protected virtual void shoot()
    {
        if (weapon != null)
        {
            // shoot runs before Update takes a round off, so ammo == maxAmmo means the first shot
            // of a full magazine; with OneShot enabled it passes 1 in place of the critical
            // chance.
            if (ammo == maxAmmo && PlayerStats.Instance.OneShotEnabled)
            {
                //one-shot
                weapon.shoot(1f);
            }
            else
            {
                weapon.shoot(PlayerStats.Instance.CriticalChance);
            }

            // The extra shot follows 0.1 s later and costs no ammo.
            if (Random.value < PlayerStats.Instance.DoubleShotChance)
            {
                Invoke("doubleShot", 0.1f);
            }
        }
    }

    protected virtual void doubleShot()
    {
        weapon.shoot(PlayerStats.Instance.CriticalChance);
    }

    /// <summary>
    /// Fires once without checking ammo, cooldown or reload state, and uses no ammo.
    /// </summary>
    public void retaliate()
    {
        weapon.shoot(PlayerStats.Instance.CriticalChance);
    }
}
