/*
 * Animates the element's rotation linearly from its current angle back to 0 degrees over 100 ms.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    public class RotateBackTriggerAction : TriggerAction<VisualElement>
    {
        protected override void Invoke(VisualElement sender)
        {
            // Reading the current angle lets a partly rotated element return smoothly.
            var start = sender.Rotation;
            var end = 0f;

            new Animation(d => sender.Rotation = d, start, end, Easing.Linear)
                .Commit(sender, "Animation", rate: 1, length: 100, easing: Easing.Linear);
        }
    }
}
