using UnityEngine;

/*
 * A boss that fights on the boss floors (started by its BossManager) and in dungeon rooms,
 * where there is no BossManager: there it starts at once, with the health of its kind.
 * Unity sends Start/Update/FixedUpdate to these, the most derived ones, in place of Boss's.
 */
public class Miniboss : Boss
{
    //Leper's own values; a boss floor's manager sets its health from the bar
    protected override void setIndValues()
    {
        weaponName = "blaster";
        indHealth = 30;
        indSpeed = 1.5f;
        indFireRate = 1f;
        indBulletSpeed = 1f;
        indSpread = 0.2f;
        indSight = 1.5f;
    }

    protected override void changeAction(string newState)
    {
        state = newState;
    }

    // Start is called before the first frame update
    void Start()
    {
        setup();
        changeFaceDir(90);
        state = "ALERT";
        if (BossManager.Instance == null) {
            health = indHealth;
        }
    }

    void Update()
    {
        if (levelInfo.getPaused() || dying || !isMobile() || !fightStarted()) {
            return;
        }
        updateAnimations();
    }

    void FixedUpdate()
    {
        if (levelInfo.getPaused() || dying || mobile == false || !fightStarted()) {
            return;
        }
        doBehaviour(lookAtPlayer());
    }

    bool fightStarted()
    {
        return BossManager.Instance == null || BossManager.Instance.started;
    }

    public override void gainAggro()
    {
        state = "DEFAULT";
    }
}
