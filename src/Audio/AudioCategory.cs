/*
 * Audio categories whose volume UpdateVolume sets separately: game sounds and music.
 */
namespace Audio
{
    public enum AudioCategory
    {
        GameSound,
        Music
    }
}
