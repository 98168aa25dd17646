/*
 * Holds the game's dialogue and tip text as static data with no behaviour. TutorialText and
 * DevText are jagged arrays in which each inner array is one scenario's ordered sentences. That is
 * the string[] shape TextManager.setSentences takes. startText then types it out one letter at a
 * time, and Fire1 advances it sentence by sentence. The single tip strings and GenericTips sit
 * beside them for situational and general hints.
 */
using UnityEngine;

/// <summary>
/// Scenarios are picked by array position, so the order of the inner arrays matters.
/// TutorialText[3], for instance, is the locked-door and shooting lesson, and inserting a scenario
/// earlier would shift every index after it. The fields are static and initialised once, so there
/// is nothing to construct.
/// </summary>
public static class TextRepository
{
    //text for the different scenarios in the tutorial
    public static string[][] TutorialText = new string[][] {
    new string[] { "Hello there! Did it work? Hello?",
                   "Hmm.. no way to tell if this is getting through.",
                   "Hey! If you can hear me, you should find yourself in a room with a hallway to your right.",
                   "Use WASD to walk through it."},
    new string[] { "Wait! There's a patrol guard in this room.",
                   "Try to make it to the door to the right without him noticing you."},
    new string[] { "Find a path that avoids the patrol guard's line of sight."},
    new string[] {"Oh, wait. The doors will be locked.",
                  "You’ll have to defeat all the guards for the doors to open.",
                  "Remember your training. LEFT-CLICK to shoot. R to reload."},
    new string[] {"Is he dead yet? If he's dead, the doors should've opened.",
                  "After taking down an enemy, you gain their life essence.",
                  "Your life essence total is displayed under the minimap.",
                  "Later, you'll be able to use their life essence to make yourself stronger."},
    new string[] { "I don’t think there’s any cover in this next room…",
                   "But you can make your own.",
                   "Hold RIGHT CLICK on the crates and move them in front of you."},
    new string[] { "Hold RIGHT CLICK on the crates and make your own cover."},
    new string[] { "They should be getting here any second..." },
    new string[] { "Up top! There should be an explosive barrel!",
                   "Hold RIGHT CLICK to fling it into the guards!"},
    new string[] { "Good work. Taking advantage of your surroundings will give you the edge in a fight.",
                   "Anyway, I think you can keep going now." },
    new string[] { "Okay, there should be a wall up ahead.",
                   "Shouldn't be a problem for you, though.",
                   "You should be able to teleport right through them.",
                   "Use F to teleport towards your cursor." },
    new string[] { "No cover in this room...",
                   "But your weapon has a special ability.",
                   "Press Q to send an exploding laser into that group of guards." },
    new string[] { "Press Q to send an exploding laser into that group of guards." },
    new string[] { "Good job! Using your teleport or weapon ability costs mana.",
                   "You can replenish your mana by killing enemies.",
                   "You can keep track of how much mana you have with the bar at the bottom of the screen.",
                   "Anyway, you've gained enough essence to unlock a new skill.",
                   "There are three skill trees for you to choose from - resolve, power, and agility.",
                   "Press B to pull up the upgrades screen." },
    new string[] { "Press B to access the upgrades screen.",
                   "There are three skill trees to choose from - resolve, power, and agility." },
    new string[] { "Now if you keep going, you should find yourself...",
                   "... ...at a dead end.",
                   "Right... sorry, bud. I seem to have mixed up my directions.",
                   "You could walk all the way back, Or you could save some time and teleport back.",
                   "Press 1 to teleport back to the start."
    },
    new string[] { "Hah, sorry to waste your time... totally wasn't planned.",
                   "The correct hallway should be the LEFT one." },
    new string[] { "There should be a staircase tile up ahead. It'll take you to the next floor.",
                   "Try to get to the highest floor possible by taking these staircase tiles.",
                   "Oh, and try your best not to set off the alarm...",
                   "Good luck, my student." }
};
    //text for the devRoom
    public static string[][] DevText = new string[][] {
    new string[] { "Congrats! You've reached the end of the game (so far).",
                   "This game is currently in early development, so hopefully there's a lot more to come.",
                   "For now, you can try to get to the highest floor possible.",
                   "Check back on updates.example for regular updates :D"},
};
    //tips repeated when certain situations are reached
        public static string RecallTip = "To save time, you can press '1' to teleport back to the start";
        /// <summary>
        /// TeleportTip, like RecallTip beside it, is a single string rather than an array. To show
        /// it through TextManager it would need wrapping in a one-element array such as new
        /// string[] { TeleportTip }, since setSentences takes string[].
        /// </summary>
        public static string TeleportTip = "In a fight, you can press 'F' to teleport and reposition";
        /// <summary>
        /// The key named here ('B') repeats the binding in the tutorial scenario that tells the
        /// player to open the upgrades screen, so changing that control means editing both texts.
        /// </summary>
        public static string UpgradeTip = "You have a lot of essence - press 'B' to spend it";
        /// <summary>
        /// 'Q' likewise matches the weapon-ability lines in TutorialText. These tip texts are
        /// literal copies and are not built from any key setting, so they do not follow a rebinding
        /// on their own.
        /// </summary>
        public static string AbilityTip = "You can press 'Q' to use your weapon ability";
        // generic tips that can be shown any time
        public static string[] GenericTips = new string[] {"Your teleport ability teleports you to where your cursor ends up - not where it used to be.",
                                                    ""};

}
