/*
 * Walks the Tutorial scene stage by stage, checking each stage's text and which abilities are
 * allowed and have icons, and checks that abilities used before their stage change nothing.
 */
using UnityEngine;
using Xunit;

public class TutorialTests
{
    static string shown => Play.text("Text");
    static bool icon(string ability) => GameObject.Find(ability + " Ability") != null;

    [Fact]
    public void eachStagePlaysItsTextAndAllowsItsLessonsAbilityInOrder()
    {
        Play.start("Tutorial");
        Play.until(() => !LevelInfo.Instance.getPaused());
        TutorialManager tutorial = TutorialManager.TutInstance;
        for (int stage = 0; stage < TextRepository.TutorialText.Length; stage++)
        {
            // From the second stage on, walking right for 40 frames moves to the next stage.
            if (stage > 0) Play.line("D x40");
            Play.line("x30");
            Assert.True(TextManager.Instance.texting);
            // The shown text is passed as the expected start, since it may still be typing out
            // part of the stage's first line.
            Assert.StartsWith(shown, TextRepository.TutorialText[stage][0]);
            Assert.True(shown.Length > 0);
            // Dragging opens at stage 5, teleport at 10 and the weapon ability at 11; the Recall
            // icon appears at 15.
            Assert.Equal(stage >= 5, tutorial.canPlayerDrag());
            Assert.Equal(stage >= 5, icon("Hold"));
            Assert.Equal(stage >= 10, tutorial.canPlayerTeleport());
            Assert.Equal(stage >= 10, icon("Blink"));
            Assert.Equal(stage >= 11, tutorial.canPlayerWeaponAbility());
            Assert.Equal(stage >= 11, icon("Weapon"));
            Assert.Equal(stage >= 15, icon("Recall"));
        }
        Play.line("D x40");
        // Walking on after the last stage loads the Level Dungeon scene.
        Play.until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Level Dungeon");
    }

    [Fact]
    public void anAbilityNotYetAllowedDoesNothing()
    {
        Play.start("Tutorial");
        Play.until(() => !LevelInfo.Instance.getPaused());
        PlayerController hero = Play.hero.GetComponent<PlayerController>();
        float force = LevelInfo.Instance.getForceBar();
        // These inputs try abilities before they are allowed; the hero must stay visible at the
        // origin, with the force bar and the weapon's next use unchanged.
        Play.line("F @2,0");
        Play.line("Q x10");
        Play.line("Alpha1 x10");
        Assert.False(hero.isVanished());
        Assert.Equal(Vector2.zero, (Vector2)Play.hero.transform.position);
        Assert.Equal(force, LevelInfo.Instance.getForceBar());
        Assert.Equal(0, Play.hero.GetComponentInChildren<Weapon>().nextUniqueAbilityUse);

        // from the wall stage on, the same key teleports
        for (int stage = 1; stage <= 10; stage++) Play.line("D x40");
        Play.line("x5");
        // After ten stage advances, F teleports the hero, who vanishes and lands just short of x
        // 42.
        Play.line("F @42,0");
        Assert.True(hero.isVanished());
        Play.line("x60");
        Assert.InRange(Play.hero.transform.position.x, 41.5f, 42f);
    }
}
