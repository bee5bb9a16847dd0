/*
 * Animates the element's rotation linearly from its current angle to 45 degrees over 100 ms.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    public class RotateTriggerAction : TriggerAction<VisualElement>
    {
        protected override void Invoke(VisualElement sender)
        {
            // Starting from the current angle avoids a jump if the element is already rotated.
            var start = sender.Rotation;
            var end   = 45f;

            new Animation(d => sender.Rotation = d, start, end, Easing.Linear)
                .Commit(sender, "Animation", rate: 1, length: 100, easing: Easing.Linear);
        }
    }
}
