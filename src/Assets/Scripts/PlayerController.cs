/*
 * Drives the player character: Update reads the keyboard into the movement and mousePos fields,
 * and FixedUpdate turns them into Rigidbody2D velocity and aims the "FireObject" child at the
 * mouse. Both loops also set the animator floats moveX, moveY, speed and faceDir. Other components
 * change the player's state through public methods. immobilize and mobilize lock and unlock input,
 * vanish hides the player and starts a reappear coroutine, and getHit, changePos and killRefresh
 * pass results to LevelInfo, PlayerStats, Shooting and Abilities. Because Update writes movement
 * before FixedUpdate reads it, zeroing movement in Update is how a locked or paused player is
 * stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Each axis holds -1, 0 or 1 from the last Update; when opposite keys are both held, right and
    /// up win because they are tested first.
    /// </summary>
    float xMove;
    float yMove;
    Vector2 mousePos;
    public Rigidbody2D player;
    /// <summary>
    /// While mobile is false, Update ignores movement keys. nextMobileTime is the Time.time at
    /// which control returns, or -1 for a lock that only mobilize() ends.
    /// </summary>
    bool mobile = true;
    public Camera cam;
    Vector2 movement;

    Animator animator;
    Transform aimObject;
    /// <summary>
    /// True between vanish and the end of reappear; getHit does nothing while it is set.
    /// </summary>
    bool vanished;
    float nextMobileTime;
    /// <summary>
    /// Only changed through setIsFighting. Abilities refuses echo while it is true and rejects
    /// blink landings in corridors.
    /// </summary>
    bool isFighting = false;
    // Start is called before the first frame update
    void Start()
    {
        // These lookups overwrite whatever was assigned to the public player and cam fields in the
        // inspector.
        player = GetComponent<Rigidbody2D>();
        cam = GameObject.Find("Main Camera").GetComponent<Camera>();
        animator = GetComponent<Animator>();
        // FixedUpdate rotates this child around the player toward the mouse, and Abilities takes
        // its first child as the current Weapon.
        aimObject = player.transform.Find("FireObject");
    }

    // Update is called once per frame
    void Update()
    {
        // Pause and upgrade keys are checked before the immobilize and pause returns, so they
        // still work while the player is locked or paused.
        if(Input.GetKeyDown(KeyCode.P) || Input.GetKeyDown(KeyCode.Escape)){
            LevelInfo.Instance.pauseGame();
        }
        if(Input.GetKeyDown(KeyCode.B)){
            LevelInfo.Instance.upgradeScreen();
        }
        if(!mobile){
            // A -1 lock never expires by time, so the player stays still until mobilize() is
            // called.
            if(nextMobileTime == -1){
                movement = new Vector2(0f, 0f);
                animator.SetFloat("speed", Mathf.Abs(movement.magnitude));
                return;
            }
            // Once the timer passes, control returns in the same frame and the code falls through
            // to normal input.
            if(Time.time > nextMobileTime){
                mobile=true;
            }else{
                movement = new Vector2(0f, 0f);
                animator.SetFloat("speed", Mathf.Abs(movement.magnitude));
                return;                
            }
        }
        // Paused frames leave movement untouched. FixedUpdate also returns while paused, so this
        // only stops the animation. The -209 angle falls into changeFaceDir's "> -210" branch, so
        // faceDir becomes 3.
        if(LevelInfo.Instance.getPaused()){
            animator.SetFloat("speed", 0f);
            changeFaceDir(-209);
            return;
        }
        if(Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
        {
            xMove = 1f;
        }
        else if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
        {
            xMove = -1f;
        }
        else
        {
            xMove = 0f;
        }
        if(Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
        {
            yMove = 1f;
        }
        else if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
        {
            yMove = -1f;
        }
        else
        {
            yMove = 0f;
        }
        mousePos = cam.ScreenToWorldPoint(Input.mousePosition);
        movement = new Vector2(xMove, yMove);
        // A diagonal normalises to about (0.707, 0.707), which passes both the 0.5 and 0.1
        // thresholds, so both moveX and moveY become ±1. No input normalises to (0, 0), so both
        // become 0.
        if(Mathf.Abs(movement.normalized.x) <= 0.5){
            animator.SetFloat("moveX", 0f);
        }else if(movement.normalized.x > 0){
            animator.SetFloat("moveX", 1f);
        }else if (movement.normalized.x < 0){
            animator.SetFloat("moveX", -1f);
        }
        if(Mathf.Abs(movement.normalized.y) <= 0.1){
            animator.SetFloat("moveY", 0f);    
        }else if (movement.normalized.y > 0){
            animator.SetFloat("moveY", 1f);
        }else if (movement.normalized.y < 0){
            animator.SetFloat("moveY", -1f);
        }
        // Magnitude is 0 when idle, 1 for one axis and about 1.414 on a diagonal, because movement
        // is not normalised until FixedUpdate.
        animator.SetFloat("speed", Mathf.Abs(movement.magnitude));

        
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
    }

    /// <summary>
    /// Hits are ignored while vanished or while LevelInfo reports invincibility. Otherwise the hit
    /// becomes either damage or a block.
    /// </summary>
    public void getHit(){
        if(!vanished && !LevelInfo.Instance.isInvinc){
            // With SturdyChance 0.2, Random.value lands in [0.2, 1] about 80% of the time and
            // damages; the rest are blocked.
            if(Random.value >= PlayerStats.Instance.SturdyChance){
                LevelInfo.Instance.takeDamage();
            }else{
                block();
            }
            // Retaliation fires after blocked hits as well as damaging ones.
            if(PlayerStats.Instance.RetaliateEnabled){
                retaliate();
            }
        }
    }

    public void dodge(){
        // The popup is parented to the Canvas so DodgeText can place it on screen, and it is
        // destroyed after 0.7 seconds.
        GameObject go = Instantiate(LevelInfo.Instance.dodgeEffectPrefab);
        go.transform.SetParent(GameObject.Find("Canvas").transform);
        go.GetComponent<DodgeText>().setup(transform);
        Destroy(go, 0.7f);
    }

    public void block(){
        GameObject go = Instantiate(LevelInfo.Instance.blockEffectPrefab);
        go.transform.SetParent(GameObject.Find("Canvas").transform);
        go.GetComponent<DodgeText>().setup(transform);
        Destroy(go, 0.7f);
    }

    public void retaliate(){
        // The angle runs 0, 20, …, 360, which makes 19 calls to Shooting.retaliate, each with the
        // aim object turned to that angle.
        for(int i = 0; i<= 360; i += 20){
            changeFaceDir(i);
            // Rotating by the difference from the current z angle leaves the aim object at
            // absolute angle i. FixedUpdate uses the same trick.
            aimObject.RotateAround(player.transform.position, Vector3.forward, i - aimObject.eulerAngles.z);
            GetComponent<Shooting>().retaliate();
        }
    }

    public void getHealed(int amount){
        LevelInfo.Instance.getHealed(amount);
    }

    public Vector2 getPlayerPos(){
        return player.transform.position;
    }

    public void changePos(Vector2 pos){
        player.transform.position = pos;
    }

    /// <summary>
    /// Any time other than -1 is measured from now; for example, immobilize(3) at Time.time 10 sets
    /// the release for 13.
    /// </summary>
    public void immobilize(float time){
        mobile = false;
        if(time == -1){
            nextMobileTime = -1;
        }else{
            nextMobileTime = Time.time + time;
        }
    }

    public void mobilize(){
        mobile = true;
        // Resetting to 0 also clears a -1 lock, so the next immobilize starts from a fresh state.
        nextMobileTime = 0;
    }

    public bool isVanished(){
        return vanished;
    }

    public bool getIsFighting(){
        return isFighting;
    }
    public void setIsFighting(bool fight){
        isFighting = fight;
    }

    /// <summary>
    /// Hiding moves the player to the Ignore Raycast layer, disables every CircleCollider2D and
    /// sets sprite alpha to 0. reappear undoes each step after the given time.
    /// </summary>
    public void vanish(float time){
        vanished = true;
        SpriteRenderer bodySprite = GetComponent<SpriteRenderer>();
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        foreach (CircleCollider2D collider in GetComponents<CircleCollider2D>())
        {
            collider.enabled = false;
        }
        Color col = bodySprite.color;
        col.a = 0f;
        bodySprite.color = col;
        // GetComponentsInChildren also returns the renderer on this object, so the body sprite is
        // cleared twice. That does no harm.
        foreach (SpriteRenderer sprite in GetComponentsInChildren(typeof(SpriteRenderer)))
        {
            Color col2 = sprite.color;
            col2.a = 0f;
            sprite.color = col2;
        }
        StartCoroutine(reappear(time));
    }

    /// <summary>
    /// Called after a kill: it resets the blink and weapon-ability cooldowns, reloads instantly and
    /// applies PlayerStats' speed boost.
    /// </summary>
    public void killRefresh(){
        GetComponent<Abilities>().refreshCooldowns();
        GetComponent<Shooting>().instantReload();
        PlayerStats.Instance.speedBoost();
    }

    /// <summary>
    /// Mirrors vanish in reverse after the wait: it restores the Default layer, the colliders, the
    /// vanished flag and full alpha.
    /// </summary>
    IEnumerator reappear(float time){
        yield return new WaitForSeconds(time);
        gameObject.SetActive(true);
        gameObject.layer = LayerMask.NameToLayer("Default");
        foreach (CircleCollider2D collider in GetComponents<CircleCollider2D>())
        {
            collider.enabled = true;
        }
        vanished = false;
        SpriteRenderer bodySprite = GetComponent<SpriteRenderer>();
        Color col = bodySprite.color;
        col.a = 1f;
        bodySprite.color = col;
        foreach (SpriteRenderer sprite in GetComponentsInChildren(typeof(SpriteRenderer)))
        {
            Color col2 = sprite.color;
            col2.a = 1f;
            sprite.color = col2;
        }
    }

    public bool isMobile(){
        return mobile;
    }

    void FixedUpdate()
    {
        // While paused the velocity from the last step is left unchanged.
        if(LevelInfo.Instance.getPaused()){return;}
        // Normalising gives diagonal movement the same speed as straight movement.
        movement.Normalize();
        player.velocity = new Vector2(movement.x, movement.y)*PlayerStats.Instance.PlayerSpeed*Time.deltaTime;

        // The step sound is requested on every physics step while the speed stays above 0.5.
        if(player.velocity.magnitude > 0.5f){
            SoundManager.Instance.playSound(SoundManager.Sound.step1, player.position);
        }

        Vector2 lookDir = mousePos - player.position;
        // Subtracting 90 measures the angle from straight up. Mouse above gives 0, right gives
        // -90, below gives -180 and left gives 90. The full range is -270 to 90.
        float angle = Mathf.Atan2(lookDir.y, lookDir.x) * Mathf.Rad2Deg - 90f;
        // For aim within 90° of up, z is 1; otherwise z is -1, which changes the aim object's
        // depth against the player sprite.
        if(Mathf.Abs(angle) < 90){
            aimObject.position = new Vector3(aimObject.position.x, aimObject.position.y, 1f);
        }else{
            aimObject.position = new Vector3(aimObject.position.x, aimObject.position.y, -1f);
        }

        // Angles between -180 and 0 (mouse on the right) keep the normal scale; the left side
        // mirrors the weapon on x.
        if(angle < 0  && angle > -180){
            aimObject.localScale = new Vector3(1, 1, 1);
        }else{
            aimObject.localScale = new Vector3(-1, 1, 1);
        }
        changeFaceDir(angle);
        aimObject.RotateAround(player.transform.position, Vector3.forward, angle - aimObject.eulerAngles.z);
    }

    /// <summary>
    /// Maps an aim angle to a faceDir bucket. Above 30 gives 0.5, within ±30 gives 1, down to -90
    /// gives 1.5, down to -150 gives 2, down to -210 gives 3, and anything lower gives 0. For
    /// example, mouse to the right is -90, which falls to the "&gt; -150" branch and gives 2.
    /// </summary>
    void changeFaceDir(float angle){
        float faceDir = 3;
        if(angle > 30){
            faceDir = 0.5f;
        }else if (Mathf.Abs(angle) <= 30){
            faceDir = 1;
        }else if(angle > -90){
            faceDir = 1.5f;
        }else if(angle > -150){
            faceDir = 2;
        }else if(angle > -210){
            faceDir = 3;
        }else{
            faceDir = 0;
        }
        animator.SetFloat("faceDir", faceDir);
    }
}
