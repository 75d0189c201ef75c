// Stands in for the phone's music Java plugin (com.dravoto.libmusic.LibMusic): the song library of the folder that the
// player's --music names, and a player of one song on the simulated clock that decodes WAV and MP3 for real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

[JavaClass("com.dravoto.libmusic.LibMusic")]
public class MusicPlugin
{
    const string Receiver = "_LibMusic";
    /// <summary>What the phone's library counts as music; the app itself keeps only mp3 and wav.</summary>
    static readonly string[] MusicExtensions = { ".mp3", ".wav", ".ogg", ".flac", ".m4a", ".aac", ".opus" };
    /// <summary>Frames that getAmplitude averages from the play position on.</summary>
    const int AmplitudeWindow = 1024;

    static readonly MusicPlugin instance = new MusicPlugin();

    List<string> library = new List<string>();
    AudioClip song;
    bool playing, muted;
    double position;   // seconds; where playing started, or where it stands when not playing
    double startedAt;  // Time.timeAsDouble when playing started
    float volume = 1f;

    static MusicPlugin()
    {
        Engine.AfterFrame += () => instance.CheckEnd();
        Engine.Reset += () => instance.Clear();
    }

    public static MusicPlugin getInstance() { return instance; }

    void Clear()
    {
        library = new List<string>();
        song = null;
        playing = muted = false;
        position = startedAt = 0;
        volume = 1f;
    }

    /// <summary>
    /// The music files of the folder (and its subfolders) as a JSON array of {id, title, artist, path}. A file named
    /// "Artist - Title.ext" gives both; otherwise the title is the file name and the artist "Unknown".
    /// </summary>
    public string getSongList()
    {
        string folder = StandInSettings.MusicFolder;
        library = string.IsNullOrEmpty(folder) || !Directory.Exists(folder) ? new List<string>()
            : Directory.GetFiles(Path.GetFullPath(folder), "*", SearchOption.AllDirectories)
                .Where(f => MusicExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal).ToList();
        var songs = library.Select((path, i) =>
        {
            string stem = Path.GetFileNameWithoutExtension(path);
            int dash = stem.IndexOf(" - ", StringComparison.Ordinal);
            return new Dictionary<string, string>
            {
                ["id"] = i.ToString(),
                ["title"] = dash > 0 ? stem.Substring(dash + 3) : stem,
                ["artist"] = dash > 0 ? stem.Substring(0, dash) : "Unknown",
                ["path"] = path,
            };
        });
        return JsonSerializer.Serialize(songs);
    }

    /// <summary>Decodes song id of the last list; answers _OnReadyToPlay, or _OnError with the reason.</summary>
    public void load(int id)
    {
        playing = false;
        position = 0;
        song = null;
        if (id < 0 || id >= library.Count)
        {
            UnityPlayer.UnitySendMessage(Receiver, "_OnError", "No song with id " + id);
            return;
        }
        try { song = AudioClip.Decode(library[id]); }
        catch (Exception e)
        {
            UnityPlayer.UnitySendMessage(Receiver, "_OnError", e.Message);
            return;
        }
        UnityPlayer.UnitySendMessage(Receiver, "_OnReadyToPlay", "");
    }

    /// <summary>Plays from the seek position; a song that had played to its end starts over.</summary>
    public void play()
    {
        if (song == null || playing) return;
        if (position >= Total()) position = 0;
        startedAt = Time.timeAsDouble;
        playing = true;
    }

    public void pause()
    {
        if (!playing) return;
        position = Now();
        playing = false;
    }

    public void stop()
    {
        playing = false;
        position = 0;
    }

    /// <summary>The play position, in seconds.</summary>
    public float getSeek() { return (float)Now(); }

    public void seek(float seconds)
    {
        position = Math.Max(0, Math.Min(seconds, Total()));
        startedAt = Time.timeAsDouble;
    }

    /// <summary>The song's length, in seconds (0 with no song loaded).</summary>
    public float getTotalTime() { return (float)Total(); }

    public float getVolume() { return volume; }

    public void setVolume(float value) { volume = Math.Max(0f, Math.Min(1f, value)); }

    public void mute(bool value) { muted = value; }

    /// <summary>
    /// How loud the song sounds at the play position: the mean absolute sample (0..1) of the next 1024 frames, all
    /// channels, times the volume; 0 when paused, stopped or muted.
    /// </summary>
    public float getAmplitude()
    {
        if (song == null || !playing || muted) return 0f;
        int frame = (int)Math.Min(song.samples - 1, Math.Floor(Now() * song.frequency + 1e-6));
        int frames = Math.Min(AmplitudeWindow, song.samples - frame);
        if (frames <= 0) return 0f;
        var data = new float[frames * song.channels];
        song.GetData(data, frame);
        double sum = 0;
        foreach (float s in data) sum += Math.Abs(s);
        return (float)(sum / data.Length) * volume;
    }

    double Total() { return song == null ? 0 : (double)song.samples / song.frequency; }

    double Now()
    {
        if (!playing) return position;
        return Math.Min(Total(), position + (Time.timeAsDouble - startedAt));
    }

    /// <summary>Runs after each frame: a song that has played to its end stops there and answers _OnEnd.</summary>
    void CheckEnd()
    {
        if (!playing || Now() < Total()) return;
        position = Total();
        playing = false;
        UnityPlayer.UnitySendMessage(Receiver, "_OnEnd", "");
    }
}
