/*
 * Base behaviour for enemies, run as a state machine over "PATROL", "ALERT" and "CHASE". Start
 * calls setup, which fills the shared references and lets the subclass set its ind* multipliers
 * through setIndValues. Start then takes the starting health from indHealth. Each physics step
 * FixedUpdate casts a ray at the player and hands it to the current state's action. Update handles
 * the timed self-alert and the animator parameters. Hits, knockback and immobilize come from
 * outside. A kill removes the enemy from its room's BattleGround and destroys it 0.8 s later.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Enemy : MonoBehaviour
{
    //Individual values of each kind of enemy, set in setIndValues
    protected float indFireRate;
    protected float indSight;
    protected float indSpeed;
    protected int indHealth;
    protected float indBulletSpeed;
    protected float indSpread;
    protected string weaponName;

    [field: SerializeField]
    public float Difficulty { get; private set; } // how much of a room's difficulty this enemy takes up

    [SerializeField] protected GameObject alertEffectPrefab;
    [SerializeField] protected GameObject blasterEffectPrefab;

    protected int health;
    protected string state;
    /// <summary>
    /// Degrees, offset by -90 so that 0 points up: a player straight to the right gives -90.
    /// </summary>
    protected float angle;
    protected Vector2 lookDir;
    protected Vector2 playerPos;
    protected Transform player;
    protected Rigidbody2D enemy;
    protected Transform aimObject;
    protected Animator animator;
    protected Animator blasterAnimator;
    protected BulletPool bulletPool;
    protected LevelInfo levelInfo;
    protected float enemySight;

    protected float nextFireTime;
    protected float patrolTime;
    protected Vector2 patrolDir;
    protected float nextAlertTime;
    protected float alertTime = 1f;
    /// <summary>
    /// An absolute Time.time, not a duration.
    /// </summary>
    protected float timeUntilAlert;
    protected float faceDir;
    /// <summary>
    /// -1 marks an empty slot, so isStuck cannot report stuck until ten real samples exist.
    /// </summary>
    protected float[] speedHistory = new float[10];
    protected bool mobile = true;
    protected float nextMobile;
    protected bool dying;

    protected List<Vector2> path = new List<Vector2>();
    protected int currNode;
    protected float nextPathUpdate;
    /// <summary>
    /// Two path updates a second, so a new path is found every 0.5 s.
    /// </summary>
    protected float pathUpdateSpeed = 2f;

    /// <summary>
    /// Starts at the origin, so the first speed sample is large and never reads as stuck.
    /// </summary>
    private Vector2 lastPos;

    protected abstract void setIndValues();

    // Start is called before the first frame update
    void Start()
    {
        // setup runs first because indHealth is only set inside setIndValues.
        setup();
        health = indHealth;
        state = "PATROL";
        // Notices the player on its own 5 to 10 seconds after it starts.
        timeUntilAlert = Time.time + Random.Range(5f, 10f);
    }

    protected void setup()
    {
        // This is a global Physics2D setting: raycasts starting inside a collider, such as the
        // enemy's own, then skip that collider.
        Physics2D.queriesStartInColliders = false;
        bulletPool = BulletPool.Instance;
        levelInfo = LevelInfo.Instance;

        enemy = GetComponent<Rigidbody2D>();
        // The prefab needs a "FireObject" child with a "Weapon" under it, or setup fails on the
        // lookups.
        aimObject = enemy.transform.Find("FireObject");
        // Takes the object tagged "Player", the hero that Scenes builds.
        player = GameObject.FindGameObjectWithTag("Player").transform;

        enemySight = levelInfo.getEnemySight();

        setIndValues();

        animator = GetComponent<Animator>();
        faceDir = 3;

        patrolDir = new Vector2(0,0);

        blasterAnimator = aimObject.Find("Weapon").GetComponent<Animator>();

        for (int i = 0; i < speedHistory.Length; i++){
            speedHistory[i] = -1;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // With the short-circuit, isMobile is not called while paused or dying, so an immobility
        // that runs out during a pause only ends after the pause.
        if (levelInfo.getPaused() || dying || !isMobile()) {
            return;
        }

        //Notices the player on its own after a while
        if (Time.time > timeUntilAlert && state == "PATROL") {
            alert();
        }

        updateAnimations();
    }

    //Becomes mobile again once the time is over, with a new path to the player
    protected bool isMobile()
    {
        if (mobile == false) {
            if (Time.time > nextMobile) {
                mobile = true;
                // After a freeze, it moves along a fresh path to the player's last seen position,
                // and the next update is 0.5 s away.
                nextPathUpdate = Time.time + 1 / pathUpdateSpeed;
                path = Pathfinding.Instance.findVectorPath(transform.position, playerPos);
                currNode = 0;
            }else{
                animator.SetFloat("speed", 0f);
            }
        }
        return mobile;
    }

    protected void updateAnimations()
    {
        // The x threshold is 0.5 and the y threshold 0.1. A velocity of (0.6, 0.8) gives moveX 1
        // and moveY 1, and zero velocity gives 0 for both.
        if (Mathf.Abs(enemy.velocity.normalized.x) <= 0.5){
            animator.SetFloat("moveX", 0);
        }else if (enemy.velocity.normalized.x > 0f){
            animator.SetFloat("moveX", 1);
        }else if (enemy.velocity.normalized.x < 0f){
            animator.SetFloat("moveX", -1);
        }

        if (Mathf.Abs(enemy.velocity.normalized.y) <= 0.1){
            animator.SetFloat("moveY", 0);
        }else if (enemy.velocity.normalized.y > 0f){
            animator.SetFloat("moveY", 1);
        }else if (enemy.velocity.normalized.y < 0f){
            animator.SetFloat("moveY", -1);
        }

        animator.SetFloat("faceDir", faceDir);

        animator.SetFloat("speed", Mathf.Abs(enemy.velocity.magnitude));
    }

    void FixedUpdate()
    {
        if (levelInfo.getPaused() || dying) {
            // Velocity is zeroed each step while paused or dying, so no knockback carries on.
            enemy.velocity = new Vector2(0,0);
            return;
        }
        // While frozen, velocity is left alone, so a knockback velocity fades only through the
        // body's own drag.
        if (mobile == false) {
            return;
        }

        doBehaviour(lookAtPlayer());
    }

    //Where the player is, and what the enemy sees looking there
    protected RaycastHit2D lookAtPlayer()
    {
        playerPos = player.position;
        lookDir = playerPos - enemy.position;
        // Player above gives atan2 90, so 0; player to the left gives 90; player below gives -180.
        angle = Mathf.Atan2(lookDir.y, lookDir.x) * Mathf.Rad2Deg - 90;

        // The ray has no length limit and stops at the first collider. The callers compare its
        // distance with the sight range.
        return Physics2D.Raycast(enemy.transform.position, lookDir);
    }

    void doBehaviour(RaycastHit2D sight)
    {
        if (state == "PATROL"){
            patrolAction(sight);
        }else if (state == "ALERT"){
            alertAction(sight);
        }else if (state == "CHASE"){
            chaseAction(sight);
        }
    }

    protected virtual void patrolAction(RaycastHit2D sight)
    {
        //Wanders in a new direction now and then, or when stuck
        if (isStuck() || Time.time > patrolTime){
            // Picks a new heading every 2 to 6 seconds.
            patrolTime = Time.time + Random.Range(2f, 6f);
            // Integer Random.Range excludes its maximum, so each axis is -1, 0 or 1. A (0, 0) pick
            // leaves the enemy standing, and diagonals are normalised to length 1.
            patrolDir = new Vector2(Random.Range(-1,2), Random.Range(-1,2));
            patrolDir.Normalize();
            changeFaceDir(Mathf.Atan2(patrolDir.y, patrolDir.x) * Mathf.Rad2Deg - 90);
        }
        // Patrol ignores indSpeed. Time.deltaTime inside FixedUpdate is the fixed step, so with a
        // base of 150 and a 0.02 s step this is 3 units per second.
        enemy.velocity = patrolDir * levelInfo.getEnemySpeed() * Time.deltaTime;

        //If the Player is in the Sight of the enemy
        if (sight.collider != null && sight.collider.gameObject.tag == "Player" && sight.distance <= enemySight * indSight)
        {
            alert();
        }
    }

    //Stuck when it has barely moved in all of the last steps
    bool isStuck()
    {
        // isStuck is called first in patrolAction's condition, so the history is updated every
        // patrol step.
        for (int i = speedHistory.Length - 1; i > 0; i--){
            speedHistory[i] = speedHistory[i - 1];
        }
        // Speed in units per second since the last sample.
        speedHistory[0] = (enemy.position - lastPos).magnitude / Time.deltaTime;
        lastPos = enemy.position;

        foreach (float speed in speedHistory){
            // Stuck only after ten slow samples in a row; one unset or faster sample means not
            // stuck.
            if (speed < 0 || speed > 0.1f){
                return false;
            }
        }
        return true;
    }

    //Changes to alert mode and sets the time until it goes to persuit
    void alert()
    {
        state = "ALERT";
        nextAlertTime = alertTime + Time.time;
        // The alert mark is parented to the enemy one unit above it and removed after a second.
        GameObject effect = Instantiate(alertEffectPrefab, enemy.position, Quaternion.identity);
        effect.transform.SetParent(transform);
        effect.transform.position += new Vector3(0,1,0);
        Destroy(effect, 1);
    }

    protected virtual void alertAction(RaycastHit2D sight)
    {
        //Standing still
        changeFaceDir(angle);
        enemy.velocity = new Vector2(0,0);

        // It waits alertTime (1 s) before chasing.
        if (Time.time > nextAlertTime)
        {
            //Change to persue state
            gainAggro();
        }
    }

    protected virtual void chaseAction(RaycastHit2D sight)
    {
        changeFaceDir(angle);
        //Stands and shoots when it sees the player, comes closer otherwise
        if (sight.collider.gameObject.tag == "Player" && sight.distance <= indSight * enemySight)
        {
            enemy.velocity = new Vector2(0,0);
            // The wait between shots is 1 / (indFireRate × enemy fire rate): with 2 and 1 that is
            // 0.5 s.
            if (Time.time >= nextFireTime)
            {
                shoot();
                nextFireTime = Time.time + (1 / (indFireRate*levelInfo.getEnemyFireRate())); //This keeps the enemy from shooting every frame
            }
        }else{
            move();
        }
    }

    protected virtual void shoot()
    {
        //Stops angle from expanding too much at high levels
        float realSpread = Mathf.Clamp01(levelInfo.getEnemySpread()) * indSpread;

        //Rotate for bullet spread
        float spread = ((Random.value - 0.5f) * realSpread) * 90;
        // The spread is (Random.value − 0.5) × realSpread × 90. With realSpread 0.3 it falls
        // within ±13.5 degrees.
        Quaternion currRotate = new Quaternion();
        currRotate.eulerAngles = aimObject.eulerAngles + new Vector3(0, 0, spread);

        // The pool key is "EnemyBullet", and the speed is the level's enemy bullet speed times
        // indBulletSpeed.
        bulletPool.spawnFromPool("EnemyBullet", aimObject.position, levelInfo.getEnemyBulletSpeed() * indBulletSpeed, currRotate);

        //Find effect angle
        GameObject effect = Instantiate(blasterEffectPrefab, aimObject.position, aimObject.rotation);
        effect.transform.Rotate(new Vector3(0,0,90));
        // The flash is turned 90 degrees and nudged to the muzzle, then removed after 0.15 s.
        effect.transform.position += effect.transform.up * -0.1f + effect.transform.right * 0.2f;
        Destroy(effect, 0.15f);

        // The weapon's animator plays the state named by weaponName.
        blasterAnimator.Play(weaponName);
        SoundManager.Instance.playSound(SoundManager.Sound.enemyLaser, transform.position);
    }

    //Follows the path to the player node by node
    protected void move()
    {
        // gainAggro sets nextPathUpdate to 0, so the first move after it finds a path at once.
        if (Time.time > nextPathUpdate) {
            nextPathUpdate = Time.time + 1 / pathUpdateSpeed;
            path = Pathfinding.Instance.findVectorPath(enemy.position, playerPos);
            currNode = 0;
        }

        // At most one node is passed per step, once the enemy is within 0.2 of it.
        if (currNode < path.Count && (path[currNode] - enemy.position).magnitude < 0.2f) {
            currNode++;
        }

        if (currNode < path.Count) {
            enemy.velocity = (path[currNode] - enemy.position).normalized * indSpeed * levelInfo.getEnemySpeed() * Time.deltaTime;
        }else{
            // Stops at the end of the path or when the path is empty.
            enemy.velocity = new Vector2(0,0);
        }
    }

    protected virtual void changeFaceDir(float angle)
    {
        // The aim object's z is set to 1 when the angle is within 90 of up and to -1 otherwise, so
        // the gun is placed in front of or behind the body.
        if (Mathf.Abs(angle) < 90) {
            aimObject.position = new Vector3(aimObject.position.x, aimObject.position.y, 1);
        } else {
            aimObject.position = new Vector3(aimObject.position.x, aimObject.position.y, -1);
        }

        if (angle < 0 && angle > -180) {
            aimObject.localScale = new Vector3(1,1,1);
        } else {
            aimObject.localScale = new Vector3(-1,1,1);
        }

        // For angle bands from atan2 − 90: player to the left (90) gives 0.5, up gives 1, right
        // (-90) gives 2, below (-180) gives 3, and down-left (-225) gives 0.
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

        // Turning by the difference leaves the aim's z rotation equal to angle, modulo 360.
        aimObject.RotateAround(enemy.transform.position, Vector3.forward, angle - aimObject.eulerAngles.z);
    }

    public virtual void getHit(int amount = 1, bool byPlayer = true)
    {
        // Once at or below zero, further hits are ignored.
        if (health <= 0) {
            return;
        }

        health -= amount;

        // Only a positive amount brings aggro, sound or death. A negative amount raises health
        // with no effects.
        if (amount > 0) {
            if (byPlayer) {
                gainAggro();
            }
            if (health <= 0){
                dying = true;
                animator.Play("st_dying");
                SoundManager.Instance.playSound(SoundManager.Sound.dying, transform.position);
                // A kill gives 10 force and 10 essence, and the parent must hold a BattleGround.
                levelInfo.restoreForce(10);
                PlayerStats.Instance.increaseEssence(10);
                transform.parent.GetComponent<BattleGround>().removeEnemy(gameObject);
                // The colliders are turned off so the dying body takes no more hits and blocks
                // nothing.
                foreach (CircleCollider2D collider in GetComponents<CircleCollider2D>()){
                    collider.enabled = false;
                }
                foreach (BoxCollider2D collider in GetComponents<BoxCollider2D>()){
                    collider.enabled = false;
                }
                CancelInvoke();
                StopAllCoroutines();
                // 0.8 s leaves time for the dying animation.
                Destroy(gameObject, 0.8f);
            }else {
                SoundManager.Instance.playSound(SoundManager.Sound.hit, transform.position);
            }
        }
    }

    public virtual void knockback(Vector2 force)
    {
        enemy.velocity = force;
        // The short freeze keeps FixedUpdate from overwriting the pushed velocity.
        immobilize(0.1f);
    }

    //Stops acting for a while
    public void immobilize(float time)
    {
        mobile = false;
        // Max keeps a shorter freeze from cutting off a longer one already running.
        nextMobile = Mathf.Max(nextMobile, Time.time + time);
    }

    //Goes straight after the player
    public virtual void gainAggro()
    {
        state = "CHASE";
        nextPathUpdate = 0;
    }

    //Loses the player and goes back to patrolling
    public virtual void dropAggro()
    {
        state = "PATROL";
        // If it stays in patrol, it notices the player again on its own after 2 seconds.
        timeUntilAlert = Time.time + 2;
    }

    //The OneKill skill: a critical hit would kill it
    public bool inOneKillRange()
    {
        return PlayerStats.Instance.OneKillEnabled && health <= PlayerStats.Instance.CriticalDamage;
    }

    protected void flipBack()
    {
        enemy.GetComponent<SpriteRenderer>().flipX = false;
    }

    protected void stopDying()
    {
        // Clears dying only while the enemy still has health.
        if (health > 0) {
            dying = false;
        }
    }
}
