/*
 * Runs the settings screen. It loads the saved music and game-sound volumes into two sliders, and
 * their changes are applied live through the audio service. Each frame, Update draws a waveform
 * from whichever audio source is playing. Confirm saves the slider and vibration values, and
 * OnDestroy then re-applies the saved volumes, so unsaved changes last only while the screen is
 * open. Toggling the record button plays touch sounds until a counter is reached. The next toggle
 * breaks it: it claims an achievement, mutes music, disables the controls and plays particles.
 */
using System;
using UnityEngine;
using Audio;
using Info;
using UserProfile;

public class SettingMenuHandler : MonoBehaviour
{
    /// <summary>
    /// Color of backward part of wave form
    /// </summary>
    public UnityEngine.Color WaveFormBackColor;

    /// <summary>
    /// Color of forward part of wave form
    /// </summary>
    public UnityEngine.Color WaveFormForwardColor;

    /// <summary>
    /// Foreground colour used instead of WaveFormForwardColor when the test game sound or the
    /// record button's source is being drawn.
    /// </summary>
    public UnityEngine.Color WaveFormForwardGameColor;

    /// <summary>
    /// Picks one clip at random from the touch and broken clip arrays.
    /// </summary>
    private PseudoRandom _pseudoRandom=new PseudoRandom();

    private IUiHelperService _uiHelperService;
    private UISlider _musicSlider;
    private UISlider _gameSoundSlider;
    private UIToggle _vibrationToggle;
    private ISettingService _settingService;
    private IAudioService _audioService;
    //gameSoundTest
    private AudioSource _testGameSoundVolume;
    private UITexture _waveFormTexture;
    private Texture2D _waveFormBaseTexture;
    private UIButton _confirmBtn;

    private UIToggle _recordBtn;

    /// <summary>
    /// While true, the slider callbacks return at once, so values assigned during Start neither
    /// change volumes nor play the test sound.
    /// </summary>
    private bool _ignoreChange;

    private bool _confirmed;

    /// <summary>
    /// Counts record toggle changes. At 0 it only advances, from 1 to 5 it plays a touch clip, and
    /// from 6 on it runs the break sequence.
    /// </summary>
    private int _oldCounter;

    private void Start()
    {
        ServiceInitializer.Initialize();
        _ignoreChange = true;
        _uiHelperService = ServiceLocator.Resolve<IUiHelperService>();
        _settingService = ServiceLocator.Resolve<ISettingService>();
        _audioService = ServiceLocator.Resolve<IAudioService>();
        _musicSlider = GameObject.Find("UI Root").transform.FindChildRecursive("OptMusic").FindChild("Slider").GetComponent<UISlider>();
        _musicSlider.value = _settingService.GetVolume(AudioCategory.Music);
        _musicSlider.onChange.Add(new EventDelegate(MusicValueChanged));
        _gameSoundSlider = GameObject.Find("UI Root").transform.FindChildRecursive("OptSound").FindChild("Slider").GetComponent<UISlider>();
        _gameSoundSlider.value = _settingService.GetVolume(AudioCategory.GameSound);
        _gameSoundSlider.onChange.Add(new EventDelegate(GameSoundValueChanged));
        _vibrationToggle = GameObject.Find("UI Root").transform.FindChildRecursive("Checkbox").GetComponent<UIToggle>();
        _confirmBtn = GameObject.Find("UI Root").transform.FindChildRecursive("ConfirmButton").GetComponent<UIButton>();
        _vibrationToggle.value = _settingService.GetVibrationValue();


        _testGameSoundVolume = GameObject.Find("TestSoundGameSound").gameObject.GetComponent<AudioSource>();

        _waveFormTexture = GameObject.Find("WaveformTexture").gameObject.GetComponent<UITexture>();

        // The 500 columns match the 500-sample buffer in FillSamples. The 100 rows form two 50-row
        // halves that meet at row 50.
        _waveFormBaseTexture = new Texture2D(500, 100);

        _waveFormTexture.mainTexture = _waveFormBaseTexture;

        _recordBtn = GameObject.Find("UI Root").transform.FindChildRecursive("RecordBtnCheckBox").GetComponent<UIToggle>();
        // The record toggle is set on while _ignoreChange is still true.
        _recordBtn.value = true;

        _ignoreChange = false;
    }


    /// <summary>
    /// Redraws every column of the waveform texture from the current output of one audio source.
    /// </summary>
    private void FillSamples()
    {
        bool isGameSound = false;
        float[] inputBuffer = new float[500];
        float multiplier = 3f;

        AudioSource source;

        // The test game sound wins over the record button's source, and music is used only when
        // neither is playing.
        if (_testGameSoundVolume.isPlaying)
        {
            source = _testGameSoundVolume;
            isGameSound = true;
        }
        else if (_recordBtn.GetComponent<AudioSource>().isPlaying)
        {
            source = _recordBtn.GetComponent<AudioSource>();
            isGameSound = true;
        }
        else
        {
            // The cast to the concrete AudioService is needed to reach MusicSource.
            source = ((AudioService)ServiceLocator.Resolve<IAudioService>()).MusicSource;
        }

        // Fills the buffer with the latest 500 output samples of channel 0.
        source.GetOutputData(inputBuffer, 0);

        for (int i = 0; i < 500; i++)
        {
            for (int j = 0; j < 50; j++)
            {
                // Bar height is |sample| × 50 × volume × 3. For example, with a sample of 0.1 at
                // volume 1 the height is 15, so rows 36–49 are lit here and rows 50–64 in the loop
                // below. From |sample| × volume ≥ 1/3, every row is lit.
                if (50 - j < (Mathf.Abs(inputBuffer[i]) * 50 * source.volume * multiplier))
                {
                    _waveFormBaseTexture.SetPixel(i, j, (isGameSound ? WaveFormForwardGameColor : WaveFormForwardColor));
                }
                else
                {
                    _waveFormBaseTexture.SetPixel(i, j, WaveFormBackColor);
                }
            }

            for (int j = 50; j < 100; j++)
            {
                if (j - 50 < (Mathf.Abs(inputBuffer[i]) * 50 * source.volume * multiplier))
                {
                    _waveFormBaseTexture.SetPixel(i, j, (isGameSound ? WaveFormForwardGameColor : WaveFormForwardColor));
                }
                else
                {
                    _waveFormBaseTexture.SetPixel(i, j, WaveFormBackColor);
                }
            }
        }

        // Uploads the pixels set above; without Apply, SetPixel changes are not shown.
        _waveFormBaseTexture.Apply();
    }

    private void GameSoundValueChanged()
    {
        if (_ignoreChange)
        {
            return;
        }
        // Changes the live volume only; it is persisted only in OnConfirmClicked.
        _audioService.UpdateVolume(AudioCategory.GameSound, _gameSoundSlider.value);
        // Plays the test clip at the slider volume as a preview, which also makes FillSamples draw
        // it in the game colour.
        _testGameSoundVolume.Play();
        _testGameSoundVolume.volume = _gameSoundSlider.value;
    }

    private void MusicValueChanged()
    {
        if (_ignoreChange)
        {
            return;
        }
        _audioService.UpdateVolume(AudioCategory.Music, _musicSlider.value);

        // Stopping the test clip makes the waveform fall back to the record button or music
        // source.
        _testGameSoundVolume.Stop();
    }



    private void Update()
    {
        // The waveform is rebuilt every frame, including after its texture is disabled.
        FillSamples();
        if(Input.GetKey(KeyCode.Space))
            _uiHelperService.ShowLoading();
        else if(Input.GetKey(KeyCode.End))
            _uiHelperService.HideLoading();
    }

    public void OnConfirmClicked()
    {
        // Saves volumes and vibration before leaving; OnDestroy then re-applies these saved
        // volumes.
        _settingService.SetVolume(AudioCategory.Music, _musicSlider.value);
        _settingService.SetVolume(AudioCategory.GameSound, _gameSoundSlider.value);
        _settingService.SetVibrationValue(_vibrationToggle.value);
        _confirmed = true;
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }

    public void OnCancelClicked()
    {
        // Leaves without saving, so OnDestroy restores the volumes saved before this screen
        // opened.
        _confirmed = true;
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }
    public void OnRecordBtnChanged()
    {
        // Trace: the first change only moves the counter from 0 to 1. The next five changes each
        // play a touch clip and move it up to 6. The change after that runs the break branch.
        if (_oldCounter>0 && _oldCounter<6)
        {
            _oldCounter++;
            // Forces the toggle back on, so it cannot be switched off before it breaks.
            _recordBtn.value = true;

            AudioData[] touch = InfoResolver.ThugInfo.MenuTouch.OldRadioButtonTouch;
            var audioData = _pseudoRandom.Random(touch);
            _recordBtn.GetComponent<AudioSource>().clip = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<AudioClip>(audioData.AudioAsset);
            _recordBtn.GetComponent<AudioSource>().Play();

        }
        else if (_oldCounter==0)
        {
            _oldCounter++;
        }
        else if (_oldCounter >=6)
        {
            // The achievement is claimed only if it has not been claimed already.
            if (!ServiceLocator.Resolve<IUserProfileService>().IsAchievementClaimed<ExplodeRadioAchievement>())
            {
                ServiceLocator.Resolve<IUserProfileService>().ClaimAchievement<ExplodeRadioAchievement>();
            }
            AudioData[] broken = InfoResolver.ThugInfo.MenuTouch.OldRadioButtonBroken;
            var audioData = _pseudoRandom.Random(broken);
            _recordBtn.GetComponent<AudioSource>().clip = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<AudioClip>(audioData.AudioAsset);
            _recordBtn.GetComponent<AudioSource>().Play();

            _confirmBtn.isEnabled = false;

            // Music is muted live but not saved, so OnDestroy brings back the saved music volume.
            _audioService.UpdateVolume(AudioCategory.Music, 0f);

            _recordBtn.value = false;
            // The toggle and its collider are disabled, so it cannot receive further changes.
            _recordBtn.enabled=false;

            _recordBtn.GetComponent<BoxCollider>().enabled = false;

            gameObject.GetComponent<AudioSource>().Play();

            var FlareParticle = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("particle", "FlareMobile");
            var smokeParticle = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("particle", "Smoke");

            FlareParticle.transform.position = _recordBtn.transform.position;
            smokeParticle.transform.position = _recordBtn.transform.position;

            // Each particle system is stopped before Play so emission restarts from the beginning.
            FlareParticle.GetComponent<ParticleSystem>().Stop();
            smokeParticle.GetComponent<ParticleSystem>().Stop();

            FlareParticle.GetComponent<ParticleSystem>().Play();
            smokeParticle.GetComponent<ParticleSystem>().Play();

            //HIDE SLIDERS AND TOGGLE AND WAVE FORM

            _musicSlider.GetComponent<BoxCollider>().enabled = false;
            _musicSlider.gameObject.transform.FindChild("Thumb").GetComponent<BoxCollider>().enabled = false;

            _gameSoundSlider.GetComponent<BoxCollider>().enabled = false;
            _gameSoundSlider.gameObject.transform.FindChild("Thumb").GetComponent<BoxCollider>().enabled = false;

            _vibrationToggle.GetComponent<BoxCollider>().enabled = false;

            // Hides the waveform while FillSamples keeps updating its texture.
            _waveFormTexture.enabled = false;

            // After 3 seconds the broken record button is hidden.
            ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromMilliseconds(3000)).Then(() =>
            {
                _recordBtn.gameObject.SetActive(false);
            });

            // After 0.5 seconds the flare is stopped and destroyed.
            ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromMilliseconds(500)).Then(()=>
            {
                FlareParticle.GetComponent<ParticleSystem>().Stop();
                Destroy(FlareParticle);
            });
        }
    }

    private void OnDestroy()
    {
        // Puts back the saved music and game-sound volumes, undoing unconfirmed slider changes or
        // the mute.
        _audioService.UpdateVolume(AudioCategory.Music, _settingService.GetVolume(AudioCategory.Music));
        _audioService.UpdateVolume(AudioCategory.GameSound, _settingService.GetVolume(AudioCategory.GameSound));
    }
}
