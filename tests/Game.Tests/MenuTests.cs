/*
 * Tests the upgrade screen, the pause menu and the sound volume by starting the Dungeon scene
 * through Play, typing lines such as "B", "P", "Escape", "click X", "hover X", "slide X v" and
 * "xN", then reading scene objects, UI texts and the LevelInfo, PlayerStats and SoundManager
 * singletons. Every test calls started first, because the level opens paused and keys sent before
 * the fade-in ends would hit a paused game. Play.start resets the host, so no state carries over
 * between tests.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// The object is looked up again on each read, so it always belongs to the scene currently
    /// loaded.
    /// </summary>
    static AudioSource music => Play.find<AudioSource>("Music");

    static void started()
    {
        Play.start();
        Play.until(() => !LevelInfo.Instance.getPaused());
    }

    [Fact]
    public void bOpensAndClosesTheUpgradeScreenButNotWhilePaused()
    {
        started();
        // The essence is set before opening, so the screen's label must show 7 at once.
        PlayerStats.Instance.PlayerEssence = 7;
        Play.line("B");
        Assert.True(LevelInfo.Instance.getPaused());
        Assert.Equal(0f, Time.timeScale);
        Assert.NotNull(GameObject.Find("TreeMenu"));
        // The screen opens on the tree menu, not inside a tree.
        Assert.Null(GameObject.Find("Power Tree"));
        Assert.Equal("Essence: 7", Play.text("Essence"));
        // While the screen is open, the music drops to MenuVolume, and on exit it returns to
        // DefaultVolume.
        Assert.Equal(SoundManager.Instance.MenuVolume, music.volume);

        Play.line("click Exit");
        Assert.False(LevelInfo.Instance.getPaused());
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(GameObject.Find("SkillTreeManager"));
        Assert.Equal(SoundManager.Instance.DefaultVolume, music.volume);
        // B toggles the screen, so a second press one frame later closes it again.
        Play.line("B");
        Play.line("x1");
        Play.line("B");
        Assert.Null(GameObject.Find("SkillTreeManager"));

        // While the game is paused, B opens nothing.
        Play.line("P");
        Play.line("B");
        Assert.Null(GameObject.Find("SkillTreeManager"));
        // The second P unpauses; on a miniboss floor B must still open nothing.
        LevelInfo.Instance.onMinibossFloor = true;
        Play.line("P");
        Play.line("B");
        Assert.Null(GameObject.Find("SkillTreeManager"));
    }

    [Fact]
    public void aSkillIsShownOnHoverAndBoughtWithEssence()
    {
        started();
        Play.line("B");
        // Clicking a tree's root in the tree menu replaces the menu with that tree.
        Play.line("click Power");
        Assert.Null(GameObject.Find("TreeMenu"));
        Play.line("hover CriticalStrikes");
        Assert.Equal("CriticalStrikes", Play.text("Title"));
        Assert.Equal("Unlocks CriticalStrikes", Play.text("Description"));
        Assert.Equal("20 Essence", Play.text("Cost"));
        Play.line("leave CriticalStrikes");
        Assert.Null(GameObject.Find("Popup"));

        // Buying the Power root costs 10 (50 to 40), sets the force gain multiplier to 1.5,
        // disables its button in the manager's unlocked colour and makes CriticalStrikes buyable.
        PlayerStats.Instance.PlayerEssence = 50;
        Play.line("click Power");
        Assert.Equal(40, PlayerStats.Instance.PlayerEssence);
        Assert.Equal("Essence: 40", Play.text("Essence"));
        Assert.Equal(1.5f, PlayerStats.Instance.ForceGainMultiplier);
        Button power = Play.find<Button>("Power");
        Assert.False(power.interactable);
        Assert.Equal(GameObject.Find("SkillTreeManager").GetComponent<SkillTreeManager>().unlockedColor, power.colors.disabledColor);
        Assert.True(Play.find<Button>("CriticalStrikes").interactable);
        Assert.Equal(30, PlayerStats.Instance.HighestCost);

        // CriticalStrikes costs 20 (40 to 20) and FireRateI the last 20; the fire rate goes from 4
        // to 4 × 1.2, computed in float so it compares exactly.
        Play.line("click CriticalStrikes");
        Assert.Equal(20, PlayerStats.Instance.PlayerEssence);
        Assert.Equal(0.25f, PlayerStats.Instance.CriticalChance);
        Play.line("click FireRateI");
        Assert.Equal(0, PlayerStats.Instance.PlayerEssence);
        Assert.Equal(4f * 1.2f, LevelInfo.Instance.getPlayerFireRate());

        // Back leads from a tree to the tree menu, and Exit from there unpauses.
        Play.line("click Back");
        Assert.NotNull(GameObject.Find("TreeMenu"));
        Assert.Null(GameObject.Find("Power Tree"));
        Play.line("click Exit");
        Assert.False(LevelInfo.Instance.getPaused());
    }

    [Fact]
    public void skillsNeedTheirTreeRootTheirPrerequisitesAndEnoughEssence()
    {
        started();
        Play.line("B");
        // In each tree, only the root button, which carries the tree's name, starts out
        // interactable.
        foreach (string tree in new[] { "Resolve", "Power", "Agility" })
        {
            Play.line("click " + tree);
            foreach (SkillButton button in GameObject.Find(tree + " Tree").GetComponentsInChildren<SkillButton>())
                Assert.Equal(button.name == tree, button.GetComponent<Button>().interactable);
            Play.line("click Back");
        }
        Play.line("click Resolve");
        // essence short
        PlayerStats.Instance.PlayerEssence = 9;
        // Nine essence is one short of Resolve's cost of 10, so nothing is bought or charged.
        Play.line("click Resolve");
        Assert.DoesNotContain(SkillTree.Skill.Resolve, PlayerStats.Instance.unlockedSkills);
        Assert.Equal(9, PlayerStats.Instance.PlayerEssence);
        // a prerequisite missing
        PlayerStats.Instance.PlayerEssence = 100;
        // Retaliate lacks its prerequisite, so the essence stays at 100.
        Play.line("click Retaliate");
        Assert.Equal(100, PlayerStats.Instance.PlayerEssence);
        // bought once only
        Play.line("click Resolve");
        // The second click charges nothing (100 to 90 once), and health becomes 7.
        Play.line("click Resolve");
        Assert.Equal(90, PlayerStats.Instance.PlayerEssence);
        Assert.Equal(7, LevelInfo.Instance.getPlayerHealth());
    }

    [Fact]
    public void pauseStopsTimeAndMusicAndItsMenuResumesOrSetsTheVolumeOnItsOptionsPage()
    {
        started();
        // Pausing stops both time and the music.
        Play.line("P");
        Assert.Equal(0f, Time.timeScale);
        Assert.False(music.isPlaying);
        Play.line("click Options");
        Assert.Null(GameObject.Find("Main"));
        // a new pause opens on the first page
        Play.line("Escape");
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(GameObject.Find("PauseMenu"));
        Assert.True(music.isPlaying);
        Play.line("P");
        Assert.NotNull(GameObject.Find("Main"));
        Assert.Null(GameObject.Find("PauseMenu/Options"));

        Play.line("click Options");
        // The slider sets the music volume, and 7 is clamped to 1.
        Play.line("slide Volume 0.4");
        Assert.Equal(0.4f, music.volume);
        Play.line("slide Volume 7");
        Assert.Equal(1f, music.volume);
        Play.line("slide Volume 0.4");
        Play.line("click Back");
        Assert.NotNull(GameObject.Find("Main"));
        Assert.Null(GameObject.Find("PauseMenu/Options"));
        // The level clock is read before Resume to show that it runs again.
        float time = LevelInfo.Instance.time;
        Play.line("click Resume");
        Play.line("x10");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(LevelInfo.Instance.time > time);
        Play.line("B");
        // The upgrade screen's lowered volume follows the 0.4 set on the options page; the check
        // is to three decimals.
        Assert.Equal(0.1f, music.volume, 3);
    }

    [Fact]
    public void volumeChangesTheMusicAndNewSounds()
    {
        started();
        // setVolume applies to the music and to sounds played afterwards; a spatialBlend of 0
        // makes the new sound fully 2D.
        SoundManager.Instance.setVolume(0.5f);
        Assert.Equal(0.5f, music.volume);
        SoundManager.Instance.playSound(SoundManager.Sound.laser);
        Assert.Equal(0.5f, GameObject.Find("Sound").GetComponent<AudioSource>().volume);
        Assert.Equal(0f, GameObject.Find("Sound").GetComponent<AudioSource>().spatialBlend);
        SoundManager.Instance.setMusicVolume(0.2f);
        Assert.Equal(0.2f, music.volume);
    }
}
