/*
 * Embeds the WPF filter-presets view in a native dialog: an HwndSource parented to the dialog's
 * window hosts a grid holding the FilterPresets control, and the source's handle and gcroot
 * handles to both objects are written back into the native host. DBEvent carries database commands
 * raised through RaiseDBEvent to managed listeners.
 */
using StudioLineDB;
using StudioLineUI;
using System;
using System.Windows.Interop;

internal unsafe partial class Module1 {
    internal static event EventHandler<SLDBCommandArgs> DBEvent;

    internal static void RaiseDBEvent(SLDBCommandArgs cmdArgs) {
        DBEvent?.Invoke(null, cmdArgs);
    }

    internal static void Create(SLWpfFilterPresetsHost* b, CWnd* pWnd) {
        int hWndDialog = (int)pWnd->_mhWnd;
        // 0x50000000 is WS_CHILD | WS_VISIBLE, so the source lives inside the dialog.
        var source = new HwndSource(new HwndSourceParameters("FilterPresets") { ParentWindow = new IntPtr(hWndDialog), WindowStyle = 0x50000000 });
        source.AddHook(ChildHwndSourceHook);
        var grid = new SLWPFDlgHostGrid();
        var filterPresets = new FilterPresets();
        grid.Children.Add(filterPresets);
        source.RootVisual = grid;
        b->_mDialog._mhWndSource = (int)source.Handle;
        b->_mDialog._mhWndParent = hWndDialog;
        SetGrid(Construct(&b->_mDialog._mGrid), grid);
        SetFilterPresets(Construct(&b->_mFilterPresets), filterPresets);
    }
}
