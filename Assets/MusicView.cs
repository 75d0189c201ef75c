/*
 * Music screen listing the app's own tracks and the library songs saved in the collection
 * preference. Start localizes the labels, subscribes to LibMusic's song callback and requests
 * songs. The callback adds an "Items/MusicItem" row for each mp3 or wav title found in the saved
 * collection, and tapping such a row opens a SongView. toggleMusic plays or pauses one of the
 * AudioSources in music and swaps the icons on its row. MusicList writes the chosen titles and
 * sets the static ListDone flag, which Update turns into a fresh getSongs call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class MusicView : All2D.All2DView
{
	public Text labelAppMusic;
	public Text labelDeviceMusic;
	public Text labelAddSongs;
	public float updateStep = 0.1f;
	public int sampleDataLength = 1024;
	public List<AudioSource> music = new List<AudioSource>();
	private AudioSource audioSource;
	private float currentUpdateTime;
	private float clipLoudness;
	private float[] clipSampleData;
	private uint prevMax;
	private int ledChannel;

	public Transform layout;
	private List<string> listedSongs;

	/// <summary>
	/// Static so MusicList can hand over its selection without a reference to this view; Start
	/// replaces it with a new empty list.
	/// </summary>
	public static List<string> selectedSongs=null;

    /// <summary>
    /// Set by MusicList when it closes; Update clears it and requests songs once.
    /// </summary>
    public static bool ListDone;
    private int[] CheckIndex;

	private List<LibMusic.Song> songsList;
	//contador para iOS
	private int contIos;
	//conterdor para Android
	private int cont;

	void Awake ()
	{
		// The first entry of music becomes the current source, so toggleMusic has a source to stop
		// on its first call. An empty music list makes this throw.
		audioSource = music[0];
	}
	void OnDestroy ()
	{
		LibMusic.Instance.onGetSongs -= LibMusic_Instance_onGetSongs;
        LightsManager.Instance.setPattern();
    }

    public void openView(string name)
	{
		switch (name)
		{
			case "MusicList":
                SideMenu.Instance.loader.SetActive(true);
                SideMenu.Instance.selectedOption(2);
                StartCoroutine(createView(name));

                break;
		}
	}

    IEnumerator createView(string name)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        CreateView(name, this, true);
    }

	public void toggleMusic(int option)
	{

		// An active child 2 means the row is idle. The current source is stopped, the source at
		// the same index in music starts, every row is reset and this row switches to child 3.
		// Otherwise the current source is paused and the row switches back. Row order in layout
		// must match the order of music for the right clip to play.
		if (layout.GetChild (option).transform.GetChild (2).gameObject.activeSelf) {
            audioSource.Stop();
			audioSource = music[option];

			if (!audioSource)
			{
				Debug.LogError(GetType() + ".Awake: there was no audioSource set.");
			}
			audioSource.Pause();
			audioSource.Play();
			clipSampleData = new float[sampleDataLength];



			// pauseAll runs before this row's icons are set, so only this row ends up showing
			// child 3.
			pauseAll ();
			layout.GetChild (option).transform.GetChild (2).gameObject.SetActive (false);
			layout.GetChild (option).transform.GetChild (3).gameObject.SetActive (true);
        } else {
            audioSource.Pause();
            layout.GetChild (option).transform.GetChild (2).gameObject.SetActive (true);
			layout.GetChild (option).transform.GetChild (3).gameObject.SetActive (false);
        }

	}

	private void pauseAll ()
	{
		foreach (Transform child in layout) {
            // Only rows carrying both a MusicItem and an AudioSource are reset, so library song
            // rows keep their state.
            if (child.GetComponent<MusicItem>()!=null && child.GetComponent<AudioSource>()!=null)
            {
               
                child.transform.GetChild (2).gameObject.SetActive (true);
				child.transform.GetChild (3).gameObject.SetActive (false);
                
            }
		}
	}
    public static void MyFun(int number)
    {
    }
   
    public void ValueGet(int num)
    {
    }
	// Use this for initialization
	void Start ()
	{
        songsList =new List<LibMusic.Song>();
        

        labelAppMusic.text = _("iSparkle Music");
		labelDeviceMusic.text = _("Library");
		labelAddSongs.text = _("Add songs");

        listedSongs = new List<string>();

		selectedSongs = new List<string> ();

		LibMusic.Instance.onGetSongs += LibMusic_Instance_onGetSongs;

		SideMenu.Instance.viewTitle.text = _ ("Music");

        SideMenu.Instance.loader.SetActive(false);
        //Check If The iSparkle Songs Collections Exists In our Memory
        if (PlayerPrefs.GetString("ISparkleSongsCollection")!=null) {
            getSongs ();
        }
	}
    public void getSongs()
    {
        LibMusic.Instance.getSongs();
    }

    private void LibMusic_Instance_onGetSongs(LibMusic.Song[] songs)
	{
		int i = 0;
		foreach (LibMusic.Song song in songs)
		{
			songsList.Add(song);
			i++;
		}

		CheckIndex = new int[i];
		
		CheckIndex = null;
		
		i = 0;
		if (listedSongs.Count == 0)
		{
				// Restart our Android SongList Counter
			cont = 0;
		}
        // The collection is a list of titles, each followed by "=^+". Splitting "A=^+B=^+" gives
        // "A", "B" and a trailing empty string that matches no title. A key that was never written
        // reads as an empty string, so no library songs are shown.
        string s = PlayerPrefs.GetString("ISparkleSongsCollection");
        List<string> collection = s.Split(new string[] { "=^+" }, StringSplitOptions.None).ToList();

        foreach (LibMusic.Song song in songs)
		{
			// The format is the last three characters of the path in lower case; other extensions are
			// skipped and paths shorter than 3 characters throw.
			string format = song.path.Substring(song.path.Length - 3).ToLower();
			// A song gets a row only if its title is not yet listed, its extension is mp3 or wav,
			// and the title is in the saved collection.
			if (!listedSongs.Contains(song.title))
			{
				if (format == "mp3" || format == "wav")
				{
                    if (collection.Contains(song.title))
                    {
                        GameObject songItem = (GameObject)Instantiate(Resources.Load("Items/MusicItem"));
                        songItem.transform.SetParent(layout.transform, false);
                        songItem.GetComponent<MusicItem>().title.text = "<b>" + song.title + "</b>\n" + song.artist;
                        // The current value of cont becomes the row's index into songsList for
                        // SongView.
                        clickHandler(songItem, cont);
						listedSongs.Add(song.title);
						cont++;
						continue;
					}
                   
				}
				
			}
			songsList.RemoveAt(cont);
		}

        SideMenu.Instance.loader.SetActive(false);
    }

    /// <summary>
    /// Unlike in MusicList, an exception while toggling is shown in the app music label.
    /// </summary>
    void ToggleHandler (GameObject b, int cont, string Stitle)
	{
            b.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() =>
            {
                if (b.GetComponent<Toggle>())
                {
                    try
                    {
                        var toggle = b.GetComponent<Toggle>();
                        if (!toggle.isOn)
                        {
                            toggle.isOn = true;
                            selectedSongs.Add(Stitle);
                        }
                        else
                        {
                            toggle.isOn = false;
                            selectedSongs.Remove(Stitle);
                        }
                    }
                    catch (Exception e)
                    {
                        labelAppMusic.text = e.Message;
                    }
                }
                else
                {

                }

            });




        }

    public void MyButtonClick()
    {
    }
    void clickHandler(GameObject b, int cont)
	{
		// The lambda captures cont as it was when the row was wired, so each row opens SongView
		// with its own index.
		b.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() =>
		{
			var view = CreateView("SongView", this, true);
			view.GetComponent<SongView>().LoadData(songsList, cont);
            print ("MV_cont value for click handler "+cont);
		});
	}

	public void goBack(string previousViewTitle)
	{
		// Returning under ViewManager recreates the menu with the given title; otherwise the side
		// menu is cleared and its title blanked.
		if (gameObject.transform.parent.name.Equals("ViewManager"))
		{
			SideMenu.Instance.viewTitle.text = previousViewTitle;
			SideMenu.Instance.viewManager.CreateView("MenuView", SideMenu.Instance.viewManager);
		}
		else {
			SideMenu.Instance.viewTitle.text = string.Empty;
            SideMenu.Instance.clearMenu();
        }
		Delete();
	}

	public void loadAppSong (AudioSource song)
	{
        var view = CreateView("SongView", this, true);

		view.GetComponent<SongView>().LoadDataAppMusic(song);

	}

	

    // Update is called once per frame
    void Update ()
	{
		// ListDone is cleared before getSongs, so one setting of the flag causes one request; any
		// exception is discarded.
		try
		{
			if (ListDone)
			{
				ListDone = false;
				getSongs();
			}
		}
		catch (Exception)
		{
		
		}
	}
}
