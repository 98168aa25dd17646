/*
 * Ranged enemy variant whose shot starts a coroutine that fires three bullets. Each bullet waits
 * 0.1 seconds divided by the level fire rate, so bursts tighten as that rate rises. Every bullet
 * takes a random spread, is spawned from the shared pool, and plays a muzzle effect, the weapon
 * animation and a sound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BurstTrooper : Enemy
{
    protected override void setIndValues()
    {
        indSight = 1;
        indHealth = 6;
        indSpeed = 1f;
        indFireRate = 0.8f;
        indSpread = 0.1f;
        indBulletSpeed = 1.2f;
        weaponName = "burst";
    }

    protected override void shoot()
    {
        // shoot returns at once, and the burst continues over the following frames.
        StartCoroutine(burstFire(3, 0.1f/(levelInfo.getEnemyFireRate())));
    }

    IEnumerator burstFire(int bullets, float time)
    {
        for (int i = 0; i < bullets; i++)
        {
            yield return new WaitForSeconds(time);
            //Stops angle from expanding too much at high levels
            float realSpread = Mathf.Clamp01(levelInfo.getEnemySpread()) * indSpread;

            //Rotate for bullet spread
            float spread = ((UnityEngine.Random.value - 0.5f) * realSpread) * 90;
            // Example: with indSpread 0.1 and a clamped level spread of 1, the offset falls
            // between -4.5 and 4.5 degrees.
            Quaternion currRotate = new Quaternion();
            currRotate.eulerAngles = aimObject.eulerAngles + new Vector3(0, 0, spread);

            bulletPool.spawnFromPool("EnemyBullet", aimObject.position, levelInfo.getEnemyBulletSpeed() * indBulletSpeed, currRotate);

            //Find effect angle
            GameObject effect = Instantiate(blasterEffectPrefab, aimObject.position, aimObject.rotation);
            effect.transform.Rotate(new Vector3(0,0,90));
            // The effect is turned 90 degrees, then shifted 0.1 back along its up axis and 0.2
            // along its right axis.
            effect.transform.position += effect.transform.up * -0.1f + effect.transform.right * 0.2f;
            Destroy(effect, 0.15f);

            blasterAnimator.Play(weaponName);
            SoundManager.Instance.playSound(SoundManager.Sound.enemyLaser, transform.position);
        }
    }
}
