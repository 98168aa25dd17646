// The example host: does the Unity player's part for the game's scripts. It builds the scene, turns each typed line into
// input for some frames and prints what the screen shows.
//
// A line holds words, in any order:  KEY ...  (held keys: W A S D F Q R B P X I Escape Alpha1 LeftControl BackQuote ...,
// Mouse0 = left button, Mouse1 = right button)   @X,Y  (the pointer, in world units)   xN  (run N frames of 0.02 s; default 1).
// Or a UI action on what the screen shows, as Unity's event system would deliver it: "click NAME", "hover NAME", "leave NAME",
// "slide NAME VALUE" (a slider moved to VALUE).
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        // args[1] is the random seed, 1 by default, so a run with the same input repeats. A
        // non-numeric seed throws.
        UnityEngine.Random.InitState(args.Length > 1 ? int.Parse(args[1]) : 1);
        Scenes.registerAll();
        // args[0] is the scene name after the prefix, "Dungeon" by default.
        Host.LoadScene(Scenes.Prefix + " " + (args.Length > 0 ? args[0] : "Dungeon"));
        Console.WriteLine(screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Blank lines are skipped before play, which reads words[0] and would fail on an empty
            // line.
            if (line.Trim().Length == 0) continue;
            string error = play(line);
            // On an error only the message is printed, and the screen is not redrawn.
            Console.WriteLine(error ?? screen());
        }
    }

    // runs one typed line; returns an error message, or null
    public static string play(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (new[] { "click", "hover", "leave", "slide" }.Contains(words[0]))
        {
            bool slide = words[0] == "slide";
            // For slide the last word is the value, so names may hold spaces: "slide Music Volume
            // 0.5" gives the name "Music Volume".
            string name = string.Join(" ", words.Skip(1).Take(words.Length - (slide ? 2 : 1)));
            GameObject target = find(name);
            if (target == null) return "no " + name + " on the screen";
            Host.Hold();
            SkillButton skill = target.GetComponent<SkillButton>();
            if (slide)
            {
                if (!float.TryParse(words.Last(), NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) return "no value to slide " + name + " to";
                target.GetComponent<Slider>().value = value;
            }
            else if (words[0] == "hover") skill?.onHover();
            else if (words[0] == "leave") skill?.onLeave();
            else if (skill != null) skill.onClick();
            else target.GetComponent<Button>()?.onClick.Invoke();
            // A UI action always runs exactly one frame.
            Host.Step();
            return null;
        }
        int frames = 1;
        var keys = new System.Collections.Generic.List<KeyCode>();
        foreach (string word in words)
        {
            if (word.StartsWith("@"))
            {
                string[] xy = word.Substring(1).Split(',');
                // The invariant culture makes "1.5" parse the same under any locale.
                if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                    || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) return "unknown word: " + word;
                Host.Point(new Vector2(x, y));
            }
            else if (word.Length > 1 && word[0] == 'x' && int.TryParse(word.Substring(1), out int n)) frames = n;
            else if (Enum.TryParse(word, true, out KeyCode key)) keys.Add(key);
            else return "unknown word: " + word;
        }
        Host.Hold(keys.ToArray());
        Host.Step(frames);
        return null;
    }

    // a UI object showing on the screen, by name, under the canvas first
    static GameObject find(string name)
    {
        GameObject canvas = GameObject.Find("Canvas");
        // GetComponentsInChildren skips inactive objects, so a hidden page's controls are not
        // found this way.
        Transform found = canvas == null ? null : canvas.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == name);
        return found != null ? found.gameObject : GameObject.Find(name);
    }

    static string text(string name)
    {
        GameObject go = GameObject.Find(name);
        // Blank lines inside a text are folded to ", " to keep it on one output line.
        return go == null ? "-" : go.GetComponent<Text>().text.Replace("\n\n", ", ");
    }

    // what the screen shows
    public static string screen()
    {
        var lines = new System.Collections.Generic.List<string> { "scene: " + SceneManager.GetActiveScene().name };
        LevelInfo level = LevelInfo.Instance;
        GameObject hero = GameObject.Find("hero1");
        if (level != null)
            lines.Add($"time {text("Timer")} | {text("StatusBar")} | ammo {text("Ammo")} | health {level.getPlayerHealth()} | force {level.getForceBar():F0} | floor {level.getFloor()} | paused {level.getPaused()}");
        GameObject music = GameObject.Find("Music");
        if (music != null) lines.Add("music volume " + music.GetComponent<AudioSource>().volume.ToString("0.##", CultureInfo.InvariantCulture));
        if (hero != null) lines.Add("hero at " + (Vector2)hero.transform.position);
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas != null)
            foreach (Text t in canvas.GetComponentsInChildren<Text>())
                if (t.text.Length > 0 && !new[] { "Timer", "StatusBar", "Ammo" }.Contains(t.name)) lines.Add($"  [{t.name}] {t.text}");
        // Each GUI drawing is cut to its first six lines, joined by " / ".
        foreach (string drawn in GUI.drawn) lines.Add("  gui: " + drawn.Split('\n').Take(6).Aggregate((a, b) => a + " / " + b));
        return string.Join(Environment.NewLine, lines);
    }
}
