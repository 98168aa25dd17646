/*
 * Plays the miniboss and final boss scenes from start to finish through Play's scripted input, and
 * checks the opening, the health bars, the door and the way on to the next floor. opened starts a
 * boss scene, checks the held opening and waits for the fight. shootDown clicks at a boss until
 * its bar is empty. walkUp lines the hero up with the corridor and walks him north until a
 * condition holds. The last test tries the dialog box by itself in the default scene.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BossTests
{
    static string at(Vector3 p) => string.Format(CultureInfo.InvariantCulture, "@{0},{1}", p.x, p.y);

    // the opening: paused, the hero held, the bar filling; then the fight starts with god mode on
    static BossManager opened(string scene)
    {
        Play.start(scene);
        BossManager manager = BossManager.Instance;
        Assert.False(manager.started);
        Play.line("x100");
        // only the Miniboss opening pauses the game; the Finalboss opening runs unpaused but still
        // holds the hero.
        Assert.Equal(scene == "Miniboss", LevelInfo.Instance.getPaused());
        Assert.False(Play.hero.GetComponent<PlayerController>().isMobile());
        Assert.Equal("mb_open", manager.boss.GetComponent<Animator>().state);
        // once started turns true, the bar must be full and the camera zoomed to size 4.
        Play.until(() => manager.started);
        Assert.False(LevelInfo.Instance.getPaused());
        Assert.Equal(manager.bossHealth.maxValue, manager.bossHealth.value);
        Assert.Equal(4f, Play.find<Cinemachine.CinemachineVirtualCamera>("Virtual Camera").m_Lens.OrthographicSize);
        Assert.False(Play.hero.GetComponent<Abilities>().canUseRecall);
        PlayerStats.Instance.GodEnabled = true;
        Play.line("I");
        // the final boss test casts this result to FinalbossManager, so in that scene Instance
        // must be of that type.
        return manager;
    }

    static void shootDown(GameObject boss, Slider bar)
    {
        // the boss position is read again on every line because the boss moves; with 300 rounds of
        // 13 steps as the cap, a fight that drags on fails the assertion below instead of running
        // forever.
        for (int i = 0; i < 300 && bar.value > 0; i++)
        {
            Play.line("Mouse0 " + at(boss.transform.position));
            Play.line("x12 " + at(boss.transform.position));
        }
        Assert.Equal(0, bar.value);
    }

    // up the corridor's middle (x = 0.5) until the condition holds
    static void walkUp(System.Func<bool> until)
    {
        Play.line("x1 @0,0");
        // for example, at x = 0.2 the hero steps right with D until he is within 0.15 of 0.5; from
        // the right he steps back with A; no more than 200 steps.
        for (int i = 0; i < 200 && Mathf.Abs(Play.hero.transform.position.x - 0.5f) > 0.15f; i++)
            Play.line(Play.hero.transform.position.x < 0.5f ? "D" : "A");
        // W is held for at most 1000 lines, so a hero stuck against a wall fails the assertion
        // rather than hanging.
        for (int i = 0; i < 1000 && !until(); i++) Play.line("W");
        Assert.True(until());
    }

    /// <summary>
    /// finding a RoomTemplates object is taken to mean that a generated dungeon floor is loaded
    /// again.
    /// </summary>
    static bool leftTheBossFloor() => GameObject.Find("RoomTemplates") != null;

    [Fact]
    public void theMinibossFightIsWonAndLeadsToTheNextFloor()
    {
        BossManager manager = opened("Miniboss");
        GameObject leper = manager.boss;
        Play.line("x50");
        // Enemy's state field is private, so it is read by reflection; it needs the exact field
        // name.
        Assert.Equal("DEFAULT", (string)typeof(Enemy).GetField("state", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(leper.GetComponent<Enemy>()));
        Assert.True(manager.door.GetComponent<BoxCollider2D>().enabled);

        shootDown(leper, manager.bossHealth);
        // the kill pauses the game, hides the bar and disables the door's collider, which opens
        // the way out.
        Assert.True(LevelInfo.Instance.getPaused());
        Assert.False(manager.bossHealth.gameObject.activeSelf);
        Assert.False(manager.door.GetComponent<BoxCollider2D>().enabled);
        Play.until(() => !LevelInfo.Instance.getPaused());
        // a destroyed Unity object compares equal to null, so this shows the boss was removed
        // while the game was paused.
        Assert.True(leper == null);
        Assert.True(manager.unknown.activeSelf);
        Assert.True(manager.bossRoom.transform.Find("Filter").gameObject.activeSelf);

        walkUp(leftTheBossFloor);
        Assert.True(LightManager.LightInstance.CanAlarmBeRolled);
        // the floor counter moves one past minibossFloor, and the miniboss flag is cleared.
        Assert.Equal(LevelInfo.Instance.minibossFloor + 1, LevelInfo.Instance.getFloor());
        Assert.False(LevelInfo.Instance.onMinibossFloor);
    }

    [Fact]
    public void theMinibossComesUpToAHeroStandingStillAsideWithoutPassingIntoHimAndKeepsShootingAtHim()
    {
        BossManager manager = opened("Miniboss");
        Play.line("A x40");
        Play.line("x1000");
        // the hero has stood still for x1000 steps; a distance of 0.8 to 1.5 means the boss came
        // close but did not overlap him.
        Assert.InRange((manager.boss.transform.position - Play.hero.transform.position).magnitude, 0.8f, 1.5f);
        int health = LevelInfo.Instance.getPlayerHealth();
        Play.line("x500");
        Assert.True(LevelInfo.Instance.getPlayerHealth() < health);
    }

    [Fact]
    public void theFinalFightNeedsBothBarsAndEndsWithTheUpgradeAndTheDialog()
    {
        FinalbossManager manager = (FinalbossManager)opened("Finalboss");
        shootDown(manager.boss, manager.bossHealth);
        Assert.False(LevelInfo.Instance.getPaused());
        // emptying the first bar neither pauses nor ends the fight; the second bar stays shown and
        // above zero.
        Assert.True(manager.bossHealth2.value > 0);
        Assert.True(manager.bossHealth2.gameObject.activeSelf);
        shootDown(manager.boss2, manager.bossHealth2);
        Play.until(() => !LevelInfo.Instance.getPaused());
        // the win swaps the hero's weapon to the rifle and restores health to the PlayerStats
        // value.
        Assert.Equal("rifle", Play.hero.GetComponentInChildren<Weapon>().weaponName);
        Assert.Equal(PlayerStats.Instance.PlayerHealth, LevelInfo.Instance.getPlayerHealth());

        walkUp(() => TextManager.Instance.texting);
        Assert.False(Play.hero.GetComponent<PlayerController>().isMobile());
        // each click is followed by 30 steps so the letters can appear; at most 40 clicks before
        // the assertion.
        for (int i = 0; i < 40 && TextManager.Instance.texting; i++)
        {
            Play.line("Mouse0");
            Play.line("x30");
        }
        Assert.False(TextManager.Instance.texting);
        Assert.True(Play.hero.GetComponent<PlayerController>().isMobile());
        walkUp(leftTheBossFloor);
        Assert.Equal(LevelInfo.Instance.bossFloor + 1, LevelInfo.Instance.getFloor());
    }

    [Fact]
    public void dialogLettersAppearAClickCompletesThenMovesOnAndTheBoxHidesWhenPausedOrDone()
    {
        Play.start();
        Play.until(() => !LevelInfo.Instance.getPaused());
        TextManager.Instance.setSentences(new[] { "abcdefghij", "xyz" });
        TextManager.Instance.startText();
        Play.line("x5");
        // five steps in, the ten-letter sentence shows only part of itself, from 1 to 5 letters.
        Assert.InRange(Play.text("Text").Length, 1, 5);
        Play.line("Mouse0");
        // a click while letters are still appearing completes the sentence at once.
        Assert.Equal("abcdefghij", Play.text("Text"));
        LevelInfo.Instance.pauseGame();
        Play.line("x1");
        // the box is hidden while paused; GameObject.Find only returns active objects.
        Assert.Null(GameObject.Find("Text Box"));
        // calling pauseGame a second time unpauses the game.
        LevelInfo.Instance.pauseGame();
        Play.line("x2");
        Play.line("Mouse0");
        Play.line("x10");
        Assert.Equal("xyz", Play.text("Text"));
        Play.line("x30");
        Play.line("Mouse0");
        Play.line("x1");
        // a click on the last finished sentence ends the dialog and hides the box.
        Assert.False(TextManager.Instance.texting);
        Assert.Null(GameObject.Find("Text Box"));
    }
}
