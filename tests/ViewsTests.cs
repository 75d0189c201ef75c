/*
 * These tests drive the player with scripts of tap, type, slide, wait and screen commands and
 * check the printed screens in its output. Screens cuts that output into top-level blocks and
 * keeps the ones for a given root, and the assertions then match exact indented text. The menu
 * theory opens one entry, goes back, and checks the view, the side menu title and its Mark. The
 * custom pattern test reuses one prefs store across two runs, so the second run can only see what
 * the first saved.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// The menu and its views, custom patterns, the inbox and the tutorial, through the player as a user works them.
/// </summary>
public class ViewsTests
{
    /// <summary>
    /// The printed screens of a run whose first line is <paramref name="root"/>, in order (a screen is a line at
    /// column 0 with the indented lines under it).
    /// </summary>
    static List<string> Screens(string output, string root)
    {
        var blocks = new List<string>();
        // Carriage returns are removed first, so output with Windows line endings splits the same
        // as output with bare newlines.
        foreach (string line in output.Replace("\r", "").Split('\n'))
        {
            if (line.Length == 0) continue;
            // A line at column 0 starts a new block, and indented lines join the last block. The
            // Count check keeps a leading indented line from being dropped. For example, "A\n
            // b\nC" gives "A\n  b\n" and "C\n".
            if (!line.StartsWith(" ") || blocks.Count == 0) blocks.Add(line + "\n");
            else blocks[blocks.Count - 1] += line + "\n";
        }
        // The root must be followed by a newline or a space, so "Patterns" matches "Patterns\n" or
        // "Patterns [button]" but not "PatternsView".
        return blocks.Where(b => b.StartsWith(root + "\n") || b.StartsWith(root + " ")).ToList();
    }

    /// <summary>
    /// Each row gives the menu entry, its view, text the opened view must contain, and the side
    /// menu title expected while it is open. That title is empty for Inbox, About, Faq and
    /// UserGuide.
    /// </summary>
    [Theory]
    [InlineData("Devices", "SearchBLEDevicesView", "DevicesCounter \"0\"", "Devices")]
    [InlineData("Patterns", "DeviceView", "Percentage \"100\"", "Patterns")]
    [InlineData("Music", "MusicView", "AppMusic \"iSparkle Music\"", "Music")]
    [InlineData("Voice", "MicrophoneView", "Listening \"Microphone is listening\"", "Voice")]
    [InlineData("Inbox", "InboxView", "Title \"INBOX\"", "")]
    [InlineData("About", "AboutView", "Back [button]", "")]
    [InlineData("Faq", "FaqView", "Content \"<b>On what mobile devices can I install the iSparkle™ app?</b>\\n", "")]
    [InlineData("UserGuide", "UserGuideView", "Content \"<b>Follow these instructions to use your iSparkle™ lightsets", "")]
    public void MenuEntryOpensItsViewAndBackReturnsToTheClearedMenu(string entry, string view, string startText, string title)
    {
        // The side menu is printed twice, once with the view open and once after Back. The view
        // itself is printed once, and the second dump is rooted at ViewManager.
        string output = PlayerRun.Run(PlayerRun.Code +
            "tap MenuView/" + entry + "\nwait 0.3\nscreen " + view + "\nscreen Canvas/SideMenu\n" +
            "tap " + view + "/Back\nwait 0.2\nscreen Canvas/ViewManager\nscreen Canvas/SideMenu");

        string opened = Screens(output, view).Single();
        Assert.Contains(startText, opened);
        List<string> sideMenu = Screens(output, "SideMenu");
        Assert.Equal(2, sideMenu.Count);
        Assert.Contains("  Title \"" + title + "\"\n", sideMenu[0]);
        // Only the opened entry is marked.
        Assert.Contains("\n    " + entry + "\n      Mark\n", sideMenu[0]);
        // Exactly one line in the open side menu may be Mark, so no other entry is marked.
        Assert.Single(sideMenu[0].Split('\n'), l => l.Trim() == "Mark");

        // After Back, the view manager holds MenuView and no trace of the closed view.
        string menu = Screens(output, "ViewManager").Single();
        Assert.DoesNotContain(view, menu);
        Assert.Contains("  MenuView\n", menu);
        Assert.Contains("Faq [button]\n      Label \"FAQ\"", menu);
        // Back clears both the side menu title and the entry's mark.
        Assert.Contains("  Title \"\"\n", sideMenu[1]);
        Assert.DoesNotContain("Mark", sideMenu[1]);
    }

    [Fact]
    public void CustomPatternBuiltFromTwoBehavioursIsSavedListedAndKeptAfterARestart()
    {
        // The same prefs go to both runs, so the restart below reads what this run saved.
        string prefs = PlayerRun.NewPrefs();
        const string open = "tap MenuView/Devices\ntap SearchBLEDevicesView/CustomPatterns\nwait 0.1\n";
        const string popup = "CustomPatternsView/PopUpNewBehaviour/";
        string output = PlayerRun.Run(PlayerRun.Code + open +
            "screen Canvas/SideMenu/Title\n" +
            "tap CustomPatternsView/NewPattern\n" +
            "type CustomPatternsView/PopUpNewPattern/PatternName Evening sparkle\n" +
            "tap CustomPatternsView/PopUpNewPattern/NewBehaviour\n" +
            // Add with nothing chosen adds no behaviour and leaves the popup open.
            "tap " + popup + "Add\n" +
            "screen CustomPatternsView\n" +
            "tap " + popup + "LightsType\ntap " + popup + "ComboLightsType/Color\n" +
            "tap " + popup + "PatternType\ntap " + popup + "ComboPatternType/Flashing\n" +
            "slide " + popup + "SliderHigh 80.6\nslide " + popup + "SliderLow 20\n" +
            "type " + popup + "HighDuration 5\n" +
            "screen CustomPatternsView/PopUpNewBehaviour\n" +
            "tap " + popup + "Add\n" +
            "tap CustomPatternsView/PopUpNewPattern/NewBehaviour\n" +
            "tap " + popup + "LightsType\ntap " + popup + "ComboLightsType/White\n" +
            "tap " + popup + "PatternType\ntap " + popup + "ComboPatternType/Fading\n" +
            "tap " + popup + "Add\n" +
            "screen CustomPatternsView\n" +
            "tap CustomPatternsView/PopUpNewPattern/Save\nwait 0.1\n" +
            "screen CustomPatternsView", prefs);

        Assert.Contains("Title \"Custom Patterns\"", output);
        List<string> screens = Screens(output, "CustomPatternsView");
        // There are three dumps: after the empty Add, after both behaviours are added, and after
        // Save.
        Assert.Equal(3, screens.Count);
        Assert.DoesNotContain("BehaviourItem", screens[0]);
        Assert.Contains("  PopUpNewBehaviour\n    LightsType [button]\n      Label \"Select\"", screens[0]);

        string chosen = Screens(output, "PopUpNewBehaviour").Single();
        Assert.Contains("LightsType [button]\n    Label \"Color\"", chosen);
        Assert.Contains("PatternType [button]\n    Label \"Flashing\"", chosen);
        // A slider value of 80.6 is shown as "80", so the fraction is dropped rather than rounded,
        // which would give 81.
        Assert.Contains("HighPercentage \"80\"", chosen);
        Assert.Contains("LowPercentage \"20\"", chosen);

        // Behaviours are titled by the order they were added, Action 1 then Action 2.
        Assert.Contains("BehaviourItem(Clone)\n        Title \"Action 1\"\n      BehaviourItem(Clone)\n        Title \"Action 2\"\n", screens[1]);
        Assert.DoesNotContain("PopUpNewBehaviour", screens[1]);

        Assert.DoesNotContain("PopUpNewPattern", screens[2]);
        Assert.Contains("  Patterns\n    PatternItem(Clone) [button]\n      Title \"Evening sparkle\"\n", screens[2]);

        string restarted = Screens(PlayerRun.Run(open + "screen CustomPatternsView/Patterns", prefs), "Patterns").Single();
        // After the restart, the list must hold exactly the one saved pattern, and nothing else is
        // listed.
        Assert.Equal("Patterns\n  PatternItem(Clone) [button]\n    Title \"Evening sparkle\"\n", restarted);
    }

    [Fact]
    public void TutorialStepsThroughEveryStepAndCloses()
    {
        // steps and texts are parallel arrays, so texts[i] is the text of steps[i].
        string[] steps = { "Bluetooth", "OnOffLights", "ChangeName", "NewGroup", "EditGroup", "Patterns", "Music", "Voice", "Inbox", "Faq", "About" };
        string[] texts = { "Turn on Bluetooth®", "Connect / Disconnect lights", "Change their names", "Create a new group of lights",
            "Edit groups", "Choose patterns, change colour, brightness and setup a timer",
            "Make the lights flash with the rhythm of the music", "Make the lights flash with the rhythm of ypur voice",
            "Check incoming messages from iSparkle", "FAQ", "About us" };

        string script = "screen Canvas/TutorialView\n";
        // Next is tapped on every step but the last, and About is closed instead. That gives
        // eleven dumps: the first screen plus one after each of the ten Next taps.
        for (int i = 0; i < steps.Length - 1; i++)
            script += "tap Canvas/TutorialView/" + steps[i] + "/Next\nscreen Canvas/TutorialView\n";
        script += "tap Canvas/TutorialView/About/Close\nscreen Canvas";
        string output = PlayerRun.Run(PlayerRun.Code + script);

        List<string> shown = Screens(output, "TutorialView");
        Assert.Equal(steps.Length, shown.Count);
        for (int i = 0; i < steps.Length; i++)
        {
            // One step at a time, with its text.
            string[] lines = shown[i].Split('\n');
            // lines[0] is the TutorialView root, so lines[1] is the step shown and lines[2] its
            // text.
            Assert.Equal("  " + steps[i], lines[1]);
            Assert.Equal("    Text \"" + texts[i] + "\"", lines[2]);
            // Only one line sits at indent 2, so exactly one step is visible at a time.
            Assert.Single(lines, l => l.StartsWith("  ") && !l.StartsWith("   "));
        }
        string canvas = Screens(output, "Canvas").Single();
        Assert.DoesNotContain("TutorialView", canvas);
        // Once the tutorial is closed it is gone from Canvas, and the menu is showing under
        // ViewManager.
        Assert.Contains("  ViewManager\n    MenuView\n", canvas);
    }
}
