/*
 * Read-only view of a boat profile with a summary tab and four engine detail tabs. Each appearance
 * resets the page to the summary and reloads the profile data through the view model. Opening an
 * engine tab needs a signed-in cloud user; otherwise a popup offers to log in and the current tab
 * is left as it is. An engine tab hides the summary and the edit button, marks only its own tab
 * active, and points the shared detail grid at that engine's list from the view model.
 */
using Plugin.Toasts;
using Rg.Plugins.Popup.Services;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Threading.Tasks;
using GenericDataAccess;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Profile
{
	public partial class BoatProfileReadOnlyPage : ContentPage
	{
		private BoatProfileViewModel _vm;
		/// <summary>
		/// Resolved once in the constructor. Its IsUserAuthenticated is checked on every engine tab
		/// tap.
		/// </summary>
		private ICloudService _cloud;

		public BoatProfileReadOnlyPage(GenericDataAccess.Profile.IBoatProfile profile)
		{
			_vm = new BoatProfileViewModel(profile);
			BindingContext = _vm;
			_cloud = DependencyService.Get<ICloudService>();
			InitializeComponent();
			MetricsManager.TrackEvent(eEventCategory.UserNavigation, "Boat Profile Detail Page");
		}
		/// <summary>
		/// Summary state: every engine tab inactive, detail grid hidden, edit button shown.
		/// </summary>
		private void SummaryVisible()
		{
			VisualStateManager.GoToState(summaryStack, "SummaryVisible");
			VisualStateManager.GoToState(summaryIconHighlighted, "SummaryVisible");
			VisualStateManager.GoToState(engineDetailGrid, "DetailHidden");

			engineOneDetail.IsActiveTab = false;
			engineTwoDetail.IsActiveTab = false;
			engineThreeDetail.IsActiveTab = false;
			engineFourDetail.IsActiveTab = false;

			VisualStateManager.GoToState(editButton, "EditButtonVisible");
		}

		private void OnSummaryClicked(object sender, EventArgs e)
		{
			SummaryVisible();
		}

		private async void OnDetailClicked(object sender, EventArgs e)
		{
			// An unauthenticated tap only shows the login popup and returns. A successful login
			// does not switch tabs, so the user has to tap the tab again.
			if (!_cloud.IsUserAuthenticated)
			{
				await ShowModal();
				return;
			}

				VisualStateManager.GoToState(summaryStack, "SummaryHidden");
				VisualStateManager.GoToState(summaryIconHighlighted, "SummaryHidden");
				VisualStateManager.GoToState(engineDetailGrid, "DetailVisible");

				engineOneDetail.IsActiveTab = true;
				engineTwoDetail.IsActiveTab = false;
				engineThreeDetail.IsActiveTab = false;
				engineFourDetail.IsActiveTab = false;

				VisualStateManager.GoToState(editButton, "EditButtonHidden");

				// All four engine tabs share this one grid; only its ItemsSource changes.
				engineDetailGrid.ItemsSource = _vm.Engine1List;
		}

		/// <summary>
		/// Shows a confirmation popup. Its login action covers the login call with an activity
		/// indicator, then removes the top popup if any remain. It then shows a success toast, or a
		/// timeout alert when the returned message is "error"; any other failure message gives no
		/// feedback.
		/// </summary>
		private async Task ShowModal()
		{
			ModalAlertPage modalPage = new ModalAlertPage(AppResources.EngineDetails, AppResources.EngineLogInToAccessDetailedEnfo,
				AppResources.LogInButton, async () =>
				{
					await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator(),true);
					var result = await _cloud.LoginAsync(false);
					// LoginAsync returns a tuple: Item1 is the success flag and Item2 a message
					// that is compared with "error" below.
					bool success = result.Item1;
					string message =  result.Item2;

					// This guard keeps PopAsync from being called on an empty popup stack.
					if (PopupNavigation.Instance.PopupStack.Any())
						await PopupNavigation.Instance.PopAsync(false);

					if (success)
					{
						await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Success,
							AppResources.LoggedIn, AppResources.YouHavSuccessfullyLoggedIn,
							TimeSpan.FromSeconds(2));
					}
					else
					{
						if (message == "error")
						{
							await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Error, AppResources.LoginAttemptTimedOutCheckInternetConnection, AppResources.OK, null),true);
						}
					}
				},
				AppResources.Cancel, null);

			await PopupNavigation.Instance.PushAsync(modalPage, true);
		}

		private async void OnDetailTwoClicked(object sender, EventArgs e)
		{
			if (!_cloud.IsUserAuthenticated)
			{
				await ShowModal();
				return;
			}

				VisualStateManager.GoToState(summaryStack, "SummaryHidden");
				VisualStateManager.GoToState(summaryIconHighlighted, "SummaryHidden");
				VisualStateManager.GoToState(engineDetailGrid, "DetailVisible");

				engineOneDetail.IsActiveTab = false;
				engineTwoDetail.IsActiveTab = true;
				engineThreeDetail.IsActiveTab = false;
				engineFourDetail.IsActiveTab = false;

				VisualStateManager.GoToState(editButton, "EditButtonHidden");

				engineDetailGrid.ItemsSource = _vm.Engine2List;
		}

		private async void OnDetailThreeClicked(object sender, EventArgs e)
		{
			if (!_cloud.IsUserAuthenticated)
			{
				await ShowModal();
				return;
			}

				VisualStateManager.GoToState(summaryStack, "SummaryHidden");
				VisualStateManager.GoToState(summaryIconHighlighted, "SummaryHidden");
				VisualStateManager.GoToState(engineDetailGrid, "DetailVisible");

				engineOneDetail.IsActiveTab = false;
				engineOneDetail.IsActiveTab = false;
				engineTwoDetail.IsActiveTab = false;
				engineThreeDetail.IsActiveTab = true;
				engineFourDetail.IsActiveTab = false;

				VisualStateManager.GoToState(editButton, "EditButtonHidden");

				engineDetailGrid.ItemsSource = _vm.Engine3List;
		}

		private async void OnDetailFourClicked(object sender, EventArgs e)
		{
			if (!_cloud.IsUserAuthenticated)
			{
				await ShowModal();
				return;
			}

				VisualStateManager.GoToState(summaryStack, "SummaryHidden");
				VisualStateManager.GoToState(summaryIconHighlighted, "SummaryHidden");
				VisualStateManager.GoToState(engineDetailGrid, "DetailVisible");

				engineOneDetail.IsActiveTab = false;
				engineTwoDetail.IsActiveTab = false;
				engineThreeDetail.IsActiveTab = false;
				engineFourDetail.IsActiveTab = true;

				VisualStateManager.GoToState(editButton, "EditButtonHidden");

				engineDetailGrid.ItemsSource = _vm.Engine4List;
		}

		/// <summary>
		/// Runs on every appearance, including a return from another page, so the page always
		/// reopens on the summary tab.
		/// </summary>
		private void ContentPage_Appearing(object sender, EventArgs e)
		{
			SummaryVisible();
			// The profile data is reloaded on each appearance, not only the first.
			_vm?.GetProfileData();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// The view model is told the page is gone; _vm may be null, hence the null check. The
			// edit page shares the view model, so while it covers this page the view model stays.
			if (!(Navigation.NavigationStack.LastOrDefault() is BoatProfilePage))
				_vm?.Page_Disappearing();
		}
	}
}
