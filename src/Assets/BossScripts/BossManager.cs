/*
 * Runs a boss fight from setup to exit. Start builds the pathfinding grid from the room's minimap
 * tilemap, gives the boss the slider's maximum as its health, runs the overridable opening
 * sequence and records the tagged lights. Health reports come in through setEnemyHealth, and a
 * value at or below zero hides the bar and calls setDefeated, which pauses the level and starts
 * the endingPan coroutine. After defeat, Update watches the player's position to open the exit
 * room and then move on to the next floor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BossManager : MonoBehaviour
{
    public static BossManager Instance;
    public GameObject bossRoom, door, unknown, player, exitRoom;
    public Vector3 exitPos;
    public GameObject boss;
    public Slider bossHealth;
    public GameObject cameraTarget;
    protected List<GameObject> lights;
    public bool started;
    /// <summary>
    /// defeated gates all of Update's logic, while inCorridor and goingNext each make their step in
    /// Update happen only once.
    /// </summary>
    protected bool defeated, inCorridor, goingNext;

    private void Awake() {
        Instance = this;
    }

    void Start() {
        Pathfinding.Instance.generateArray(bossRoom.transform.Find("Minimap").GetComponent<UnityEngine.Tilemaps.Tilemap>());

        // The slider's maxValue from the Inspector becomes the boss's starting health, so the bar
        // and the boss agree from the first frame.
        boss.GetComponent<Boss>().setHealth((int) bossHealth.maxValue);

        openingSequence();
        bossRoom.transform.Find("Filter").gameObject.SetActive(false);
        SoundManager.Instance.playMusic(SoundManager.Music.boss);

        player = GameObject.Find("hero1");
        player.GetComponent<Abilities>().canUseRecall = false;
        if (PlayerStats.Instance.UltEnabled) {
            player.GetComponent<Abilities>().enableUlt();
        }

        lights = new List<GameObject>();

        //Find and save all the lights
        foreach (Transform light in transform) {
            // Iterating a Transform visits only its direct children, so tagged lights nested
            // deeper are not collected.
            if (light.tag == "Light") {
                lights.Add(light.gameObject);
            }
        }
    }

    public virtual void openingSequence() { }

    void Update() {
        if (defeated) {
            //If the player is near the exit room
            if ((player.transform.position - exitPos + new Vector3(-.5f, -.5f, 0)).magnitude < 1f) {
                if (!goingNext) {
                    LevelInfo.Instance.nextFloor();
                    goingNext = true;
                    SoundManager.Instance.playMusic(SoundManager.Music.dungeon2);
                }
            }
            //If the player is in the corridor
            else if (!inCorridor) {
                // Crossing y = 13 in world units counts as entering the corridor, and the exit
                // room is then activated once.
                if (player.transform.position.y > 13f) {
                    inCorridor = true;
                    exitRoom.SetActive(true);
                    LightManager.LightInstance.CanAlarmBeRolled = true;
                }
            }
        }
    }

    public virtual void setDefeated(bool b) {
        defeated = b;
        if (defeated) {
            LevelInfo.Instance.setPaused(true);
            // Zeroing velocity stops the player drifting while the level is paused for the ending.
            player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            SoundManager.Instance.stopMusic();
            cameraTarget.GetComponent<CameraTarget>().enabled = false;
            // Snapping the target to the boss makes the pan below start from the boss.
            cameraTarget.transform.position = boss.transform.position;
            StartCoroutine(endingPan());
        }
    }

    protected virtual IEnumerator endingPan() {
        door.GetComponent<Door>().changeState("IDLE");
        BulletPool.Instance.despawnAll("EnemyBullet");
        var orig = cameraTarget.transform.position;
        // Unscaled time lets the pan advance regardless of Time.timeScale. i / 2 runs from 0
        // toward 1 over two seconds, so after 1 s the target is halfway from the boss to the
        // player.
        for (float i = 0; i < 2; i += Time.unscaledDeltaTime) {
            cameraTarget.transform.position = Vector3.Lerp(orig, player.transform.position, i / 2);
            yield return null;
        }

        LevelInfo.Instance.getHealed(PlayerStats.Instance.PlayerHealth);

        yield return new WaitForSecondsRealtime(0.8f);
        LevelInfo.Instance.setPaused(false);
        unknown.SetActive(true);
        bossRoom.transform.Find("Filter").gameObject.SetActive(true);
        cameraTarget.GetComponent<CameraTarget>().enabled = true;

        //Turn lights back on
        foreach (GameObject light in lights) {
            light.GetComponent<UnityEngine.Experimental.Rendering.Universal.Light2D>().color = new Color(1, 1, 1, 1);
        }
        LightManager.LightInstance.deactivateAlarm();
    }

    public virtual void setEnemyHealth(int health) {
        bossHealth.value = health;
        if (health <= 0) {
            bossHealth.gameObject.SetActive(false);
            setDefeated(true);
        }
    }

    public virtual void setMaxEnemyHealth(int health) {
        // Setting both values makes the bar show full after the maximum changes.
        bossHealth.maxValue = health;
        bossHealth.value = health;
    }
}
