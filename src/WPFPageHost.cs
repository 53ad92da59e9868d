/*
 * Hosts the application's main WPF page in a native window. CreateHostedPage parents an HwndSource
 * to the given window, makes a new WPFPage its root, routes the page's button clicks to
 * WPFButtonClicked, stores the source's handle in the native CManaged and returns it. The page and
 * its initialized flag live in static fields of WPFPageHost, so only the most recently created
 * page is reachable there.
 */
using StudioLineUI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

internal static class WPFPageHost
{
    internal static WPFPage hostedPage;
    internal static bool s_bHostedPageInitialized;

    internal static bool Initialized => s_bHostedPageInitialized;
}

public class MyPageEventArgs : EventArgs
{
    public string Action { get; set; }
    public string ActionParam { get; set; }
}

// The page the application hosts in its main window: StudioLine's main control, whose button clicks
// it raises with the button's name as the action and its tag as the parameter.
public class WPFPage : Grid
{
    public readonly MainControl mc = new MainControl();

    public event EventHandler<MyPageEventArgs> ButtonClicked;

    public WPFPage()
    {
        Children.Add(mc);
        // Click is a bubbling routed event, so one handler on the page catches every button inside
        // the main control; a button without a Tag gives a null parameter.
        AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) => {
            var button = (FrameworkElement)e.OriginalSource;
            ButtonClicked?.Invoke(this, new MyPageEventArgs { Action = button.Name, ActionParam = button.Tag?.ToString() });
        }));
    }
}

internal unsafe partial class Module1 {
    internal static bool s_bPageModified;

    internal static int CreateHostedPage(CManaged* b, HWND__* hWndParent) {
        var source = new HwndSource(new HwndSourceParameters("StudioLine") { ParentWindow = new IntPtr(hWndParent), WindowStyle = 0x50000000 });
        WPFPageHost.hostedPage = new WPFPage();
        WPFPageHost.hostedPage.ButtonClicked += WPFButtonClicked;
        source.RootVisual = WPFPageHost.hostedPage;
        WPFPageHost.s_bHostedPageInitialized = true;
        b->_mhWnd = (int)source.Handle;
        return b->_mhWnd;
    }
}
