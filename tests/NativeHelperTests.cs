/*
 * Checks the bridge's helpers behind Win32, ATL and GDI+ calls: OLE date subtraction, GDI+
 * settings and drawing on real bitmaps, directory, INI and file calls on the real file system, and
 * the watermark, licence and message-box dialog logic. Windows come from Module1.CreateWindow and
 * are found in s_windows at handle minus one, so handles start at 1. The GDI+ test starts GDI+
 * itself before anything else, since the allocator and drawing calls need it running.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;
using static Native;

public unsafe class NativeHelperTests
{
    [Fact]
    public void DateSpansCountDaysBefore1899BackwardsAndFlagOutOfRangeSpans()
    {
        var start = New<ATL.COleDateTime>();
        var end = New<ATL.COleDateTime>();
        var span = New<ATL.COleDateTimeSpan>();
        start->m_dt = 3.5;
        end->m_dt = 1.25;
        Module1.Subtract(start, span, end);
        // 3.5 minus 1.25 is 2.25 days, with status 0 (valid).
        Assert.Equal((2.25, 0), (span->m_span, span->m_status));

        // OLE dates below zero count days backward but time forward: -1.25 is the day before zero
        // at 06:00, i.e. -0.75 days, so the span from 0 is -0.75.
        start->m_dt = -1.25;
        end->m_dt = 0;
        Module1.Subtract(start, span, end);
        Assert.Equal((-0.75, 0), (span->m_span, span->m_status));

        // 3615898 days is one more than the largest span ATL allows, 3615897, so the status
        // becomes 1 (invalid).
        start->m_dt = 3615898;
        Module1.Subtract(start, span, end);
        Assert.Equal(1, span->m_status);
    }

    struct GdiplusStartupInput { public int GdiplusVersion; public IntPtr DebugEventCallback; public int SuppressBackgroundThread, SuppressExternalCodecs; }

    [DllImport("gdiplus.dll")] static extern int GdiplusStartup(out IntPtr token, ref GdiplusStartupInput input, IntPtr output);
    [DllImport("gdiplus.dll")] static extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, IntPtr scan0, out IntPtr bitmap);
    [DllImport("gdiplus.dll")] static extern int GdipGetImageGraphicsContext(IntPtr image, out IntPtr graphics);
    [DllImport("gdiplus.dll")] static extern int GdipBitmapSetPixel(IntPtr bitmap, int x, int y, uint argb);
    [DllImport("gdiplus.dll")] static extern int GdipBitmapGetPixel(IntPtr bitmap, int x, int y, out uint argb);
    [DllImport("gdiplus.dll")] static extern int GdipGetSmoothingMode(IntPtr graphics, out int mode);
    [DllImport("gdiplus.dll")] static extern int GdipGetInterpolationMode(IntPtr graphics, out int mode);
    [DllImport("gdiplus.dll")] static extern int GdipGetTextRenderingHint(IntPtr graphics, out int mode);

    [Fact]
    public void GdiPlusCallsDrawOnARealBitmapAndKeepTheLastFailure()
    {
        var input = new GdiplusStartupInput { GdiplusVersion = 1 };
        Assert.Equal(0, GdiplusStartup(out _, ref input, IntPtr.Zero));
        // With GDI+ started, a 64-byte block can be taken from its heap and given back.
        var block = Module1.GdiplusNew(64);
        Assert.True(block != null);
        Module1.GdiplusDelete(block);

        // 0x26200A is PixelFormat32bppARGB; stride 0 with a null scan0 lets GDI+ allocate the 4×4
        // target and the 1×1 source itself.
        GdipCreateBitmapFromScan0(4, 4, 0, 0x26200A, IntPtr.Zero, out var target);
        GdipCreateBitmapFromScan0(1, 1, 0, 0x26200A, IntPtr.Zero, out var red);
        GdipBitmapSetPixel(red, 0, 0, 0xFFFF0000);
        GdipGetImageGraphicsContext(target, out var context);
        var graphics = New<Gdiplus.Graphics>();
        graphics->nativeGraphics = (Gdiplus.GpGraphics*)context;
        var image = New<Gdiplus.Image>();
        image->nativeImage = (Gdiplus.GpImage*)red;

        // Modes 4, 5 and 4 are AntiAlias text, NearestNeighbor interpolation and AntiAlias
        // smoothing; reading them back from the native context proves the setters reached it.
        Assert.Equal(0, (int)Module1.SetTextRenderingHint(graphics, (Gdiplus.TextRenderingHint)4));
        Assert.Equal(0, (int)Module1.SetInterpolationMode(graphics, (Gdiplus.InterpolationMode)5));
        Assert.Equal(0, (int)Module1.SetSmoothingMode(graphics, (Gdiplus.SmoothingMode)4));
        GdipGetTextRenderingHint(context, out var hint);
        GdipGetInterpolationMode(context, out var interpolation);
        GdipGetSmoothingMode(context, out var smoothing);
        Assert.Equal((4, 5, 4), (hint, interpolation, smoothing));

        // With nearest-neighbour interpolation the 1×1 red image lands unblended on exactly pixel
        // (2, 1), 0xFFFF0000 opaque red.
        Assert.Equal(0, (int)Module1.DrawImage(graphics, image, 2, 1));
        GdipBitmapGetPixel(target, 2, 1, out var argb);
        Assert.Equal(0xFFFF0000, argb);

        // A null image makes DrawImage fail; the failure is kept in lastResult, and a later Ok
        // call leaves it there, as the GDI+ C++ wrapper keeps only failures.
        var failed = Module1.DrawImage(graphics, null, 0, 0);
        Assert.NotEqual(0, (int)failed);
        Assert.Equal(failed, graphics->lastResult);
        Assert.Equal(0, (int)Module1.SetSmoothingMode(graphics, (Gdiplus.SmoothingMode)2));
        Assert.Equal(failed, graphics->lastResult);
        Module1.Destruct(graphics);
    }

    [Fact]
    public void FilesAreCreatedReadAndDeleted()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // Like Win32, it gives 1 on success, 0 when the folder exists and 0 when an intermediate
        // folder is missing, since it makes only the last level.
        Assert.Equal(1, Module1.CreateDirectory(A(dir), null));
        Assert.True(Directory.Exists(dir));
        Assert.Equal(0, Module1.CreateDirectory(A(dir), null));
        Assert.Equal(0, Module1.CreateDirectory(A(Path.Combine(dir, "a", "b")), null));

        var ini = Path.Combine(dir, "StudioLine.ini");
        // The file holds a decoy section, a padded key and value, and an empty value, covering
        // case, trimming and empty results.
        File.WriteAllText(ini, "[Other]\nName=No\n[Main]\n Name = StudioLine \nEmpty=\n");
        var buffer = stackalloc sbyte[16];
        // Section and key match regardless of case and the padded value is trimmed: StudioLine, 10
        // characters.
        Assert.Equal(10u, Module1.GetPrivateProfileString(A("main"), A("name"), A("x"), buffer, 16, A(ini)));
        Assert.Equal("StudioLine", new string(buffer));
        // A 5-byte buffer holds four characters and the terminator, so the value is cut to Stud
        // and 4, size minus one, is returned as Win32 does.
        Assert.Equal(4u, Module1.GetPrivateProfileString(A("Main"), A("Name"), A("x"), buffer, 5, A(ini)));
        Assert.Equal("Stud", new string(buffer));
        // A key present with an empty value gives 0, not the default.
        Assert.Equal(0u, Module1.GetPrivateProfileString(A("Main"), A("Empty"), A("x"), buffer, 16, A(ini)));
        // Only a missing key falls back to the default, whose length, 7, is returned.
        Assert.Equal(7u, Module1.GetPrivateProfileString(A("Main"), A("Missing"), A("default"), buffer, 16, A(ini)));
        Assert.Equal("default", new string(buffer));

        // The first delete succeeds with 1, the second finds no file and gives 0.
        Assert.Equal(1, Module1.DeleteFile(A(ini)));
        Assert.Equal(0, Module1.DeleteFile(A(ini)));
        Directory.Delete(dir);
    }

    [Fact]
    public void TheWatermarkDialogTakesItsConfigurationAndClosesThroughItsParent()
    {
        int parent = Module1.CreateWindow(0, 0), dialog = Module1.CreateWindow(parent, 0);
        // The CDialog fills the 168 bytes before the host, which the bridge reaches by stepping
        // back from the host pointer.
        var block = (byte*)Module1.@new(168 + sizeof(SLWPFWatermarkDlgHost));
        ((CDialog*)block)->_mhWnd = (HWND__*)dialog;
        var host = (SLWPFWatermarkDlgHost*)(block + 168);

        Module1.SetNew(host, true);
        Assert.Equal(1, host->_mbNew);
        // This first call comes before any container is attached.
        Module1.SetXMLConfig(host, null, A("dir"), true);
        var container = host->_mpContainer = New<CContainer>();
        fixed (char* xml = "<watermark/>")
        {
            Module1.SetXMLConfig(host, xml, A("watermarks"), true);
        }

        Assert.Equal("<watermark/>", new string(container->_mszXMLConfigStream));
        Assert.Equal("watermarks", S(container->_mstrXMLDir.m_pszData));
        Assert.Equal(1, container->_mbDefaultEmpty);

        // With the first flag true, the parent gets message 1032 sent and 1033 posted, the dialog
        // ends with 2 (IDCANCEL), is hidden, and the host is marked closed.
        Module1.CloseDialog((SLWatermarkDlg*)host, true, true);
        var parentWindow = Module1.s_windows[parent - 1];
        Assert.Equal(1032u, parentWindow.Sent[0].msg);
        Assert.Equal(1033u, parentWindow.Posted[0].msg);
        Assert.Equal(2, ((CDialog*)block)->_mnModalResult);
        Assert.Equal(0, Module1.IsWindowVisible(dialog));
        Assert.Equal(1, host->_mbClosed);

        host->_mpContainer = null;
        // With no container and the first flag false, nothing more is sent, one more message is
        // posted, and the result becomes 1 (IDOK).
        Module1.CloseDialog((SLWatermarkDlg*)host, false, true);
        Assert.Single(parentWindow.Sent);
        Assert.Equal(2, parentWindow.Posted.Count);
        Assert.Equal(1, ((CDialog*)block)->_mnModalResult);
    }

    [Fact]
    public void TheLicenceDialogEnablesItsButtonForASelectedRow()
    {
        // IDs 1001 and 1050 are what the data exchange looks up under the dialog to find the list
        // and the button.
        int dialog = Module1.CreateWindow(0, 0), list = Module1.CreateWindow(dialog, 1001), button = Module1.CreateWindow(dialog, 1050);
        var licence = New<SLLicenseManagement>();
        licence->_mDialog._mhWnd = (HWND__*)dialog;
        var exchange = New<CDataExchange>();
        exchange->m_pDlgWnd = (CWnd*)&licence->_mDialog;
        Module1.bpn(licence, exchange);
        Assert.Equal(list, (int)licence->_mLstFilterPresets._mhWnd);
        Assert.Equal(button, (int)licence->_mFilterPresets._mhWnd);

        int result = 5;
        // No selected row: the button is disabled and the result, 5 before, is set to 0.
        Module1.bpw(licence, null, &result);
        Assert.False(Module1.s_windows[button - 1].Enabled);
        Assert.Equal(0, result);
        Module1.s_windows[list - 1].SelectedRows.AddRange(new[] { 1, 4 });
        Module1.bpw(licence, null, &result);
        Assert.True(Module1.s_windows[button - 1].Enabled);

        int position = 2;
        // A position is a row index plus one: 2 names row 1, which is returned, and the position
        // moves to the next selected row plus one, 4 + 1 = 5; returning row 4 finds no later
        // selection and ends at 0.
        Assert.Equal(1, Module1.GetNextSelectedItem(&licence->_mLstFilterPresets, (__POSITION**)&position));
        Assert.Equal(5, position);
        Assert.Equal(4, Module1.GetNextSelectedItem(&licence->_mLstFilterPresets, (__POSITION**)&position));
        Assert.Equal(0, position);
    }

    [Fact]
    public void AMessageBoxIsAskedToCloseOnlyWhenNoThreadIsBusy()
    {
        var data = New<CSLMessageBoxWithCallbackData>();
        data->_mlMessageBoxDialogResult = 6;
        Module1.s_nThreadsUploading = 1;
        // A busy upload thread makes it return 1 and change nothing; when idle it sets the close
        // request, clears the stored result 6 to 0 and returns 0, and a null pointer also gives 0.
        Assert.Equal(1, Module1.CloseMessageBoxIfIdle(data));
        Assert.Equal((0, 6), (data->_mbActivateRequestCloseMessageBoxIfOpen, data->_mlMessageBoxDialogResult));
        Module1.s_nThreadsUploading = 0;
        Assert.Equal(0, Module1.CloseMessageBoxIfIdle(data));
        Assert.Equal((1, 0), (data->_mbActivateRequestCloseMessageBoxIfOpen, data->_mlMessageBoxDialogResult));
        Assert.Equal(0, Module1.CloseMessageBoxIfIdle(null));
    }
}
