using Info;
using UnityEngine;
using UserManagement;
using UserProfile;


/// <summary>
/// Credits screen. It auto-scrolls until the back button rises into view, and plays music that a
/// story clip can pause.
/// </summary>
public class AboutMenuHandler : MonoBehaviour 
{
    private UIScrollView _uiScrollView;
    public float ScrollSpeed = 3f;
    public float DisplayTime;
    public float ScrollTime;

    private UnityEngine.AudioSource _musicObject;
    private AudioSource _kerimStorySound;
    private int _storyState = 1;

    private UISprite _backButtonSprite;

    private bool _isScrollCapable;

    /// <summary>
    /// Every looked-up object must exist in the scene, or a null reference is thrown here.
    /// </summary>
    void Start()
    {
        _uiScrollView = GameObject.Find("AboutTable").gameObject.GetComponent<UIScrollView>();
        // for obtaining the scroll object inorder to scroll down.
        _musicObject = GameObject.Find("MusicObject").gameObject.GetComponent<AudioSource>();
        // for obtaining the music object.
        _musicObject.volume = ServiceLocator.Resolve<ISettingService>().GetVolume(Audio.AudioCategory.Music);

        _musicObject.Play();

        _kerimStorySound = _uiScrollView.transform.FindChildRecursive("field1 (20)_Tnx").gameObject.GetComponent<AudioSource>();
        _kerimStorySound.GetComponent<UIButton>().onClick.Add(new EventDelegate(this.KerimStoryPlay));

        _backButtonSprite = GameObject.Find("BackToMainMenu").gameObject.GetComponent<UISprite>();

        _isScrollCapable = true;

    }

    /// <summary>
    /// Scrolling stops for good once the back button's y goes above 0. Nothing sets the flag back
    /// to true.
    /// </summary>
    void Update()
    {
        if (_isScrollCapable)
            _uiScrollView.MoveRelative(new Vector3(0, ScrollSpeed, 0));
        // Scrolling down the about menu (story).
        if (_backButtonSprite.transform.position.y > 0)
        {
            _isScrollCapable = false;
        }

    }

    public void OnReturnToMainMenuClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }

    /// <summary>
    /// Toggles on _storyState. At 1 it plays the story and pauses the music. At 2 it stops the story and
    /// resumes the music. The achievement is claimed only once.
    /// </summary>
    public void KerimStoryPlay()
    {
        if (_storyState == 1)
        {
            if (!ServiceLocator.Resolve<IUserProfileService>().IsAchievementClaimed<PlayGheisarDialogAchievement>())
            {
                ServiceLocator.Resolve<IUserProfileService>().ClaimAchievement<PlayGheisarDialogAchievement>();
            }
            _kerimStorySound.Play();
            _musicObject.Pause();
            _storyState++;
        }
        else if (_storyState == 2)
        {

            _kerimStorySound.Stop();
            _musicObject.Play();
            _storyState--;
        }
    }
}
