/*
 * Picker for songs in the device library. Start subscribes to LibMusic's song callback, shows the
 * loader and requests the songs. The callback adds one toggleable "Items/MusicItem2" row for each
 * new mp3 or wav title, then hides the loader. Tapping a row's fourth child flips its Toggle and
 * adds or removes the title in selectedSongs. goBack appends the selected titles to the saved
 * collection preference, passes the list to MusicView through its static fields and deletes the
 * view. OnDestroy removes the subscription made in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class MusicList : All2D.All2DView
{
	public float updateStep = 0.1f;
	public int sampleDataLength = 1024;
	private AudioSource audioSource;
	private float currentUpdateTime;
	private float clipLoudness;
	private float[] clipSampleData;
	private uint prevMax;
	private int ledChannel;

	public Transform layout;
	/// <summary>
	/// Titles already shown as rows, so repeated song callbacks do not add a title twice.
	/// </summary>
	private List<string> listedSongs;
	/// <summary>
	/// Titles the user has toggled on; MusicView receives this same list object in goBack.
	/// </summary>
	private List<string> selectedSongs;

    private int[] CheckIndex;

	private List<LibMusic.Song> songsList;
	//contador para iOS
	private int contIos;
	//conterdor para Android
	private int cont;

	void Awake ()
	{
	}
	void OnDestroy ()
	{
		// Unsubscribing stops LibMusic from calling back into a destroyed view.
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

		if (layout.GetChild (option).transform.GetChild (2).gameObject.activeSelf) {
            audioSource.Stop();

            if (!audioSource)
            {
                Debug.LogError(GetType() + ".Awake: there was no audioSource set.");
            }
            audioSource.Pause();
            audioSource.Play();
            clipSampleData = new float[sampleDataLength];

            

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
		// Resets every song row to show child 2 and hide child 3; children without a MusicItem are
		// left alone.
		foreach (Transform child in layout) {
			if (child.GetComponent<MusicItem>()!=null) {
				child.transform.GetChild (2).gameObject.SetActive (true);
				child.transform.GetChild (3).gameObject.SetActive (false);
			}
		}
	}
	// Use this for initialization
	void Start ()
	{ 
		songsList = new List<LibMusic.Song>();
       
        listedSongs = new List<string>();
        selectedSongs = new List<string>();

        LibMusic.Instance.onGetSongs += LibMusic_Instance_onGetSongs;
		SideMenu.Instance.viewTitle.text = _ ("Library Music");
        SideMenu.Instance.loader.SetActive(true);
        LibMusic.Instance.getSongs();					        
	}
    public void  getSongs()
    {
        SideMenu.Instance.loader.SetActive(true);

        LibMusic.Instance.getSongs();
    }
	private void LibMusic_Instance_onGetSongs(LibMusic.Song[] songs)
	{
		int i = 0;
		// songsList is created only in Start, so it keeps growing across callbacks.
		foreach (LibMusic.Song song in songs)
		{
			songsList.Add(song);
			i++;
		}

		CheckIndex = new int[i];
		
		CheckIndex = null;
		if (listedSongs.Count == 0)
		{
			// Restart our Android SongList Counter
			cont = 0;
		}

        foreach (LibMusic.Song song in songs)
		{
			// The format is the last three characters of the path in lower case, so "song.MP3" is
			// kept and ".flac" files are left out; paths shorter than 3 characters throw.
			string format = song.path.Substring(song.path.Length - 3).ToLower();
			// Titles listed earlier are skipped, so a second getSongs call adds only titles not
			// yet shown.
			if (!listedSongs.Contains(song.title))
			{
				if (format == "mp3" || format == "wav")
				{
                    GameObject songItem = (GameObject)Instantiate(Resources.Load("Items/MusicItem2"));
                    songItem.transform.SetParent(layout.transform, false);
                    songItem.GetComponent<MusicItem>().title.text = "<b>" + song.title + "</b>\n" + song.artist;
                        
					// The row's button is wired to selection before the title is recorded as
					// listed.
					ToggleHandler (songItem, cont, song.title);
					listedSongs.Add(song.title);
					cont++;
					continue;
				}
				
			}
			songsList.RemoveAt(cont);
		}

        SideMenu.Instance.loader.SetActive(false);
    }

    void ToggleHandler (GameObject b, int cont, string Stitle)
	{
			// The lambda captures b and Stitle, so each row's button updates the selection for its
			// own title.
			b.transform.GetChild (3).GetComponent<Button> ().onClick.AddListener (() => {
				// Rows without a Toggle do nothing when tapped, and any exception while toggling
				// is ignored.
				if (b.GetComponent<Toggle> ()) {
					try {
						var toggle = b.GetComponent<Toggle>();
						if (!toggle.isOn) {
							toggle.isOn = true;
							selectedSongs.Add (Stitle);
						} else {
							toggle.isOn = false;
							// List.Remove drops only the first match and does nothing if the title
							// is absent.
							selectedSongs.Remove(Stitle);
						}
					} catch (Exception) {
						
					}
				} else {
					
				}

			});
		
	}

    public void MyButtonClick()
    {
    }
    void clickHandler(GameObject b, int cont)
	{
		// When the row's fourth child is clicked, a SongView is opened as a child of this view and
		// given songsList with the captured index.
		b.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() =>
		{
			var view = CreateView("SongView", this, true);
			view.GetComponent<SongView>().LoadData(songsList, cont);
			print ("MV_cont value for click handler "+cont);
		});
	}

    public void goBack(string previousViewTitle)
    {
        // Returning under ViewManager recreates the music view, not the menu. Otherwise the side
        // menu is cleared but the given title is kept.
        if (gameObject.transform.parent.name.Equals("ViewManager"))
        {
            SideMenu.Instance.viewTitle.text = previousViewTitle;
            SideMenu.Instance.viewManager.CreateView("MusicView", SideMenu.Instance.viewManager);
        }
        else {
            SideMenu.Instance.viewTitle.text = previousViewTitle;
            SideMenu.Instance.clearMenu();
        }

        foreach (var item in selectedSongs)
        {
            // Each title is appended with the separator "=^+", so the stored string grows on every
            // return and a title chosen twice is stored twice. Example: stored "A=^+" plus
            // selection B becomes "A=^+B=^+".
            PlayerPrefs.SetString("ISparkleSongsCollection", PlayerPrefs.GetString("ISparkleSongsCollection") + item + "=^+");
        }

        MusicView.selectedSongs = selectedSongs;

        // MusicView's Update sees this flag on its next frame and requests songs again, so the new
        // collection is shown.
        MusicView.ListDone = true;
        Delete();
    }

	public void loadAppSong (AudioSource song)
	{
		// Opens a SongView as a child of this view and hands it the given AudioSource.
		var view = CreateView("SongView", this, true);

		view.GetComponent<SongView>().LoadDataAppMusic(song);

	}



    // Update is called once per frame
    void Update ()
	{

	}
}
