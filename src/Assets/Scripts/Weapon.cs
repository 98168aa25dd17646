/*
 * Acts as the base player gun. shoot spawns a pooled bullet rotated by random spread, rolls for a
 * critical hit, shows a short muzzle effect, and plays the shooting animation and a laser sound.
 * uniqueAbility raises the player and auto-fire rates by 1.5 times, and reset undoes this four
 * seconds later. The fire point is the parent transform, set in Start, so shoot relies on Start
 * having run.
 */
using UnityEngine;

public class Weapon : MonoBehaviour
{
    [Range(0, 1)]
    public float spread;

    [SerializeField] protected GameObject blasterEffectPrefab;
    [SerializeField] protected GameObject critBlasterEffectPrefab;

    public string weaponName;
    public GameObject prefab;

    public string type;

    public int maxAmmo;

    //used for auto-fire to track if LMB is being held
    public bool firing = false;

    //this is the multiplier for how fast the gun can fire in auto mode
    public float autoFireRate;

    public Sprite UISprite;
    public Sprite abilityIcon;

    protected Transform firePoint;
    protected Animator blasterAnimator;

    public float uniqueAbilityCost;
    public float uniqueAbilityCD;

    public float nextUniqueAbilityUse;

    private void Start()
    {
        firePoint = transform.parent;
        blasterAnimator = GetComponent<Animator>();
    }

    //to be used exclusively for gun abilities
    public virtual void uniqueAbility()
    {
        LevelInfo.Instance.playerFireRate *= 1.5f;
        autoFireRate *= 1.5f;
        // Drops any pending reset, so only one is scheduled, four seconds after the latest use.
        CancelInvoke();
        Invoke("reset", 4f);
    }

    protected virtual void reset()
    {
        LevelInfo.Instance.playerFireRate /= 1.5f;
        autoFireRate /= 1.5f;
    }

    public virtual void shoot(float critChance=0f)
    {
        spread = Mathf.Clamp01(spread);
        // The offset spans plus or minus spread times 45 degrees. For example, spread 0.5 and a
        // random value of 0.9 give 0.4 × 0.5 × 90 = 18 degrees.
        float deltaAngle = (Random.value - 0.5f) * spread * 90f;
        Quaternion bulletAngle = new Quaternion();
        bulletAngle.eulerAngles = firePoint.eulerAngles + new Vector3(0f, 0f, deltaAngle);

        GameObject bullet = BulletPool.Instance.spawnFromPool("PlayerBullet", firePoint.position, LevelInfo.Instance.getBulletSpeed() * PlayerStats.Instance.BulletSpeed, bulletAngle);
        // With the default critChance of 0, no shot is critical.
        if (Random.value < critChance)
        {
            bullet.GetComponent<Bomb>().isCritical = true;
        }
        else
        {
            // Pooled bullets are reused, so the flag is reset here in case an earlier shot left it
            // true.
            bullet.GetComponent<Bomb>().isCritical = false;
        }


        if (PlayerStats.Instance.PrecisionMasteryEnabled)
        {
            GameObject blasterEffect = GameObject.Instantiate(critBlasterEffectPrefab, firePoint.position, firePoint.rotation);
            blasterEffect.transform.Rotate(new Vector3(0, 0, 90));
            // Shifts the rotated effect slightly off the fire point, and it is destroyed after
            // 0.15 seconds.
            blasterEffect.transform.position += blasterEffect.transform.up * -0.1f + blasterEffect.transform.right * 0.1f;
            GameObject.Destroy(blasterEffect, 0.15f);
        }
        else
        {
            GameObject blasterEffect = GameObject.Instantiate(blasterEffectPrefab, firePoint.position, firePoint.rotation);
            blasterEffect.transform.Rotate(new Vector3(0, 0, 90));
            blasterEffect.transform.position += blasterEffect.transform.up * -0.1f + blasterEffect.transform.right * 0.1f;
            GameObject.Destroy(blasterEffect, 0.15f);
        }


        
        
        // Clears any pending trigger first, so rapid shots don't stack queued animation triggers.
        blasterAnimator.ResetTrigger("shooting");
        blasterAnimator.SetTrigger("shooting");


        SoundManager.Instance.playSound(SoundManager.Sound.laser, transform.position);
    }
}
