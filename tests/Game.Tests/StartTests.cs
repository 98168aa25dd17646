/*
 * Checks the start of a run on a fresh Dungeon scene: the paused fade-in and spawn, the level
 * timer, the camera target between the hero and the pointer, and the debugger overlay and cursor
 * drawing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void aRunStartsOnFloorOneWithTheHeroSpawningIn()
    {
        Play.start();
        SpriteRenderer body = Play.hero.GetComponent<SpriteRenderer>();
        // A run starts paused, with the hero invisible and unable to shoot.
        Assert.True(LevelInfo.Instance.getPaused());
        Assert.Equal(0f, body.color.a);
        Assert.False(Play.hero.GetComponent<Shooting>().enabled);

        Play.until(() => !LevelInfo.Instance.getPaused());
        Assert.Equal(0f, Play.find<Image>("FadeScreen").color.a);
        Assert.Equal(1f, Time.timeScale);
        // After unpausing, the hero fades in, and shooting turns on once the alpha reaches 1.
        Play.until(() => body.color.a == 1f);
        Assert.True(Play.hero.GetComponent<Shooting>().enabled);
        AudioSource music = Play.find<AudioSource>("Music");
        Assert.True(music.isPlaying);
        Assert.Same(SoundManager.Instance.musicArray.First(m => m.music == SoundManager.Music.dungeon2).clip, music.clip);
        Assert.Equal("Floor: 1\n\nEssence: 0", Play.text("StatusBar"));
    }

    [Fact]
    public void timerFollowsLevelTimeWhileNotPaused()
    {
        Play.start();
        Play.until(() => !LevelInfo.Instance.getPaused());
        Play.line("x60");
        float time = LevelInfo.Instance.time;
        Assert.True(time > 1f);
        // The timer shows "00:", the whole seconds, then the fraction times 60; for example, a
        // time of 1.5 gives "00:01:30".
        Assert.Equal($"00:{(int)time:00}:{(int)((time - (int)time) * 60):00}", Play.text("Timer"));
        LevelInfo.Instance.pauseGame();
        Play.line("x20");
        Assert.Equal(time, LevelInfo.Instance.time);
    }

    [Fact]
    public void cameraTargetStaysBetweenHeroAndPointerWithinItsThreshold()
    {
        Play.start();
        Play.until(() => !LevelInfo.Instance.getPaused());
        Vector2 hero = Play.hero.transform.position;
        Play.line("@1,1");
        // "@x,y" moves the pointer, and the target is the midpoint: a pointer at (1,1) gives hero
        // / 2 + (0.5, 0.5).
        Assert.Equal(hero / 2 + new Vector2(0.5f, 0.5f), (Vector2)GameObject.Find("CameraPos").transform.position);
        Play.line($"@{hero.x + 20},{hero.y}");
        // A pointer 20 units to the right is capped at 2 units from the hero.
        Assert.Equal(hero + new Vector2(2, 0), (Vector2)GameObject.Find("CameraPos").transform.position);
        // Malformed pointer lines return an error text instead of null, so they go to Program.play
        // directly.
        Assert.Equal("unknown word: @1", Program.play("@1"));
        Assert.Equal("unknown word: @a,1", Program.play("@a,1"));
    }

    [Fact]
    public void ctrlBackquoteTogglesTheDebuggerOverlayAndTheCursorIsDrawnAtThePointer()
    {
        Play.start();
        Debug.Log("hello from the log");
        Play.line("@3,4");
        Assert.Contains("texture cursor at (-29.0, -28.0)", GUI.drawn);
        Assert.DoesNotContain(GUI.drawn, d => d.Contains("hello from the log"));
        // BackQuote alone leaves the overlay hidden; only LeftControl with BackQuote toggles it.
        Play.line("BackQuote");
        Play.line("x1");
        Assert.DoesNotContain(GUI.drawn, d => d.Contains("hello from the log"));
        Play.line("LeftControl BackQuote");
        Assert.Contains(GUI.drawn, d => d.Contains("hello from the log"));
        Play.line("LeftControl");
        Play.line("LeftControl BackQuote");
        Assert.DoesNotContain(GUI.drawn, d => d.Contains("hello from the log"));
    }
}
