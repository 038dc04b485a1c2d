/*
 * User control base for views. It tracks whether the view shows in the button bar and, when that
 * flag is set through the property, raises an internal event carrying the old and new values.
 */
using System;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.MVP
{
    public class SDTView : UserControl
    {
        internal event EventHandler<SDTViewVisibilityChangedEventArgs> IsVisibleInButtonBarChanged;

        private bool _isVisible;

        public bool IsVisibleInButtonBar 
        {
            get
            {
                return _isVisible;
            }
            protected set
            {
                bool oldValue = _isVisible;
                _isVisible = value;
                // Raised on every set, including when the old and new values are equal.
                IsVisibleInButtonBarChanged?.Invoke(this, new SDTViewVisibilityChangedEventArgs(oldValue, _isVisible));
            }
        }

        public SDTView()
        {
            // Views are visible by default; MVPManager hides those that have a visibility
            // condition.
            _isVisible = true;
        }

        internal void SetIsVisibleInButtonBarAndSkipEvent(bool value)
        {
            _isVisible = value;
        }

        internal void SetIsVisibleInButtonBar(bool value)
        {
            IsVisibleInButtonBar = value;
        }
    }

    internal class SDTViewVisibilityChangedEventArgs : EventArgs
    {
        public readonly bool OldValue;
        public readonly bool NewValue;

        public SDTViewVisibilityChangedEventArgs(bool oldValue, bool newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
