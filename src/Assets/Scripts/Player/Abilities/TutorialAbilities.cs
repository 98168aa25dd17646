/*
 * Runs the tutorial version of the player's abilities. Each frame it updates cooldown displays,
 * reads input and fires recall, blink, the weapon ability or the drag-style hold, each gated by
 * what TutorialManager currently allows. Start caches the camera, the tutorial controller and the
 * icon animators and cooldown objects that Update and the ability methods share. Blink and recall
 * work in two phases: the first call hides and immobilizes the player through the controller, and
 * a coroutine moves them after a delay. When LevelInfo reports that force could not be spent,
 * force is refilled to the player's full amount and the ability still goes ahead.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;

public class TutorialAbilities : Abilities
{
    TutorialController tutController;
    // Start is called before the first frame update
    void Start()
    {
        dragging = new List<Rigidbody2D>();
        levelInfo = LevelInfo.Instance;
        cam = GameObject.Find("Main Camera").GetComponent<Camera>();
        tutController = GetComponent<TutorialController>();
        //ability icons and animators
        abilityIcons = GameObject.Find("Ability Icons");
        recallAbility = abilityIcons.transform.Find("Recall Ability").GetComponent<Animator>();
        blinkAbility = abilityIcons.transform.Find("Blink Ability").GetComponent<Animator>();
        holdAbility = abilityIcons.transform.Find("Hold Ability").GetComponent<Animator>();
        weaponAbility = abilityIcons.transform.Find("Weapon Ability").GetComponent<Animator>();
        //cooldown animators
        weaponCooldown = weaponAbility.transform.Find("Cooldown").gameObject;
        weaponCooldownFill = weaponAbility.transform.Find("CooldownFill").gameObject;
        blinkCooldown = blinkAbility.transform.Find("Cooldown").gameObject;
        blinkCooldownFill = blinkAbility.transform.Find("CooldownFill").gameObject;
        // Nothing in this class assigns blinkCD again, so every tutorial blink uses this 3 second
        // cooldown for both its timer and its fill bar.
        blinkCD = 3f; // first blink has custom cd
    }
    // Update is called once per frame
    void Update()
    {
        //if the game is paused, skip updating
        if (levelInfo.getPaused())
        {
            return;
        }

        // The text shows whole seconds left, and the fill is the fraction left: 4.5 s remaining of
        // a 6 s cooldown gives 0.75. Once time passes, canUseWeaponAbility is still false, so
        // activateWeaponAbility runs once.
        if (Time.time < nextWeaponAbilityUse) //update cooldown animations
        {
            weaponCooldown.GetComponent<Text>().text = Mathf.RoundToInt(nextWeaponAbilityUse - Time.time).ToString();
            weaponCooldownFill.GetComponent<Image>().fillAmount = (nextWeaponAbilityUse - Time.time) / weaponAbilityCD;
            
        }
        else if (!canUseWeaponAbility)
        {
            activateWeaponAbility();
        }
        if (Time.time < nextBlinkUse)
        {
            blinkCooldown.GetComponent<Text>().text = Mathf.RoundToInt(nextBlinkUse - Time.time).ToString();
            blinkCooldownFill.GetComponent<Image>().fillAmount = (nextBlinkUse - Time.time) / blinkCD;
        }
        else if (!canUseBlink && TutorialManager.TutInstance.canPlayerTeleport())
        {
            activateBlink();
        }
        mousePos = cam.ScreenToWorldPoint(Input.mousePosition);
        // Releasing the right button empties the list, so a new press must call hold again before
        // anything is dragged.
        if (Input.GetButtonUp("Fire2"))
        {
            dragging.Clear();
        }

        //the actual function runs in fixed update - this just changes velocity
        if (Input.GetButton("Fire2") && TutorialManager.TutInstance.canPlayerDrag())
        {
            // change the velocity of everything being dragged based off distance and mass
            for (int i = 0; i < dragging.Count; i++)
            {
                Rigidbody2D r = dragging[i];
                Vector2 direction = new Vector2(0f, 0f);
                // A body destroyed while dragged throws on access. Its entry stays in the list and
                // is skipped each frame until the button is released.
                try
                {
                    direction = mousePos - r.position;
                }
                catch (MissingReferenceException) //if something gets destroyed
                {
                    continue;
                }
                //for now hold does not work on enemies that have died
                if (r.tag == "Enemy")
                {
                    // Removing the entry and stepping i back keeps the loop from skipping the
                    // element that moves into this slot.
                    dragging.RemoveAt(i);
                    i--;
                    continue;
                }
                float distance = direction.magnitude;
                direction.Normalize();
                //new arbitrary physics stuff
                float moveX = Mathf.Clamp(.3f * direction.x * Mathf.Pow(1, 1f / forceStrength) * Mathf.Pow(forceStrength, 1.2f) / r.mass * Mathf.Clamp(distance * distance, 0f, 3), -40f, 40f);
                float moveY = Mathf.Clamp(.3f * direction.y * Mathf.Pow(1, 1f / forceStrength) * Mathf.Pow(forceStrength, 1.2f) / r.mass * Mathf.Clamp(distance * distance, 0f, 3), -40f, 40f);
                r.velocity = new Vector2(moveX, moveY);
            }
            if (dragging.Count > 0)
            {
                // The icon animation replays at most once per abilityAnimationTimer while
                // something is held.
                if (Time.time > nextAbilityAnimation)
                {
                    nextAbilityAnimation = Time.time + abilityAnimationTimer;
                    holdAbility.Play("abilityUse");
                }
                // This is called every frame, but SoundManager lets the hold sound play only once
                // every 0.3 seconds.
                SoundManager.Instance.playSound(SoundManager.Sound.hold, mousePos);
            }
        }
        //list of abilitites that can be used
        if (Input.GetKeyDown(KeyCode.Alpha1) && TutorialManager.TutInstance.canPlayerTeleport() && canUseRecall)
        {
            echo();
        }
        else if (Input.GetKeyDown(KeyCode.F) && TutorialManager.TutInstance.canPlayerTeleport() && canUseBlink)
        {
            blink();
        }
        else if (Input.GetKeyDown(KeyCode.Q) && TutorialManager.TutInstance.canPlayerWeaponAbility() && canUseWeaponAbility)
        {
            useWeaponAbility();
        }
        // Hold starts on the press frame, after the velocity loop has run on the list from before.
        if (Input.GetButtonDown("Fire2") && TutorialManager.TutInstance.canPlayerDrag())
        {
            hold(mousePos);
        }
    }

    //overrides use weapon ability
    protected override void useWeaponAbility()
    {
        //find the weapon
        Weapon weapon = transform.Find("FireObject").GetChild(0).GetComponent<Weapon>();
        if (!canUseWeaponAbility)
        {
            return;
        }
        // The weapon ability costs twice the normal force cost.
        if (!LevelInfo.Instance.useForce(PlayerStats.Instance.ForceCost * 2))
        {
            LevelInfo.Instance.restoreForce(PlayerStats.Instance.PlayerForce);
        }
        weaponAbility.Play("abilityUse");
        weapon.uniqueAbility();
        // The weapon's cooldown is copied here so that Update can compute the fill fraction
        // against weaponAbilityCD.
        weapon.nextUniqueAbilityUse = Time.time + weapon.uniqueAbilityCD;
        nextWeaponAbilityUse = weapon.nextUniqueAbilityUse;
        weaponAbilityCD = weapon.uniqueAbilityCD;
        weaponCooldown.SetActive(true);
        weaponCooldownFill.SetActive(true);
        canUseWeaponAbility = false;
        
    }

    //animations false if off and true if on
    public void allowDragging()
    {
        holdAbility.gameObject.SetActive(true);
    }
    public void allowTeleporting()
    {
        blinkAbility.gameObject.SetActive(true);
    }
    public void allowRecalling()
    {
        recallAbility.gameObject.SetActive(true);
    }
    public void allowWeaponAbility()
    {
        weaponAbility.gameObject.SetActive(true);
    }

    /// <summary>
    /// While the tutorial blocks the weapon ability, picking up a weapon changes neither the icon
    /// nor the cooldown.
    /// </summary>
    public override void updateWeaponAbility(Sprite sp)
    {
        if (!TutorialManager.TutInstance.canPlayerWeaponAbility())
        {
            return;
        }
        weaponAbility.transform.Find("Icon").GetComponent<Image>().sprite = sp;
        // reset the cooldown
        nextWeaponAbilityUse = 0;
    }
    //echo and reecho functions run a bit differently - re-echo just brings the player back to the echo position, and doesn't move them anywhere else
    protected override void echo()
    {
        recallAbility.Play("abilityUse");
        // In the tutorial, recall always returns the player to the world origin.
        Vector2 pos = new Vector2(0, 0);
        // The player is hidden for 2.6 s and held for 3 s. reEcho moves them after 1 s and plays
        // the arrival effect 1.2 s later, at 2.2 s, while they are still hidden.
        tutController.immobilize(3f);
        tutController.vanish(2.6f);
        GameObject blink = Instantiate(echoEffectPrefab, transform.position + new Vector3(0, .5f, 0), Quaternion.identity);
        Destroy(blink, 1.2f);
        SoundManager.Instance.playSound(SoundManager.Sound.blink, transform.position);
        StartCoroutine(reEcho(pos, 1f, 1.2f));
    }
    protected override IEnumerator reEcho(Vector2 pos, float delay, float time)
    {
        yield return new WaitForSeconds(delay);
        //  temporarily turn off the threshold so that the camera follows player after snap
        CameraTarget cam = GameObject.Find("CameraPos").GetComponent<CameraTarget>();
        // The camera threshold is saved and set to 0 so the camera follows the snap, then restored
        // after the wait.
        float threshold = cam.threshold;
        cam.setThreshold(0);
        tutController.changePos(pos);
        yield return new WaitForSeconds(time);
        cam.setThreshold(threshold);
        GameObject blink = Instantiate(reEchoEffectPrefab, new Vector2(0, .3f), Quaternion.identity);
        SoundManager.Instance.playSound(SoundManager.Sound.blink, new Vector2(0, 0));
        Destroy(blink, .6f);
    }
    protected override void blink()
    {
        if (!LevelInfo.Instance.useForce(PlayerStats.Instance.ForceCost))
        {
            LevelInfo.Instance.restoreForce(PlayerStats.Instance.PlayerForce);
        }
        blinkAbility.Play("abilityUse");
        nextBlinkUse = Time.time + blinkCD;
        blinkCooldown.SetActive(true);
        blinkCooldownFill.SetActive(true);
        canUseBlink = false;
        Vector2 pos = transform.position;
        float delay = 1f;
        SoundManager.Instance.playSound(SoundManager.Sound.blink, pos);
        tutController.immobilize(delay + 0.3f);
        tutController.vanish(delay);
        GameObject blink = Instantiate(blinkEffectPrefab, pos + new Vector2(0, .25f), Quaternion.identity);
        Destroy(blink, .6f);
        StartCoroutine(reBlink(delay));
    }
    protected override IEnumerator reBlink(float time)
    {
        yield return new WaitForSeconds(time);
        // The target is the mouse position, pulled in to maxBlinkDist: a click 10 units away with
        // maxBlinkDist 5 lands 5 units along the same direction.
        Vector2 mousePos= cam.ScreenToWorldPoint(Input.mousePosition);
        Vector2 playerPos = tutController.getPlayerPos();
        Vector2 direction = mousePos - playerPos;
        Vector2 pos = mousePos;
        if (direction.magnitude > maxBlinkDist)
        {
            pos = direction.normalized * maxBlinkDist + playerPos;
        }
        bool valid = false;
        bool hitCorridor = false;
        // Each step moves a third of a unit back toward the player, so maxBlinkDist * 3 steps
        // cover up to the full blink distance.
        for (int i = maxBlinkDist * 3; !valid && i > 0; i--)
            //start with the full blink distance or where they clicked or whatever - search backwards until an appropriate tile is found 
        {
            foreach (Transform l in GameObject.Find("Grid").transform)
            {
                UnityEngine.Tilemaps.Tilemap map = l.GetComponent<UnityEngine.Tilemaps.Tilemap>();
                UnityEngine.Tilemaps.Tile t = map.GetTile<UnityEngine.Tilemaps.Tile>(map.WorldToCell(pos));
                if (t == null)
                {
                    continue;
                }
                string name = t.name;
                // A tile counts as floor if its name starts with "floor" or matches the tutorial's
                // floor tile. Finding one ends the layer scan and the outer search.
                if (name.Substring(0, 5) == "floor" || name == TutorialManager.TutInstance.getFloorTile().name)
                {
                    valid = true;
                    break;
                }
                // A non-floor tile on a layer whose name starts with "Cor", at any step, sets
                // hitCorridor. The check below then cancels the move even if a floor was found.
                if (l.name.Substring(0, 3) == "Cor")
                {
                    hitCorridor = true;
                }
            }
            pos -= direction.normalized / 3;
        }
        if (hitCorridor)
        {
            valid = false;
        }
        // If no move happens, the player reappears where they vanished, but the effect and sound
        // still play at the searched position.
        if (valid)
        {
            tutController.changePos(pos);
        }
        GameObject blink = Instantiate(reverseBlinkEffectPrefab, pos + new Vector2(0, .25f), Quaternion.identity);

        Destroy(blink, .3f);
        SoundManager.Instance.playSound(SoundManager.Sound.blink, pos);
    }
}
