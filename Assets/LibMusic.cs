/*
 * Wraps an Android music plugin as a persistent Unity singleton. Playback commands and properties
 * such as seek, volume and amplitude call the plugin each time they are used, while the _On
 * methods turn plugin messages into C# events. getSongs fetches the song list synchronously and
 * raises onGetSongs with the parsed array.
 */
using System;
using UnityEngine;

public class LibMusic : MonoBehaviour
{
    [Serializable]
    public class Song
    {
        public string id;
        public string title;
        public string artist;
        public string path;
    }

    public delegate void songsDelegate(Song[] songs);
    public delegate void errorDelegate(string error);
    public delegate void emptyDelegate();

    public event emptyDelegate onReadyToPlay;
    public event errorDelegate onError;
    public event emptyDelegate onEnd;
    public event songsDelegate onGetSongs;

    private static AndroidJavaObject _InstancePlugin;
    /// <summary>
    /// Cached after the first access and shared by every LibMusic instance.
    /// </summary>
    private static AndroidJavaObject InstancePlugin
    {
        get
        {
            if (_InstancePlugin == null)
                _InstancePlugin = new AndroidJavaClass("com.dravoto.libmusic.LibMusic").CallStatic<AndroidJavaObject>("getInstance");
            return _InstancePlugin;
        }
    }

    public void getSongs()
    {

        // Calls the plugin synchronously and routes the JSON through the same handler as a message
        // would, so the result only reaches onGetSongs subscribers.
        _OnGetSongs(InstancePlugin.Call<string>("getSongList"));
    }

    public void load(string id)
    {
        // The id must be numeric text: "12" loads song 12, while a non-numeric id makes int.Parse
        // throw a FormatException before the plugin is called.
        InstancePlugin.Call("load", int.Parse(id));
    }

    public void play()
    {
        InstancePlugin.Call("play");
    }

    public void pause()
    {
        InstancePlugin.Call("pause");
    }

    public void stop()
    {
        InstancePlugin.Call("stop");
    }

    /// <summary>
    /// Reads and writes go straight to the plugin, so each access is a native call and no value is
    /// cached.
    /// </summary>
    public float seek
    {
        get
        {
            return InstancePlugin.Call<float>("getSeek");
        }
        set
        {
            InstancePlugin.Call("seek", value);
        }
    }

    public float duration
    {
        get
        {
            return InstancePlugin.Call<float>("getTotalTime");
        }
    }

    public float volume
    {
        get
        {
            return InstancePlugin.Call<float>("getVolume");
        }
        set
        {
            InstancePlugin.Call("setVolume", value);
        }
    }

    public void mute(bool muted)
    {
        InstancePlugin.Call("mute", muted);
    }

    public float amplitude
    {
        get
        {
            return InstancePlugin.Call<float>("getAmplitude");
        }
    }

    private static LibMusic _Instance;
    public static LibMusic Instance
    {
        get
        {
            if (_Instance == null)
            {
                GameObject go = new GameObject("_LibMusic");

                _Instance = go.AddComponent<LibMusic>();
            }

            return _Instance;
        }
    }

    public static bool IsInstantiated
    {
        get { return _Instance != null; }
    }

    #region UnityMessages

    [Serializable]
    class SongList
    {
        public Song[] list;
    }

    void Awake()
    {
        // Keeps the singleton's GameObject alive across scene loads, so Instance stays valid.
        DontDestroyOnLoad(gameObject);
    }

    void _OnError(string error)
    {
        if (onError != null)
        {
            onError(error);
        }
    }

    void _OnEnd(string nothing)
    {
        if (onEnd != null)
        {
            onEnd();
        }
    }

    void _OnReadyToPlay(string nothing)
    {
        if (onReadyToPlay != null)
        {
            onReadyToPlay();
        }
    }

    void _OnGetSongs(string songs)
    {
        if (onGetSongs != null)
        {
            // JsonUtility cannot parse a top-level array, so the array is wrapped first: "[{...}]"
            // becomes {"list":[{...}]} and the list field is returned.
            onGetSongs(JsonUtility.FromJson<SongList>("{\"list\":" + songs + "}").list);
        }
    }
    #endregion
}
