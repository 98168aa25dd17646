/*
 * Tests for the hero's abilities and for how taking hits plays out, each of which starts a fresh
 * floor through the Play helper and drives it with scripted input lines. Results are read from the
 * LevelInfo and PlayerStats singletons, from the hero's components, and from scene objects found
 * by name or tag. Several tests first try an action without the needed skill or force and check
 * that nothing changed, then meet the requirement and try again. Between two presses of the same
 * key they put a line without that key, because the stub Input reports GetKeyDown only when a key
 * was not held the frame before.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

public class AbilityTests
{
    /// <summary>
    /// Read again on every use, because each test builds a new hero through Play.floor.
    /// </summary>
    static PlayerController controller => Play.hero.GetComponent<PlayerController>();
    /// <summary>
    /// The force bar starts full at 150, so every cost below is checked as 150 minus a multiple of
    /// the cost read from PlayerStats.
    /// </summary>
    static float force => LevelInfo.Instance.getForceBar();
    static void unlock(SkillTree.Skill skill) => PlayerStats.Instance.unlockedSkills.Add(skill);

    [Fact]
    public void blinkCostsForceAndLandsTowardThePointerOnFloorWithItsCooldownShown()
    {
        Play.floor();
        unlock(SkillTree.Skill.Shockwave);
        // The trooper is placed just beside the blink's landing point, at (2.5, 0.5) against (2,
        // 0), so that landing with Shockwave unlocked lands a hit on it.
        Enemy trooper = Play.place<Enemy>(LevelInfo.Instance.getEnemyPrefabs()[0], new Vector2(2.5f, 0.5f));
        Play.line("F @2,0");
        Assert.True(controller.isVanished());
        // One ForceCost is taken as soon as the blink starts, while the hero is still vanished.
        Assert.Equal(150 - PlayerStats.Instance.ForceCost, force);
        Assert.NotNull(GameObject.Find("Blink Ability/Cooldown"));
        Play.line("x52");
        Assert.False(controller.isVanished());
        Assert.Equal(new Vector2(2, 0), (Vector2)Play.hero.transform.position);
        Assert.Equal(4, Play.field<int>(trooper, "health"));
        Assert.True(LevelInfo.Instance.isInvinc);

        // toward a corner: back along the line to the last floor tile
        Play.line("x300");
        controller.changePos(new Vector2(3.5f, 3.5f));
        // The pointer is far outside the room, so the landing point is pulled back along the line
        // to the last floor tile rather than placed at the pointer.
        Play.line("F @30,30");
        Play.line("x52");
        Tilemap start = RoomTemplates.Instance.rooms[0].GetComponent<Tilemap>();
        Assert.Same(LevelInfo.Instance.getFloorTile(), start.GetTile(start.WorldToCell(Play.hero.transform.position)));
        Assert.True(Play.hero.transform.position.x > 4);

        // beside a wall, closer than the hero's radius: a step into it is stopped, a step away is not
        Play.line("x300");
        controller.changePos(new Vector2(2.5f, 2.5f));
        // The landing point is 0.1 inside the wall edge at x = 5, which is closer than the hero's
        // radius, so the hero ends up already overlapping the wall.
        Play.line("F @4.9,2.5");
        Play.line("x52");
        Assert.Equal(new Vector2(4.9f, 2.5f), (Vector2)Play.hero.transform.position);
        Play.line("D x20");
        // Moving right would bring the hero deeper into the wall, so the stub's tryMove undoes the
        // step and x stays at 4.9.
        Assert.Equal(4.9f, Play.hero.transform.position.x);
        Play.line("A x20");
        // Moving left is allowed because the distance to the nearest wall cell grows, which is the
        // stub's rule that lets a body already overlapping a wall leave it.
        Assert.True(Play.hero.transform.position.x < 4.5f);
    }

    [Fact]
    public void anAbilityShortOfForceFlashesTheBarAndDoesNothing()
    {
        Play.floor();
        // This leaves 10 force out of 150, which is less than the blink and the weapon ability
        // each cost.
        LevelInfo.Instance.useForce(140);
        Play.line("F @2,0");
        Assert.False(controller.isVanished());
        // The fill stays red for 0.2 s of real time, so it is checked straight after the press,
        // before any frames have run.
        Assert.Equal(Color.red, GameObject.Find("ForceBar/Fill").GetComponent<Image>().color);
        Play.line("Q x20");
        Assert.Null(GameObject.Find("Exploding Shot(Clone)"));
        // Force is still 150 - 140 = 10, so neither failed ability took any.
        Assert.Equal(10, force);
    }

    [Fact]
    public void recallBringsTheHeroBackToTheStartButNotWhileFighting()
    {
        Play.floor();
        controller.changePos(new Vector2(3, 3));
        // Recall is refused while the hero is fighting, so the first press of Alpha1 must leave
        // the hero visible.
        controller.setIsFighting(true);
        Play.line("Alpha1");
        Assert.False(controller.isVanished());
        controller.setIsFighting(false);
        // This frame has no keys held, so the second Alpha1 counts as a new press.
        Play.line("x1");
        Play.line("Alpha1");
        Assert.True(controller.isVanished());
        Play.line("x52");
        Assert.Equal(Vector2.zero, (Vector2)Play.hero.transform.position);
        // Recall moves the camera target to the start as well as the hero.
        Assert.Equal(Vector2.zero, (Vector2)GameObject.Find("CameraPos").transform.position);
    }

    [Fact]
    public void holdBringsACrateToRestAtThePointerAndPowerPushThrowsIt()
    {
        Play.floor();
        // The crate comes from the first barrel prefab, and the checks below measure its distance
        // to the pointer.
        Object crate = Play.place<Object>(LevelInfo.Instance.barrelPrefabs[0], new Vector2(2.5f, 2.5f));
        Play.line("Mouse1 @2.5,2.5");
        // The hold takes force as soon as it catches the crate.
        Assert.True(force < 150);
        Play.line("Mouse1 @-1.2,2.2 x40");
        Assert.InRange(((Vector2)crate.transform.position - new Vector2(-1.2f, 2.2f)).magnitude, 0, 0.2f);
        // let go, it comes to rest
        Play.line("x10");
        // Ten more frames after letting go should still find the crate within 0.2 of the pointer
        // and nearly still, so releasing it does not throw it.
        Assert.InRange(((Vector2)crate.transform.position - new Vector2(-1.2f, 2.2f)).magnitude, 0, 0.2f);
        Assert.InRange(crate.GetComponent<Rigidbody2D>().velocity.magnitude, 0, 0.1f);
        // let go while unable to move, it is let go all the same: a new hold elsewhere leaves it
        Play.line("Mouse1 @-1.2,2.2");
        // The hero is held in place for 0.1 s while the button is let go; the hold must end
        // anyway, so a new hold at (2.5, -1.5) leaves the crate where it was.
        controller.immobilize(0.1f);
        Play.line("x10");
        Play.line("Mouse1 @2.5,-1.5 x40");
        Assert.InRange(((Vector2)crate.transform.position - new Vector2(-1.2f, 2.2f)).magnitude, 0, 0.2f);

        unlock(SkillTree.Skill.PowerPush);
        Play.line("Mouse1 @-1.2,2.2");
        // A hold followed by a second Mouse1 line that lasts 5 frames is what triggers the push
        // once PowerPush is unlocked.
        Play.line("Mouse1 x5");
        Play.line("x1");
        Assert.True(crate.GetComponent<Rigidbody2D>().velocity.magnitude > 0);
        // The hero is at the origin, so a positive dot product of velocity and position means the
        // crate is moving away from the hero.
        Assert.True(Vector2.Dot(crate.GetComponent<Rigidbody2D>().velocity, crate.transform.position) > 0);
    }

    [Fact]
    public void theWeaponAbilityFiresThePistolsExplodingShotWithACooldownThatANewWeaponResets()
    {
        Play.floor();
        Play.line("Q @3,0");
        // The weapon ability costs 2 × ForceCost.
        Assert.Equal(150 - 2 * PlayerStats.Instance.ForceCost, force);
        Assert.NotNull(GameObject.Find("Exploding Shot(Clone)"));
        Play.line("x1");
        // The cooldown text appears one frame after the shot.
        Assert.Equal("5", Play.text("Weapon Ability/Cooldown"));
        Play.line("Q");
        // While the cooldown runs, a second Q takes no force.
        Assert.Equal(150 - 2 * PlayerStats.Instance.ForceCost, force);
        // Swapping to the current weapon again still resets the cooldown, so the next Q fires and
        // the total spent becomes 4 × ForceCost.
        Play.hero.GetComponent<Shooting>().swapWeapon(LevelInfo.Instance.currWeapon);
        Play.line("x1");
        Play.line("Q");
        Assert.Equal(150 - 4 * PlayerStats.Instance.ForceCost, force);
    }

    [Fact]
    public void theUltimateCostsItsForceAndFiresAllAroundUnderInvincibility()
    {
        Play.floor();
        Play.line("X");
        // Without the UltimateAbility skill and enableUlt, X takes no force.
        Assert.Equal(150, force);
        unlock(SkillTree.Skill.UltimateAbility);
        LevelInfo.Instance.enableUlt();
        Play.line("x1");
        Play.line("X");
        Assert.Equal(150 - PlayerStats.Instance.UltCost, force);
        Assert.True(LevelInfo.Instance.isInvinc);
        // More than ten projectiles confirms that the ultimate fires in every direction rather
        // than a single shot.
        Assert.True(GameObject.FindGameObjectsWithTag("Projectile").Length > 10);
        Play.line("x120");
        Assert.False(LevelInfo.Instance.isInvinc);
    }

    [Fact]
    public void godModeAndSlowMotion()
    {
        Play.floor();
        Play.line("I");
        Assert.Equal(5, LevelInfo.Instance.getPlayerHealth());
        PlayerStats.Instance.GodEnabled = true;
        Play.line("x1");
        Play.line("I");
        Assert.Equal(9999, LevelInfo.Instance.getPlayerHealth());
        Assert.Equal(9999, PlayerStats.Instance.PlayerEssence);

        float enemySpeed = LevelInfo.Instance.getEnemySpeed();
        // A factor of 2 halves the enemy speed and drops the sound pitch to 0.5; both come back
        // after 100 frames.
        LevelInfo.Instance.activateSense(2, 1);
        Assert.Equal(enemySpeed / 2, LevelInfo.Instance.getEnemySpeed());
        Assert.Equal(0.5f, SoundManager.Instance.Pitch);
        Play.line("x100");
        Assert.Equal(enemySpeed, LevelInfo.Instance.getEnemySpeed());
        Assert.Equal(1f, SoundManager.Instance.Pitch);
        // the exit is reached before it wears off: it wears off on the next floor
        LevelInfo.Instance.activateSense(2, 1);
        LevelInfo.Instance.nextFloor();
        // Play.until waits for floor 2 to be loaded and unpaused before the 100 frames are
        // counted, so the slowdown has to wear off on the new floor.
        Play.until(() => LevelInfo.Instance.getFloor() == 2 && !LevelInfo.Instance.getPaused());
        Play.line("x100");
        Assert.Equal(enemySpeed, LevelInfo.Instance.getEnemySpeed());
        Assert.Equal(1f, SoundManager.Instance.Pitch);
    }

    [Fact]
    public void aHitCostsOneHealthThenFlashingInvincibilityAndSturdyRetaliateAndHealingFollowTheirSkills()
    {
        Play.floor();
        Vector3 camera = GameObject.Find("Virtual Camera").transform.position;
        // One hit takes health from 5 to 4 and counts toward HitsTaken.
        controller.getHit();
        Assert.Equal(4, LevelInfo.Instance.getPlayerHealth());
        Assert.Equal(1, PlayerStats.Instance.HitsTaken);
        Play.line("x3");
        // Three frames after a hit, the virtual camera has moved away from where it was.
        Assert.NotEqual(camera, GameObject.Find("Virtual Camera").transform.position);
        controller.getHit();
        // A hit during invincibility takes no health, and the hero's sprite is caught at alpha 0
        // while it flashes.
        Assert.Equal(4, LevelInfo.Instance.getPlayerHealth());
        Assert.Equal(0f, Play.hero.GetComponent<SpriteRenderer>().color.a);
        Play.line("x80");
        Assert.False(LevelInfo.Instance.isInvinc);
        Assert.Equal(1f, Play.hero.GetComponent<SpriteRenderer>().color.a);
        // After 80 frames, invincibility has ended, the sprite is fully visible again, and the
        // camera is back where it started.
        Assert.Equal(camera, GameObject.Find("Virtual Camera").transform.position);

        unlock(SkillTree.Skill.Sturdy);
        unlock(SkillTree.Skill.Retaliate);
        // Invincibility is cleared before each hit so that every hit counts, and the loop stops at
        // the first block text or after 50 hits.
        for (int i = 0; i < 50 && GameObject.Find("Block Text(Clone)") == null; i++)
        {
            LevelInfo.Instance.isInvinc = false;
            controller.getHit();
        }
        Assert.NotNull(GameObject.Find("Block Text(Clone)"));
        // Retaliate's burst is recognised by more than ten projectiles in the scene.
        Assert.True(GameObject.FindGameObjectsWithTag("Projectile").Length > 10);

        // Healing by 99 is capped at the maximum health.
        LevelInfo.Instance.getHealed(99);
        Assert.Equal(PlayerStats.Instance.PlayerHealth, LevelInfo.Instance.getPlayerHealth());
    }

    [Fact]
    public void secondChanceRevivesOnceThenDeathLoadsTheDeathScene()
    {
        Play.floor();
        unlock(SkillTree.Skill.SecondChance);
        PlayerStats.Instance.SecondChanceEnabled = true;
        LevelInfo.Instance.activateHalo();
        // The fifth hit would kill the hero, but Second Chance brings health back to 5, fades the
        // Halo image to 0, turns itself off, and puts a halo on the hero.
        for (int i = 0; i < 5; i++) { LevelInfo.Instance.isInvinc = false; controller.getHit(); }
        Assert.Equal(5, LevelInfo.Instance.getPlayerHealth());
        Assert.Equal(0f, GameObject.Find("Halo").GetComponent<Image>().color.a);
        Assert.False(PlayerStats.Instance.SecondChanceEnabled);
        Assert.NotNull(GameObject.Find("hero1/Halo(Clone)"));

        for (int i = 0; i < 5; i++) { LevelInfo.Instance.isInvinc = false; controller.getHit(); }
        // Without Second Chance, the next five hits end the run: the game pauses and the death
        // scene loads.
        Assert.True(LevelInfo.Instance.getPaused());
        // The music source is kept before the scene change so that it can still be checked after
        // LevelInfo and PlayerStats are gone.
        AudioSource music = Play.find<AudioSource>("Music");
        Play.until(() => SceneManager.GetActiveScene().name == "Death");
        Assert.True(LevelInfo.Instance == null);
        Assert.True(PlayerStats.Instance == null);
        Assert.False(music.isPlaying);
    }
}
