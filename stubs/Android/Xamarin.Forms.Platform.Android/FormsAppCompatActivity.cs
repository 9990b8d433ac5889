// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity (Xamarin.Forms.Platform.Android): the activity
// that hosts a Xamarin.Forms Application. LoadApplication makes it the current application (its MainPage is the
// screen the device host shows); the activity's lifecycle is passed on as the application's start, sleep and resume.
namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;
        private bool _started;
        private bool _stopped;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.Current = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _application?.SendStart();
            }
            else if (_stopped)
            {
                _application?.SendResume();
            }
            _stopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _stopped = true;
            _application?.SendSleep();
        }

        /// <summary>The page on top handles back first; with nothing to go back to, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }
}
