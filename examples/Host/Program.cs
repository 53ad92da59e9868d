/*
 * Runs the bridge end to end from a console the way the native application would, printing each
 * result. It starts GDI+, then takes and frees a block from GDI+'s heap, asks whether feature 0 is
 * licensed, clicks a page button, subtracts two OLE dates, reads an INI value and raises a
 * database action. Structures and strings passed in come from Module1.@new and NewString, so they
 * sit on the same heap the bridge frees from.
 */
using StudioLineDB;
using StudioLineUI;
using System;
using System.IO;
using System.Runtime.InteropServices;

// Plays the native StudioLine application's part: starts GDI+, then calls the bridge as the application does.
static unsafe class Program
{
    struct GdiplusStartupInput { public int GdiplusVersion; public IntPtr DebugEventCallback; public int SuppressBackgroundThread, SuppressExternalCodecs; }

    [DllImport("gdiplus.dll")]
    static extern int GdiplusStartup(out IntPtr token, ref GdiplusStartupInput input, IntPtr output);

    static void Main()
    {
        var input = new GdiplusStartupInput { GdiplusVersion = 1 };
        // A status of 0 is Ok; GDI+ must be running before GdiplusNew can take memory from its
        // heap.
        Console.WriteLine($"GDI+ started: {GdiplusStartup(out _, ref input, IntPtr.Zero) == 0}");
        var block = Module1.GdiplusNew(16);
        Console.WriteLine($"Block from GDI+'s heap: {block != null}");
        Module1.GdiplusDelete(block);

        var feature = new SLCommandArgs { m_EventObject = 0 };
        Console.WriteLine($"Feature 0 licensed: {Module1.bai(null, feature)}");

        Module1.WPFButtonClicked(null, new MyPageEventArgs { Action = "OpenAlbum", ActionParam = "Holidays" });
        // PerformAction appends each dispatched action to s_performedActions, so entry 0 is this
        // click.
        Console.WriteLine($"Action handed to the application: {Module1.s_performedActions[0]}");

        var start = (ATL.COleDateTime*)Module1.@new(sizeof(ATL.COleDateTime));
        var end = (ATL.COleDateTime*)Module1.@new(sizeof(ATL.COleDateTime));
        var span = (ATL.COleDateTimeSpan*)Module1.@new(sizeof(ATL.COleDateTimeSpan));
        start->m_dt = new DateTime(2026, 12, 24).ToOADate();
        // 1899-12-01 lies 29 days before the OLE zero date, 1899-12-30, so its m_dt is -29 and the
        // span shows how Subtract treats negative dates.
        end->m_dt = new DateTime(1899, 12, 1).ToOADate();
        Module1.Subtract(start, span, end);
        Console.WriteLine($"Days from 1899-12-01 to 2026-12-24: {span->m_span} (status {span->m_status})");

        var ini = Path.Combine(Path.GetTempPath(), "StudioLine.ini");
        File.WriteAllText(ini, "[Settings]\nLanguage=de-DE\n");
        var buffer = stackalloc sbyte[32];
        var length = Module1.GetPrivateProfileString(Module1.NewString("Settings"), Module1.NewString("Language"), Module1.NewString("en-US"), buffer, 32, Module1.NewString(ini));
        Console.WriteLine($"INI Settings/Language: {new string(buffer)} ({length} characters)");
        File.Delete(ini);

        // Subscribing before OnDBAction is what lets the raised event be printed.
        Module1.DBEvent += (sender, e) => Console.WriteLine($"Database event: {e.m_eEventCmd}");
        Module1.OnDBAction(null, SLDBManaged.SLDBAction.SLDBActionEditComplete);
    }
}
