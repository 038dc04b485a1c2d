/*
 * Re-raises each Click of this control as ChildControlClickedEvent, passing on the same sender and
 * arguments.
 */
using System.Windows.Forms;


namespace CustomControls
{
    public class ClickableChildControl : Control
    {
        public event ChildControlClickEventHandler ChildControlClickedEvent;
        public ClickableChildControl() : base()
        {
            Click += (sender, eventArgs) => ChildControlClickedEvent?.Invoke(sender, eventArgs);
        }
    }
}
