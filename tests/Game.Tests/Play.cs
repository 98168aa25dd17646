// Starts a scene of the example as the game would be started, and plays typed lines through the example's host.
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static void start(string scene = "Dungeon", int seed = 1)
    {
        Host.Reset();
        UnityEngine.Random.InitState(seed);
        Scenes.registerAll();
        Host.LoadScene(Scenes.Prefix + " " + scene);
    }

    // a typed line, as the example takes it
    public static void line(string typed) => Assert.Null(Program.play(typed));

    public static GameObject hero => GameObject.Find("hero1");
    public static T find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    public static string text(string name) => GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;

    // runs frames until the condition holds; fails after the limit
    public static void until(System.Func<bool> condition, int frames = 2000)
    {
        for (int i = 0; i < frames && !condition(); i++) Host.Step();
        Assert.True(condition(), "condition not reached in " + frames + " frames");
    }
}
