/*
 * Drives the connected lights from microphone loudness. The mic records in a loop into a
 * 999-second, 44100 Hz clip while the view is enabled and focused. It stops when the view is
 * disabled, destroyed or loses focus, and _isInitialized tracks which state applies. Each frame,
 * Update takes the peak squared sample of the latest 128 samples and scales it against a slowly
 * decaying running maximum to a brightness from 0 to 100. It sends a fade from the previous
 * brightness to the new one to every connected light whose command queue is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class MicInput : All2D.All2DView
{

    public Text labelWhite;
    public Text labelMultiColor;
    public Text labelMicrophoneListening;

    private AudioClip _clipRecord = new AudioClip();
    private int _sampleWindow = 128;

    /// <summary>
    /// Static, so other classes can read the last measured loudness without a reference to this
    /// view.
    /// </summary>
    public static float MicLoudness;

    /// <summary>
    /// Running peak used to normalize loudness. Update shrinks it every frame, so one loud spike
    /// does not keep later levels low for long.
    /// </summary>
    private float MaxRegistered;
    /// <summary>
    /// Brightness computed in the previous frame; it is the start point of the next fade.
    /// </summary>
    private uint prevMax;
    private string _device;
    //Mic initialization:
    private bool _isInitialized;

    public GameObject multicolorButton;
    public GameObject whitecolorButton;

    public int ledChannel;
    //Called when the gameobject is instantiated.
    private void InitMic ()
    {
        if (!_isInitialized) {
            // The first entry of Microphone.devices is used when no device was chosen; with no
            // devices the indexing throws.
            if (_device == null)
                _device = Microphone.devices [0];
			
            _clipRecord = Microphone.Start (_device, true, 999, 44100);
        }
    }
    //Called when the gameobject is disabled or destroyed.
    void StopMicrophone ()
    {
        Microphone.End (_device);
    }

    float LevelMax ()
    {
        float levelMax = 0;
        float[] waveData = new float[_sampleWindow];
       
        // Reads from 129 samples behind the recording position, so the 128-sample window holds
        // data already recorded. Before that many samples exist the position is negative and
        // loudness is 0.
        int micPosition = Microphone.GetPosition (null) - (_sampleWindow + 1);
        if (micPosition < 0)
            return 0;
        _clipRecord.GetData (waveData, micPosition);
     
        // Getting a peak on the last 128 samples
        for (int i = 0; i < _sampleWindow; i++) {
            // Squaring makes negative samples count as loud and keeps samples in -1..1 within
            // 0..1.
            float wavePeak = waveData [i] * waveData [i];
            if (levelMax < wavePeak) {
                levelMax = wavePeak;
            }
        }
        return levelMax;
    }

    // Use this for initialization
    void Start ()
    {
        labelWhite.text = _ ("White");
        labelMultiColor.text = _ ("Multi Color");
        labelMicrophoneListening.text = _ ("Microphone is listening");

        SideMenu.Instance.viewTitle.text = _ ("Voice");
        InitMic ();
        _isInitialized = true;
        ledChannel = 1;
    }
    
    // Update is called once per frame
    void Update ()
    {
        if (_isInitialized) { //If the mic is Initialized.s
            MicLoudness = LevelMax ();
    
            if (MicLoudness > MaxRegistered)
                MaxRegistered = MicLoudness;
            if (MaxRegistered > 0) {
                // Example: loudness 0.02 against a maximum of 0.08 gives round(100 * 0.25) = 25.
                uint nextBright = (uint)Mathf.RoundToInt ((100) * (MicLoudness / MaxRegistered));
                foreach(string id in LightsManager.Instance.connected) {
                    setFadeWhite(prevMax, nextBright, id);
                }
                prevMax = nextBright;
            }

            // Example at 60 fps: deltaTime is about 0.0167, so the maximum shrinks by about 1.7%
            // per frame, to roughly 37% after one second.
            MaxRegistered *= (1f - Time.deltaTime);//Each frame the MaxRegistered value is decremented, to avoid having atypical peaks.
        }
    }

    public void setFadeWhite(uint prevBright, uint nextBright, string id)
    {
        // Only lights with an empty pending command queue get a new fade, so a slow light skips
        // frames instead of building a backlog. prevMax still advances every frame.
        if (LightsManager.Instance.lightsToWrite[id].commands.Count == 0)
        {
            LightsManager.Instance.sendPattern(id, ledChannel.ToString(), "1", prevBright, 0, nextBright, 99);
            LightsManager.Instance.sendCommands(id, "PT0000000000000");
        }
    }

    private void OnEnable ()
    {
        //Initialize when the gameobject is activated
        InitMic ();
        _isInitialized = true;
    }

    private void OnDisable ()
    {
        //Turn off the mic when the gameobject is disabled
        StopMicrophone ();
        _isInitialized = false;
    }

    private void OnDestroy ()
    {
        StopMicrophone ();
        LightsManager.Instance.setPattern();
    }

    private void OnApplicationFocus (bool focus)
    {
        // Regaining focus restarts the mic only if it is not already running; losing focus always
        // stops it.
        if (focus && !_isInitialized) {
            InitMic ();
            _isInitialized = true;
        }
        if (!focus) {
            StopMicrophone ();
            _isInitialized = false;
        }
    }

    public void goBack(string previousViewTitle)
    {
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

    public void chooseLedChannel(int option)
    {
        ledChannel = option;
        LightsManager.Instance.ledChannel = option;
        // Option 0 shows the multicolor button's second child and any other value shows the white
        // button's. The option is also copied into LightsManager.ledChannel.
        if (option == 0)
        {
            multicolorButton.transform.GetChild(1).gameObject.SetActive(true);
            whitecolorButton.transform.GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            multicolorButton.transform.GetChild(1).gameObject.SetActive(false);
            whitecolorButton.transform.GetChild(1).gameObject.SetActive(true);
        }
    }
}
