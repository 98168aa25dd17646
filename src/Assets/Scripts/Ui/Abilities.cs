/*
 * Handles the player's active abilities. Each frame it refreshes the blink and weapon cooldown
 * icons, moves objects held with the Fire2 drag, then starts at most one of recall (echo), weapon
 * ability, hold, blink or ult from key input. Costs go through levelInfo.useForce, and each
 * ability that calls it stops when it returns false. Movement and visibility are handled by
 * PlayerController: abilities call its vanish, immobilize and changePos, and coroutines finish
 * delayed steps such as the blink landing or the recall teleport. Area effects use
 * Physics2D.OverlapCircleAll with radii derived from forceStrength, and they act on colliders
 * tagged "Object" or "Enemy".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Abilities : MonoBehaviour
{
    /// <summary>
    /// The blink target is clamped to this many world units from the player, and reBlink's search
    /// budget is three tries per unit.
    /// </summary>
    protected int maxBlinkDist = 4;
    public Camera cam;
    protected Vector2 mousePos;
    protected LevelInfo levelInfo;
    PlayerController playerController;
    /// <summary>
    /// Minimum gap between replays of the hold icon animation while dragging, so it replays at most
    /// every 0.5 seconds.
    /// </summary>
    protected float abilityAnimationTimer = 0.5f;

    [SerializeField] protected GameObject blinkEffectPrefab;
    [SerializeField] protected GameObject echoEffectPrefab;
    [SerializeField] protected GameObject reEchoEffectPrefab;
    [SerializeField] protected GameObject reverseBlinkEffectPrefab;
    [SerializeField] protected GameObject shockwavePrefab;

    /// <summary>
    /// Scales most force effects. The hold pick-up radius is /1000, the push radius /125, push
    /// speed /50, release speed /10 and stun length /1000. For example, 500 gives a 4-unit push
    /// radius.
    /// </summary>
    [SerializeField] public float forceStrength;
    /// <summary>
    /// Rigidbodies grabbed by hold. They are moved every frame Fire2 is held and cleared when it is
    /// released.
    /// </summary>
    protected List<Rigidbody2D> dragging;

    protected GameObject abilityIcons;
    protected Animator recallAbility;
    protected Animator blinkAbility;
    protected Animator holdAbility;
    protected Animator weaponAbility;
    protected Animator ultAbility;
    /// <summary>
    /// Each next* field is the Time.time when that cooldown ends; the paired Cooldown and
    /// CooldownFill objects show the remaining time.
    /// </summary>
    protected float nextAbilityAnimation;
    protected float nextWeaponAbilityUse;
    protected bool canUseWeaponAbility = true;
    protected bool canUseBlink = true;
    /// <summary>
    /// Stored when the weapon ability is used, so the fill ratio can be computed against the
    /// actual, reduced cooldown.
    /// </summary>
    protected float weaponAbilityCD; 
    protected GameObject weaponCooldown;
    protected GameObject weaponCooldownFill;
    protected float nextBlinkUse;
    protected float blinkCD = 5f;
    protected GameObject blinkCooldown;
    protected GameObject blinkCooldownFill;

    /// <summary>
    /// Public flags that other code may clear to disable recall or hold; this class only reads
    /// them.
    /// </summary>
    public bool canUseRecall = true;
    public bool canUseHold = true;

    void Start()
    {
        cam = GameObject.Find("Main Camera").GetComponent<Camera>();
        playerController = GetComponent<PlayerController>();
        dragging = new List<Rigidbody2D>();
        levelInfo = GameObject.FindGameObjectWithTag("LevelInfo").GetComponent<LevelInfo>();

        abilityIcons = GameObject.Find("Ability Icons");
        recallAbility = abilityIcons.transform.Find("Recall Ability").GetComponent<Animator>();
        blinkAbility = abilityIcons.transform.Find("Blink Ability").GetComponent<Animator>();
        holdAbility = abilityIcons.transform.Find("Hold Ability").GetComponent<Animator>();
        weaponAbility = abilityIcons.transform.Find("Weapon Ability").GetComponent<Animator>();
        ultAbility = abilityIcons.transform.Find("Ult Ability").GetComponent<Animator>();
        weaponCooldown = weaponAbility.transform.Find("Cooldown").gameObject;
        weaponCooldownFill = weaponAbility.transform.Find("CooldownFill").gameObject;
        blinkCooldown = blinkAbility.transform.Find("Cooldown").gameObject;
        blinkCooldownFill = blinkAbility.transform.Find("CooldownFill").gameObject;

        // The ult icon is shown only when PlayerStats enables it at start, and Second Chance turns
        // on LevelInfo's halo.
        if(PlayerStats.Instance.UltEnabled){
            enableUlt();
        }
        if(PlayerStats.Instance.SecondChanceEnabled){
            LevelInfo.Instance.activateHalo();
        }
    }

    void Update()
    {
        // While paused, nothing updates. Cooldown end times are absolute, so they keep running out
        // during the pause.
        if(levelInfo.getPaused()){return;}
        mousePos = cam.ScreenToWorldPoint(Input.mousePosition);
        // The text shows whole seconds left and the fill shows the fraction left. For example, 2 s
        // left of a 5 s blink gives "2" and 0.4. When the time has passed, the ability is
        // re-enabled once, guarded by its can-use flag.
        if(Time.time < nextWeaponAbilityUse){
            weaponCooldown.GetComponent<Text>().text = Mathf.RoundToInt(nextWeaponAbilityUse - Time.time).ToString();
            weaponCooldownFill.GetComponent<Image>().fillAmount = (nextWeaponAbilityUse-Time.time)/weaponAbilityCD;
        }else if(!canUseWeaponAbility){
            activateWeaponAbility();
        }
        if(Time.time < nextBlinkUse){
            blinkCooldown.GetComponent<Text>().text = Mathf.RoundToInt(nextBlinkUse - Time.time).ToString();
            blinkCooldownFill.GetComponent<Image>().fillAmount = (nextBlinkUse-Time.time)/blinkCD;
        }else if(!canUseBlink){
            activateBlink();
        }
        // While PlayerController is immobilized (for example during blink or recall), dragging and
        // all ability keys are skipped.
        if(!playerController.isMobile()){return;}
        //released, also while paused or unable to move
        if (!Input.GetButton("Fire2"))
        {
            // With Force Push, each held "Object" is thrown away from the player on release, at
            // forceStrength/10 along the normalised offset; destroyed entries are skipped.
            if(PlayerStats.Instance.ForcePushEnabled){
                for(int i = 0; i<dragging.Count; i++){
                    if(dragging[i] != null && dragging[i].tag=="Object"){
                        Vector2 movement = (Vector2)dragging[i].transform.position - playerController.getPlayerPos();
                        movement.Normalize();
                        dragging[i].GetComponent<Object>().forcePush(movement*forceStrength/10);
                    }
                } 
            }
            dragging.Clear();     
            
        }
        if (Input.GetButton("Fire2"))
        {
            for(int i = 0; i<dragging.Count; i++){
                Vector2 vector = new Vector2(0, 0);
                // A Rigidbody2D destroyed since it was grabbed throws MissingReferenceException on
                // access, so it is skipped rather than removed.
                try{
                    vector = mousePos - dragging[i].position;
                }catch(MissingReferenceException){
                    continue;
                }
                // Held bodies are stunned for forceStrength/1000 seconds, renewed every frame they
                // are held.
                if(dragging[i].tag == "Enemy"){
                    dragging[i].GetComponent<Enemy>().immobilize(forceStrength/1000);
                }else if(dragging[i].tag == "Object"){
                    dragging[i].GetComponent<Object>().immobilize(forceStrength/1000);
                }
                float mag = vector.magnitude;
                vector.Normalize();
                // The Mathf.Pow(1, …) factor is always 1, so speed = 0.3 × direction ×
                // forceStrength^1.2 / mass × min(distance², 3), clamped to ±40 per axis. For
                // example, forceStrength 100 gives 100^1.2 ≈ 251, times 0.3 ≈ 75; at mass 1 and
                // distance 1 that clamps to 40, and at distance 0.5 it is ≈ 18.8.
                float x = Mathf.Clamp(0.3f*vector.x*Mathf.Pow(1,1f/forceStrength)*Mathf.Pow(forceStrength,1.2f)/dragging[i].mass*Mathf.Clamp(mag*mag,0f,3f),-40, 40);
                float y = Mathf.Clamp(0.3f*vector.y*Mathf.Pow(1,1f/forceStrength)*Mathf.Pow(forceStrength,1.2f)/dragging[i].mass*Mathf.Clamp(mag*mag,0f,3f),-40, 40);
                dragging[i].velocity = new Vector2(x, y);
            }
            // The sound is requested every frame something is held, but the icon animation waits
            // for abilityAnimationTimer.
            if(dragging.Count > 0){
                if(Time.time > nextAbilityAnimation){
                    nextAbilityAnimation = Time.time + abilityAnimationTimer;
                    holdAbility.Play("abilityUse");
                }
                SoundManager.Instance.playSound(SoundManager.Sound.hold, mousePos);
            }
            
        }

        if(Input.GetKeyDown(KeyCode.I) && PlayerStats.Instance.GodEnabled){
            levelInfo.setGodMode();
        }
        // Each ability branch returns, so at most one starts per frame. Priority is recall,
        // weapon, hold, blink, then ult.
        if(Input.GetKeyDown(KeyCode.Alpha1) && canUseRecall){
            echo();
            return;
        }
        if(Input.GetKeyDown(KeyCode.Q) && canUseWeaponAbility)
        {
            useWeaponAbility();
            return;
        }
        if(Input.GetButtonDown("Fire2") && canUseHold){
            hold(mousePos);
            return;
        }
        if(Input.GetKeyDown(KeyCode.F) && canUseBlink){
            blink();
            return;
        }
        if(Input.GetKeyDown(KeyCode.X) && PlayerStats.Instance.UltEnabled){
            ult();
            return;
        }
    }

    protected void ult(){
        // The ult costs UltCost force. It grants invincibility until 2.2 s from now, which covers
        // the roughly 2 s death blossom.
        if(!levelInfo.useForce(PlayerStats.Instance.UltCost)){
            return;
        }
        ultAbility.Play("abilityUse");
        LevelInfo.Instance.updateInvincTime(Time.time+2.2f);
        StartCoroutine(deathBlossom());
    }

    /// <summary>
    /// Ten steps 0.2 s apart. Even steps (0, 2, 4, 6, 8) also push, making five shockwaves and ten
    /// retaliate bursts.
    /// </summary>
    protected IEnumerator deathBlossom(){
        for(int i = 0; i<10; i++){
            if(i%2 ==0){
                push();
            }
            playerController.retaliate();
            yield return new WaitForSeconds(0.2f);
        }
    }

    public void enableUlt(){
        ultAbility.gameObject.SetActive(true);
    }

    /// <summary>
    /// Marks blink ready, hides its cooldown display and plays the icon animation; refreshCooldowns
    /// calls it to skip a cooldown early.
    /// </summary>
    protected void activateBlink(){
        canUseBlink = true;
        blinkCooldown.SetActive(false);
        blinkCooldownFill.SetActive(false);
        blinkAbility.Play("abilityUse");
    }

    protected void activateWeaponAbility(){
        canUseWeaponAbility = true;
        weaponCooldown.SetActive(false);
        weaponCooldownFill.SetActive(false);
        weaponAbility.Play("abilityUse");
    }

    protected virtual void useWeaponAbility(){
        // The weapon is the first child of the player's "FireObject".
        Weapon weapon = transform.Find("FireObject").GetChild(0).GetComponent<Weapon>();
        if(!canUseWeaponAbility){
            return;
        }
        // The weapon ability costs twice the base ForceCost.
        if(!levelInfo.useForce(PlayerStats.Instance.ForceCost*2)){
            return;
        }
        weaponAbility.Play("abilityUse");
        weapon.uniqueAbility();
        // The cooldown is scaled by CooldownReduction. For example, 0.8 × 10 s gives 8 s, and the
        // same value is stored on the weapon, in nextWeaponAbilityUse and in weaponAbilityCD.
        weapon.nextUniqueAbilityUse = Time.time + PlayerStats.Instance.CooldownReduction*weapon.uniqueAbilityCD;
        nextWeaponAbilityUse = weapon.nextUniqueAbilityUse;
        weaponAbilityCD = PlayerStats.Instance.CooldownReduction*weapon.uniqueAbilityCD;
        weaponCooldown.SetActive(true);
        weaponCooldownFill.SetActive(true);
        canUseWeaponAbility = false;
        PlayerStats.Instance.RoomsSinceAbilityUse = 0;
    }

    /// <summary>
    /// Swaps the icon and zeroes the end time, so the next Update finds it expired and calls
    /// activateWeaponAbility if the ability was on cooldown.
    /// </summary>
    public virtual void updateWeaponAbility(Sprite sp){
        weaponAbility.transform.Find("Icon").GetComponent<Image>().sprite = sp;
        nextWeaponAbilityUse = 0f;
    }

    void push(){
        // Spawns the shockwave visual, destroys it after 0.38 s, then hits every collider in range
        // on all layers (mask -1).
        Destroy(Instantiate(shockwavePrefab, transform.position, Quaternion.identity), 0.38f);
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, forceStrength/125, -1);
        if(hitColliders.Length==0){return;}
        for (int i = 0; i < hitColliders.Length; i++)
        {
            if(hitColliders[i].gameObject.tag =="Object" || hitColliders[i].gameObject.tag =="Enemy"){
                Vector2 pos = hitColliders[i].transform.position;
                SoundManager.Instance.playSound(SoundManager.Sound.hold, pos);
                Vector2 movement = pos - playerController.getPlayerPos();
                movement.Normalize();
                // Objects and enemies are launched away from the player at forceStrength/50,
                // stunned for forceStrength/1000 s and dealt 1 damage.
                hitColliders[i].GetComponent<Rigidbody2D>().velocity = movement*forceStrength/50;
                if(hitColliders[i].tag == "Enemy"){
                    hitColliders[i].GetComponent<Enemy>().immobilize(forceStrength/1000);
                    hitColliders[i].GetComponent<Enemy>().getHit(1,true);
                }else{
                    hitColliders[i].GetComponent<Object>().immobilize(forceStrength/1000);
                    hitColliders[i].GetComponent<Object>().getHit(1, movement*forceStrength/50);
                }
            }
        }
        
    }

    void heal(){
        // It does nothing at full health, and it spends ForceCost × 5 to restore 1 health.
        if(levelInfo.getPlayerHealth()==PlayerStats.Instance.PlayerHealth){return;}
        if(!levelInfo.useForce(PlayerStats.Instance.ForceCost*5f)){
            return;
        }
        SoundManager.Instance.playSound(SoundManager.Sound.heal, playerController.getPlayerPos());
        playerController.getHealed(1);
    }

    protected void hold(Vector2 mousePos){

        // Charged once on the Fire2 press: ForceCost/0.5 × deltaTime, which is 2 × ForceCost ×
        // that frame's deltaTime.
        if(!levelInfo.useForce(PlayerStats.Instance.ForceCost/0.5f*Time.deltaTime)){
            return;
        }
        // Only "Object"-tagged bodies in the forceStrength/1000 radius are grabbed. A body with
        // several colliders in range is added once per collider.
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(mousePos, forceStrength/1000, -1);
        for (int i = 0; i < hitColliders.Length; i++)
        {
            if(hitColliders[i].gameObject.tag =="Object"){
                dragging.Add(hitColliders[i].gameObject.GetComponent<Rigidbody2D>());
            }
        }
    }

    protected virtual void echo(){
        // Recall is refused during a fight and charges no force.
        if(playerController.getIsFighting()){return;}
        recallAbility.Play("abilityUse");
        Vector2 pos = new Vector2(0,0);
        // Timeline from now: vanished for 2.6 s and locked for 3 s; reEcho teleports at 1 s and
        // restores the camera at 2.2 s, before the player reappears.
        playerController.immobilize(3);
        playerController.vanish(2.6f);
        Destroy(Instantiate(echoEffectPrefab, playerController.getPlayerPos()+new Vector2(0, 0.5f), Quaternion.identity), 1.2f);
        SoundManager.Instance.playSound(SoundManager.Sound.blink, playerController.getPlayerPos());
        // The destination pos is always the world origin (0, 0).
        StartCoroutine(reEcho(pos, 1f, 1.2f));
        PlayerStats.Instance.RoomsSinceRecallUse = 0;
    }

    protected virtual IEnumerator reEcho(Vector2 pos, float delay, float time){
        yield return new WaitForSeconds(delay);
        CameraTarget cam = GameObject.Find("CameraPos").GetComponent<CameraTarget>();
        float threshold = cam.threshold;
        // A camera threshold of 0 during the teleport, restored after time seconds, presumably
        // lets CameraTarget follow the jump at once.
        cam.setThreshold(0);
        playerController.changePos(pos);
        yield return new WaitForSeconds(time);
        cam.setThreshold(threshold);
        // The arrival effect and sound are placed at the origin, the same point the player was
        // moved to.
        GameObject go = Instantiate(reEchoEffectPrefab, new Vector2(0, 0.3f), Quaternion.identity);
        SoundManager.Instance.playSound(SoundManager.Sound.blink, new Vector2(0,0));
        Destroy(go, 0.6f);
    }

    protected virtual void blink(){
        // Blink costs the base ForceCost and starts a cooldown of CooldownReduction × 5 s.
        if(!levelInfo.useForce(PlayerStats.Instance.ForceCost)){
            return;
        }
        blinkAbility.Play("abilityUse");
        nextBlinkUse = Time.time + PlayerStats.Instance.CooldownReduction*blinkCD;
        blinkCooldown.SetActive(true);
        blinkCooldownFill.SetActive(true);
        canUseBlink = false;
        Vector2 pos = playerController.getPlayerPos();
        // The player stays hidden and locked for BlinkSpeed seconds, and reBlink lands at the end
        // of that time.
        float time = 1f*PlayerStats.Instance.BlinkSpeed;
        playerController.vanish(time);
        playerController.immobilize(time);
        SoundManager.Instance.playSound(SoundManager.Sound.blink, pos);
        // Nearby enemies lose track of the player through any BattleGround within 1 unit.
        dropAggro();
        Destroy(Instantiate(blinkEffectPrefab, pos + new Vector2(0, 0.25f), Quaternion.identity), 0.6f);
        StartCoroutine(reBlink(time));
    }

    protected virtual IEnumerator reBlink(float time){
        yield return new WaitForSeconds(time);
        // The target is read when the blink lands, not when it started, so moving the mouse while
        // hidden changes where the player arrives.
        Vector2 mousePos = cam.ScreenToWorldPoint(Input.mousePosition);
        Vector2 pos = playerController.getPlayerPos();
        Vector2 dest = mousePos-pos;
        Vector2 posDest = mousePos;
        // A far target is pulled onto the 4-unit circle in the mouse direction.
        if(dest.magnitude>maxBlinkDist){
            posDest = dest.normalized*maxBlinkDist+pos;
        }
        bool checkPos = false;
        bool corridor = false;
        // Up to 12 tries, each stepping 1/3 unit back toward the start, cover the full 4 units.
        int loopCount = maxBlinkDist*3;
        while(!checkPos && loopCount>0){
            // A point is walkable if any tilemap under "Grid" has a floor or exit tile there, or
            // any child tilemap tagged "Corridor" has a floor tile there.
            foreach (Transform tilemapTransform in GameObject.Find("Grid").transform){
                Tilemap tilemap = tilemapTransform.GetComponent<Tilemap>();
                Vector3Int tilepos = tilemap.WorldToCell(posDest);
                Tile newTile = tilemap.GetTile<Tile>(tilepos);
                if(newTile == null){
                    continue;
                }
                // Tiles count as floor if they match LevelInfo's floor tile or their name starts
                // with "floor"; the exit tile also counts in room tilemaps.
                if(newTile.name == levelInfo.getFloorTile().name || newTile.name.Substring(0,5) == "floor" || newTile.name == levelInfo.getExitTile().name){
                    checkPos = true;
                    break;
                }
                foreach (Transform child in tilemapTransform){
                    if(child.tag == "Corridor"){
                        Tilemap corrTilemap = child.GetComponent<Tilemap>();
                        Vector3Int corrTilepos = corrTilemap.WorldToCell(posDest);
                        Tile corrNewTile = corrTilemap.GetTile<Tile>(corrTilepos);
                        if(corrNewTile != null && (corrNewTile.name == levelInfo.getFloorTile().name || corrNewTile.name.Substring(0,5) == "floor")){
                            checkPos = true;
                            corridor = true;
                            break;
                        }
                    }
                }
            }
            loopCount--;
            // Not found: step back along the original direction and try again.
            if(!checkPos){posDest -= dest.normalized/3;}
        }
        // A corridor landing is rejected during a fight, so the player stays at the blink start.
        if(corridor && playerController.getIsFighting()){
            checkPos = false;
        }
        // If no valid tile was found, the player is not moved, but the arrival effect and sound
        // below still play at the last tested point.
        if(checkPos){playerController.changePos(posDest);}
        Destroy(Instantiate(reverseBlinkEffectPrefab, posDest + new Vector2(0, 0.25f), Quaternion.identity), 0.3f);
        SoundManager.Instance.playSound(SoundManager.Sound.blink, posDest);
        // Ground Slam runs push immediately on landing and grants 1 s of invincibility.
        if(PlayerStats.Instance.GroundSlamEnabled){
            Invoke("push", 0f);
            LevelInfo.Instance.updateInvincTime(Time.time+1f);
        }
        
    }

    protected void dropAggro(){
        // Only the first collider named "BattleGround" within 1 unit is told to drop aggro.
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(this.transform.position, 1, -1);
        for (int i = 0; i < hitColliders.Length; i++)
        {
            if(hitColliders[i].name == "BattleGround"){
                hitColliders[i].GetComponent<BattleGround>().dropAggro();
                return;
            }
        }
    }
    /// <summary>
    /// Called from PlayerController.killRefresh so that kills reset blink and the weapon ability.
    /// </summary>
    public void refreshCooldowns(){
        activateBlink();
        activateWeaponAbility();
    }
}
