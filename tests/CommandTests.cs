/*
 * Checks the bridge's command-level entry points: licence queries through bah and bai, a button
 * click reaching the native dispatcher, database actions turned into routed events, a zip handle
 * closing its archive, and action roots that copy and free their GCHandle. The granted flags and
 * features are static, so the test that grants them resets them in a finally block to keep later
 * tests answering no.
 */
using HMZipArchiveLib;
using StudioLineDB;
using StudioLineUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using static Native;

public unsafe class CommandTests
{
    [Fact]
    public void UserFlagAndFeatureQueriesAnswerNoUntilTheLicenceGrantsThem()
    {
        var flag = new SLCommandArgs { m_EventObject = 3 };
        // Nothing is granted, so the query answers false and writes 0 back into the payload.
        Assert.False(Module1.bah(null, flag));
        Assert.Equal(0, flag.m_EventObject);
        var feature = new SLCommandArgs { m_EventObject = 24 };
        Assert.False(Module1.bai(null, feature));
        Assert.Equal(0, feature.m_EventObject);

        // Granting native user bit 4 makes UI flag 3 pass, so bah must ask with a flag containing
        // that bit; likewise UI feature 24 is expected to be checked as native feature 27, while
        // 23 is not.
        Module1.s_nGrantedUserFlags = 4;
        Module1.s_grantedFeatures.Add((SLFeatures.eAllowedFeature)27);
        try
        {
            flag.m_EventObject = 3;
            Assert.True(Module1.bah(null, flag));
            Assert.Equal(1, flag.m_EventObject);
            feature.m_EventObject = 24;
            Assert.True(Module1.bai(null, feature));
            Assert.Equal(1, feature.m_EventObject);
            feature.m_EventObject = 23;
            Assert.False(Module1.bai(null, feature));
        }
        finally
        {
            Module1.s_nGrantedUserFlags = 0;
            Module1.s_grantedFeatures.Clear();
        }
    }

    [Fact]
    public void ANonIntPayloadIsNoFlagAndNoFeature()
    {
        // A string payload still makes bah write 0, while a long payload leaves bai's payload
        // untouched: the two queries differ on non-int input.
        var flag = new SLCommandArgs { m_EventObject = "4" };
        Assert.False(Module1.bah(null, flag));
        Assert.Equal(0, flag.m_EventObject);
        var feature = new SLCommandArgs { m_EventObject = 4L };
        Assert.False(Module1.bai(null, feature));
        Assert.Equal(4L, feature.m_EventObject);
    }

    [Fact]
    public void AButtonClickReachesTheNativeDispatcher()
    {
        Module1.WPFButtonClicked(null, new MyPageEventArgs { Action = "Undo", ActionParam = "2" });
        // The click arrives with its name, its parameter and flags 0.
        Assert.Equal(("Undo", "2", 0), Module1.s_performedActions.Last());
    }

    [Fact]
    public void DatabaseActionsBecomeDatabaseEvents()
    {
        var seen = new List<SLRoutedDBEventCommands>();
        EventHandler<SLDBCommandArgs> listener = (sender, e) => seen.Add(e.m_eEventCmd);
        Module1.DBEvent += listener;
        Module1.OnDBAction(null, SLDBManaged.SLDBAction.SLDBActionEditComplete);
        Module1.OnDBAction(null, SLDBManaged.SLDBAction.SLDBActionActivate);
        // A value outside the two known actions still raises an event, as Undefined.
        Module1.OnDBAction(null, (SLDBManaged.SLDBAction)7);
        // Unsubscribing before the assertion keeps the static event free of this test's listener.
        Module1.DBEvent -= listener;
        Assert.Equal(new[] { SLRoutedDBEventCommands.DBChanged, SLRoutedDBEventCommands.DBActivated, SLRoutedDBEventCommands.Undefined }, seen.ToArray());
    }

    [Fact]
    public void AZipHandleClosesItsArchive()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            archive.CreateEntry("photo.jpg");
        }

        // A fresh ZipArchiveM reads as closed; storing a GCHandle to an HMZipFile in its first int
        // makes it open, and that file then refuses exclusive opening.
        var zip = Module1.Construct(New<ZipArchiveM>());
        Assert.True(Module1.IsClosed(zip));
        *(int*)zip = (int)GCHandle.ToIntPtr(GCHandle.Alloc(new HMZipFile(path)));
        Assert.False(Module1.IsClosed(zip));
        Assert.Throws<IOException>(() => File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose());

        // Destruct releases the archive, so the file can be reopened for update and still holds
        // its one entry.
        Module1.Destruct(zip);
        Assert.True(Module1.IsClosed(zip));
        using (var archive = ZipFile.Open(path, ZipArchiveMode.Update))
        {
            Assert.Equal("photo.jpg", archive.Entries.Single().FullName);
        }

        File.Delete(path);
    }

    [Fact]
    public void ActionRootsHoldCopyAndFreeTheirAction()
    {
        var action = new SLAction();
        var root = New<SLActionRoot>();
        root->h = (int)GCHandle.ToIntPtr(GCHandle.Alloc(action));
        Assert.Same(action, Module1.GetAction(root));

        // Copying allocates a second GCHandle to the same action, so destroying the original
        // zeroes only its own handle and the copy still resolves.
        var copy = Module1.Construct(New<SLActionRoot>(), root);
        Assert.NotEqual(root->h, copy->h);
        Module1.Destruct(root);
        Assert.Equal(0, root->h);
        Assert.Same(action, Module1.GetAction(copy));
        Module1.Destruct(copy);
    }
}
