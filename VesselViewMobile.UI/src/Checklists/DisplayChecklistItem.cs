/*
 * Wraps a master checklist item and its day item for binding, exposing a Checked flag that raises
 * change notifications. Setting Checked calls ToggleChecked only when DayItem.Checked differs,
 * e.g. setting true on an unchecked day item toggles once and setting true again does nothing;
 * with no day item only the local flag changes.
 */
using GenericDataAccess.Checklist;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace VesselViewMobile.UI.Features.Checklists
{
    public class DisplayChecklistItem: INotifyPropertyChanged
    {
        private bool _checked;

        public IMasterChecklistItem MasterItem { get; set; }
        public IDayChecklistItem DayItem { get; set; }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                if(DayItem != null && DayItem.Checked != value)
                {
                    DayItem.ToggleChecked();
                }
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local so it cannot become null between the check and the
            // call.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
