using System;
using System.Threading.Tasks;
using GenericDataAccess;
using GenericDataAccess.Moments;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Moment
{
    /// <summary>
    /// Edits the description of a speed moment; the speed and time stay as recorded. Saving
    /// stores a copy with the same id and sends "moment edited" with it.
    /// </summary>
    public class EditableSpeedMomentView : ContentView
    {
        private readonly ISpeedMoment _moment;
        private readonly SpeedMomentShareView _details;

        public EditableSpeedMomentView(ISpeedMoment moment)
        {
            _moment = moment;
            _details = new SpeedMomentShareView(moment, true);

            var save = new Button { Text = AppResources.Save, Command = new Command(async () => await SaveExecuted()) };
            Content = new StackLayout { Children = { _details, save } };
        }

        private async Task SaveExecuted()
        {
            var edited = DependencyService.Get<IDataObjectFactory>().CreateDuplicateMoment(_moment, _details.Description, DateTime.Now.ToUniversalTime().Ticks);
            edited.Save();
            MessagingCenter.Send<EditableSpeedMomentView, IMoment>(this, "moment edited", edited);
            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
