using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class Scratch
{
    readonly ITestOutputHelper o; public Scratch(ITestOutputHelper o) { this.o = o; }
    [Fact] public void run()
    {
        Application.logMessageReceived += (a, b, c) => o.WriteLine("LOG " + a);
        Play.start("Tutorial");
        Play.until(() => !LevelInfo.Instance.getPaused());
        for (int stage = 0; stage < 18; stage++)
        {
            if (stage > 0) Play.line("D x40");
            Play.line("x10");
            o.WriteLine($"{stage} hero {Play.hero.transform.position} texting {TextManager.Instance.texting} {GameObject.Find("Text")?.GetComponent<UnityEngine.UI.Text>().text}");
        }
    }
}
