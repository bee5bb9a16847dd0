/*
 * Plays one of the enumerated sounds and returns a bool, or stops sounds.
 */
using Xamarin.Forms;

namespace VesselViewMobile.Core.Audio
{
   public interface IAudioService
   {
      #region Methods
      bool PlaySound(eAudioFile eAudio);
      void StopSounds();
      #endregion
   }

   public enum eAudioFile
   {
      ReadyBeep,
      GoBeep,
      StartEngines,
      SadTrombone,
      Applause,
      Cheer,
      Loser,
      Horn,
      eStart, eStart20, eLipMenu, eAlert, eAmericanBandit, ePunchOut, eRemoteOnLip, eRemoteOffLip,
      /// <summary>
      /// These aliases share values, so Success equals Cheer and cannot be told apart at run time.
      /// </summary>
      Alert = eAlert, Success = Cheer, YouDidIt = Applause

   }
}
