/*
 * Plays one of a fixed set of raw sound resources through MediaPlayer. The newest player is kept
 * in a field so StopSounds can stop it. Each player disposes itself when it completes, but clears
 * the field only if no newer sound has replaced it. Calls to PlaySound don't stop an earlier
 * sound; each player still cleans up through its own completion handler.
 */
using Android.Media;
using VesselViewMobile.Core.Audio;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Audio.AudioService))]

namespace VesselViewMobile.Droid.Audio
{
    public class AudioService : IAudioService
    {
        private MediaPlayer _mediaPlayer;
        public AudioService()
        {

        }

        public bool PlaySound(eAudioFile eAudio)
        {
            // Create returns null when the player can't be built; the null checks below then skip
            // playback and the handler.
            _mediaPlayer = MediaPlayer.Create(global::Android.App.Application.Context, this.GetResource(eAudio));

            _mediaPlayer?.Start();

            if (_mediaPlayer != null)
            {
                // The local copy is captured so the handler disposes the player it was attached
                // to, even after a later PlaySound has overwritten the field.
                var player = _mediaPlayer;
                _mediaPlayer.Completion += (sender, args) =>
                {
                    player.Dispose();
                    // This keeps a finished older sound from clearing the field that now holds a
                    // newer, still playing player.
                    if (_mediaPlayer == player)
                        _mediaPlayer = null;
                };
            }
            // True is returned whether or not a player was created.
            return true;

        }

        public void StopSounds()
        {
            if (_mediaPlayer != null)
            {
                // A player that isn't playing is left in the field.
                if (_mediaPlayer.IsPlaying)
                {
                    _mediaPlayer.Stop();

                    _mediaPlayer?.Dispose();
                    _mediaPlayer = null;
                }
            }
        }

        // Raw resource ids of the sound files
        public int GetResource(eAudioFile eAudio)
        {
            // Each enum value maps to a fixed raw resource id; any other value gives 0.
            switch (eAudio)
            {
                case eAudioFile.eLipMenu:
                    return 2131689474;
                case eAudioFile.ePunchOut:
                    return 2131689477;
                case eAudioFile.eRemoteOffLip:
                    return 2131689479;
                case eAudioFile.eRemoteOnLip:
                    return 2131689478;
                case eAudioFile.eStart:
                    return 2131689472;
                case eAudioFile.eStart20:
                    return 2131689473;
                case eAudioFile.eAmericanBandit:
                    return 2131689476;
                case eAudioFile.eAlert:
                    return 2131689475;
                default:
                    return 0;
            }

        }

    }

}
