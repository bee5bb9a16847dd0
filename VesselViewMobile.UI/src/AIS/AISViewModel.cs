/*
 * Supplies the AIS screen with its title and two commands. On construction it looks up the AIS
 * prevention checklist by name and, if none is found, creates it for the current cloud user,
 * announces the new list and looks it up again. One command opens that checklist's detail page for
 * today's date; the other logs and opens an external information site while the tap lock is held.
 */
using GenericDataAccess;
using GenericDataAccess.Checklist;
using System;
using System.Windows.Input;
using VesselViewMobile.Core;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Features.Checklists;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace VesselViewMobile.UI.Features.AIS
{
    public class AISViewModel : BaseViewModel
    {
        IMasterChecklist _masterChecklist;

        string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        ICommand _showChecklistCommand;
        public ICommand ShowChecklistCommand
        {
            get { return _showChecklistCommand; }
            set
            {
                _showChecklistCommand = value;
                OnPropertyChanged(nameof(ShowChecklistCommand));
            }
        }

        ICommand _showMoreInfoCommand;
        public ICommand ShowMoreInfoCommand
        {
            get { return _showMoreInfoCommand; }
            set
            {
                _showMoreInfoCommand = value;
                OnPropertyChanged(nameof(ShowMoreInfoCommand));
            }
        }

        public AISViewModel()
        {
            Title = VesselViewMobile.Globalization.Resx.AppResources.AISAquaticInvasiveSpecies.ToUpper();
            _masterChecklist = GetChecklist();

            // Creation happens only when the lookup returns null; the second lookup finds the list
            // only if CreateAISCheckList saved one under the same name, otherwise _masterChecklist
            // stays null.
            if (_masterChecklist == null)
            {
                CreateAISChecklist();
                _masterChecklist = GetChecklist();
            }

            ShowChecklistCommand = new Command(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(new CheckListDetailPage(new CheckListDetailViewModel(_masterChecklist, DateTime.Today)));
            });

            ShowMoreInfoCommand = new Command(ShowMoreInfoCommandExecuted);
        }

        IMasterChecklist GetChecklist()
        {
            return DependencyService.Get<IRepositoryHelper>().GetChecklistByName("Aquatic Invasive Species Prevention");
        }

        void CreateAISChecklist()
        {
            DependencyService.Get<IInitialData>().CreateAISCheckList(DependencyService.Get<ICloudService>().UserId);
            // CheckListMainViewModel subscribes to this message and reloads its collection, so the
            // new list shows up there too.
            MessagingCenter.Send(this, "NEW_LIST_ADDED");
        }

        void ShowMoreInfoCommandExecuted()
        {
            // The link is opened only when the tap lock can be acquired, and the lock is released
            // right after the URI is opened.
            if (this.AcquireTapLock())
            {
                MetricsManager.TrackEvent(eEventCategory.ExternalLink, "External Link Executed", new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Target", "https://www.fws.gov/fisheries/ans/" }
                });
                Device.OpenUri(new Uri("https://www.fws.gov/fisheries/ans/"));
                this.ReleaseTapLock();
            }
        }
    }
}
