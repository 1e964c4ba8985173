using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WpfControls.UIElements
{
    /// <summary>
    /// A button that opens its own context menu under itself when clicked.
    /// </summary>
    public class MenuButton : Button
    {
        protected override void OnClick()
        {
            base.OnClick();
            if (ContextMenu == null)
                return;
            ContextMenu.PlacementTarget = this;
            ContextMenu.Placement = PlacementMode.Bottom;
            ContextMenu.IsOpen = true;
        }
    }
}
