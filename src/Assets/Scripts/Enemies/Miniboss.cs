using UnityEngine;

/*
 * A boss that fights on the boss floors (started by its BossManager) and in dungeon rooms,
 * where there is no BossManager: there it starts at once, with the health of its kind.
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

    //Turns to the player before shooting and moving, as every trooper does in its own action
    protected override void defaultAction(RaycastHit2D sight)
    {
        changeFaceDir(angle);
        base.defaultAction(sight);
    }

    protected override void changeAction(string newState)
    {
        state = newState;
    }

    public override void gainAggro()
    {
        state = "DEFAULT";
    }
}
