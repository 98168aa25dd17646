/*
 * Runs a boss enemy. Start wires up singletons and components and begins in ALERT. Update handles
 * the stun timer, the switch from patrol to alert and the animator parameters. FixedUpdate aims at
 * the player, casts a sight ray and passes it to doBehaviour, which branches on the state string,
 * so subclasses add states by overriding it and changeAction. While a BossManager exists, both
 * loops idle until its started flag is set. getHit reports health to whichever manager owns this
 * boss and, at zero, shuts the boss down and destroys it.
 */
using UnityEngine;

public abstract class Boss : Enemy
{
    protected float nextActionChange;
    /// <summary>
    /// Lower and upper bounds, in seconds, for the random length of the next action, drawn by
    /// subclasses with Random.Range.
    /// </summary>
    protected float[] actionChangeLimits = new float[] {10,15};

    protected abstract void changeAction(string newState);

    /// <summary>
    /// Left empty so a subclass sets its own stats; Start calls it after enemy and levelInfo are
    /// assigned.
    /// </summary>
    protected override void setIndValues()
    {
        
    }

    void Start()
    {
        // With this off, raycasts that start inside a collider, like the sight ray cast from the
        // boss's own position, do not report that collider.
        Physics2D.queriesStartInColliders = false;
        bulletPool = BulletPool.Instance;
        levelInfo = LevelInfo.Instance;

        enemy = GetComponent<Rigidbody2D>();
        aimObject = enemy.transform.Find("FireObject");
        player = GameObject.FindGameObjectWithTag("Player").transform;

        enemySight = levelInfo.getEnemySight();

        setIndValues();

        animator = GetComponent<Animator>();
        faceDir = 3;
        changeFaceDir(90);

        patrolDir = new Vector2(0,0);

        state = "ALERT";
        if (BossManager.Instance == null) health = indHealth; //in a dungeon room no manager sets it

        blasterAnimator = transform.Find("FireObject").Find("Weapon").GetComponent<Animator>();

        for (int i = 0; i < speedHistory.Length; i++){
            speedHistory[i] = -1;
        }
    }

    protected virtual void defaultAction(RaycastHit2D sight)
    {
        // Fires only when the sight ray's first hit is the player; with indFireRate 1.2 and a
        // level fire-rate factor of 1, the next shot waits 1/1.2 ≈ 0.83 s.
        if (Time.time >= nextFireTime && sight.collider.gameObject.tag == "Player")
            {
                shoot();
                nextFireTime = Time.time + (1 / (indFireRate*levelInfo.getEnemyFireRate())); //This keeps the enemy from shooting every frame
            }
        move();
    }

    protected override void alertAction(RaycastHit2D sight)
    {
        //Standing still
        changeFaceDir(angle);
        enemy.velocity = new Vector2(0,0);

        if (Time.time > nextAlertTime)
        {
            //Change to persue state
            state = "DEFAULT";
        }
    }

    void Update()
    {
        if(levelInfo.getPaused() || dying){
            return;
        }

        // While not mobile the boss waits for nextMobile; once that passes, it fetches a fresh
        // path to the last known player position and restarts from its first node.
        if (mobile == false) {
            if (Time.time > nextMobile) {
                mobile = true;
                nextPathUpdate = Time.time + 1 / pathUpdateSpeed;
                path = Pathfinding.Instance.findVectorPath(transform.position, playerPos);
                currNode = 0;
            }else{
                animator.SetFloat("speed", 0f);
                return;
            }
        }

        if (BossManager.Instance != null && BossManager.Instance.started == false) {
            return;
        }

        if (Time.time > timeUntilAlert && state == "PATROL") {
            state = "ALERT";
                nextAlertTime = alertTime + Time.time;
                GameObject effect = Instantiate(alertEffectPrefab, enemy.position, Quaternion.identity);
                effect.transform.SetParent(transform);
                effect.transform.position += new Vector3(0,1,0);
                Destroy(effect, 1);
        }

        //Animations
        if (Mathf.Abs(enemy.velocity.normalized.x) <= 0.5){
            animator.SetFloat("moveX", 0);
        }else if (enemy.velocity.normalized.x > 0f){
            animator.SetFloat("moveX", 1);
        }else if (enemy.velocity.normalized.x < 0f){
            animator.SetFloat("moveX", -1);
        }

        // The thresholds differ by axis: moveX needs |x| above 0.5 but moveY only |y| above 0.1,
        // so velocity (0.4, 0.9), normalized about (0.41, 0.91), gives moveX 0 and moveY 1.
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

    void FixedUpdate() {
        if(levelInfo.getPaused()|| dying || mobile == false){
            return;
        }

        if (BossManager.Instance != null && BossManager.Instance.started == false) {
            return;
        }

        playerPos = player.position;
        lookDir = playerPos - enemy.position;
        // Subtracting 90 makes 0 point straight up: a player directly to the right gives atan2 0°
        // and angle -90, a player directly above gives 0.
        angle = Mathf.Atan2(lookDir.y, lookDir.x) * Mathf.Rad2Deg - 90;

        // No distance is passed, so the ray is unlimited and sight holds whatever collider lies
        // first on the line to the player.
        RaycastHit2D sight = Physics2D.Raycast(enemy.transform.position, lookDir);

        doBehaviour(sight);
    }

    protected virtual void doBehaviour(RaycastHit2D sight)
    {
        if (state == "ALERT"){
            alertAction(sight);
        }else if (state == "DEFAULT"){
            defaultAction(sight);
        }
    }

    public override void dropAggro()
    {
        state = "ALERT";
        nextAlertTime = Time.time + 2;
    }

    public void setHealth(int newHealth)
    {
        health = newHealth;
    }

    public override void knockback(Vector2 force)
    {
        return;
    }

    public override void getHit(int amount = 1, bool byPlayer = true)
    {
        if (health <= 0) {
            return;
        }

        health -= amount;

        // Only positive amounts report health, refresh the path and play sounds.
        if (amount > 0) {
            // The final-boss manager tracks its second boss separately, so that check comes first;
            // otherwise any BossManager gets the new health.
            if (FinalbossManager.FinInstance != null && FinalbossManager.FinInstance.boss2 == gameObject) FinalbossManager.FinInstance.setEnemyHealth2(health);
            else if (BossManager.Instance != null) BossManager.Instance.setEnemyHealth(health);
            if (byPlayer) {
                nextPathUpdate = Time.time + 1 / pathUpdateSpeed;
                path = Pathfinding.Instance.findVectorPath(transform.position, playerPos);
                currNode = 0;
            }
            if (health <= 0){
                dying = true;
                SoundManager.Instance.playSound(SoundManager.Sound.dying, transform.position);
                levelInfo.restoreForce(100);
                PlayerStats.Instance.increaseEssence(100);
                // Colliders are disabled so the dying body takes no more hits; pending invokes,
                // coroutines and enemy bullets are cleared, and destruction waits 0.8 s so the
                // dying animation can play.
                foreach (CircleCollider2D collider in GetComponents<CircleCollider2D>()){
                    collider.enabled = false;
                }
                foreach (BoxCollider2D collider in GetComponents<BoxCollider2D>()){
                    collider.enabled = false;
                }
                CancelInvoke();
                StopAllCoroutines();
                BulletPool.Instance.despawnAll("EnemyBullet");
                Destroy(gameObject, 0.8f);
                animator.Play("st_dying");
            }else {
                SoundManager.Instance.playSound(SoundManager.Sound.hit, transform.position);
            }
        }
    }
    
}
