/*
 * Keeps a dungeon run's state in one persistent instance: spawn and speed tuning, the floor
 * number, player health, the force meter, invincibility, pause and the upgrade screen. Each scene
 * load creates a copy whose Awake keeps or discards itself, then makes the surviving instance run
 * loadFloor. Floor changes take two steps: nextFloor or die pause and request a fade from
 * FadeScreen, and the actually* methods later unpause, stop coroutines and load a scene. Pausing
 * is stored in paused and applied through Time.timeScale, so anything timed in scaled time halts
 * while paused.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Tilemaps;

public class LevelInfo : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies from reloaded scenes destroy themselves and
    /// leave this reference alone.
    /// </summary>
    public static LevelInfo Instance;

    [SerializeField] public Font font;
    [SerializeField] public Tile floorTile;
    [SerializeField] public Tile wallTile;
    [SerializeField] public Tile minimapTile;
    [SerializeField] public Tile exitMinimapTile;
    [SerializeField] public Tile exitTile;
    [SerializeField] public GameObject[] enemyPrefabs;
    [SerializeField] public GameObject[] barrelPrefabs;
    [SerializeField] public GameObject[] lightBarrelPrefabs;
    public GameObject currWeapon;
    public GameObject spawnEffectPrefab;
    public GameObject dodgeEffectPrefab;
    public GameObject critEffectPrefab;
    public GameObject blockEffectPrefab;
    public GameObject haloPrefab;

    [Range(0.0f, 1.0f)] public float barrelSpawnFactor;
    [Range(0.0f, 1.0f)] public float explBarrelSpawnFactor;
    [Range(0.0f, 1.0f)] public float lightBarrelSpawnFactor;
    [Range(0.0f, 1.0f)] public float enemySpawnFactor;
    [Range(0.0f, 1.0f)] public float enemySpread;
    [SerializeField] public float enemyFireRate;
    [SerializeField] public float bulletSpeed;
    [SerializeField] public float enemyBulletSpeed;
    [SerializeField] public float enemySight;
    /// <summary>
    /// Starting value of the force meter, read once in Start; the upper limit used by restoreForce
    /// comes from PlayerStats.PlayerForce instead.
    /// </summary>
    [SerializeField] public int maxForceBar;
    [SerializeField] public float enemySpeed;
    [SerializeField] public float playerSpeed;
    [SerializeField] public float playerFireRate;
    [SerializeField] public float playerReloadSpeed;
    [SerializeField] public int maxRooms;
    [SerializeField] public int bossFloor;
    [SerializeField] public int minibossFloor;
    /// <summary>
    /// Increased only by actuallyNextFloor; boss scenes are loaded without changing it.
    /// </summary>
    public int floor = 1;

    public bool onMinibossFloor;
    public bool onFinalbossFloor;
    protected bool maxRoomsReached;
    /// <summary>
    /// Copied from PlayerStats once in Start, so damage taken persists across floors because this
    /// object survives scene loads.
    /// </summary>
    protected int playerHealth;

    protected float forceBar;
    public bool isInvinc;
    /// <summary>
    /// Measured in Time.time, which is scaled time, so invincibility does not run out while the
    /// game is paused.
    /// </summary>
    public float nextInvincTime;
    protected bool paused;
    protected bool inUpgradeScreen;
    /// <summary>
    /// Play time in seconds, counted with unscaled time and only while not paused.
    /// </summary>
    public float time;
    private GameObject tipText;


    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
        // Runs for copies that are being destroyed as well, because Destroy takes effect at the
        // end of the frame; each new scene therefore starts its fade through the persistent
        // instance.
        Instance.loadFloor();
    }

    private void Start() 
    {
        // Start runs once for the persistent instance, so health and force are set only at the
        // beginning of a run.
        playerHealth = PlayerStats.Instance.PlayerHealth;
        forceBar = maxForceBar;
        SoundManager.Instance.playMusic(SoundManager.Music.dungeon2);
    }

    private void quitGame() 
    {
        Application.Quit();
    }
    
    private void Update()
    {
        if (!paused)
        {
            time += Time.unscaledDeltaTime;
        }
        // Expiry is checked every frame; updateInvincTime, restoreForce and takeDamage only push
        // nextInvincTime forward and set the flag.
        if (isInvinc)
        {
            if (Time.time > nextInvincTime)
            {
                isInvinc = false;
            }
        }
    }

    /// <summary>
    /// Only extends invincibility. With nextInvincTime at 5, a call with 4 is ignored and a call
    /// with 7 sets it to 7.
    /// </summary>
    public void updateInvincTime(float time)
    {
        if (nextInvincTime < time)
        {
            nextInvincTime = time;
            isInvinc = true;
        }
        
    }

    /// <summary>
    /// Applies the current paused flag to Time.timeScale; callers set paused first and then call
    /// this.
    /// </summary>
    protected void pause()
    {
        if (paused)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1f;
        }
        
    }

    public void pauseGame()
    {
        // Closing an open upgrade screen sets paused to false, so the toggle below always opens
        // the pause menu in that case.
        if (inUpgradeScreen)
        {
            upgradeScreen();
        }
        paused = !paused;
        if (paused)
        {
            Time.timeScale = 0f;
            GameObject.Find("Canvas").transform.Find("PauseMenu").gameObject.SetActive(true);
            GameObject.Find("Canvas").transform.Find("PauseMenu").GetComponent<MenuNav>().switchBack();
            SoundManager.Instance.pauseMusic();
        }
        else
        {
            Time.timeScale = 1f;
            GameObject.Find("PauseMenu").SetActive(false);
            SoundManager.Instance.unpauseMusic();
        }
    }

    public void upgradeScreen()
    {
        // The upgrade screen is never available on boss floors.
        if (onMinibossFloor || onFinalbossFloor)
        {
            return;
        }
        if (!inUpgradeScreen)
        {
            // Refuses to open over the pause menu, which also has paused set.
            if (paused)
            {
                return;
            }
            paused = true;
            Time.timeScale = 0f;
            GameObject.Find("Canvas").transform.Find("SkillTreeManager").gameObject.SetActive(true);
            GameObject.Find("Canvas").transform.Find("SkillTreeManager").GetComponent<SkillTreeManager>().openUI();
            SoundManager.Instance.setMusicVolume(SoundManager.Instance.MenuVolume);
        }
        else
        {
            paused = false;
            Time.timeScale = 1f;
            
            

            GameObject.Find("Canvas").transform.Find("SkillTreeManager").GetComponent<SkillTreeManager>().closeUI();
            GameObject.Find("SkillTreeManager").SetActive(false);
            SoundManager.Instance.setMusicVolume(SoundManager.Instance.DefaultVolume);
        }

        // Toggled last, so a call that returned early above leaves the screen state unchanged.
        inUpgradeScreen = !inUpgradeScreen;
        
    }

    public bool getPaused()
    {
        return paused;
    }

    public void setPaused(bool p)
    {
        paused = p;
    }

    /// <summary>
    /// Enemy values are divided by factor and player values by factor/3. With factor 2, an enemy
    /// speed of 4 becomes 2 while a player speed of 6 becomes 9. Bullets already in flight are
    /// scaled the same way.
    /// </summary>
    public void activateSense(float factor, float time)
    {
        float playerEffect = 1f/3; 
        // The last entry stands for the sound pitch; the restore step sets pitch back to exactly
        // 1.
        float[] origValues = {enemySpeed, enemyBulletSpeed, bulletSpeed, enemyFireRate, playerSpeed, playerFireRate,
            1f};

        enemySpeed /= factor;
        enemyBulletSpeed /= factor;
        bulletSpeed /= factor * playerEffect;
        enemyFireRate/=factor;
        playerSpeed /= factor * playerEffect;
        playerFireRate /= factor * playerEffect;
        SoundManager.Instance.Pitch /= factor;
        GameObject[] enemyBullets = GameObject.FindGameObjectsWithTag("EnemyProjectile");
        foreach(GameObject bullet in enemyBullets) 
        {
            bullet.GetComponent<Rigidbody2D>().velocity /= factor;
        }
        
        GameObject[] bullets = GameObject.FindGameObjectsWithTag("Projectile");
        foreach(GameObject bullet in bullets) 
        {
            bullet.GetComponent<Rigidbody2D>().velocity /= factor * playerEffect;
        }

        //run by the sound manager, so that loading the next floor (StopAllCoroutines) doesn't stop the restore
        SoundManager.Instance.StartCoroutine(deactivateSense(factor, playerEffect, time, origValues));
    }

    /// <summary>
    /// Waits two thirds of the duration in scaled time, then brings the values back in time*20
    /// equal steps, one per frame. Because factor/factorFull and playerFactor/playerFactorFull both
    /// equal 1/(time*20), each step adds that fraction of the remaining gap. With time 3, the wait
    /// is 2 seconds, followed by 60 frames that each add 1/60.
    /// </summary>
    protected IEnumerator deactivateSense(float factorFull, float playerEffect, float time, float[] origValues)
    {
        yield return new WaitForSeconds(time * 2 / 3);
        // Gaps are measured after the wait, so they reflect the values as they stand at that
        // point.
        float[] changeValues = {origValues[0] - enemySpeed, origValues[1] - enemyBulletSpeed, origValues[2] - bulletSpeed,
         origValues[3] - enemyFireRate, origValues[4] - playerSpeed, origValues[5] - playerFireRate, 1 - (1 / factorFull)};
        float playerFactorFull = factorFull * playerEffect;
        for (int i = 0; i < time * 20; i++)
        {
            float factor = factorFull / (time * 20);
            float playerFactor = factor * playerEffect;
            enemySpeed += changeValues[0] * factor / factorFull; 
            enemyBulletSpeed += changeValues[1] * factor / factorFull;
            bulletSpeed += changeValues[2] * playerFactor / playerFactorFull;
            enemyFireRate += changeValues[3] * factor / factorFull;
            playerSpeed += changeValues[4] * playerFactor / playerFactorFull;
            playerFireRate += changeValues[5] * playerFactor / playerFactorFull;
            SoundManager.Instance.Pitch += changeValues[6] * factor / factorFull;
            GameObject[] enemyBullets = GameObject.FindGameObjectsWithTag("EnemyProjectile");
            GameObject[] bullets = GameObject.FindGameObjectsWithTag("Projectile");
            foreach (GameObject o in enemyBullets)
            {
                Vector2 direction = o.GetComponent<Rigidbody2D>().velocity.normalized;
                // Adds the same per-step speed change along each bullet's current direction.
                o.GetComponent<Rigidbody2D>().velocity += direction * changeValues[1] * factor / factorFull;
            }
            foreach (GameObject o in bullets)
            {
                
                Vector2 direction = o.GetComponent<Rigidbody2D>().velocity.normalized;
                o.GetComponent<Rigidbody2D>().velocity += direction * changeValues[2] * playerFactor / playerFactorFull ;
            }

            yield return null;
        }
        // Snaps to the saved values so that rounding in the steps leaves no drift.
        enemySpeed = origValues[0];
        enemyBulletSpeed = origValues[1];
        bulletSpeed = origValues[2];
        enemyFireRate = origValues[3];
        playerSpeed = origValues[4];
        playerFireRate = origValues[5];
        SoundManager.Instance.Pitch = 1f;

    }

    public GameObject[] getEnemyPrefabs()
    {
        return enemyPrefabs;
    }

    public float getBarrelSpawnFactor()
    {
        return barrelSpawnFactor;
    }

    public float getEnemySpawnFactor() 
    {
        return enemySpawnFactor;
    }

    public float getLightBarrelSpawnFactor()
    {
        return lightBarrelSpawnFactor;
    }

    public float getEnemySpread()
    {
        return enemySpread;
    }

    public float getEnemyFireRate()
    {
        return enemyFireRate;
    }

    public float getBulletSpeed()
    {
        return bulletSpeed;
    }

    public float getEnemyBulletSpeed()
    {
        return enemyBulletSpeed;
    }

    public float getEnemySight()
    {
        return enemySight;
    }

    public float getEnemySpeed()
    {
        return enemySpeed;
    }

    public float getPlayerSpeed()
    {
        return playerSpeed;
    }

    public float getPlayerFireRate() 
    {
        // The base rate is multiplied by the upgrade multiplier from PlayerStats.
        return playerFireRate * PlayerStats.Instance.FireRate;
    }

    public int getPlayerHealth() 
    {
        return playerHealth;
    }

    public float getForceBar() 
    {
        return forceBar;
    }

    /// <summary>
    /// Returns the integer floor as a float.
    /// </summary>
    public float getFloor()
    {
        return floor;
    }

    public Tile getExitTile() 
    {
        return exitTile;
    }

    public Tile getFloorTile() 
    {
        return floorTile;
    }

    public Tile getWallTile() 
    {
        return wallTile;
    }

    public Tile getMinimapTile()
    {
        return minimapTile;
    }

    public Tile getExitMinimapTile()
    {
        return exitMinimapTile;
    }

    public Font getFont()
    {
        return font;
    }

    public int getMaxRooms()
    {
        return maxRooms;
    }

    public void setMaxRoomsReached(bool newBool)
    {
        maxRoomsReached = newBool;
    }

    public bool getMaxRoomsReached()
    {
        return maxRoomsReached;
    }

    /// <summary>
    /// Spends all or nothing; if the meter is short, it flashes the bar and spends nothing.
    /// </summary>
    public bool useForce(float amount)
    {
        if (forceBar < amount)
        {
            blinkBar();
            return false;
        }
        forceBar -= amount;
        return true;
    }

    /// <summary>
    /// Shows at most one tip per cleared room. The first matching condition wins, checked in this
    /// order: upgrade, teleport, recall, ability. For example, with 50 essence and a highest cost
    /// of 20, 50 &gt; 40 shows the upgrade tip.
    /// </summary>
    public void clearRoom()
    {
        PlayerStats.Instance.RoomsSinceRecallUse++;
        PlayerStats.Instance.RoomsSinceAbilityUse++;
        tipText = GameObject.Find("Canvas").transform.Find("Tip Text").gameObject;
        Debug.Log("highest: " + PlayerStats.Instance.HighestCost);
        if (PlayerStats.Instance.PlayerEssence > (2 * PlayerStats.Instance.HighestCost) &&
            PlayerStats.Instance.HighestCost != 0)
        {
            tipText.SetActive(true);
            tipText.GetComponent<TipText>().updateText(TextRepository.UpgradeTip);
        }
        else if (PlayerStats.Instance.HitsTaken > 3)
        {
            tipText.SetActive(true);
            tipText.GetComponent<TipText>().updateText(TextRepository.TeleportTip);
        }
        else if (PlayerStats.Instance.RoomsSinceRecallUse > 5)
        {
            tipText.SetActive(true);
            tipText.GetComponent<TipText>().updateText(TextRepository.RecallTip);
            // The recall and ability counters restart only when their own tip is shown.
            PlayerStats.Instance.RoomsSinceRecallUse = 0;
        }
        else if (PlayerStats.Instance.RoomsSinceAbilityUse > 4)
        {
            tipText.SetActive(true);
            tipText.GetComponent<TipText>().updateText(TextRepository.AbilityTip);
            PlayerStats.Instance.RoomsSinceAbilityUse = 0;
        }

        // The hit count covers one room at a time.
        PlayerStats.Instance.HitsTaken = 0;

    }

    /// <summary>
    /// Called with the force reward for a kill, so kill-triggered upgrades run here before force is
    /// added.
    /// </summary>
    public void restoreForce(float amount)
    {
        if (Random.value < PlayerStats.Instance.LifestealChance)
        {
            getHealed(1); // heal 1
        }
        if (PlayerStats.Instance.KillShieldEnabled)
        {
            nextInvincTime = Time.time + 1.5f; // invuln for 1.5 sec
            isInvinc = true;
        }
        if (PlayerStats.Instance.KillRefreshEnabled)
        {
            GameObject.Find("hero1").GetComponent<PlayerController>().killRefresh();
        }

        // With amount 10 and a multiplier of 1.5 the meter gains 15, then is capped at
        // PlayerForce.
        forceBar += amount * PlayerStats.Instance.ForceGainMultiplier;
        if (forceBar > PlayerStats.Instance.PlayerForce)
        {
            forceBar = PlayerStats.Instance.PlayerForce;
        }
    }

    public void enableUlt() 
    {
        GameObject.Find("hero1").GetComponent<Abilities>().enableUlt();
    }

    public void setGodMode() 
    {
        // Both the PlayerStats maximums and the local current values are set, so the caps in
        // getHealed and restoreForce do not cut them back.
        PlayerStats.Instance.PlayerHealth = 9999;
        playerHealth = 9999;
        PlayerStats.Instance.PlayerForce = 9999;
        forceBar = 9999;
        PlayerStats.Instance.PlayerEssence = 9999;

    }

    protected void blinkBar() 
    {
        GameObject.Find("ForceBar").GetComponent<ForceBar>().flashRed();
    }

    public void takeDamage()
    {
        // Hits are ignored while invincible, and HitsTaken is not counted for them.
        if (isInvinc)
        {
            return;
        }
        playerHealth--;
        Vector2 location = GameObject.Find("hero1").transform.position;
        Debug.Log("hit");
        SoundManager.Instance.playSound(SoundManager.Sound.playerHit, location);
        if (playerHealth <= 0)
        {
            if (PlayerStats.Instance.SecondChanceEnabled)
            {
                // A second chance refills health to the maximum from PlayerStats, can be used only
                // once, and gives 2 seconds of invincibility.
                playerHealth = PlayerStats.Instance.PlayerHealth;
                PlayerStats.Instance.SecondChanceEnabled = false;
                nextInvincTime = Time.time + 2f; // invuln for 2 sec
                isInvinc = true;
                SoundManager.Instance.playSound(SoundManager.Sound.revive, location);
                GameObject halo = Instantiate(haloPrefab, location, Quaternion.identity);
                halo.transform.SetParent(GameObject.Find("hero1").transform);
                // Moves the halo up above the hero; it is removed after the same 2 seconds the
                // invincibility lasts.
                halo.transform.position = halo.transform.position + new Vector3(0.03f, 0.5f, 0f);
                Destroy(halo, 2.0f);
                Image haloImage = GameObject.Find("Canvas").transform.Find("Halo").GetComponent<Image>();
                Color tmp = haloImage.color;
                // Hides the UI halo icon; activateHalo makes it visible again by setting alpha
                // back to 1.
                tmp.a = 0f;
                haloImage.color = tmp;
            }
            else
            {
                // Set before die so further hits during the death fade are ignored.
                isInvinc = true;
                die();
            }
        }
        else
        {
            
            ScreenShake.Instance.shake(3f, .3f);
            // A hit that does not kill gives 1.5 seconds of invincibility with a blinking sprite.
            StartCoroutine(invincible(1.5f));

        }
        PlayerStats.Instance.HitsTaken++;


    }

    public void activateHalo()
    {
        Image haloImage = GameObject.Find("Canvas").transform.Find("Halo").GetComponent<Image>();
        Color tmp = haloImage.color;
        tmp.a = 1f;
        haloImage.color = tmp;
    }

    public void getHealed(int amount)
    {
        playerHealth += amount;
        if (playerHealth > PlayerStats.Instance.PlayerHealth)
        {
            playerHealth = PlayerStats.Instance.PlayerHealth;
        }
    }

    /// <summary>
    /// Toggles the hero's alpha every 0.1 seconds of scaled time. While the hero is vanished, alpha
    /// stays at 0 instead of returning to 1. Alpha is restored to 1 at the end.
    /// </summary>
    protected IEnumerator invincible(float time)
    {
        float currTime = 0;
        isInvinc = true;
        nextInvincTime = Time.time + time;
        float interval = 0.1f;
        SpriteRenderer player = GameObject.Find("hero1").GetComponent<SpriteRenderer>();
        Color newColor = player.color;
        float nextInterval = 0f;
        while (currTime < time)
        {
            currTime += Time.deltaTime;
            if (currTime > nextInterval)
            {
                nextInterval = currTime + interval;
                if (newColor.a == 0 && !GameObject.Find("hero1").GetComponent<PlayerController>().isVanished())
                {
                    newColor.a = 1f;
                }
                else
                {
                    newColor.a = 0f;
                }
                player.color = newColor;
            }
            
            yield return null;
        }
        newColor.a = 1f;
        player.color = newColor;

    }

    /// <summary>
    /// Only pauses and requests a fade; the scene is loaded by one of the actually* methods.
    /// </summary>
    public void nextFloor()
    {
        paused = true;
        pause();
        // After the miniboss scene sets onMinibossFloor, the floor number is still minibossFloor,
        // so the next exit takes the NEXT branch. For example, floor 3 leads to the miniboss scene
        // and then to floor 4.
        if (floor == minibossFloor && !onMinibossFloor)
        {
            GameObject.Find("FadeScreen").GetComponent<FadeScreen>().fadeScreen(1, 1, "MINIBOSS");
        }
        else if (floor == bossFloor && !onFinalbossFloor)
        {
            GameObject.Find("FadeScreen").GetComponent<FadeScreen>().fadeScreen(1, 1, "FINALBOSS");
        }
        else
        {
            GameObject.Find("FadeScreen").GetComponent<FadeScreen>().fadeScreen(1, .5f, "NEXT");
        }
        PlayerStats.Instance.RoomsSinceRecallUse = 0;

    }

    public virtual void actuallyNextFloor()
    {
        paused = false;
        pause();
        floor++;
        isInvinc = false;
        LightManager.LightInstance.deactivateAlarm();
        onMinibossFloor = false;
        onFinalbossFloor = false;
        // Coroutines on this object, including invincible, stop here; the sense restore runs on
        // SoundManager and survives.
        StopAllCoroutines();
        string currentScene = SceneManager.GetActiveScene().name;
        int sceneIndex = currentScene.IndexOf(" ");
        // The active scene name must contain a space, or IndexOf returns -1 and Substring throws.
        // The text before the first space is kept and " Dungeon" appended, so "Cave Miniboss"
        // loads "Cave Dungeon".
        SceneManager.LoadScene(currentScene.Substring(0, sceneIndex) + " Dungeon");
    }
    public virtual void actuallyLoadMiniboss()
    {
        paused = false;
        pause();
        isInvinc = false;
        onMinibossFloor = true;
        StopAllCoroutines();
        string currentScene = SceneManager.GetActiveScene().name;
        int sceneIndex = currentScene.IndexOf(" ");
        SceneManager.LoadScene(currentScene.Substring(0, sceneIndex) + " Miniboss");
    }
    public virtual void actuallyLoadFinalboss()
    {
        paused = false;
        pause();
        isInvinc = false;
        onFinalbossFloor = true;
        StopAllCoroutines();
        LightManager.LightInstance.deactivateAlarm();
        string currentScene = SceneManager.GetActiveScene().name;
        int sceneIndex = currentScene.IndexOf(" ");
        SceneManager.LoadScene(currentScene.Substring(0, sceneIndex) + " Finalboss");
    }

    /// <summary>
    /// Called from Awake on every scene load. Boss scenes only fade in and stay unpaused. Other
    /// floors, including floor 1, are paused until actuallyLoadFloor.
    /// </summary>
    protected void loadFloor()
    {
        if (onFinalbossFloor)
        {
            GameObject.Find("FadeScreen").GetComponent<FadeScreen>().fadeScreen(0, 2, "LOAD");
            return;
        }
        if (onMinibossFloor)
        {
            GameObject.Find("FadeScreen").GetComponent<FadeScreen>().fadeScreen(0, 2, "LOAD");
            return;
        }
        else if (floor == 1)
        {
            // Floor 1 is also paused below, so spawnIn waits in realtime; scaled waits would not
            // advance with timeScale at 0.
            StartCoroutine(spawnIn());
        }
        paused = true;
        pause();
        GameObject.Find("FadeScreen").GetComponent<FadeScreen>().fadeScreen(0, 2, "LOAD");
    }

    /// <summary>
    /// Hides the hero and all its child sprites and disables shooting. After 1.4 real seconds it
    /// plays the spawn effect and sound, then 0.5 seconds later shows everything again.
    /// </summary>
    private IEnumerator spawnIn() 
    {
        SpriteRenderer player = GameObject.Find("hero1").GetComponent<SpriteRenderer>();
        player.GetComponent<Shooting>().enabled = false;
        Color color = player.color;
        color.a = 0f;
        player.color = color;
        foreach (SpriteRenderer spriteRenderer in player.gameObject.GetComponentsInChildren(typeof(SpriteRenderer))) {
            Color tmp = spriteRenderer.color;
            tmp.a = 0f;
            spriteRenderer.color = tmp;
        }
        yield return new WaitForSecondsRealtime(1.4f);
        GameObject spawnEffect = Instantiate(
            spawnEffectPrefab, player.transform.position, Quaternion.identity);
        SoundManager.Instance.playSound(SoundManager.Sound.blink);
        yield return new WaitForSecondsRealtime(.5f);
        Destroy(spawnEffect);
        player.GetComponent<Shooting>().enabled = true;
        color.a = 1f;
        player.color = color;
        foreach (SpriteRenderer spriteRenderer in player.gameObject.GetComponentsInChildren(typeof(SpriteRenderer))) {
            Color tmp = spriteRenderer.color;
            tmp.a = 1f;
            spriteRenderer.color = tmp;
        }
    }

    /// <summary>
    /// Returns early only on the miniboss floor. Otherwise it unpauses and raises difficulty for
    /// the next floor: the spawn factor grows by 20% up to 1, and maxRooms 10 becomes 13.
    /// </summary>
    public void actuallyLoadFloor()
    {
        if (onMinibossFloor)
        {
            return;
        }
        paused = false;
        pause();
        enemySpawnFactor = Mathf.Clamp01(enemySpawnFactor * 1.2f);
        maxRooms = (int) (maxRooms * 1.2f) + 1;
    }

    /// <summary>
    /// Pauses and requests the death fade; actuallyDie does the teardown.
    /// </summary>
    protected void die()
    {
        paused = true;
        pause();
        GameObject.Find("FadeScreen").GetComponent<FadeScreen>().fadeScreen(1, 1.5f, "DEATH");
    }

    /// <summary>
    /// Destroys the persistent managers before loading the Death scene, so a new run creates fresh
    /// instances.
    /// </summary>
    public void actuallyDie()
    {
        paused = false;
        pause();
        Destroy(PlayerStats.Instance.gameObject);
        Destroy(LightManager.LightInstance.gameObject);
        Destroy(Instance.gameObject);
        Destroy(this.gameObject);
        SceneManager.LoadScene("Death");
        SoundManager.Instance.stopMusic();
    }






}
