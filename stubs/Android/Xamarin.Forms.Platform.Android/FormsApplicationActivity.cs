// Stand-in for Xamarin.Forms.Platform.Android's FormsApplicationActivity: the activity that hosts
// a Xamarin.Forms Application and tells it of the activity's lifecycle.
using System;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        Xamarin.Forms.Application _application;
        LifecycleState _previous = LifecycleState.Initialized;

        protected FormsApplicationActivity()
        {
        }

        /// <summary>Makes the application the current one; its MainPage is what the activity shows.</summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _previous = LifecycleState.Created;
        }

        /// <summary>
        /// The first start after create is the app's start (SendStart); a start after a stop is
        /// its resume (SendResume).
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            if (_previous == LifecycleState.Created)
                _application?.SendStart();
            else if (_previous == LifecycleState.Stopped)
                _application?.SendResume();
            _previous = LifecycleState.Started;
        }

        protected override void OnResume()
        {
            base.OnResume();
            _previous = LifecycleState.Resumed;
        }

        protected override void OnPause()
        {
            base.OnPause();
            _previous = LifecycleState.Paused;
        }

        /// <summary>Stopped (no longer visible) after a pause, the app goes to sleep (SendSleep).</summary>
        protected override void OnStop()
        {
            base.OnStop();
            if (_previous == LifecycleState.Paused)
                _application?.SendSleep();
            _previous = LifecycleState.Stopped;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _previous = LifecycleState.Destroyed;
        }

        /// <summary>Back goes to the app's pages first, the top modal page if one is shown; when none is left to go back from, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var modals = _application?.MainPage?.Navigation.ModalStack;
            var page = modals?.Count > 0 ? modals[modals.Count - 1] : _application?.MainPage;
            if (page?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }
}
