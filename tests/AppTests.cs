/*
 * Runs the player as a separate process on scripts of tap, type, wait, notify and screen lines,
 * then checks the text it prints. Tests that share one prefs file run the player more than once,
 * so whatever one run stores is what the next run starts with.
 */
using System.Linq;
using Xunit;

/// <summary>
/// The access-code gate (LoginView) and the inbox feed (NotificationManager), through the player.
/// </summary>
public class AppTests
{
    [Fact]
    public void WrongCodeShowsTheBannerAndKeepsTheGate()
    {
        // Tapping Patterns before logging in is reported on the first output line as blocked by
        // LoginView, and "abcd" is then rejected by the gate.
        string screen = PlayerRun.Run("tap MenuView/Patterns\nwait 1\ntype LoginView/Input abcd\ntap LoginView/Continue\nwait 1\nscreen Canvas");
        Assert.StartsWith("! MenuView/Patterns is under LoginView", screen);
        Assert.DoesNotContain("DeviceView", screen);
        Assert.Contains("Text \"Wrong password\"", screen);
        Assert.Contains("  LoginView", screen);
        Assert.DoesNotContain("device registered", screen);
    }

    [Fact]
    public void AcceptedCodeInAnyCaseRegistersAndSkipsTheGateAndTutorialLater()
    {
        string prefs = PlayerRun.NewPrefs();
        string first = PlayerRun.Run("screen Canvas\ntype LoginView/Input NiEk\ntap LoginView/Continue\nscreen Canvas", prefs);
        Assert.Contains("device registered: store=Retailer D", first);
        Assert.Contains("  TutorialView", first);
        // Splitting gives two pieces only if the indented LoginView line appears exactly once: it
        // is in the first dump and gone from the one taken after the mixed-case code.
        Assert.Equal(2, first.Split("  LoginView").Length);

        string second = PlayerRun.Run("screen Canvas", prefs);
        Assert.DoesNotContain("LoginView", second);
        Assert.DoesNotContain("TutorialView", second);
        Assert.Contains("Count \"0  lights connected\"", second);
    }

    [Fact]
    public void InboxShowsTheWelcomeThenTheMessagesDeliveredAfterTheGate()
    {
        string prefs = PlayerRun.NewPrefs();
        // The first notification arrives while the gate is still up, so the inbox below holds only
        // the welcome and the two messages sent after the code.
        PlayerRun.Run("notify Before the code\n" + PlayerRun.Code + "notify Lights sale", prefs);
        PlayerRun.Run("notify Second start", prefs);

        string inbox = PlayerRun.Run("tap MenuView/Inbox\nscreen InboxView/Layout", prefs);
        // Rows are the Message lines at a four-space indent in the Layout dump.
        string[] rows = inbox.Split('\n').Where(l => l.StartsWith("    Message ")).ToArray();
        Assert.Equal(3, rows.Length);
        Assert.StartsWith("    Message \"Welcome to iSparkle™!", rows[0]);
        Assert.Equal("    Message \"Lights sale\"", rows[1]);
        Assert.Equal("    Message \"Second start\"", rows[2]);
    }
}
