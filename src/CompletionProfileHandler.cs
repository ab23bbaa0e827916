/*
 * Edits the user's extra profile fields: name, family name, mobile, email and sex. Start loads the
 * stored values, shows a placeholder text in each empty field, and keeps the loaded values as a
 * baseline in the *FromServer fields. Every frame, Update compares the fields with that baseline
 * and runs the mobile and email validators, which together decide whether submit is enabled.
 * OnSubmitClicked turns placeholders back into empty strings, maps the sex choice to 0, 1 or -1,
 * and sends the info; on success it claims the profile achievement and adopts the sent values as
 * the new baseline.
 */
using UserManagement;
using UnityEngine;
using Info;
using Random = UnityEngine.Random;

public class CompletionProfileHandler : MonoBehaviour{

    private UILabel _uiName;
    private UILabel _uiFamilyName;
    private UILabel _uiMobile;
    private UILabel _uiEmail;
    private UIPopupList _uiSex;
    /// <summary>
    /// Baseline values that Update compares the labels against. Sex is kept as the string form of
    /// -1, 0 or 1.
    /// </summary>
    public string NameFromServer;
    public string FamilyNameFromServer;
    public string MobileFromServer;
    public string EmailFromServer;
    public string SexFromServer;
    

    private IUserManagementService _userManagementService;
    private UILabel _uncorrectInformation;
    private UIButton _submitButton;

    // Use this for initialization
    private void Start () {


        // Services are initialized before any of them is resolved.
        ServiceInitializer.Initialize();
        _userManagementService = ServiceLocator.Resolve<IUserManagementService>();

        _uiName = GameObject.Find("InputNameLabel").GetComponent<UILabel>();
        _uiFamilyName = GameObject.Find("InputFamilyNameLabel").GetComponent<UILabel>();
        _uiMobile = GameObject.Find("MobileInputLabel").GetComponent<UILabel>();
        _uiEmail = GameObject.Find("EmailInputLabel").GetComponent<UILabel>();
        _uiSex = GameObject.Find("JensiatlInput").GetComponent<UIPopupList>();
        _uncorrectInformation = GameObject.Find("UncorrectInformation").GetComponent<UILabel>();
        _submitButton = GameObject.Find("SubmitButton").GetComponent<UIButton>();

        _submitButton.isEnabled = true;

        _uncorrectInformation.text = string.Empty;

        // Only a success callback is given; on failure the fields keep their scene text.
        _userManagementService.ResolveExtraInfo().Then(info =>
            {
                // A value of -1 leaves the popup as it is, 0 selects the first option, and any
                // other value selects the second.
                if (info.sex != -1)
                {
                    _uiSex.value = info.sex == 0 ? "مرد".Persian() : "زن".Persian();
                }
                // An empty stored value shows a fixed placeholder string. The validators and
                // OnSubmitClicked compare against the same literals to treat these fields as
                // empty.
                _uiName.text = string.IsNullOrEmpty(info.name) ? "ﻡﺎﻧ" : info.name;
                _uiFamilyName.text = string.IsNullOrEmpty(info.familyName) ? "ﻰﮔﺩﺍﻮﻧﺎﺧ ﻡﺎﻧ".Persian() : info.familyName;
                _uiMobile.text = string.IsNullOrEmpty(info.mobile) ? "ﻞﻳﺎﺑﻮﻣ" : info.mobile;
                _uiEmail.text = string.IsNullOrEmpty(info.email) ? "ﻞﯿﻤﯾﺍ" : info.email;

             NameFromServer = info.name;
             FamilyNameFromServer = info.familyName;
             MobileFromServer = info.mobile;
             EmailFromServer = info.email;
             SexFromServer = info.sex.ToString();
            });
	}
    /// <summary>
    /// Accepts +&amp;lt;12 digits&amp;gt;, 09&amp;lt;9 digits&amp;gt; or 9&amp;lt;9 digits&amp;gt;,
    /// for example 09123456789 or 9123456789. An empty field, or its placeholder, also passes.
    /// </summary>
    public bool OnMobileChangeValue()
    {

        // The anchors sit inside each alternative, so the whole text must be one of the three
        // forms. For example, 0912345678 has 10 digits and matches none of them.
        if (!System.Text.RegularExpressions.Regex.IsMatch(_uiMobile.text, @"(?:^\+\d{12}$)|(?:^09\d{9}$)|(?:^9\d{9}$)") && _uiMobile.text != string.Empty && _uiMobile.text != "ﻞﻳﺎﺑﻮﻣ")
        {
                _submitButton.isEnabled = false;
            _uncorrectInformation.text = "شماره ناصحیح موبایل".Persian();
            _uncorrectInformation.color = Color.red;
            return false;
        }
        
        _submitButton.isEnabled = true;
        _uncorrectInformation.text = string.Empty;
        return true;
    }
    /// <summary>
    /// A matching address, an empty field or its placeholder passes. Anything else disables submit and shows an
    /// error.
    /// </summary>
    public bool OnEmailChangeValue()
    {

        // Case-insensitive. The local part is either quoted text or letters and symbols that start
        // and end with a letter or digit and never have two dots in a row. After @ comes a
        // bracketed IPv4 literal or dotted domain labels.
        if (System.Text.RegularExpressions.Regex.IsMatch(_uiEmail.text, @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
        {
            _submitButton.isEnabled = true;
            _uncorrectInformation.text = string.Empty;
            return true;
        }

        // Text that does not match fails only when it is neither empty nor the placeholder.
        if (_uiEmail.text != string.Empty && _uiEmail.text != "ﻞﯿﻤﯾﺍ")
        {
            _submitButton.isEnabled = false;
            _uncorrectInformation.text = "ایمیل ناصحیح".Persian();
            _uncorrectInformation.color = Color.red;
            return false;
        }


        _submitButton.isEnabled = true;
        _uncorrectInformation.text = string.Empty;
        return true;
    }

    public void OnSubmitClicked()
    {

        var userInfo = new UserExtraInfo
        {
            name = _uiName.text,
            familyName = _uiFamilyName.text,
            mobile = _uiMobile.text,
            email = _uiEmail.text,
            sex=0
        };

        // The popup text maps to 0 or 1; anything else, including no choice, becomes -1.
        if (_uiSex.value == "مرد".Persian())
        {
            userInfo.sex = 0;
        }
        else if (_uiSex.value == "زن".Persian())
        {
            userInfo.sex = 1;
        }
        else
        {
            userInfo.sex = -1;
        }




        // Placeholder texts are sent as empty strings.
        if (_uiName.text == "ﻡﺎﻧ")
        {
            userInfo.name = string.Empty;
        }
        if (_uiFamilyName.text == "ﻰﮔﺩﺍﻮﻧﺎﺧ ﻡﺎﻧ")
        {
            userInfo.familyName = string.Empty;
        }
        if (_uiMobile.text == "ﻞﻳﺎﺑﻮﻣ")
        {
            userInfo.mobile = string.Empty;
        }
        if (_uiEmail.text == "ﻞﯿﻤﯾﺍ")
        {
            userInfo.email = string.Empty;
        }
        // Only on success is the profile achievement claimed and the message turned green. The
        // sent values become the loaded ones, so nothing counts as changed and the message stays.
        _userManagementService.UpdadeExtraInfo(userInfo).Then(()=>{
           ServiceLocator.Resolve<UserProfile.IUserProfileService>().ClaimAchievement(InfoResolver.ThugInfo.AchivementConfig.CompleteProfileAchievement);
            NameFromServer = _uiName.text;
            FamilyNameFromServer = _uiFamilyName.text;
            MobileFromServer = _uiMobile.text;
            EmailFromServer = _uiEmail.text;
            SexFromServer = userInfo.sex.ToString();
            _uncorrectInformation.text = "اطلاعات به درستی وارد شد.".Persian();
            _uncorrectInformation.color = Color.green;});
    }

	// Update is called once per frame
	private void Update ()
	{


      // Submit is disabled when every field and the sex equal their loaded values or a validator
      // fails. The validators run only when something changed, and set the error label each frame.
      if (_uiName.text == NameFromServer && _uiFamilyName.text == FamilyNameFromServer && _uiMobile.text == MobileFromServer
	        && _uiEmail.text == EmailFromServer && (_uiSex.value == "مرد".Persian() ? "0" : _uiSex.value == "زن".Persian() ? "1" : "-1") == SexFromServer
	        || !OnMobileChangeValue() || !OnEmailChangeValue())
               {
                _submitButton.isEnabled = false;
               }
	    else
	    {
	        _submitButton.isEnabled = true;
	    }
	}

	public void OnReturnToMainMenuClicked()
	{
		ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
	}
    public void OnNameChanged()
    {
    }
}
