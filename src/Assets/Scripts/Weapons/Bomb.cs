/*
 * Decides what a pooled projectile does on contact, based on its own tag and the tag of what it
 * touched. Player projectiles hit enemies and bosses, possibly critically, and hitObjects records
 * who this flight has already hit so piercing shots never hit the same one twice. Enemy
 * projectiles hit the player unless the roll drawn at spawn falls below the dodge chance.
 * spawnEffect plays the hit effect and returns the projectile to the pool by resetting its state
 * and deactivating it, except for piercing player projectiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Bomb : MonoBehaviour
{
    public GameObject hitEffect;
    public bool isCritical = false;
    float roll;
    /// <summary>
    /// Limits dodge() to one call per flight, since a dodged projectile stays active and may keep
    /// touching the player.
    /// </summary>
    bool beenDodged = false;

    public List<GameObject> hitObjects;

    // OnEnable is called each time the pooled bullet is spawned
    void OnEnable()
    {
        // One roll per spawn fixes the dodge outcome for the whole flight: with DodgeChance 0.2, a
        // roll of 0.15 is dodged and 0.25 hits.
        roll = UnityEngine.Random.value;
    }

    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Enemy")
        {
            if (gameObject.tag == "Projectile")
            {
                bool hitEnemy = true;
                foreach (GameObject element in hitObjects) {
                    if (element == collision.gameObject){
                        hitEnemy = false;
                    }
                }

                if (hitEnemy == true) {

                    // With one-shot enabled, an enemy inside its one-kill range makes this shot
                    // critical, dealing CriticalDamage instead of 1.
                    if (PlayerStats.Instance.OneShotEnabled == true && collision.gameObject.GetComponent<Enemy>().inOneKillRange()) {
                        isCritical = true;
                    }

                    if (isCritical == true) {
                        collision.gameObject.GetComponent<Enemy>().getHit((int)PlayerStats.Instance.CriticalDamage, true);
                        crit(collision);
                    }else{
                        collision.gameObject.GetComponent<Enemy>().getHit(1, true);
                    }
                    // Knockback is the projectile's current velocity scaled by the player's
                    // knockback stat.
                    collision.gameObject.GetComponent<Enemy>().knockback(PlayerStats.Instance.Knockback * transform.GetComponent<Rigidbody2D>().velocity);
                    hitObjects.Add(collision.gameObject);
                    spawnEffect();
                    return;
                }
            }
        }
        else if (collision.gameObject.tag == "Player")
        {
            if (gameObject.tag == "EnemyProjectile")
            {
                if (roll >= PlayerStats.Instance.DodgeChance) {
                    collision.gameObject.GetComponent<PlayerController>().getHit();
                    spawnEffect();
                    return;
                }else if (beenDodged == false) {
                    beenDodged = true;
                    collision.gameObject.GetComponent<PlayerController>().dodge();
                    return;
                }
            }
        }
        else if (collision.gameObject.tag == "Map" || collision.gameObject.tag == "Corridor")
        {
            spawnEffect();
            // spawnEffect keeps piercing player shots alive, so a wall resets and deactivates them
            // here.
            if (gameObject.tag == "Projectile" && PlayerStats.Instance.PiercingEnabled) {
                isCritical = false;
                beenDodged = false;
                hitObjects.Clear();
                gameObject.SetActive(false);
                return;
            }
        }
        else if (collision.gameObject.tag == "Object")
        {
            collision.gameObject.GetComponent<Object>().getHit(1, transform.GetComponent<Rigidbody2D>().velocity);
            spawnEffect();
            return;
        }
        else if (collision.gameObject.tag == "Boss") {
            bool hitBoss = true;
            foreach (GameObject element in hitObjects) {
                if (element == collision.gameObject){
                    hitBoss = false;
                }
            }
            if (hitBoss == true) {
                if (isCritical == true) {
                    collision.gameObject.GetComponent<Boss>().getHit((int)PlayerStats.Instance.CriticalDamage, true);
                    crit(collision);
                }
                spawnEffect();
            }
        }
    }

    public virtual void spawnEffect(bool forceDisable = false)
    {
        GameObject effect = Instantiate(hitEffect, transform.position, transform.rotation);
        effect.transform.Rotate(new Vector3(0,0,90));
        Destroy(effect, 0.4f);

        // forceDisable returns even a piercing shot to the pool; the reset clears per-flight state
        // before reuse.
        if (gameObject.tag != "Projectile" || PlayerStats.Instance.PiercingEnabled == false || forceDisable) {
            isCritical = false;
            beenDodged = false;
            hitObjects.Clear();
            gameObject.SetActive(false);
        }
    }

    public void crit(Collider2D collision){
        GameObject effect = Instantiate(LevelInfo.Instance.critEffectPrefab);
        // The crit text is placed under the Canvas object and set up with the hit target's
        // transform.
        effect.transform.SetParent(GameObject.Find("Canvas").transform);
        effect.GetComponent<DodgeText>().setup(collision.transform);
        Destroy(effect, 0.4f);
    }
}
