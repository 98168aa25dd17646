using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void timerFollowsLevelTimeWhileNotPaused()
    {
        Play.start();
        Play.until(() => !LevelInfo.Instance.getPaused());
        Play.line("x60");
        float time = LevelInfo.Instance.time;
        Assert.True(time > 1f);
        Assert.Equal($"00:{(int)time:00}:{(int)((time - (int)time) * 60):00}", Play.text("Timer"));
        LevelInfo.Instance.pauseGame();
        Play.line("x20");
        Assert.Equal(time, LevelInfo.Instance.time);
    }
}
