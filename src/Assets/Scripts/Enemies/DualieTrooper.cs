/*
 * Controls a two-blaster miniboss that alternates between ATTACK and SPIN. In ATTACK it faces the
 * player, fires paired shots and sometimes sidesteps. In SPIN it dashes briefly and sprays shots
 * in a rotating circle. doBehaviour sends DEFAULT and ATTACK to attackAction and SPIN to
 * spinAction, and changeAction switches state and sets each state's timers. Each shoot fires the
 * first blaster and schedules shoot2 on the second 0.12 s later. Dashes run as coroutines using
 * MovePosition, while nextMoveTime holds off move() until they finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DualieTrooper : Miniboss
{
    /// <summary>
    /// Spin shots per second before the level fire-rate factor; at 22 and factor 1 a shot comes
    /// about every 0.045 s.
    /// </summary>
    float spinShootRate = 22f;
    float spinReloadTime = 2;
    float spinDur = 1;
    float spinDashDur = 0.4f;
    float attackDashDur = 0.4f;

    Animator blasterAnimator2;
    Transform aimObject2;

    float nextSpinShoot;
    float spinAngle;
    float nextMoveTime;

    protected override void setIndValues()
    {
        weaponName = "blaster";
        indHealth = 11;
        indSpeed = 2f;
        indFireRate = 1.2f;
        indBulletSpeed = 1.2f;
        // The first SPIN can begin 3 s after setup.
        nextActionChange = Time.time + 3;
        aimObject2 = enemy.transform.Find("FireObject 2");
        blasterAnimator2 = aimObject2.Find("Weapon").GetComponent<Animator>();
    }

    protected override void shoot()
    {
        //Stops angle from expanding too much at high levels
        float realSpread = Mathf.Clamp01(levelInfo.getEnemySpread()) * indSpread;

        //Rotate for bullet spread
        float spread = ((UnityEngine.Random.value - 0.5f) * realSpread) * 90;
        // spread is a random offset in degrees between -45 and +45 times realSpread; with
        // realSpread 0.5 a bullet leaves within 22.5° of the aim.
        Quaternion currRotate = new Quaternion();
        currRotate.eulerAngles = aimObject.eulerAngles + new Vector3(0, 0, spread);

        bulletPool.spawnFromPool("EnemyBullet", aimObject.position, levelInfo.getEnemyBulletSpeed() * indBulletSpeed, currRotate);

        //Find effect angle
        GameObject effect = Instantiate(blasterEffectPrefab, aimObject.position, aimObject.rotation);
        effect.transform.Rotate(new Vector3(0,0,90));
        // The muzzle effect is turned 90° and nudged along its own axes to sit at the barrel, and
        // lasts 0.15 s.
        effect.transform.position += effect.transform.up * -0.1f + effect.transform.right * 0.2f;
        Destroy(effect, 0.15f);

        blasterAnimator.Play(weaponName);
        SoundManager.Instance.playSound(SoundManager.Sound.enemyLaser, transform.position);

        // One shoot call therefore yields a staggered pair of shots.
        Invoke("shoot2", 0.12f);
    }

    /// <summary>
    /// Mirrors shoot using aimObject2 and blasterAnimator2, but schedules no further shot.
    /// </summary>
    void shoot2()
    {
        //Stops angle from expanding too much at high levels
        float realSpread = Mathf.Clamp01(levelInfo.getEnemySpread()) * indSpread;

        //Rotate for bullet spread
        float spread = ((UnityEngine.Random.value - 0.5f) * realSpread) * 90;
        Quaternion currRotate = new Quaternion();
        currRotate.eulerAngles = aimObject2.eulerAngles + new Vector3(0, 0, spread);

        bulletPool.spawnFromPool("EnemyBullet", aimObject2.position, levelInfo.getEnemyBulletSpeed() * indBulletSpeed, currRotate);

        //Find effect angle
        GameObject effect = Instantiate(blasterEffectPrefab, aimObject2.position, aimObject2.rotation);
        effect.transform.Rotate(new Vector3(0,0,90));
        effect.transform.position += effect.transform.up * -0.1f + effect.transform.right * 0.2f;
        Destroy(effect, 0.15f);

        blasterAnimator2.Play(weaponName);
        SoundManager.Instance.playSound(SoundManager.Sound.enemyLaser, transform.position);
    }

    protected override void changeFaceDir(float angle)
    {
        if (Mathf.Abs(angle) < 90) {
            aimObject.position = new Vector3(aimObject.position.x, aimObject.position.y, 1);
            aimObject2.position = new Vector3(aimObject2.position.x, aimObject2.position.y, 1);
        } else {
            aimObject.position = new Vector3(aimObject.position.x, aimObject.position.y, -1);
            aimObject2.position = new Vector3(aimObject2.position.x, aimObject2.position.y, -1);
        }

        if (angle < 0 && angle > -180) {
            aimObject.localScale = new Vector3(1,1,1);
            aimObject2.localScale = new Vector3(1,1,1);
        } else {
            aimObject.localScale = new Vector3(-1,1,1);
            aimObject2.localScale = new Vector3(-1,1,1);
        }

        // Example: angle -100, player to the right and slightly below, gives z -1, x scale 1 and
        // faceDir 2, since -100 is not above -90 but is above -150.
        if (angle > 30) {
            faceDir = 0.5f;
        }else if (Mathf.Abs(angle) <= 30){
            faceDir = 1f;
        }else if (angle > -90) {
            faceDir = 1.5f;
        }else if (angle > -150) {
            faceDir = 2f;
        }else if (angle > -210) {
            faceDir = 3f;
        }else {
            faceDir = 0f;
        }

        // Rotating by the difference from the current z angle leaves each blaster at exactly
        // angle, orbiting the body centre rather than turning in place.
        aimObject.RotateAround(enemy.transform.position, Vector3.forward, angle - aimObject.eulerAngles.z);
        aimObject2.RotateAround(enemy.transform.position, Vector3.forward, angle - aimObject2.eulerAngles.z);
    }

    protected override void changeAction(string newState)
    {
        state = newState;

        // Entering SPIN dashes toward the player within 45° either side, and spin shots start
        // halfway through that 0.4 s dash.
        if (newState == "SPIN") {
            dash((UnityEngine.Random.value - 0.5f) * 90, spinDashDur);
            nextSpinShoot = Time.time + spinDashDur/2;
        }else if (newState == "ATTACK") {
            // After a spin, aimed fire waits spinReloadTime, 2 s.
            nextFireTime = Time.time + spinReloadTime;
        }
    }

    void spinAction(RaycastHit2D sight)
    {
        //Transition to attack
        if (Time.time > nextActionChange) {
            // Leaving SPIN draws the next ATTACK length from actionChangeLimits, 10 to 15 s by
            // default.
            nextActionChange = Time.time + UnityEngine.Random.Range(actionChangeLimits[0], actionChangeLimits[1]);
            changeAction("ATTACK");
        }

        if (Time.time > nextSpinShoot) {
            // Each spin shot turns the aim 50° further, wrapping past 360; subtracting 270
            // converts to the angle convention changeFaceDir uses, so spinAngle 50 aims at -220.
            spinAngle += 50;
            if (spinAngle > 360) {
                spinAngle -= 360;
            }
            changeFaceDir(spinAngle - 270);
            shoot();
            nextSpinShoot = Time.time + 1 / (spinShootRate * levelInfo.getEnemyFireRate());
        }
    }

    void attackAction(RaycastHit2D sight)
    {
        //Standing still
        changeFaceDir(angle);

        // SPIN starts only when the timer has run out and the player is in sight; it lasts spinDur
        // plus spinDashDur, 1.4 s, before spinAction returns to ATTACK.
        if (Time.time > nextActionChange && sight.collider.gameObject.tag == "Player") {
            nextActionChange = Time.time + spinDur + spinDashDur;
            changeAction("SPIN");
        }else if (Time.time >= nextFireTime && sight.collider.gameObject.tag == "Player")
        {
            shoot();
            nextFireTime = Time.time + (1 / (indFireRate*levelInfo.getEnemyFireRate())); //This keeps the enemy from shooting every frame
        }

        //dash
        if (UnityEngine.Random.value < 0.029166667f && Time.time > nextMoveTime && sight.collider.gameObject.tag == "Player") {
            // The sidestep goes left or right of the line to the player with equal odds.
            if (UnityEngine.Random.value < 0.5f) {
                dash(90, attackDashDur);
            }else {
                dash(-90, attackDashDur);
            }
            // Walking is held off for the dash length so move() does not fight the dash coroutine.
            nextMoveTime = Time.time + attackDashDur;
        }

        if (Time.time > nextMoveTime) {
            move();
        }
    }

    void dash(float dashAngle, float dashDur)
    {
        // angle is atan2 minus 90, so adding 90 restores the world direction to the player;
        // dashAngle is measured from that line.
        StartCoroutine(dashing(angle + dashAngle + 90, dashDur));
    }

    IEnumerator dashing(float dashDir, float dashDur)
    {
        float tick = 0.06f * levelInfo.getEnemySpeed();

        Vector2 startPos = enemy.position;
        Vector2 dirVector = new Vector2(Mathf.Cos(dashDir * Mathf.Deg2Rad), Mathf.Sin(dashDir * Mathf.Deg2Rad));

        // The dash covers dashDur * tick units: a 0.4 s dash at speed factor 1 travels 0.4 * 0.06
        // = 0.024 units.
        Vector2 dashEnd = startPos + dirVector * dashDur * tick;

        // Advances by frame time and yields once per frame; t stops short of dashDur, so the final
        // MovePosition lands exactly on dashEnd.
        for(float t = 0f; t < dashDur; t+= Time.deltaTime)
        {
            enemy.MovePosition(Vector2.Lerp(startPos, dashEnd, t / dashDur));
            yield return null;
        }
        enemy.MovePosition(dashEnd);

    }

    protected override void doBehaviour(RaycastHit2D sight)
    {
        if (state == "ALERT"){
            alertAction(sight);
        }else if (state == "DEFAULT" || state == "ATTACK"){
            attackAction(sight);
        }else if (state == "SPIN") {
            spinAction(sight);
        }
    }

    public override void getHit(int amount = 1, bool byPlayer = true)
    {
        if (health <= 0) {
            return;
        }

        health -= amount;

        if (amount > 0) {
            // Outside SPIN a hit sets dying and, if the trooper survives, schedules stopDying 0.2
            // s later; hits while spinning leave it running.
            if (state != "SPIN") {
                dying = true;
            }
            if (byPlayer) {
                nextPathUpdate = Time.time + 1 / pathUpdateSpeed;
                path = Pathfinding.Instance.findVectorPath(transform.position, playerPos);
                currNode = 0;
            }
            // A faceDir of 0.5 or 0 flips the sprite; surviving non-spin hits schedule flipBack
            // 0.5 s later.
            if (faceDir <= 0.5) {
                enemy.GetComponent<SpriteRenderer>().flipX = true;
            }
            if (health <= 0){
                dying = true;
                animator.Play("st_dying");
                SoundManager.Instance.playSound(SoundManager.Sound.dying, transform.position);
                levelInfo.restoreForce(20);
                PlayerStats.Instance.increaseEssence(20);
                // The parent object must carry a BattleGround, from which this trooper is removed.
                transform.parent.GetComponent<BattleGround>().removeEnemy(gameObject);
                foreach (CircleCollider2D collider in GetComponents<CircleCollider2D>()){
                    collider.enabled = false;
                }
                foreach (BoxCollider2D collider in GetComponents<BoxCollider2D>()){
                    collider.enabled = false;
                }
                Destroy(gameObject, 0.8f);
            }else {
                SoundManager.Instance.playSound(SoundManager.Sound.hit, transform.position);
                if (state != "SPIN") {
                    Invoke("flipBack", 0.5f);
                    Invoke("stopDying", 0.2f);
                    animator.Play("st_hurt");
                }
            }
        }
    }
}
