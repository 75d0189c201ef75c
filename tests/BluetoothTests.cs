using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Finding, connecting, naming, grouping and commanding the lights (LightsManager, Device, LibBluetooth),
/// through the player with light sets put in range.
/// </summary>
public class BluetoothTests
{
    const string Two = "light iSparkle-1 AA:BB:CC:00:00:01\nlight iSparkle-2 aa:bb:cc:00:00:02\n";
    const string Panel = "Canvas/LightsManager/DevicesPanel";
    const string Rows = Panel + "/TabLights/Lights";
    const string Count = "screen " + Panel + "/Bar/Count\n";
    const string Groups = Panel + "/TabGroups/Groups";
    const string Service = "6e400001-b5a3-f393-e0a9-e50e24dcca9e", Read = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";

    /// <summary>
    /// The two spaces before "lights" are part of the label text and must match exactly.
    /// </summary>
    static string Counted(int n) { return "Count \"" + n + "  lights connected\""; }

    static string[] Writes(string output, string id)
    {
        // Output lines look like "aa:bb:cc:00:00:01 <- 00PT1111001010010"; cutting off the id and
        // its four-character " <- " leaves the bare command.
        return output.Split('\n').Where(l => l.StartsWith(id + " <- ")).Select(l => l.Substring(id.Length + 4)).ToArray();
    }

    [Fact]
    public void FirstSightingNamesAndStoresTheLightsAndTheRecheckConnectsThem()
    {
        string prefs = PlayerRun.NewPrefs();
        // Phone-X is also in range, but only the two iSparkle rows are expected in the dumps.
        string run = PlayerRun.Run(PlayerRun.Code + Two + "light Phone-X aa:bb:cc:00:00:03\nwait 1\nscreen " + Rows + "\n" + Count +
            "wait 6\nscreen " + Rows + "\n" + Count, prefs);
        // Each Rows dump starts with a "Lights" line, so three parts means two dumps: the first
        // taken after 1 s, the second after 6 s more.
        string[] parts = run.Split("Lights\n");
        Assert.Equal(3, parts.Length);
        // At first sighting the row is listed under "iSparkle 1" rather than the advertised
        // "iSparkle-1", with no Connected mark, while the count is still 0.
        Assert.Contains("  LightItem_new(Clone)\n    Name \"iSparkle 1\"\n    Check [button]\n      Mark\n    Edit", parts[1]);
        Assert.Contains("    Name \"iSparkle 2\"\n    Check [button]\n      Mark\n    Edit", parts[1]);
        Assert.Contains(Counted(0), parts[1]);
        // After the recheck both rows carry a Connected line and the count reaches 2.
        Assert.Equal(2, Regex.Matches(parts[2], "Connected\n").Count);
        Assert.Equal(2, Regex.Matches(parts[2], "LightItem_new").Count);
        Assert.Contains(Counted(2), parts[2]);

        // Stored names: after a restart the second light is seen first and keeps its name.
        string again = PlayerRun.Run("light iSparkle-2 aa:bb:cc:00:00:02\nwait 1\nscreen " + Rows, prefs);
        // Had names been handed out by order of sighting, this light would now appear as "iSparkle
        // 1", which the next assertion rules out.
        Assert.Contains("Name \"iSparkle 2\"", again);
        Assert.DoesNotContain("iSparkle 1", again);
    }

    [Fact]
    public void TappedRowDisconnectsStaysSoAndConnectsOnTheSecondTap()
    {
        // Row 0 is tapped once the lights are connected, checked again 11 s later, then tapped a
        // second time.
        string row = "screen " + Rows + "/0\n", tap = "tap " + Rows + "/0/Check\n";
        string run = PlayerRun.Run(PlayerRun.Code + Two + "wait 7\n" + tap + "wait 1\n" + row + "wait 11\n" + Count + tap + "wait 1\n" + row + Count);
        // Each row dump begins with the item's clone name, so parts[1] and parts[2] are the dumps
        // after the first and second tap.
        string[] parts = run.Split("LightItem_new(Clone)\n");
        // After the first tap Mark is followed directly by Edit with no Connected line, and the
        // count of 1 taken 11 s later shows the light stayed off.
        Assert.Contains("  Check [button]\n    Mark\n  Edit", parts[1]);
        Assert.Contains(Counted(1), parts[1]);
        Assert.Contains("  Check [button]\n    Mark\n    Connected\n", parts[2]);
        Assert.Contains(Counted(2), parts[2]);
    }

    [Fact]
    public void LightResumedInANewSessionAndTappedOffIsNoLongerSavedAsConnected()
    {
        // The first run connects the light; the second starts without the code and taps the row
        // off after the light has been resumed.
        string prefs = PlayerRun.NewPrefs(), one = "light iSparkle-1 aa:bb:cc:00:00:01\nwait 7\n";
        PlayerRun.Run(PlayerRun.Code + one, prefs);
        PlayerRun.Run(one + "tap " + Rows + "/0/Check\nwait 1", prefs);
        // The prefs file is a JSON object whose "Connected" entry is itself a JSON string, parsed
        // here as text.
        string saved = JsonDocument.Parse(File.ReadAllText(prefs)).RootElement.GetProperty("Connected").GetString();
        Assert.Equal("{\"lights\":[]}", saved);
    }

    [Fact]
    public void AllLightsConnectsEveryTappedOffLightThenGoesOff()
    {
        // Both rows are tapped off first, so AllLights has two lights to turn back on.
        string all = "tap " + Panel + "/TabLights/AllLights\n", rowsOff = "tap " + Rows + "/0/Check\ntap " + Rows + "/1/Check\n";
        string run = PlayerRun.Run(PlayerRun.Code + Two + "wait 7\n" + rowsOff + "wait 2\n" + all + "wait 2\n" + Count +
            "screen " + Panel + "/TabLights/AllLights\n" + all + "wait 2.4\n" + Count);
        // parts[1] holds the count and the AllLights dump after the first AllLights tap, which
        // shows an On line; parts[2] is the count after the second tap.
        string[] parts = run.Split("Count ");
        Assert.StartsWith("\"2  lights", parts[1]);
        Assert.Contains("Label \"All lights\"\n  On\n", parts[1]);
        Assert.StartsWith("\"0  lights", parts[2]);
    }

    [Fact]
    public void BluetoothOffResetsTheRowsAndOnReconnects()
    {
        // Rows are dumped 1 s after Bluetooth goes off; the count 6 s later must still be 0, and
        // only after it is back on do both lights return.
        string run = PlayerRun.Run(PlayerRun.Code + Two + "wait 7\nbluetooth off\nwait 1\nscreen " + Rows + "\nwait 6\n" + Count +
            "bluetooth on\nwait 6\n" + Count);
        // parts[0] covers everything before the first Count line, including the rows dump taken
        // while Bluetooth was off.
        string[] parts = run.Split("Count ");
        Assert.DoesNotContain("Connected", parts[0]);
        Assert.DoesNotContain("Pending", parts[0]);
        Assert.StartsWith("\"0  lights", parts[1]);
        Assert.StartsWith("\"2  lights", parts[2]);
    }

    [Fact]
    public void RenamedLightKeepsItsNameAfterARestart()
    {
        string prefs = PlayerRun.NewPrefs();
        // Row 1 is renamed Porch; the second run puts the same two lights back in range.
        PlayerRun.Run(PlayerRun.Code + Two + "wait 2\ntap " + Rows + "/1/Edit\ntype Canvas/LightsManager/EditLight/Name Porch\n" +
            "tap Canvas/LightsManager/EditLight/Save", prefs);
        string again = PlayerRun.Run(Two + "wait 2\nscreen " + Rows, prefs);
        // One row keeps its first-sighting name and the other shows Porch, so the saved rename
        // replaces "iSparkle 2".
        Assert.Contains("Name \"iSparkle 1\"", again);
        Assert.Contains("Name \"Porch\"", again);
        Assert.DoesNotContain("iSparkle 2", again);
    }

    [Fact]
    public void GroupIsMadeConnectedAsOneRenamedAndDeleted()
    {
        // The script saves an unnamed group, then names it Garden with both lights ticked, taps
        // Connect twice, renames it Yard, cancels a delete and renames it Lawn, and finally
        // deletes it.
        string edit = "Canvas/LightsManager/EditGroup", group = "screen " + Groups + "/0\n", connect = "tap " + Groups + "/0/Connect\n";
        string run = PlayerRun.Run(PlayerRun.Code + Two + "wait 6\ntap " + Panel + "/Tabs/GroupsTab\ntap " + Panel + "/TabGroups/NewGroup\n" +
            "tap " + edit + "/Save\nscreen Canvas/Message\n" +
            "tap " + edit + "/Lights/0/Check\ntap " + edit + "/Lights/1/Check\ntype " + edit + "/Name Garden\ntap " + edit + "/Save\n" +
            connect + "wait 2.4\n" + Count + group + connect + "wait 2\n" + Count + group +
            "tap " + Groups + "/0/Edit\ntype " + edit + "/Name Yard\ntap " + edit + "/Save\n" + group +
            "tap " + Groups + "/0/Edit\ntap " + edit + "/Delete\ntap Canvas/LightsManager/Confirm/Cancel\n" +
            "type " + edit + "/Name Lawn\ntap " + edit + "/Save\n" + group +
            "tap " + Groups + "/0/Edit\ntap " + edit + "/Delete\nscreen Canvas/LightsManager/Confirm/Name\n" +
            "tap Canvas/LightsManager/Confirm/Save\nwait 1\nscreen " + Panel + "/TabGroups");
        string[] parts = run.Split("Count ");
        // Saving with an empty name shows this message on Canvas/Message.
        Assert.Contains("Text \"Please enter a group name\"", parts[0]);
        // After the first Connect tap the count is 0 and the group row has no Connected line;
        // after the second it is 2 with Connected under the icon.
        Assert.StartsWith("\"0  lights", parts[1]);
        Assert.Contains("Name \"Garden\"\n  Connect [button]\n    Icon\n  Open", parts[1]);
        Assert.StartsWith("\"2  lights", parts[2]);
        Assert.Contains("Name \"Garden\"\n  Connect [button]\n    Icon\n    Connected\n", parts[2]);
        // In parts[2] "Lawn" appears twice, once in the group row and once in the confirm dialog's
        // Name, so splitting on it gives three pieces.
        string[] renamed = parts[2].Split("Name \"Lawn\"");
        Assert.Equal(3, renamed.Length); // the row renamed after a cancelled delete, then the confirm dialog
        Assert.Contains("Name \"Yard\"", renamed[0]);
        // After the confirmed delete the groups tab shows the empty notice and no group rows.
        Assert.Contains("NoResults \"No groups found.", renamed[2]);
        Assert.DoesNotContain("Group_Item_new", renamed[2]);
    }

    [Fact]
    public void PatternsScreenSendsPowerPatternsAndBrightness()
    {
        // The twelve writes begin with the three sent on opening the screen, followed by those
        // from the two Power taps, the two patterns and the slider; sequence numbers count up from
        // 00.
        string id = "aa:bb:cc:00:00:01";
        string run = PlayerRun.Run(PlayerRun.Code + Two + "wait 7\ntap Canvas/ViewManager/MenuView/Patterns\nwait 1\n" +
            "tap DeviceView/Power/Toggle\ntap DeviceView/Power/Toggle\nwait 1\n" +
            "set DeviceView Device.chosenPattern 4\nsend DeviceView choosePattern\nwait 1\n" +
            "set DeviceView Device.chosenPattern 2\nsend DeviceView choosePattern\nwait 1\nslide DeviceView/Dimmer/Slider 57\nwait 1\n" +
            "screen DeviceView/Dimmer/Percentage");
        string[] expected = {
            "00PT1111001010010", "01PT0000000000000", "02PW1", "03PW0", "04PW1",
            "05PT1121001000005", "06PT1021001000005", "07PT0000000000000",
            "08PT1111001010010", "09PT0000000000000", "10PT1110501005010", "11PT0000000000000" };
        Assert.Equal(expected, Writes(run, id));
        // Both connected lights receive the same commands with the same sequence numbers, in the
        // same order.
        Assert.Equal(expected, Writes(run, "aa:bb:cc:00:00:02"));
        Assert.Contains("Percentage \"57\"", run);
    }

    [Fact]
    public void TimersAreSentAndStoredAcrossARestart()
    {
        // Timer1 is set to on 07:15 and off 22, Timer2 is activated, and the popup is saved.
        string popup = "DeviceView/TimerPopup/", prefs = PlayerRun.NewPrefs();
        string run = PlayerRun.Run(PlayerRun.Code + "light iSparkle-1 aa:bb:cc:00:00:01\nwait 7\ntap Canvas/ViewManager/MenuView/Patterns\nwait 1\n" +
            "tap DeviceView/Timer\ntap " + popup + "Timer1/OnHours\ntap " + popup + "HoursPicker/H07\n" +
            "tap " + popup + "Timer1/OnMinutes\ntap " + popup + "MinutesPicker/M15\ntap " + popup + "Timer1/OffHours\n" +
            "tap " + popup + "HoursPicker/H22\ntap " + popup + "Timer2/Active\ntap " + popup + "Save\nwait 1", prefs);
        // writes[0] to writes[2] come from opening the screen, so the timer commands start at
        // index 3.
        string[] writes = Writes(run, "aa:bb:cc:00:00:01");
        // The second run reopens the popup from the stored prefs without connecting any light.
        run = PlayerRun.Run("tap Canvas/ViewManager/MenuView/Patterns\nwait 1\ntap DeviceView/Timer\nscreen " + popup + "Timer1", prefs);
        // This command must carry the current year, taken from this process's clock at test time,
        // followed by exactly ten digits.
        Assert.Matches("^03TM1" + DateTime.Now.Year + @"\d{10}$", writes[3]);
        Assert.Equal(new[] { "04SP107152200", "05SP300000000", "06SP400000000" }, writes.Skip(4));
        // The reopened popup shows the hours and minutes picked in the first run.
        Assert.Contains("OnHours [button]\n    Text \"07\"\n  OnMinutes [button]\n    Text \"15\"\n  OffHours [button]\n    Text \"22\"", run);
    }

    [Fact]
    public void OnlyNamesWithThePrefixAreTakenAsLights()
    {
        // One name has the prefix in lower case and the other has it after "My-"; neither is
        // taken, even after AllLights is tapped and the patterns screen opened.
        string run = PlayerRun.Run(PlayerRun.Code + "light isparkle-3 aa:bb:cc:00:00:03\nlight My-iSparkle aa:bb:cc:00:00:04\nwait 7\n" +
            "tap " + Panel + "/TabLights/AllLights\nwait 1\ntap Canvas/ViewManager/MenuView/Patterns\nwait 1\nscreen " + Rows + "\n" + Count);
        // No write lines at all, so neither device was ever commanded.
        Assert.DoesNotContain(" <- ", run);
        Assert.DoesNotContain("LightItem_new", run);
        Assert.Contains(Counted(0), run);
    }

    [Fact]
    public void ReplyEndingInNaDisconnectsTheLightAndItIsConnectedAgain()
    {
        string id = "aa:bb:cc:00:00:01", na = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("00NA"));
        string run = PlayerRun.Run(PlayerRun.Code + "light iSparkle-1 " + id + "\nwait 7\nsend _LibBluetooth _OnNewData {\"id\":\"" + id +
            "\",\"idService\":\"" + Service + "\",\"idCharacteristic\":\"" + Read + "\",\"data\":\"" + na + "\"}\nwait 1\n" +
            "screen " + Rows + "\n" + Count + "wait 5\n" + Count);
        string[] parts = run.Split("Count ");
        // parts[0] is the rows dump 1 s after the reply: no row is connected and the count is 0; 5
        // s later the light is connected again.
        Assert.DoesNotContain("Connected", parts[0]);
        Assert.StartsWith("\"0  lights", parts[1]);
        Assert.StartsWith("\"1  lights", parts[2]);
    }

    [Fact]
    public void NextWriteWaitsUntilTheLightAcknowledgesThePreviousOne()
    {
        // Opening the patterns screen queues three commands at once; each goes out only after the
        // light's reply to the one before, which arrives on the next frame.
        string run = PlayerRun.Run(PlayerRun.Code + "light iSparkle-1 aa:bb:cc:00:00:01\nwait 7\ntap Canvas/ViewManager/MenuView/Patterns\n" +
            Count + Count + Count);
        // Each remaining line must be a write or a Count dump, alternating, which shows that each
        // screen command sees exactly one more write.
        string[] lines = run.Split('\n', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray(); // after the registration
        Assert.Equal(new[] { "<- 00PT1111001010010", "Count", "<- 01PT0000000000000", "Count", "<- 02PW1", "Count" },
            lines.Select(l => l.StartsWith("Count") ? "Count" : l.Substring(l.IndexOf("<-"))));
    }
}
