using System.Windows;

namespace WpfControls.EventHandlers
{
    /// <summary>
    /// Raised by RoughnessPane.FireDataChanged with the data context whose property changed.
    /// </summary>
    public delegate void ContextPropertyChangedHandler(BaseDataContext ctx, DependencyPropertyChangedEventArgs e);

    /// <summary>
    /// Raised by the pane's buttons and report menu items with the clicked element.
    /// </summary>
    public delegate void ButtonClickHandler(object sender);

    /// <summary>
    /// Raised by RoughnessPane.HandleHelp and PreviewF1 with the tag found, which may be null.
    /// </summary>
    public delegate void HelpPressedHandler(object tag);
}
