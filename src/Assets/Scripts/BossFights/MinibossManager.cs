/*
 * Runs the miniboss fight's intro and outro as a chain of coroutines that run on real time. Start
 * prepares the room and calls openingSequence, which pauses play, parks the camera on the boss and
 * starts healthIncrease. That coroutine fills the health bar over three seconds and, halfway
 * through, starts cameraPan, which hands control back to the player and arms the boss. endingPan
 * pans to the player, heals them and restores the room filter and camera follow. The player, boss,
 * camera target, health slider and room objects are fields inherited from BossManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Tilemaps;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/*
 * This is a boss manager for Leper, the miniboss
 */
 
 public class MinibossManager : BossManager
 {
     public static MinibossManager MiniInstance;

     public GameObject bossWeapon;
     public GameObject upgrade;
     public GameObject upgradeEffectPrefab;
     public GameObject playerWhite;
     
     /// <summary>
     /// Registers this object in the inherited Instance field, so code that goes through the base
     /// singleton reaches this manager.
     /// </summary>
     void Awake()
     {
         Instance = this;
     }

     private void Start()
     {
         player = GameObject.Find("hero1");
         // Builds the pathfinding grid from the room's Minimap tilemap before any enemy movement
         // is needed.
         Pathfinding.Instance.generateArray(bossRoom.transform.Find("Minimap").GetComponent<Tilemap>());
         
         // The boss's real health starts at the slider's maximum, while the bar itself is animated
         // up from zero in healthIncrease.
         boss.GetComponent<Boss>().setHealth((int)bossHealth.maxValue);
        boss.GetComponent<Animator>().SetFloat("faceDir", 1);
         
         bossWeapon = boss.transform.Find("FireObject").gameObject;
         // The weapon stays hidden until cameraPan finishes, so the boss cannot fire during the
         // intro.
         bossWeapon.SetActive(false);
         // health increase and camera pan
         openingSequence();
         bossRoom.transform.Find("Filter").gameObject.SetActive(false);
         

         // Configure music & disable abilities
         SoundManager.Instance.playMusic(SoundManager.Music.boss);
         player.GetComponent<Abilities>().canUseRecall = false;

         // Only direct children of the room tagged Light are collected; deeper descendants are not
         // searched.
         lights = new List<GameObject>();
         foreach (Transform child in bossRoom.transform)
         {
             if (child.tag == "Light")
             {
                 lights.Add(child.gameObject);
             }
         }
     }
     
     public override void openingSequence()
     {
         LevelInfo.Instance.setPaused(true);
         player.GetComponent<PlayerController>().immobilize(-1f);
         // Camera follow is switched off so the manual pans can move the target; cameraPan and
         // endingPan switch it back on when they finish.
         cameraTarget.GetComponent<CameraTarget>().enabled = false;
         bossHealth.value = 0;
         cameraTarget.transform.position = boss.transform.position;
         StartCoroutine(healthIncrease());
     }

     protected virtual IEnumerator cameraPan()
     {
         var vcam = GameObject.Find("Virtual Camera").GetComponent<Cinemachine.CinemachineVirtualCamera>();
         // Uses unscaled time so the pan advances by real seconds whatever Time.timeScale is, like
         // the waits in this class.
         for (float i = 0; i < 3f; i += Time.unscaledDeltaTime)
         {
             // Dividing by 4.5 rather than 3 stops the target two thirds of the way to the player:
             // at i = 3, 3 / 4.5 = 0.67, and CameraTarget takes over from there.
             cameraTarget.transform.position = Vector3.Lerp(boss.transform.position, player.transform.position, (i/4.5f));
                 // Zoom runs from 2 to 4 over the loop but is floored at 2.5, so it holds at 2.5
                 // until i = 0.75, where the Lerp reaches 2.5, and then grows.
                 vcam.m_Lens.OrthographicSize = Mathf.Max(2.5f, Mathf.Lerp(2f, 4f, (i / 3f)));
             yield return null;
         }
         // These steps run about six real seconds after openingSequence: a 1.5 s wait, 1.5 s into
         // the fill, then the 3 s pan.
         started = true;
         LevelInfo.Instance.setPaused(false);
         player.GetComponent<PlayerController>().mobilize();
         vcam.m_Lens.OrthographicSize = 4f;
         cameraTarget.GetComponent<CameraTarget>().enabled = true;
         bossWeapon.SetActive(true);
         boss.GetComponent<Animator>().Play("idle");
         

    }

     protected virtual IEnumerator healthIncrease()
     {
         // Opening animation
         yield return new WaitForSecondsRealtime(1.5f);
         bool panStarted = false;
         boss.GetComponent<Animator>().Play("mb_open");
         // The bar fills in whole numbers. The pan starts on the first frame past 1.5 s and runs
         // alongside the rest of the fill.
         for (float i = 0; i < 3f; i += Time.unscaledDeltaTime)
         {
             bossHealth.value = (int)Mathf.Lerp(0, bossHealth.maxValue, (i / 3.0f));
             if (!panStarted && i > 1.5f)
             {
                 panStarted = true;
                 StartCoroutine(cameraPan());
             }
             yield return null;
         }
         // Snaps the bar to the exact maximum, because the loop ends just before i reaches 3 and
         // would leave it slightly short.
         bossHealth.value = bossHealth.maxValue;
     }

     protected override IEnumerator endingPan()
     {
         door.GetComponent<Door>().changeState("IDLE");
         
         // Clears any enemy bullets still in flight so none hit the player during the outro.
         BulletPool.Instance.despawnAll("EnemyBullet");
         
         // Pan to player
         Vector3 orig = cameraTarget.transform.position;
         for (float i = 0; i < 2f; i += Time.unscaledDeltaTime)
         {
             // Lerps from the fixed start toward the player's current position each frame, so the
             // pan tracks the player even if they move.
             cameraTarget.transform.position = Vector3.Lerp(orig, player.transform.position, (i / 2.0f));
             yield return null;
         }

         // Heals by the PlayerHealth value from PlayerStats, then waits 0.8 real seconds before
         // unpausing.
         LevelInfo.Instance.getHealed(PlayerStats.Instance.PlayerHealth);
         SoundManager.Instance.playSound(SoundManager.Sound.heal);
         yield return new WaitForSecondsRealtime(0.8f);
         LevelInfo.Instance.setPaused(false);
         unknown.SetActive(true);
         bossRoom.transform.Find("Filter").gameObject.SetActive(true);
         cameraTarget.GetComponent<CameraTarget>().enabled = true;
     }
 }
