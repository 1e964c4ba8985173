using System.Windows;

namespace WpfControls
{
    /// <summary>
    /// This is the base data context for the roughness pane.  All DependencyPropert values in
    /// the roughness pane should be located in this class and accessed by bindings.  The reason
    /// for this is that when the system changes, the pane must be able to know about it, but
    /// the DependencyProperty mechanism does not automatically provide notice for all bindings
    /// in the pane.  This class is designed to provide proper notification.
    /// </summary>
    public class BaseDataContext : DependencyObject
    {
        public RoughnessPane ParentControl { get; set; }

        /// <summary>
        /// parent may be null, in which case property changes are not forwarded.
        /// </summary>
        public BaseDataContext(RoughnessPane parent)
        {
            ParentControl = parent;
        }

        /// <summary>
        /// Every dependency property change on this object or a subclass is reported to the parent
        /// pane, after the base class has run the property's own change callback. Nothing is sent
        /// while ParentControl is null.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (ParentControl != null)
                ParentControl.FireDataChanged(this, e);
        }
    }
}
