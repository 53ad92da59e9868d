/*
 * Dialog host controls built in code: an empty grid, an empty watermark control and a preset
 * panel. The preset panel has a list in its upper row above a Copy toggle and a Save button, and
 * setters to clear the list, press Copy, enable Save and size its grid.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace StudioLineUI
{
    public class SLWPFDlgHostGrid : Grid
    {
    }

    public class FilterPresets : UserControl
    {
        readonly Grid layout = new Grid();
        readonly ListBox presets = new ListBox();
        readonly ToggleButton copy = new ToggleButton { Content = "Copy" };
        readonly Button save = new Button { Content = "Save" };

        public FilterPresets()
        {
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(copy);
            buttons.Children.Add(save);
            layout.RowDefinitions.Add(new RowDefinition());
            // The second row is sized to the buttons, so the list in row zero takes all the
            // remaining height.
            layout.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            Grid.SetRow(buttons, 1);
            layout.Children.Add(presets);
            layout.Children.Add(buttons);
            Content = layout;
        }

        public void ClearFilterPresetList() => presets.Items.Clear();

        public void SetCopyButtonPressed(bool pressed) => copy.IsChecked = pressed;

        public void SetSaveButtonState(bool enabled) => save.IsEnabled = enabled;

        public void SetSizeGrid(int cx, int cy)
        {
            layout.Width = cx;
            layout.Height = cy;
        }
    }

    public class WaterMark : UserControl
    {
    }
}
