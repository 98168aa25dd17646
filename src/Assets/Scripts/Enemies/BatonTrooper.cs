/*
 * Melee enemy variant whose attack strikes colliders near its aim point instead of firing bullets.
 * Its patrol picks a random eight-way or zero direction for 4 to 10 seconds, and the patrol sight
 * check can switch it to ALERT. While chasing, it swings only when the player is under 2 units
 * away, and it calls move() every frame.
 */
using System;
using UnityEngine;

public class BatonTrooper : Enemy
{
    protected override void setIndValues()
    {
        indFireRate = 1;
        indSight = 1.5f;
        indSpeed = 2.5f;
        indHealth = 8;
        weaponName = "baton";
    }

    protected override void shoot()
    {
        // Every collider inside a 0.5-unit circle around aimObject is checked: the player gets
        // getHit(), and each Object-tagged collider gets getHit(1, ...) with this enemy's
        // velocity.
        Collider2D[] hits = Physics2D.OverlapCircleAll(aimObject.position, 0.5f);
        foreach (Collider2D hit in hits){
            if (hit.gameObject.tag == "Player") {
                hit.gameObject.GetComponent<PlayerController>().getHit();
            }else if (hit.gameObject.tag == "Object") {
                hit.gameObject.GetComponent<Object>().getHit(1, enemy.velocity);
            }
        }
        blasterAnimator.Play(weaponName);
        SoundManager.Instance.playSound(SoundManager.Sound.batonSwing, transform.position);
    }

    protected override void patrolAction(RaycastHit2D sight)
    {
        if (Time.time > patrolTime){
                    float newPatTime = UnityEngine.Random.Range(4f,10f);
                    patrolTime = Time.time + newPatTime;
                    // Integer Random.Range excludes the upper bound, so each axis is -1, 0 or 1.
                    // Normalizing gives diagonals unit length, while (0,0) stays a zero vector.
                    patrolDir = new Vector2(UnityEngine.Random.Range(-1,2), UnityEngine.Random.Range(-1,2));
                    patrolDir.Normalize();
                    // The -90 offset maps the direction (0,1) to angle 0, since its Atan2 is 90
                    // degrees.
                    angle = Mathf.Atan2(patrolDir.y, patrolDir.x) * Mathf.Rad2Deg - 90;
                    changeFaceDir(angle);
                    enemy.velocity = (new Vector2(patrolDir.x, patrolDir.y))*levelInfo.getEnemySpeed() * Time.deltaTime;
                }
        // A velocity below 20% of the patrol speed, from a zero direction or from being slowed,
        // resets patrolTime so a new direction is picked next frame. Otherwise the patrol velocity
        // is reapplied every frame.
        if (enemy.velocity.magnitude < levelInfo.getEnemySpeed() * 0.2f * Time.deltaTime){
            patrolTime = 0;
        } else {
            enemy.velocity = (new Vector2(patrolDir.x, patrolDir.y)) * levelInfo.getEnemySpeed() *Time.deltaTime;
        }
        //If the Player is in the Sight of the enemy
        if (sight.collider != null)
        {
            //If the distance to Player is less then the sight
            if (sight.collider.gameObject.tag == "Player" && sight.distance <= enemySight * indSight)
            {
                //Enemy changes state it's Alert mode and sets the time until it goes to persuit
                state = "ALERT";
                nextAlertTime = alertTime + Time.time;
                GameObject effect = Instantiate(alertEffectPrefab, enemy.position, Quaternion.identity);
                effect.transform.SetParent(transform);
                // The alert effect follows the enemy as its child, one unit above it, and is
                // removed after one second.
                effect.transform.position += new Vector3(0,1,0);
                Destroy(effect, 1);
            }
        }
    }

    protected override void chaseAction(RaycastHit2D sight)
    {
        changeFaceDir(angle);
        if (Time.time >= nextFireTime && sight.distance < 2 && sight.collider.gameObject.tag == "Player")
        {
            shoot();
            // indFireRate is not used in this cooldown, so a level fire rate of 2 gives swings 0.5
            // seconds apart.
            nextFireTime = Time.time + (1 / (levelInfo.getEnemyFireRate())); //This keeps the enemy from shooting every frame
        }

        move();
    }
}
