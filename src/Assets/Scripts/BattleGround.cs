/*
 * Fills a rectangular room on its parent tilemap with plain, light and explosive barrels and
 * enemies at random, the first time the room becomes ACTIVE, and then watches it until no enemies
 * are left. Start works out the spawn bounds, the object counts and the enemy difficulty budget
 * from the room's scale and the LevelInfo factors. changeState("ACTIVE") runs the spawners once,
 * barrels first, so enemy placement can avoid the recorded barrel positions. While the alarm is
 * active, Update counts down and launches waves that grow harder each time. Other scripts keep the
 * lists current through the remove methods, and an empty enemy list ends the room through clear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.Experimental.Rendering.Universal;

public class BattleGround : MonoBehaviour
{
    private RoomManager roomManager;
    private LevelInfo levelInfo;
    private Rigidbody2D player;

    [SerializeField] public GameObject explBarrelPrefab;

    /// <summary>
    /// Live barrel objects, both plain and light; removeBarrel takes destroyed ones out, and
    /// changeState skips null entries.
    /// </summary>
    private List<GameObject> barrels;
    /// <summary>
    /// Spawn positions of plain and light barrels. Entries are never removed, so later spawners
    /// still avoid spots whose barrels were destroyed.
    /// </summary>
    private List<Vector2> barrelPos;
    /// <summary>
    /// Makes sure the spawners run only on the first ACTIVE state, even if the room is activated
    /// again.
    /// </summary>
    private bool generated;
    private int numBarrels;
    private int numLightBarrels;

    private List<GameObject> explBarrels;
    private List<Vector2> explBarrelPos;
    private int numExplBarrels;

    /// <summary>
    /// Total Enemy.Difficulty budget for the first population; the sum of the spawned enemies'
    /// difficulties never goes above it.
    /// </summary>
    private float maxDifficulty;
    private List<GameObject> enemies;
    private List<Vector2> enemyPos;

    /// <summary>
    /// Set once, as soon as the room is found empty, so clear is scheduled a single time.
    /// </summary>
    private bool cleared;
    private bool started;

    private Tile floorTile;
    private Tile wallTile;

    /// <summary>
    /// The four bounds form a local-space rectangle inset 2 units from each edge of the room; the
    /// spawners add transform.position to samples taken from it.
    /// </summary>
    private float xMin;
    private float xMax;
    private float yMin;
    private float yMax;

    private float waveDifficulty;
    /// <summary>
    /// Gap before each later wave. Each wave adds 5 before reloading the timer, so with the alarm
    /// on the waves come after 10, 10, 15, 20 … seconds.
    /// </summary>
    private float waveSpeed = 5f;
    private float timeUntilNextWave = 10f;
    /// <summary>
    /// True while spawnWave is still placing enemies; it blocks both the clear check and the next
    /// countdown.
    /// </summary>
    private bool spawningWave = false;


    private void Awake()
    {
        cleared = false;
        started = false;
        generated = false;

        // Requires the parent object to carry a RoomManager; clear and OnTriggerEnter2D go through
        // it.
        roomManager = transform.parent.GetComponent<RoomManager>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Example: a room scaled 20 wide at local x 0 gives xMin -8 and xMax 8, so samples stay 2
        // units away from the walls at either edge.
        xMin = -transform.localScale.x / 2 + transform.localPosition.x + 2;
        xMax = transform.localScale.x / 2 + transform.localPosition.x - 2;
        yMin = -transform.localScale.y / 2 + transform.localPosition.y + 2;
        yMax = transform.localScale.y / 2 + transform.localPosition.y - 2;

        // Objects tagged "LevelInfo" and "Player" must already exist when Start runs.
        levelInfo = GameObject.FindGameObjectWithTag("LevelInfo").GetComponent<LevelInfo>();
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<Rigidbody2D>();

        floorTile = levelInfo.getFloorTile();
        wallTile = levelInfo.getWallTile();

        //spawn barrels randomly
        int maxBarrels = (int)(((transform.localScale.x + transform.localScale.y) - 8) * levelInfo.getBarrelSpawnFactor());
        // Random.Range with ints excludes its upper end. Example: a 20×20 room with factor 0.5
        // gives (40 − 8) × 0.5 = 16, so 0 to 15 barrels; a maximum of 0 yields 0.
        numBarrels = UnityEngine.Random.Range(0, maxBarrels);

        int maxLightBarrels = (int)(((transform.localScale.x + transform.localScale.y) - 8) * levelInfo.getLightBarrelSpawnFactor());
        numLightBarrels = UnityEngine.Random.Range(0, maxLightBarrels);

        barrelPos = new List<Vector2>();
        barrels = new List<GameObject>();

        //spawn explosive barrels randomly
        int maxExplBarrels = (int)(((transform.localScale.x + transform.localScale.y) - 8) * levelInfo.explBarrelSpawnFactor);
        numExplBarrels = UnityEngine.Random.Range(0, maxExplBarrels);

        explBarrelPos = new List<Vector2>();
        explBarrels = new List<GameObject>();

        //spawn battleground enemies
        maxDifficulty = Mathf.Pow(((transform.localScale.x + transform.localScale.y) / 40), 2) * levelInfo.getEnemySpawnFactor() * 100;

        enemies = new List<GameObject>();
        enemyPos = new List<Vector2>();

        // For a 20×20 room, maxDifficulty is (40/40)² × factor × 100 = factor × 100. Update
        // multiplies waveDifficulty by 1.5 before each wave, so the first wave gets 0.75 ×
        // maxDifficulty and later waves 1.125 ×, and so on.
        waveDifficulty = maxDifficulty / 2;
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing is checked before the room has been activated, and nothing more once it is
        // cleared.
        if (!cleared && started)
        {
            // The spawningWave test keeps the room from clearing while a wave is partway through
            // spawning and its enemies are not yet all in the list.
            if (enemies.Count == 0 && spawningWave == false)
            {
                cleared = true;
                // clear runs one second after the last enemy is removed.
                Invoke("clear", 1f);
            }
            else if (LightManager.LightInstance.AlarmStateActive && spawningWave == false)
            {
                
                //battleground has started, but hasn't been cleared
                //counts down time until next wave
                timeUntilNextWave -= Time.deltaTime;

                // A new wave starts only when the timer runs out, and only while no wave is
                // spawning.
                if (timeUntilNextWave <= 0)
                {
                    spawningWave = true;
                    waveSpeed += 5f;
                    waveDifficulty *= 1.5f;
                    timeUntilNextWave = waveSpeed;
                    StartCoroutine(spawnWave());
                }
            }
        }
    }


    //spawns a wave of enemies into room
    protected IEnumerator spawnWave()
    {
        // Spends waveDifficulty the way spawnEnemies spends maxDifficulty, but waits 0.4 s between
        // enemies. Picks that would go over the budget still count toward the 100-attempt cap and
        // do not wait.
        GameObject[] enemyPrefabs = levelInfo.getEnemyPrefabs();
        float diffCounter = 0;
        int enemyCounter = 0;
        int enemyMax = 100;
        while (diffCounter < waveDifficulty && enemyCounter < enemyMax)
        {
            enemyCounter++;

            GameObject enemyPrefab = enemyPrefabs[UnityEngine.Random.Range(0, enemyPrefabs.Length)];
            float enemyDifficulty = enemyPrefab.GetComponent<Enemy>().Difficulty;
            // Example: with a budget of 10 and 8 already spent, a difficulty-3 pick is skipped and
            // a difficulty-2 pick fills the budget, which ends the loop.
            if (enemyDifficulty + diffCounter <= waveDifficulty)
            {
                diffCounter += enemyDifficulty;

                //Sets spawn position
                bool isValidPos = false;
                int maxChecks = 100;
                int numChecks = 0;
                Vector2 pos = new Vector2(0, 0);

                Vector2 player_pos = player.position;
                float dist = 0;
                // Up to 100 tries. If all of them fail, the last sample is used anyway. Wave
                // enemies are checked only against the tile and the player's distance, not against
                // other enemies or barrels.
                while (isValidPos == false && numChecks < maxChecks)
                {
                    //Places enemy at random position in room
                    numChecks++;
                    isValidPos = true;

                    // Samples are cut to whole units and shifted by 0.5 so enemies stand at cell
                    // centres, 1 unit further inside than the barrel bounds.
                    float barrelX = (int)UnityEngine.Random.Range(xMin + 1, xMax - 1) + transform.position.x;
                    float barrelY = (int)UnityEngine.Random.Range(yMin + 1, yMax - 1) + transform.position.y;
                    pos = new Vector2(barrelX, barrelY);
                    pos += new Vector2(0.5f, 0.5f);

                    Tilemap map = transform.parent.GetComponent<Tilemap>();
                    Tile tile = map.GetTile<Tile>(map.WorldToCell(pos));
                    dist = (pos - player_pos).magnitude;

                    if (tile == null)
                    {
                        isValidPos = false;
                    }
                    else
                    {
                        // 4 world units from the player's position at the start of this enemy's
                        // placement.
                        if (dist < 4) //too close to player
                        {
                            isValidPos = false;
                        }
                        string tileName = tile.name;
                        // A cell counts as floor if its tile has the level's floor-tile name or a
                        // name starting with "floor".
                        if (tileName != floorTile.name && tileName.Substring(0, 5) != "floor") //on floor
                        {
                            isValidPos = false;
                        }
                    }
                }

                // Positions are recorded in enemyPos, which spawnEnemies uses to keep new enemies
                // apart.
                enemyPos.Add(pos);
                //spawn enemy and register it to this room
                GameObject newEnemy = GameObject.Instantiate(enemyPrefab, pos, Quaternion.identity);
                enemies.Add(newEnemy);
                // Parenting to the room keeps the enemy under this object in the hierarchy.
                newEnemy.transform.SetParent(transform);

                StartCoroutine(spawnWaveEnemy(newEnemy));

                yield return new WaitForSeconds(0.4f);
            }
        }
        // Reset only after the last enemy has been placed, which lets Update check for clearing
        // again.
        spawningWave = false;
    }


    /// <summary>
    /// Hides a newly spawned enemy behind a spawn effect for 0.5 s, shows it, and gives it aggro
    /// 0.5 s later. It is immobilized for 1 s, the same length as both waits together.
    /// </summary>
    protected IEnumerator spawnWaveEnemy(GameObject enemyObject)
    {
        SpriteRenderer enemy = enemyObject.GetComponent<SpriteRenderer>();
        enemy.GetComponent<Enemy>().immobilize(1f);

        Color color = enemy.color;
        color.a = 0;
        enemy.color = color;

        //make sprite invis
        foreach (SpriteRenderer graphic in enemyObject.GetComponentsInChildren(typeof(SpriteRenderer)))
        {
            // GetComponentsInChildren also returns the root's renderer, so every sprite of the
            // enemy, the root's included, ends up at alpha 0.
            Color childColor = graphic.color;
            childColor.a = 0;
            graphic.color = childColor;

        }

        GameObject spawnEffect = GameObject.Instantiate(LevelInfo.Instance.spawnEffectPrefab, enemy.transform.position, Quaternion.identity);
        SoundManager.Instance.playSound(SoundManager.Sound.blink);
        // Real-time waits do not depend on Time.timeScale, so the fade-in runs at the same speed
        // even if the game is slowed or paused.
        yield return new WaitForSecondsRealtime(0.5f);


        GameObject.Destroy(spawnEffect);
        color.a = 1;
        enemy.color = color;

        //make sprite vis
        foreach (SpriteRenderer graphic in enemyObject.GetComponentsInChildren(typeof(SpriteRenderer)))
        {
            Color childColor = graphic.color;
            childColor.a = 1;
            graphic.color = childColor;

        }

        //indicate that enemy has spawned in
        yield return new WaitForSecondsRealtime(0.5f);

        //killed while spawning in
        if (enemyObject == null) yield break;
        // Unity's == reports destroyed objects as null, so an enemy killed during the second wait
        // never gains aggro.
        enemy.GetComponent<Enemy>().gainAggro();


    }

    /// <summary>
    /// Puts the room back to IDLE through RoomManager and reports the clear to LevelInfo.
    /// </summary>
    private void clear()
    {
        roomManager.changeState("IDLE");
        LevelInfo.Instance.clearRoom();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            // Only a non-entry room that has never been visited asks RoomManager to go ACTIVE when
            // the player enters it.
            if (roomManager.getState() == "NEVER" && started == false && roomManager.getIsEntry() == false)
            {
                roomManager.changeState("ACTIVE");
            }
        }
    }
   
    public void changeState(string newState)
    {
        // started and generated are both set on the first ACTIVE. started turns on Update's
        // checks, and generated limits spawning to once.
        if (newState == "ACTIVE" && started == false)
        {
            started = true;
        }


        if (newState == "ACTIVE" && generated == false)
        {
            generated = true;
            // Order matters: spawnExplBarrels checks against barrelPos, and spawnEnemies checks
            // against both barrel lists.
            spawnBarrels();
            spawnExplBarrels();
            spawnEnemies();
        }

        if (newState == "INACTIVE")
        {
            // Hides the Light2D child of each surviving barrel whose name starts with "Bar";
            // destroyed barrels show up as null and are skipped.
            foreach (GameObject barrel in barrels) //turn light script off for all barrels
            {
                if (barrel == null)
                {
                    continue;
                }
                if (barrel.name.Substring(0, 3) == "Bar")
                {
                    barrel.GetComponentInChildren(typeof(Light2D)).gameObject.SetActive(false);
                }

            }
        }
        else if (newState == "IDLE")
        {
            foreach (GameObject barrel in barrels)
            {
                if (barrel == null)
                {
                    continue;
                }
                if (barrel.name.Substring(0, 3) == "Bar")
                {

                    // includeInactive is true because the light object was switched off in the
                    // INACTIVE branch and would not be found otherwise.
                    barrel.GetComponentInChildren(typeof(Light2D), true).gameObject.SetActive(true);
                }

            }
        }

    }

    public bool getStarted()
    {
        return started;
    }

    /// <summary>
    /// Picks random prefabs until maxDifficulty is used up or 100 picks have been made. Each
    /// accepted enemy is placed on a floor cell at least 4 units from the player and 1 unit from
    /// every recorded enemy, barrel and explosive barrel.
    /// </summary>
    private void spawnEnemies()
    {

        GameObject[] enemyPrefabs = levelInfo.getEnemyPrefabs();
        float diffCounter = 0;
        int enemyCounter = 0;
        int enemyMax = 100;
        while (diffCounter < maxDifficulty && enemyCounter < enemyMax)
        {
            enemyCounter++;

            GameObject enemyPrefab = enemyPrefabs[UnityEngine.Random.Range(0, enemyPrefabs.Length)];
            float enemyDifficulty = enemyPrefab.GetComponent<Enemy>().Difficulty;
            if (enemyDifficulty + diffCounter <= maxDifficulty)
            {
                diffCounter += enemyDifficulty;

                //Sets spawn position
                bool isValidPos = false;
                int maxChecks = 100;
                int numChecks = 0;
                Vector2 pos = new Vector2(0, 0);

                Vector2 player_pos = player.position;
                float dist = 0;
                // As in spawnWave, if all 100 tries fail, the last sample is used anyway.
                while (isValidPos == false && numChecks < maxChecks)
                {
                    //Places enemy at random position in room
                    numChecks++;
                    isValidPos = true;

                    float barrelX = (int)UnityEngine.Random.Range(xMin + 1, xMax - 1) + transform.position.x;
                    float barrelY = (int)UnityEngine.Random.Range(yMin + 1, yMax - 1) + transform.position.y;
                    pos = new Vector2(barrelX, barrelY);
                    pos += new Vector2(0.5f, 0.5f);

                    Tilemap map = transform.parent.GetComponent<Tilemap>();
                    Tile tile = map.GetTile<Tile>(map.WorldToCell(pos));
                    dist = (pos - player_pos).magnitude;

                    if (tile == null)
                    {
                        isValidPos = false;
                    }
                    else
                    {
                        if (dist < 4) //too close to player
                        {
                            isValidPos = false;
                        }
                        string tileName = tile.name;
                        if (tileName != floorTile.name && tileName.Substring(0, 5) != "floor") //on floor
                        {
                            isValidPos = false;
                        }
                        // Each distance test stops its scan at the first conflict, since one
                        // conflict is enough to reject the sample.
                        foreach (Vector2 otherPos in enemyPos)
                        {
                            if ((pos - otherPos).magnitude < 1) //not close to other enemies
                            {
                                isValidPos = false;
                                break;
                            }
                        }
                        foreach (Vector2 barrel in barrelPos)
                        {
                            if ((pos - barrel).magnitude < 1) //not close to barrels
                            {
                                isValidPos = false;
                                break;
                            }
                        }
                        foreach (Vector2 barrel in explBarrelPos)
                        {
                            if ((pos - barrel).magnitude < 1) //not close to explosive barrels
                            {
                                isValidPos = false;
                                break;
                            }
                        }
                    }
                }

                enemyPos.Add(pos);
                //spawn enemy and register it to this room
                GameObject newEnemy = GameObject.Instantiate(enemyPrefab, pos, Quaternion.identity);
                enemies.Add(newEnemy);
                newEnemy.transform.SetParent(transform);
            }
        }
    }

    private void spawnBarrels()
    {
        // Indices below numBarrels spawn plain barrels and the rest light barrels. Example: 3
        // plain and 2 light give i = 0–2 plain and 3–4 light.
        for (int i = 0; i < numBarrels + numLightBarrels; i++)
        {
            //Sets spawn position
            bool isValidPos = false;
            int maxChecks = 100;
            int numChecks = 0;
            Vector2 pos = new Vector2(0, 0);
            while (isValidPos == false && numChecks < maxChecks)
            {
                //Places barrel at random position in room
                numChecks++;
                isValidPos = true;
                float barrelX = (int)UnityEngine.Random.Range(xMin, xMax) + transform.position.x;
                float barrelY = (int)UnityEngine.Random.Range(yMin, yMax) + transform.position.y;
                pos = new Vector2(barrelX, barrelY);

                Tilemap map = transform.parent.GetComponent<Tilemap>();
                Tile tile = map.GetTile<Tile>(map.WorldToCell(pos));
                if (tile == null)
                {
                    isValidPos = false;
                }
                else
                {
                    // Rejects the cell the player is standing in. This compares grid cells, so it
                    // runs before the 0.5 offset is added.
                    if (map.WorldToCell(pos) == map.WorldToCell(player.position))
                    {
                        isValidPos = false;
                    }

                    // After the offset, pos is a cell centre, so the 1-unit spacing check keeps
                    // barrels out of neighbouring cells along the axes.
                    pos += new Vector2(0.5f, 0.5f);
                    string tileName = tile.name;
                    if (tileName != floorTile.name && tileName.Substring(0, 5) != "floor")
                    {
                        isValidPos = false;
                    }
                    foreach (Vector2 otherPos in barrelPos)
                    {
                        if ((pos - otherPos).magnitude < 1) //not close to other barrels
                        {
                            isValidPos = false;
                            break;
                        }
                    }
                }
            }

            // Recorded even when all 100 tries failed, so the spot is still avoided later.
            barrelPos.Add(pos);
            //spawn barrel and register it to this room
            GameObject newBarrel = null;
            if (i >= numBarrels)
            {
                int ind = UnityEngine.Random.Range(0, LevelInfo.Instance.lightBarrelPrefabs.Length);
                newBarrel = GameObject.Instantiate(LevelInfo.Instance.lightBarrelPrefabs[ind], pos, Quaternion.identity);
                
            }
            else
            {
                int ind = UnityEngine.Random.Range(0, LevelInfo.Instance.barrelPrefabs.Length);
                newBarrel = GameObject.Instantiate(LevelInfo.Instance.barrelPrefabs[ind], pos, Quaternion.identity);
            }
            barrels.Add(newBarrel);
            newBarrel.transform.SetParent(transform);
        }
    }

    /// <summary>
    /// Places numExplBarrels explosive barrels with the same rules as spawnBarrels. Each one is
    /// also kept 1 unit away from the plain and light barrels and from earlier explosive barrels.
    /// </summary>
    private void spawnExplBarrels()
    {
        for (int i = 0; i < numExplBarrels; i++)
        {
            //Sets spawn position
            bool isValidPos = false;
            int maxChecks = 100;
            int numChecks = 0;
            Vector2 pos = new Vector2(0, 0);
            while (isValidPos == false && numChecks < maxChecks)
            {
                //Places barrel at random position in room
                numChecks++;
                isValidPos = true;
                float barrelX = (int)UnityEngine.Random.Range(xMin, xMax) + transform.position.x;
                float barrelY = (int)UnityEngine.Random.Range(yMin, yMax) + transform.position.y;
                pos = new Vector2(barrelX, barrelY);

                Tilemap map = transform.parent.GetComponent<Tilemap>();
                Tile tile = map.GetTile<Tile>(map.WorldToCell(pos));
                if (tile == null)
                {
                    isValidPos = false;
                }
                else
                {
                    if (map.WorldToCell(pos) == map.WorldToCell(player.position))
                    {
                        isValidPos = false;
                    }
                    string tileName = tile.name;
                    if (tileName != floorTile.name && tileName.Substring(0, 5) != "floor")
                    {
                        isValidPos = false;
                    }

                    // The 0.5 shift comes after the tile and player checks, as in spawnBarrels, so
                    // all barrel positions can be compared as cell centres.
                    pos += new Vector2(0.5f, 0.5f);
                    foreach (Vector2 otherPos in barrelPos)
                    {
                        if ((pos - otherPos).magnitude < 1) //not close to other barrels
                        {
                            isValidPos = false;
                            break;
                        }
                    }
                    foreach (Vector2 otherPos in explBarrelPos)
                    {
                        if ((pos - otherPos).magnitude < 1) //not close to other barrels
                        {
                            isValidPos = false;
                            break;
                        }
                    }
                }
            }

            explBarrelPos.Add(pos);
            //spawn barrel and register it to this room
            
            GameObject newBarrel = GameObject.Instantiate(explBarrelPrefab, pos, Quaternion.identity);
            explBarrels.Add(newBarrel);
            newBarrel.transform.SetParent(transform);
        }
    }

    /// <summary>
    /// Lets destroyed objects drop out of this room's lists; an enemy must go through removeEnemy
    /// for the room to ever clear.
    /// </summary>
    public void removeBarrel(GameObject barrel)
    {
        barrels.Remove(barrel);
    }

    public void removeExplBarrel(GameObject explBarrel)
    {
        explBarrels.Remove(explBarrel);
    }

    public void removeEnemy(GameObject enemy)
    {
        enemies.Remove(enemy);
    }

    /// <summary>
    /// Turns a random floor cell of the room into an exit, on both the room tilemap and the
    /// "Minimap" child tilemap, and returns the position used.
    /// </summary>
    public Vector2 spawnExit(Tile exitTile, Tile exitMinimapTile)
    {
        bool isValidPos = false;
        Vector2 pos = new Vector2(0, 0);
        Tilemap map = transform.parent.GetComponent<Tilemap>();
        Tilemap minimap = transform.parent.Find("Minimap").GetComponent<Tilemap>();
               
        // Allows more tries than the other spawners. If none finds floor, the message is logged
        // and the tile is still set at the last sample.
        int maxChecks = 1000;
        int numChecks = 0;
        while (isValidPos == false && numChecks < maxChecks)
        {
            //Places exit at random position in room
            numChecks++;
            isValidPos = true;
            float barrelX = (int)UnityEngine.Random.Range(xMin, xMax) + transform.position.x;
            float barrelY = (int)UnityEngine.Random.Range(yMin, yMax) + transform.position.y;
            pos = new Vector2(barrelX, barrelY);

            Tile tile = map.GetTile<Tile>(map.WorldToCell(pos));
            if (tile == null)
            {
                isValidPos = false;
            }
            else
            {
                string tileName = tile.name;
                if (tileName != floorTile.name && tileName.Substring(0, 5) != "floor")
                {
                    isValidPos = false;
                }

            }
        }
        if (!isValidPos)
        {
            Debug.Log("exit tile failed to be created.");
        }

        // Unlike barrels, pos has no 0.5 offset here, so the returned value is the sampled
        // whole-unit position, not a cell centre.
        map.SetTile(map.WorldToCell(pos), exitTile);
        minimap.SetTile(minimap.WorldToCell(pos), exitMinimapTile);
        
        return pos;
    }

    /// <summary>
    /// Calls dropAggro on every enemy still listed.
    /// </summary>
    public void dropAggro()
    {
        foreach (GameObject obj in enemies)
        {
            obj.GetComponent<Enemy>().dropAggro();
        }
    }
}
