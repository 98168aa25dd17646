/*
 * Pistol's special attack spawns an explBullet at the fire point moving at 60% of the level's
 * bullet speed, shows a brief muzzle effect, and plays the weapon animation and laser sound.
 */
using UnityEngine;

public class Pistol : Weapon
{
    public GameObject explBullet;
    public override void uniqueAbility(){
        Rigidbody2D theBullet = Instantiate(explBullet, firePoint.position, firePoint.rotation).GetComponent<Rigidbody2D>();
        // The bullet travels along its local up axis, which comes from the fire point's rotation;
        // a level bullet speed of 10 gives 6 units per second.
        theBullet.velocity = theBullet.transform.up * LevelInfo.Instance.getBulletSpeed()*0.6f; 
        GameObject effect = Instantiate(blasterEffectPrefab, firePoint.position, firePoint.rotation);
        effect.transform.Rotate(new Vector3(0, 0, 90));
        // The offset is applied after the 90-degree turn, so up and right are the rotated axes.
        effect.transform.position += effect.transform.up * -0.1f+effect.transform.right * 0.1f;
        Destroy(effect, 0.15f);
        blasterAnimator.Play(weaponName);
        SoundManager.Instance.playSound(SoundManager.Sound.laser, transform.position);
    }
}
