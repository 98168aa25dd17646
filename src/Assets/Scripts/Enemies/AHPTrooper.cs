/*
 * Sets up a slow-firing, slow-moving enemy variant. While chasing, it faces its angle and fires
 * when the cooldown has passed and its sight ray hits the player. It keeps moving unless the
 * player is within indSight times enemySight.
 */
using UnityEngine;

public class AHPTrooper : Enemy
{
    protected override void setIndValues()
    {
        indFireRate = 0.4f;
        indSight = 1.5f;
        indSpeed = 0.8f;
        indHealth = 5;
        indBulletSpeed = 2f;
        indSpread = 0f;
        weaponName = "AHP";
    }

    protected override void chaseAction(RaycastHit2D sight)
    {
        changeFaceDir(angle);
        if (Time.time >= nextFireTime && sight.collider.gameObject.tag == "Player")
            {
                shoot();
                // With indFireRate 0.4 and a level fire rate of 1, shots come 2.5 seconds apart.
                nextFireTime = Time.time + (1 / (indFireRate*levelInfo.getEnemyFireRate())); //This keeps the enemy from shooting every frame
            }

        if (sight.collider.gameObject.tag != "Player"  || (sight.collider.gameObject.tag == "Player" && sight.distance > indSight * enemySight))
        {
            move();
        }
    }
}
