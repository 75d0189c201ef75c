using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Sound: the app's song collection (Music, Add songs), song playback and voice light shows through the player,
/// and LibMusic's calls to the music plugin stand-in.
/// </summary>
public class SoundTests
{
    /// <summary>
    /// Only this light's writes are read by FadeLevels.
    /// </summary>
    const string Light = "aa:bb:cc:00:00:01";
    /// <summary>
    /// The 12 s wait lets the light connect before any show starts.
    /// </summary>
    const string ConnectLight = "light iSparkle-1 " + Light + "\nwait 12\n";
    const string OpenMusic = "send ViewManager/MenuView openView MusicView\nwait 1\n";
    // Ticks the first two rows of Add songs (the folder's two songs, in file name order) and goes back.
    const string AddTwoSongs = "tap MusicView/Songs/Library/AddSongs\nwait 1\nscreen MusicList\n"
        + "tap MusicList/Songs/0/Pick\ntap MusicList/Songs/1/Pick\ntap MusicList/Back\nwait 1\n";

    /// <summary>A 16-bit mono WAV: a square wave of each (level, seconds) in turn.</summary>
    static void WriteWav(string path, int rate, params (double level, double seconds)[] parts)
    {
        // Each part restarts i at 0, so every part begins on the positive half of the wave.
        var samples = new List<short>();
        foreach (var (level, seconds) in parts)
            for (int i = 0; i < (int)(rate * seconds); i++)
                samples.Add((short)((i / 20 % 2 == 0 ? level : -level) * 32767));
        using (var w = new BinaryWriter(File.Create(path)))
        {
            // BinaryWriter.Write(char[]) writes the bare bytes with no length prefix, as the RIFF
            // tags need; the RIFF size is 36 header bytes plus the data bytes.
            w.Write("RIFF".ToCharArray()); w.Write(36 + samples.Count * 2); w.Write("WAVEfmt ".ToCharArray());
            // The fmt chunk is 16 bytes long: PCM format 1, one channel, the sample rate, a byte
            // rate of rate * 2, a block align of 2 and 16 bits per sample.
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(samples.Count * 2);
            foreach (short s in samples) w.Write(s);
        }
    }

    /// <summary>A music folder: a WAV loud 2 s, quiet 2 s, loud 2 s; a 2 s MP3 tune; and an .ogg file.</summary>
    static string MusicFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "music-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // At 8000 Hz each 2 s part is 16000 samples, 48000 in all, giving the 6 s duration
        // asserted later.
        WriteWav(Path.Combine(dir, "Band - Loud Quiet.wav"), 8000, (0.8, 2), (0.05, 2), (0.8, 2));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "Tune.mp3"), Path.Combine(dir, "Tune.mp3"));
        // This file starts with the Ogg tag but holds nothing playable; it is listed by the plugin
        // yet fails to load.
        File.WriteAllBytes(Path.Combine(dir, "Elsewhere.ogg"), new byte[] { (byte)'O', (byte)'g', (byte)'g', (byte)'S', 0, 2, 0, 0 });
        return dir;
    }

    /// <summary>The brightness levels (next level of each fade) that the light printed, per part of the output
    /// between the lines that start with marker.</summary>
    static List<List<string>> FadeLevels(string output, string marker)
    {
        // The list starts with one part, so parts[0] holds the fades before the first marker line.
        var parts = new List<List<string>> { new List<string>() };
        // Captures two digits at a fixed place in the light's PT commands; the pattern is anchored
        // to the light id, so other lines never match.
        var fade = new Regex("^" + Regex.Escape(Light) + @" <- \d\dPT1[01]1\d\d000(\d\d)099$");
        foreach (string line in output.Split('\n'))
        {
            // A marker line opens a new part before it is matched, so each part holds the fades
            // after its marker.
            if (line.StartsWith(marker)) parts.Add(new List<string>());
            // TrimEnd strips a trailing carriage return that would break the $ anchor.
            Match m = fade.Match(line.TrimEnd());
            if (m.Success) parts[parts.Count - 1].Add(m.Groups[1].Value);
        }
        return parts;
    }

    [Fact]
    public void AddSongsPutsTickedSongsInTheCollectionForGood()
    {
        string music = MusicFolder(), prefs = PlayerRun.NewPrefs();
        // The first run opens Music, dumps the collection, adds two songs through MusicList and
        // dumps the collection again.
        string first = PlayerRun.Run(PlayerRun.Code + OpenMusic + "screen MusicView/Songs\n" + AddTwoSongs + "screen MusicView/Songs", prefs, music);
        // parts[0] is the output before the MusicList dump; parts[1] is that dump and everything
        // after it.
        string[] parts = first.Split("\nMusicList\n");
        Assert.Contains("AppSong1", parts[0]);
        Assert.DoesNotContain("Loud Quiet", parts[0]);
        // The escaped "\n" is the literal text in the dump between the bold title and the artist;
        // Tune has no " - " in its file name, so it shows as Unknown.
        Assert.Contains("Loud Quiet</b>\\nBand\"", parts[1]);
        Assert.Contains("Tune</b>\\nUnknown\"", parts[1]);
        // Only the final collection dump has "Songs" as a top-level line, since MusicList's Songs
        // child is indented.
        Assert.Contains("Loud Quiet</b>", parts[1].Split("\nSongs\n")[1]);
        Assert.Contains("Tune</b>", parts[1].Split("\nSongs\n")[1]);
        Assert.DoesNotContain("Elsewhere", first);

        // A second run on the same prefs still lists both songs, and the .ogg file never appears.
        string second = PlayerRun.Run(OpenMusic + "screen MusicView/Songs", prefs, music);
        Assert.Contains("Loud Quiet</b>\\nBand\"", second);
        Assert.Contains("Tune</b>", second);
        Assert.DoesNotContain("Elsewhere", second);
    }

    [Fact]
    public void SongFadesFollowLoudAndQuietPassagesAndPlayPauseNextPrevious()
    {
        string music = MusicFolder(), prefs = PlayerRun.NewPrefs();
        // The first run only adds the two songs; the show runs in the second.
        PlayerRun.Run(PlayerRun.Code + OpenMusic + AddTwoSongs, prefs, music);
        const string mark = "screen SongView/Title\n";
        // The song is loud for 2 s, quiet for 2 s; the parts between marks end 0.15 s before each change.
        string output = PlayerRun.Run(ConnectLight + OpenMusic + "tap MusicView/Songs/3/Open\nwait 1.6\n" + mark
            + "wait 0.8\n" + mark + "wait 1\n" + mark + "tap SongView/PlayPause\nwait 0.2\n" + mark + "wait 1\n" + mark
            + "tap SongView/PlayPause\nwait 0.5\n" + mark + "screen SongView\ntap SongView/Next\nwait 0.5\nscreen SongView\n"
            + "tap SongView/Previous\nwait 0.5\nscreen SongView\n" + mark + "background on\nbackground off\nwait 0.5\n" + mark
            + "tap SongView/PlayPause\nwait 0.5\n" + mark, prefs, music);
        // The Title line of each mark is top-level, while Title lines inside full SongView dumps
        // are indented, so only the marks open new parts.
        List<List<string>> levels = FadeLevels(output, "Title \"");
        // Parts 1, 3 and 6 cover transitions (a loud-to-quiet change, a pause and song switching),
        // so they are not checked.
        Assert.NotEmpty(levels[0]);                         // loud
        Assert.All(levels[0], l => Assert.Equal("10", l));
        Assert.NotEmpty(levels[2]);                         // quiet
        Assert.All(levels[2], l => Assert.Equal("00", l));
        Assert.Empty(levels[4]);                            // paused
        Assert.NotEmpty(levels[5]);                         // playing again
        Assert.Empty(levels[7]);                            // paused while the app was in the background
        Assert.NotEmpty(levels[8]);                         // playing again
        // screens[1] to screens[3] are the dumps before Next, after Next and after Previous.
        string[] screens = output.Split("\nSongView\n");
        Assert.Contains("\"<b>Loud Quiet</b>\"", screens[1]);
        Assert.Contains("\"<b>Tune</b>\"", screens[2]);
        Assert.Contains("Previous [button]", screens[2]);
        Assert.Contains("\"<b>Loud Quiet</b>\"", screens[3]);
        Assert.Contains("Next [button]", screens[3]);
    }

    [Fact]
    public void AppSongPlaysInPlaceKeepsLibrarySongsOpenableAndOpensSongView()
    {
        string music = MusicFolder(), prefs = PlayerRun.NewPrefs();
        // AppSong1 is played from its row, row 3 is opened in SongView and left again, and then
        // AppSong1 is opened by tapping its title.
        string output = PlayerRun.Run(PlayerRun.Code + OpenMusic + AddTwoSongs + "tap MusicView/Songs/AppSong1/Play\nscreen MusicView/Songs/AppSong1\n"
            + "tap MusicView/Songs/3/Open\nwait 0.2\nscreen SongView/Title\ntap SongView/Back\n"
            + "tap MusicView/Songs/AppSong1/Title\nwait 0.2\nscreen SongView", prefs, music);
        // Playing in place swaps the row's button to Pause without leaving MusicView.
        Assert.Contains("AppSong1\n  Title \"AppSong1\" [button]\n  Art\n  Pause [button]\n", output);
        Assert.Contains("Title \"<b>Loud Quiet</b>\"", output);
        Assert.Contains("Title \"<b>AppSong1</b>\"", output);
        // The four-space indent matches the Pause control inside the SongView dump, not the one in
        // the row.
        Assert.Contains("    Pause", output);
    }

    [Fact]
    public void VoiceFadesFollowTheMicrophoneAndTheNormalPatternReturns()
    {
        string mic = Path.Combine(Path.GetTempPath(), "mic-" + Guid.NewGuid().ToString("N") + ".wav");
        // Two seconds loud, then three seconds at 0.02, well below the song's quiet level.
        WriteWav(mic, 8000, (0.8, 2), (0.02, 3));
        const string mark = "screen MicrophoneView/Listening\n";
        string output = PlayerRun.Run(PlayerRun.Code + ConnectLight + "send ViewManager/MenuView openView MicrophoneView\nwait 1.6\n" + mark
            + "wait 0.8\n" + mark + "wait 1.4\n" + mark + "tap MicrophoneView/Back\nwait 1\n", null, null, mic);
        List<List<string>> levels = FadeLevels(output, "Listening ");
        Assert.NotEmpty(levels[0]);
        Assert.All(levels[0], l => Assert.Equal("10", l));
        Assert.NotEmpty(levels[2]);
        Assert.All(levels[2], l => Assert.Equal("00", l));
        // Closed: the normal pattern (LightsManager.setPattern), and no fade after it.
        string[] closed = Regex.Split(output.Split("Listening ").Last(), Regex.Escape(Light) + @" <- \d\dPT1111000301003");
        Assert.Equal(2, closed.Length);
        // With marker "-", every fade line after that write lands in part 0, and none is expected.
        Assert.Empty(FadeLevels(closed[1], "-")[0]);
    }

    [Fact]
    public void LibMusicCallsAnswerFromTheFile()
    {
        Engine.Clear();
        string music = MusicFolder();
        StandInSettings.MusicFolder = music;
        try
        {
            LibMusic.Song[] songs = null;
            bool ready = false, ended = false;
            string error = null;
            LibMusic.Instance.onGetSongs += s => songs = s;
            LibMusic.Instance.onReadyToPlay += () => ready = true;
            LibMusic.Instance.onEnd += () => ended = true;
            LibMusic.Instance.onError += e => error = e;
            LibMusic.Instance.getSongs();
            // Ordinal file-name order gives ids 0, 1 and 2; the plugin lists .ogg, unlike the
            // app's Add songs list.
            Assert.Equal(new[] { "Loud Quiet", "Elsewhere", "Tune" }, songs.Select(s => s.title));
            Assert.Equal(new[] { "Band", "Unknown", "Unknown" }, songs.Select(s => s.artist));
            Assert.EndsWith("Tune.mp3", songs[2].path);

            LibMusic.Song wav = songs.First(s => s.title == "Loud Quiet");
            LibMusic.Instance.load(wav.id);
            // The ready message is only seen after a frame runs, not during load.
            Assert.False(ready);
            Engine.Frame();
            Assert.True(ready);
            // 48000 samples / 8000 Hz = 6 s. The amplitude is 0 because nothing is playing yet.
            Assert.Equal(6f, LibMusic.Instance.duration, 2);
            Assert.Equal(0f, LibMusic.Instance.amplitude);

            LibMusic.Instance.play();
            for (int i = 0; i < 20; i++) Engine.Frame();
            // 20 frames give 1 s, inside the first loud part, so the amplitude is the 0.8 level.
            Assert.Equal(1f, LibMusic.Instance.seek, 2);
            Assert.Equal(0.8f, LibMusic.Instance.amplitude, 2);
            // Seeking to 3 s lands in the quiet part: 0.05, then 0.025 at half volume, and 0 when
            // muted.
            LibMusic.Instance.seek = 3f;
            Assert.Equal(0.05f, LibMusic.Instance.amplitude, 2);
            LibMusic.Instance.volume = 0.5f;
            Assert.Equal(0.5f, LibMusic.Instance.volume);
            Assert.Equal(0.025f, LibMusic.Instance.amplitude, 3);
            LibMusic.Instance.mute(true);
            Assert.Equal(0f, LibMusic.Instance.amplitude);
            LibMusic.Instance.pause();
            // Paused time does not advance, so the seek stays at 3 s across the frame.
            Engine.Frame();
            Assert.Equal(3f, LibMusic.Instance.seek, 2);

            ready = false;
            LibMusic.Instance.load(songs.First(s => s.title == "Tune").id);
            Engine.Frame();
            Assert.True(ready);
            Assert.InRange(LibMusic.Instance.duration, 1.9f, 2.3f);
            LibMusic.Instance.mute(false);
            LibMusic.Instance.volume = 1f;
            LibMusic.Instance.play();
            for (int i = 0; i < 10; i++) Engine.Frame();
            // A sine's mean absolute value is 2/π times its peak: 0.5 * 0.637 ≈ 0.32.
            Assert.InRange(LibMusic.Instance.amplitude, 0.25f, 0.4f);   // a sine of peak 0.5
            // Up to 50 more frames (2.5 s) cover the rest of the roughly 2 s tune, after which the
            // end check reports _OnEnd.
            for (int i = 0; i < 50 && !ended; i++) Engine.Frame();
            Assert.True(ended);

            LibMusic.Instance.load(songs.First(s => s.title == "Elsewhere").id);
            Engine.Frame();
            // Decoding the unplayable .ogg fails, and the error message names the file.
            Assert.Contains("Elsewhere.ogg", error);
        }
        finally
        {
            // Clears the shared static state and deletes the temporary folder even when an
            // assertion fails, so later tests start clean.
            StandInSettings.MusicFolder = null;
            Engine.Clear();
            Directory.Delete(music, true);
        }
    }
}
