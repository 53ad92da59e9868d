/*
 * Progress dialogs that show a 0 to 100 bar and a Cancel button; the button only sets
 * CancelClicked for the caller to poll. Each dialog shown through Show(MainControl) is appended to
 * a static list and known by its index. GetProgBar looks up an index, and RemoveProgBar nulls the
 * slot instead of shrinking the list, so indices handed out earlier stay valid.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace StudioLineUI
{
    public class SLProgress : Window
    {
        static readonly List<SLProgress> bars = new List<SLProgress>();
        readonly ProgressBar bar = new ProgressBar { Height = 20, Minimum = 0, Maximum = 100 };
        readonly Button cancel = new Button { Content = "Cancel", Width = 80, HorizontalAlignment = HorizontalAlignment.Right };

        public bool CancelClicked { get; set; }

        public int Position
        {
            get => (int)bar.Value;
            set => bar.Value = value;
        }

        public SLProgress()
        {
            Width = 320;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            cancel.Click += (s, e) => CancelClicked = true;
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(bar);
            panel.Children.Add(cancel);
            Content = panel;
        }

        /// <summary>
        /// The dialog is owned by the control's window when there is one. Example: the third dialog
        /// shown returns 2.
        /// </summary>
        public int Show(MainControl owner)
        {
            Window w = owner == null ? null : GetWindow(owner);
            if (w != null) Owner = w;
            Show();
            bars.Add(this);
            return bars.Count - 1;
        }

        public static SLProgress GetProgBar(int index) =>
            index >= 0 && index < bars.Count ? bars[index] : null;

        public static void RemoveProgBar(int index)
        {
            if (index >= 0 && index < bars.Count) bars[index] = null;
        }

        public void ShowHideCancel(bool visible) =>
            cancel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

        public void DestroyWnd() => Close();
    }
}
