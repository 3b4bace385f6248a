namespace QuavoTo
{
    /// <summary>
    /// Sound calls of the game flow, over AudioManager's groups.
    /// </summary>
    public class SoundManager : SingletonMonoBehaviour<SoundManager>
    {
        // Stops every channel of the BGM group, fading out over fadeTime seconds.
        public void StopBgm(float fadeTime)
        {
            var audio = SingletonMonoBehaviour<AudioManager>.Instance;
            if (audio == null)
            {
                return;
            }
            var group = audio.groups.Find(g => g.groupType == AudioGroup.GroupType.BGM);
            if (group != null)
            {
                group.Stop(fadeTime);
            }
        }
    }
}
