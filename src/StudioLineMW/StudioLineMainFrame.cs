/*
 * Top-level windows that each host a new MainControl. The frames are kept in a static list so that
 * one call can move and size every open frame, and closing a frame takes it off the list. MainView
 * separately stores a native handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using StudioLineUI;

namespace StudioLineMW
{
    public class StudioLineMainFrame : Window
    {
        static readonly List<StudioLineMainFrame> frames = new List<StudioLineMainFrame>();

        public MainControl Main { get; }

        public StudioLineMainFrame(bool showInTaskbar)
        {
            ShowInTaskbar = showInTaskbar;
            Main = new MainControl();
            Content = Main;
            frames.Add(this);
            Closed += (s, e) => frames.Remove(this);
        }

        public static void RepositionFrames(int x, int y, int cx, int cy)
        {
            foreach (var f in frames)
            {
                f.Left = x; f.Top = y; f.Width = cx; f.Height = cy;
            }
        }
    }

    public static class MainView
    {
        public static IntPtr MainFrameHandle { get; set; }
    }
}
