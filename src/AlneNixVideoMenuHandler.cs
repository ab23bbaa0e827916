/*
 * Plays the video at the server settings' AlneNix URL full screen, with full controls and aspect
 * fit, once server settings resolve.
 */
using UnityEngine;

/// <summary>
/// Handles alnenix video menu
/// </summary>
public class AlneNixVideoMenuHandler : MonoBehaviour
{

    #region Unity Callbacks

    private void Start()
    {
        ServiceLocator.Resolve<ISettingService>().ResolveServerSettings().Then(setting => Handheld.PlayFullScreenMovie(setting.AlneNixVideoUrl, Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit));
    }

    #endregion

}
