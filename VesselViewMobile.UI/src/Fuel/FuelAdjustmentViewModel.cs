/*
 * Drives a calculator-style fuel screen by reading the current fuel from the engine service,
 * holding a whole-number adjustment with a sign, and writing the result back to the engine module.
 * Appearing subscribes to fuel and active-engine messages, pulls the current data and switches to
 * addition. Disappearing removes both subscriptions. Fuel updates, changes to AdjustmentValue and
 * the add or subtract commands all lead into CalculateAdjustment, which derives AdjustedAmount
 * from CurrentFuel, AdjustmentValue and the _subtract flag. Save writes the converted
 * AdjustedAmount and then clears the adjustment. Reset asks the user first and then saves zero.
 */
using System;
using System.Windows.Input;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.UI.Controls.Common;
using System.Collections.Generic;

namespace VesselViewMobile.UI.Features.Fuel
{
    /// <summary>
    /// Calculator-style adjustment. The current fuel is added to or reduced by a whole-number
    /// amount, and the result is written to the engine module.
    /// </summary>
    public class FuelAdjustmentViewModel : BaseViewModel
    {
        /// <summary>
        /// The bound page. Its Appearing and Disappearing events are what start and stop message
        /// handling.
        /// </summary>
        Page _page;
        /// <summary>
        /// The only input that decides the sign in CalculateAdjustment. Operation just displays it.
        /// Appearing and ClearExecuted both set it back to false.
        /// </summary>
        bool _subtract = false;
        /// <summary>
        /// Used only by SaveFuelAdjustExecuted, where it multiplies AdjustedAmount on every save.
        /// </summary>
        const double GALLONS_TO_LITERS = 3.78541178;
        const string ADDITION = "+";
        const string SUBTRACTION = "-";

        /// <summary>
        /// Set by OnEngineActiveEngineUpdate: true only when the last active-engines message held
        /// at least one entry.
        /// </summary>
        bool _hasActiveEngines = false;
        /// <summary>
        /// Whole-number fuel reading, filled by OnNewFuelData.
        /// </summary>
        private int _currentFuel;
        private int _adjustedAmount;
        /// <summary>
        /// Copy of AdjustmentValue, taken at each CalculateAdjustment call.
        /// </summary>
        private int __fuelAdjustment;
        private int _adjustmentValue;
        private string _operation = ADDITION;
        private bool _showOperation = false;
        private ICommand _saveFuelAdjustCommand;
        private ICommand _resetFuelCommand;
        private ICommand _addFuelCommand;
        private ICommand _subFuelCommand;
        private ICommand _clearCommand;


        /// <summary>
        /// The setter does not recompute anything itself. OnNewFuelData calls CalculateAdjustment
        /// after setting it, so AdjustedAmount stays in step with new readings.
        /// </summary>
        public int CurrentFuel
        {
            get
            {
                return _currentFuel;
            }
            set
            {
                if (value != _currentFuel)
                {
                    _currentFuel = value;
                    OnPropertyChanged("CurrentFuel");
                }
            }
        }
        /// <summary>
        /// The value that save writes. ResetFuelExecuted sets it to 0 directly, skipping
        /// CalculateAdjustment, so the engine receives zero whatever CurrentFuel is.
        /// </summary>
        public int AdjustedAmount
        {
            get
            {
                return _adjustedAmount;
            }
            set
            {
                if (value != _adjustedAmount)
                {
                    _adjustedAmount = value;
                    OnPropertyChanged("AdjustedAmount");
                }
            }
        }
        /// <summary>
        /// Exposes the adjustment as last used in the calculation. Only CalculateAdjustment assigns
        /// it.
        /// </summary>
        public int FuelAdjustment
        {
            get
            {
                return __fuelAdjustment;
            }
            set
            {
                if (value != __fuelAdjustment)
                {
                    __fuelAdjustment = value;
                    OnPropertyChanged("FuelAdjustment");
                }
            }
        }
        /// <summary>
        /// The amount entered by the user. Appearing does not clear it, so a value left from an
        /// earlier visit is applied again to the fresh reading until ClearExecuted runs.
        /// </summary>
        public int AdjustmentValue
        {
            get
            {
                return _adjustmentValue;
            }
            set
            {
                if (value != _adjustmentValue)
                {
                    _adjustmentValue = value;
                    OnPropertyChanged("AdjustmentValue");
                    // AdjustedAmount is recomputed on every real change. Setting the same value
                    // again raises nothing and recomputes nothing.
                    CalculateAdjustment();
                }
            }
        }
        public bool ShowOperation
        {
            get
            {
                return _showOperation;
            }
            set
            {
                if (value != _showOperation)
                {
                    _showOperation = value;
                    OnPropertyChanged("ShowOperation");
                }
            }
        }
        /// <summary>
        /// Holds "+", "-" or the empty string after a clear. Changing it has no effect on the
        /// arithmetic.
        /// </summary>
        public string Operation
        {
            get
            {
                return _operation;
            }
            set
            {
                if (value != _operation)
                {
                    _operation = value;
                    OnPropertyChanged("Operation");
                }
            }
        }

        /// <summary>
        /// Commands and event handlers are wired here, once per instance. The first Appearing then
        /// starts message handling.
        /// </summary>
        public FuelAdjustmentViewModel(Page page)
        {
            _page = page;
            // The view model makes itself the page's binding context, so the page should not be
            // given another.
            page.BindingContext = this;
           
            WireUpEvents();
        }

        /// <summary>
        /// The commands exist before the page events are attached, so bindings that read them later
        /// find non-null values.
        /// </summary>
        private void WireUpEvents()
        {
            SaveFuelAdjustCommand = new Command(SaveFuelAdjustExecuted);
            ResetFuelCommand = new Command(ResetFuelExecuted);
            AddFuelCommand = new Command(AddFuelExecuted);
            SubFuelCommand = new Command(SubFuelExecuted);
            ClearCommand = new Command(ClearExecuted);
            // Message subscriptions follow page visibility. Each Appearing subscribes and each
            // Disappearing unsubscribes, so the pair must stay balanced.
            _page.Appearing += Page_Appearing;
            _page.Disappearing += Page_Disappearing;
        }

        private void Page_Disappearing(object sender, EventArgs e)
        {
            UnsubscribeFromMessages();
        }

        /// <summary>
        /// _subtract is cleared before GetCurrentEngineData, because that call ends in
        /// CalculateAdjustment. The first total on each visit is therefore always an addition.
        /// </summary>
        private void Page_Appearing(object sender, EventArgs e)
        {
            SubscribeToMessages();
            _subtract = false;
            GetCurrentEngineData();
            Operation = ADDITION;
            ShowOperation = true;
        }

        private void SubscribeToMessages()
        {
            // Live fuel updates take the same path as the initial pull in GetCurrentEngineData. A
            // message refreshes CurrentFuel and AdjustedAmount without touching the entered
            // adjustment.
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_FUEL_CHANGED,
                (sender, payload) =>
                {
                    OnNewFuelData(payload);
                });

            // Handles changes to the active-engine list. OnEngineActiveEngineUpdate turns each
            // payload into the _hasActiveEngines flag.
            MessagingCenter.Subscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED, (sender, payload) =>
            {
                OnEngineActiveEngineUpdate(payload);
            });
        }
        private void UnsubscribeFromMessages()
        {
            // The type arguments and keys must match those in SubscribeToMessages. Otherwise the
            // handlers stay registered after the page disappears.
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_FUEL_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED);
        }
        private void GetCurrentEngineData()
        {
            // A null result passes through to OnNewFuelData, which ignores it and leaves the
            // previous values in place.
            var newdata = DependencyService.Get<IEngineService>().GetCurrentEngineData();
            OnNewFuelData(newdata);
        }
        private void OnEngineActiveEngineUpdate(ActiveEngines newdata)
        {
            // A null payload only clears the flag. An empty list is treated as no engines running.
            if (newdata == null)
            {
                _hasActiveEngines = false;
                return;
            }
            // A non-null list reports disconnected data when it has no entries and connected data
            // when it has some.
            if (newdata.Count == 0)
            {
                _hasActiveEngines = false;
                ShowDisconnectedData(true);
            }
            else
            {
                _hasActiveEngines = true;
                ShowDisconnectedData(false);
            }
        }
        private void ShowDisconnectedData(bool show)
        {
        }
        private void OnNewFuelData(List<EngineData> newdata)
        {
            if (newdata == null)
            {
                return;
            }
            // Only the first entry's FuelRemaining is used. The rest of the list is ignored.
            var data = newdata[0];

            // Convert.ToInt32 rounds halves to even, so 12.5 becomes 12 and 13.5 becomes 14.
            CurrentFuel = Convert.ToInt32(data.FuelRemaining);

            CalculateAdjustment();
        }
        private void CalculateAdjustment()
        {
            // The sign comes from _subtract, not from Operation. For example, current 40 and value
            // 5 give 35 when subtracting and 45 when adding.
            FuelAdjustment = AdjustmentValue;

            if (_subtract)
            {
                // A subtraction larger than the current fuel is not limited here. For example,
                // current 10 and adjustment 15 give -5.
                AdjustedAmount = CurrentFuel - FuelAdjustment;
            }
            else
            {
                AdjustedAmount = CurrentFuel + FuelAdjustment;
            }
        }
        public ICommand SaveFuelAdjustCommand
        {
            get
            {
                return _saveFuelAdjustCommand;
            }
            set
            {
                _saveFuelAdjustCommand = value;
                OnPropertyChanged("SaveFuelAdjustCommand");
            }
        }
        private void SaveFuelAdjustExecuted()
        {
            try
            {
                // The service is looked up on each save, not kept from the constructor.
                var engineService = DependencyService.Get<IEngineService>();
                // AdjustedAmount is scaled by GALLONS_TO_LITERS before writing. For example, 10
                // becomes 37.8541178.
                decimal newValue = Convert.ToDecimal((AdjustedAmount) * GALLONS_TO_LITERS);

                // The write happens before ClearExecuted, so the value sent is the AdjustedAmount
                // shown when the command ran. For example, 45 is sent as about 170.34.
                engineService.WriteToFuelOnBoard(newValue);
                // Clearing sets AdjustmentValue to 0, which recomputes AdjustedAmount back to
                // CurrentFuel.
                ClearExecuted();
                MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string>()
                    { { "Action", "Fuel Updated" } });
            }
            catch (Exception)
            {

            }
        }
        public ICommand ResetFuelCommand
        {
            get
            {
                return _resetFuelCommand;
            }
            set
            {
                _resetFuelCommand = value;
                OnPropertyChanged("ResetFuelCommand");
            }
        }
        /// <summary>
        /// Returns without changes when the user picks "No". Any exception, including one from the
        /// dialog, is logged and not rethrown.
        /// </summary>
        private async void ResetFuelExecuted()
        {
            try
            {
                var resetText = "Resetting will zero out Fuel Onboard and Fuel Remaining.  Do you want to Reset Fuel?";
                // DisplayAlert returns true for "Yes".
                var resetFuel = await Application.Current.MainPage.DisplayAlert("Reset Fuel", resetText, "Yes", "No");
                if (resetFuel)
                {
                    // Clearing must come before zeroing AdjustedAmount. Otherwise the recompute
                    // triggered by clearing a nonzero AdjustmentValue would overwrite the zero
                    // before it is saved.
                    ClearExecuted();
                    AdjustedAmount = 0;
                    // With AdjustedAmount at 0, the scaled value written is also 0.
                    SaveFuelAdjustExecuted();
                    ClearExecuted();
                    MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string>()
                        { { "Action", "Fuel Reset" } });
                }

            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("FuelAdjustmentViewModel.ResetFuelExecuted Error: " + ex.Message);
            }
        }

        public ICommand AddFuelCommand
        {
            get
            {
                return _addFuelCommand;
            }
            set
            {
                _addFuelCommand = value;
                OnPropertyChanged("AddFuelCommand");
            }
        }
        /// <summary>
        /// Recomputes before updating Operation, so the total already uses addition when the sign
        /// is shown. For example, current 40 and value 5 go from 35 to 45.
        /// </summary>
        private void AddFuelExecuted()
        {
            try
            {
                _subtract = false;
                CalculateAdjustment();
                Operation = ADDITION;
                ShowOperation = true;
            }
            catch (Exception)
            {

            }
        }
        public ICommand SubFuelCommand
        {
            get
            {
                return _subFuelCommand;
            }
            set
            {
                _subFuelCommand = value;
                OnPropertyChanged("SubFuelCommand");
            }
        }
        /// <summary>
        /// Mirrors AddFuelExecuted with the opposite sign. The entered AdjustmentValue is kept, so
        /// the same amount is re-applied with the new sign.
        /// </summary>
        private void SubFuelExecuted()
        {
            try
            {
                // The setter only raises on a change. Toggling ShowOperation off and back on makes
                // bound views refresh even when it was already shown.
                ShowOperation = false;
                _subtract = true;
                CalculateAdjustment();
                Operation = SUBTRACTION;
                ShowOperation = true;
            }
            catch (Exception)
            {

            }
        }
        public ICommand ClearCommand
        {
            get
            {
                return _clearCommand;
            }
            set
            {
                _clearCommand = value;
                OnPropertyChanged("ClearCommand");
            }
        }
        /// <summary>
        /// Setting AdjustmentValue to 0 triggers CalculateAdjustment while _subtract may still be
        /// true. With a zero adjustment the sign makes no difference, and AdjustedAmount equals
        /// CurrentFuel either way.
        /// </summary>
        private void ClearExecuted()
        {
            try
            {
                AdjustmentValue = 0;
                _subtract = false;
                // An empty Operation with ShowOperation false hides the sign until add or subtract
                // is chosen.
                Operation = "";
                ShowOperation = false;
            }
            catch (Exception)
            {

            }
        }
    }
}
