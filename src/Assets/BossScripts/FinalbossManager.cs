/*
 * Runs a fight against two bosses at once, reusing the miniboss flow but tracking two health bars.
 * Start finds the player and builds the pathfinding grid from the room's minimap tilemap. It also
 * sets each boss's health from its slider maximum, hides both weapons and calls openingSequence.
 * That chains healthIncrease, which fills both bars and halfway through starts cameraPan;
 * cameraPan unpauses play and arms both bosses. When both bars reach zero, setDefeated runs
 * endingPan, and Update then handles the exit dialogue and the move to the next floor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FinalbossManager : MinibossManager
{
    /// <summary>
    /// Set in Awake together with BossManager.Instance, so the most recently woken FinalbossManager
    /// owns both references.
    /// </summary>
    public static FinalbossManager FinInstance;
    public Slider bossHealth2;
    public GameObject boss2;
    public GameObject bossWeapon2;

    /// <summary>
    /// Becomes true once the exit dialogue starts, so it is shown only once.
    /// </summary>
    private bool textScened;

    private void Awake() {
        BossManager.Instance = this;
        FinInstance = this;
    }

    void Start() {
        player = GameObject.Find("hero1");
        // The grid is built here, before either boss is enabled by cameraPan.
        Pathfinding.Instance.generateArray(bossRoom.transform.Find("Minimap").GetComponent<UnityEngine.Tilemaps.Tilemap>());

        boss.GetComponent<Boss>().setHealth((int) bossHealth.maxValue);

        boss.GetComponent<Animator>().SetFloat("faceDir", 1);
        bossWeapon = boss.transform.Find("FireObject").gameObject;
        bossWeapon.SetActive(false);

        boss2.GetComponent<Boss>().setHealth((int) bossHealth2.maxValue);

        boss2.GetComponent<Animator>().SetFloat("faceDir", 1);
        bossWeapon2 = boss2.transform.Find("FireObject").gameObject;
        bossWeapon2.SetActive(false);

        // openingSequence only starts coroutines, so the filter, music and recall lines below run
        // in this same frame.
        openingSequence();
        bossRoom.transform.Find("Filter").gameObject.SetActive(false);
        SoundManager.Instance.playMusic(SoundManager.Music.boss);

        // Nothing in this class turns recall back on.
        player.GetComponent<Abilities>().canUseRecall = false;
    }

    void Update() {
        if (defeated) {
            //If the player is near the exit room
            if ((player.transform.position - exitPos + new Vector3(-.5f, -.5f, 0)).magnitude < 1f) {
                // goingNext keeps nextFloor from firing on every frame the player stays near the
                // exit.
                if (!goingNext) {
                    LevelInfo.Instance.nextFloor();
                    goingNext = true;
                    SoundManager.Instance.playMusic(SoundManager.Music.dungeon2);
                }
            }
            //If the player is in the corridor
            else if (!inCorridor) {
                // Crossing y = 13 marks entry into the corridor and reveals the exit room once.
                if (player.transform.position.y > 13f) {
                    inCorridor = true;
                    exitRoom.SetActive(true);
                }
            }
            else if ((player.transform.position - exitPos).magnitude < 3f && !textScened) {
                textScened = true;
                player.GetComponent<PlayerController>().immobilize(-1);
                TextManager.Instance.setSentences(TextRepository.DevText[0]);
                TextManager.Instance.startText();
                cameraTarget.GetComponent<CameraTarget>().setMovement(false);
            }

            // Runs every frame after the dialogue ends, repeatedly restoring movement and camera
            // follow.
            if (textScened && !TextManager.Instance.texting) {
                player.GetComponent<PlayerController>().mobilize();
                cameraTarget.GetComponent<CameraTarget>().setMovement(true);
            }
        }
    }

    public override void openingSequence() {
        LevelInfo.Instance.setPaused(true);
        player.GetComponent<PlayerController>().immobilize(-1);
        cameraTarget.GetComponent<CameraTarget>().enabled = false;
        bossHealth.value = 0;
        bossHealth2.value = 0;
        // The camera starts midway between the two bosses, matching the start point cameraPan
        // lerps from.
        cameraTarget.transform.position = (boss.transform.position + boss2.transform.position) / 2;
        StartCoroutine(healthIncrease());
    }

    protected override IEnumerator cameraPan() {
        Cinemachine.CinemachineVirtualCamera vcam = GameObject.Find("Virtual Camera").GetComponent<Cinemachine.CinemachineVirtualCamera>();

        //cinematic pan between boss and player
        for (float i = 0; i < 3; i += Time.unscaledDeltaTime) {
            cameraTarget.transform.position = Vector3.Lerp((boss.transform.position + boss2.transform.position) / 2, player.transform.position, i / 4.5f);
            // The zoom stays at 2.5 until i reaches 0.75, since Lerp(2,4,0.25) = 2.5, then grows
            // to 4 by i = 3.
            vcam.m_Lens.OrthographicSize = Mathf.Max(2.5f, Mathf.Lerp(2, 4, i / 3));
            yield return null;
        }

        started = true;
        LevelInfo.Instance.setPaused(false);
        player.GetComponent<PlayerController>().mobilize();

        vcam.m_Lens.OrthographicSize = 4;
        cameraTarget.GetComponent<CameraTarget>().enabled = true;

        bossWeapon.SetActive(true);
        boss.GetComponent<Animator>().Play("idle");
        bossWeapon2.SetActive(true);
        boss2.GetComponent<Animator>().Play("idle");
    }

    protected override IEnumerator healthIncrease() {
        //Wait for fade to be over
        yield return new WaitForSecondsRealtime(1.5f);

        bool panStarted = false;

        //create boss
        boss.GetComponent<Animator>().Play("mb_open");
        boss2.GetComponent<Animator>().Play("mb_open");

        //Fill health bars
        for (float i = 0; i < 3; i += Time.unscaledDeltaTime) {
            // The int cast truncates: with maxValue 100 at i = 1.5 the bar shows 50.
            bossHealth.value = (int) Mathf.Lerp(0f, bossHealth.maxValue, i / 3);
            bossHealth2.value = (int) Mathf.Lerp(0f, bossHealth2.maxValue, i / 3);

            //Acquire the player at 1.5 seconds
            if (!panStarted && i > 1.5f) {
                panStarted = true;
                StartCoroutine(cameraPan());
            }
            yield return null;
        }

        // The loop stops before i reaches exactly 3, so the bars are set to full here.
        bossHealth.value = bossHealth.maxValue;
        bossHealth2.value = bossHealth2.maxValue;
    }

    public override void setDefeated(bool b) {
        defeated = b;
        if (defeated) {
            LevelInfo.Instance.setPaused(true);
            player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            SoundManager.Instance.stopMusic();
            cameraTarget.GetComponent<CameraTarget>().enabled = false;

            // If the first boss object has been destroyed, the ending focuses on the second boss.
            if (boss != null) {
                cameraTarget.transform.position = boss.transform.position;
            }
            else {
                cameraTarget.transform.position = boss2.transform.position;
            }
            StartCoroutine(endingPan());
        }
    }

    protected override IEnumerator endingPan() {
        door.GetComponent<Door>().changeState("IDLE");
        BulletPool.Instance.despawnAll("EnemyBullet");
        var orig = cameraTarget.transform.position;
        // Pans over 2 unscaled seconds from the defeat point to the player.
        for (float i = 0; i < 2; i += Time.unscaledDeltaTime) {
            cameraTarget.transform.position = Vector3.Lerp(orig, player.transform.position, i / 2);
            yield return null;
        }

        //Give player their upgrade
        if (upgrade != null) {
            player.GetComponent<Shooting>().swapWeapon(upgrade);
        }
        //Heal the player
        LevelInfo.Instance.getHealed(PlayerStats.Instance.PlayerHealth);
        SoundManager.Instance.playSound(SoundManager.Sound.heal);

        // Short realtime pause before play resumes.
        yield return new WaitForSecondsRealtime(0.8f);
        LevelInfo.Instance.setPaused(false);
        unknown.SetActive(true);
        bossRoom.transform.Find("Filter").gameObject.SetActive(true);
        cameraTarget.GetComponent<CameraTarget>().enabled = true;
    }

    public override void setEnemyHealth(int health) {
        bossHealth.value = health;
        // Defeat needs both bars at zero. Whichever setter zeroes the second bar triggers it: if
        // bar one is already 0 and hidden, setEnemyHealth2(0) ends the fight.
        if (bossHealth.value == 0 && bossHealth2.value == 0) {
            setDefeated(true);
            bossHealth.gameObject.SetActive(false);
        }
        else if (bossHealth.value == 0) {
            bossHealth.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Mirrors setEnemyHealth for the second boss's bar.
    /// </summary>
    public void setEnemyHealth2(int health) {
        bossHealth2.value = health;
        if (bossHealth.value == 0 && bossHealth2.value == 0) {
            setDefeated(true);
            bossHealth2.gameObject.SetActive(false);
        }
        else if (bossHealth2.value == 0) {
            bossHealth2.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only the first bar is changed; the second bar's maximum stays at its existing value.
    /// </summary>
    public override void setMaxEnemyHealth(int health) {
        bossHealth.maxValue = health;
        bossHealth.value = health;
    }
}
