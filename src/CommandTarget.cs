/*
 * Bridges native callers to the managed WPF user interface and supplies helper routines for native
 * structures used alongside it. Most methods read null-terminated 8-bit strings and forward them,
 * with plain values, to the control object reached through WPFPageHost.hostedPage.mc, so they
 * expect the hosted page to exist; a few check WPFPageHost's initialized flags first. Progress
 * bars are created here and then addressed by the integer index that creation returns. Managed
 * objects held by native structures are kept as GCHandle values in a 32-bit integer field,
 * allocated in Construct and released in Destruct or Close. The remaining helpers walk or reset
 * native lists and trees, wrap GDI+ calls and adjust OLE date values.
 */
using StudioLineDB;
using StudioLineMW;
using StudioLineUI;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1 {
    internal static void SelectMetaTab() {
        WPFPageHost.hostedPage.mc.SelectMetaTab();
    }

    internal static void SelectKeywordsTab() {
        WPFPageHost.hostedPage.mc.SelectKeywordsTab();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsEnhanceTabSelected() {
        return WPFPageHost.hostedPage.mc.IsEnhanceTabSelected();
    }

    internal static void SelectEnhanceTab() {
        WPFPageHost.hostedPage.mc.SelectEnhanceTab(true);
    }

    internal static int GetToolbarHeight([MarshalAs(UnmanagedType.U1)] bool bIncludeBottomBar) {
        return WPFPageHost.hostedPage.mc.GetToolbarHeight(bIncludeBottomBar);
    }

    /// <summary>
    /// The native null-terminated 8-bit string is turned into a managed string before it reaches
    /// the control; most sbyte* parameters below go through the same conversion.
    /// </summary>
    internal static void SetUICulture(sbyte* strCulture) {
        WPFPageHost.hostedPage.mc.SetUICulture(new string(strCulture));
    }

    internal static void SetPageModified([MarshalAs(UnmanagedType.U1)] bool bModified) {
        // The last state is cached in s_bPageModified, so the icon is touched only when the flag
        // changes: two calls with true update it once.
        if (s_bPageModified != bModified) {
            WPFPageHost.hostedPage.mc.SetPageModifiedIcon(bModified);
            s_bPageModified = bModified;
        }
    }

    internal static void SetRedoTip(sbyte* Tip) {
        WPFPageHost.hostedPage.mc.SetRedoTip(new string(Tip));
    }

    internal static void SetUndoTip(sbyte* Tip) {
        WPFPageHost.hostedPage.mc.SetUndoTip(new string(Tip));
    }

    internal static void UpdateTextEditorToolbar(sbyte* xml, [MarshalAs(UnmanagedType.U1)] bool bIsFontPropertyCopyMode) {
        WPFPageHost.hostedPage.mc.UpdateTextEditorToolbar(new string(xml), bIsFontPropertyCopyMode);
    }

    internal static void SetTextEditorCopyMode([MarshalAs(UnmanagedType.U1)] bool bON) {
        WPFPageHost.hostedPage.mc.TextEditorCopyMode = bON;
    }

    internal static void SetSortCriteria(sbyte* str) {
        WPFPageHost.hostedPage.mc.SortCriteriaString(new string(str));
    }

    internal static void SetRoom(int nUIRoomValue) {
        // The integer is cast straight to StudioLineRoom, so native callers must pass a value in
        // that enum's numbering.
        WPFPageHost.hostedPage.mc.Room = (StudioLineRoom)nUIRoomValue;
    }

    internal static void SetProcessorUsage(int nPercent, sbyte* szToolTip) {
	    // Nothing happens until the hosted page is initialized. A negative percent leaves the
	    // usage unchanged and a null tooltip leaves the tooltip unchanged, so either part can be
	    // updated alone: (-1, text) changes only the tooltip.
	    if (WPFPageHost.s_bHostedPageInitialized) {
            if (nPercent >= 0) {
                WPFPageHost.hostedPage.mc.ProcessorUsage = nPercent;
            }
		    if (szToolTip != null) {
                WPFPageHost.hostedPage.mc.ProcessorUsageTooltip = new string(szToolTip);
            }
	    }
    }

    internal static void SetProcessorUsageTooltip(sbyte* szToolTip) {
        if (WPFPageHost.s_bHostedPageInitialized && szToolTip != null) {
            WPFPageHost.hostedPage.mc.ProcessorUsageTooltip =  new string(szToolTip);
        }
    }

    internal static void VariablesModified() {
        if (WPFPageHost.s_bHostedPageInitialized) {
            WPFPageHost.hostedPage.mc.VariablesModified();
        }
    }

    internal static void SetIAFilterMode([MarshalAs(UnmanagedType.U1)] bool isIAFilter) {
        WPFPageHost.hostedPage.mc.InIAFilterMode = isIAFilter;
    }

    internal static void SelectTimeLineTab() {
        WPFPageHost.hostedPage.mc.SelectTimeLineTab();
    }

    internal static void SelectOrgTab() {
        WPFPageHost.hostedPage.mc.SelectOrgTab();
    }

    internal static void FreeFileName(ATL.CString* Fname) {
        Destruct(Fname);
    }

    internal static void UpdateTimeLineViewMode(int Mode) {
        WPFPageHost.hostedPage.mc.UpdateTimeLineViewMode(Mode);
    }

    internal static void bec(int nImageID) {
    }

    internal static void ViewGalleryMode() {
		WPFPageHost.hostedPage.mc.ViewGalleryMode ();
	}

    internal static void ShowIASettings(int nInitialDirID) {
        WPFPageHost.hostedPage.mc.BottomBarVar.ShowIASettings(nInitialDirID);
    }

    internal static void SetFolderInfo(int nDirID, sbyte* szAlbumName) {
        string szTemp = new string(szAlbumName);

	    WPFPageHost.hostedPage.mc.SetFolderInfo (nDirID, szTemp);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsIndexerRunning() {
        return WPFPageHost.hostedPage.mc.IsIndexerRunning();
    }

    internal static void RefreshClients() {
        WPFPageHost.hostedPage.mc.RefreshClients ();
		WPFPageHost.hostedPage.mc.RefreshGUI ();
    }

    internal static void SetCommandsDisabled([MarshalAs(UnmanagedType.U1)] bool bEnable) {
        WPFPageHost.hostedPage.mc.CommandsDisabled = bEnable;
    }

    internal static void SetRoomSwitchDisabled([MarshalAs(UnmanagedType.U1)] bool bDisable) {
        WPFPageHost.hostedPage.mc.RoomSwitchDisabled = bDisable;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsRightBarVisible() {
        return WPFPageHost.hostedPage.mc.IsRightBarVisible();
    }

    internal static void SetFilterParam(int nImageID, sbyte* szFileName, sbyte* RAWParam, sbyte* szFilter) {
	    String fname = new string(szFileName);
	    String raw = new string (RAWParam);
	    String filterStr = new string(szFilter);
	    
        WPFPageHost.hostedPage.mc.SetFilterParam (nImageID, fname, raw, filterStr);
    }

    internal static void SetNameAndSize(int nImageID, sbyte* strName, int nSizeX, int nSizeY) {
        WPFPageHost.hostedPage.mc.SetNameAndSize (nImageID, new string(strName), nSizeX, nSizeY);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsCropDialogVisible() {
        return WPFPageHost.hostedPage.mc.IsCropDialogVisible ();
    }

    internal static void ShowCropDialog() {
        WPFPageHost.hostedPage.mc.ShowCropDialog ();
    }

    internal static void HideCropDialog() {
        WPFPageHost.hostedPage.mc.HideCropDialog ();
    }

    internal static void ShowHint([MarshalAs(UnmanagedType.U1)] bool bShow) {
        WPFPageHost.hostedPage.mc.ShowHint (bShow);
    }

    internal static void SetHintInfoText(sbyte* Header, sbyte* szText, [MarshalAs(UnmanagedType.U1)] bool ShowGetNeverShowAgain, sbyte* Help, int GoBtn, sbyte* GoBtnText) {
        WPFPageHost.hostedPage.mc.HintInfoText(new string(Header), new string(szText), ShowGetNeverShowAgain, new string(Help), GoBtn, new string(GoBtnText));
    }

    internal static void SetFocusToAutoComplete() {
        WPFPageHost.hostedPage.mc.SetFocusToAutoComplete();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsVariablesListThere() {
        return WPFPageHost.hostedPage.mc.IsVariablesListThere();
    }

    internal static void HideVariables() {
        WPFPageHost.hostedPage.mc.HideVariables();
    }

    internal static void SetCurrentDirName(sbyte* str) {
        string strTemp = new string(str);
        WPFPageHost.hostedPage.mc.BottomBarVar.CurrentDirName = strTemp;
    }

    internal static void OpenImageViewer(int nImageID, int nCallerID) {
        WPFPageHost.hostedPage.mc.OpenImageViewer (nImageID, nCallerID);
    }

    internal static void SetPreviewOrigPic(IStream* stream) {
	    // A non-null IStream pointer is wrapped as a runtime-callable object through
	    // Marshal.GetObjectForIUnknown and passed on; a null stream instead tells the control that
	    // the original picture was not found.
	    if (stream != null) {
            IntPtr idpt = new IntPtr((void*)stream);
            object obj = Marshal.GetObjectForIUnknown(idpt);
            WPFPageHost.hostedPage.mc.SetPreviewOrigPic (obj);
	    }
	    else {
		    WPFPageHost.hostedPage.mc.SetPreviewOrigPicNotFound ();
        }     
    }

    internal static void SetPreviewFilteredPic(IStream* stream) {
	    // Unlike the original-picture path, a null stream here leaves the filtered preview as it
	    // is.
	    if (stream != null) {
            IntPtr idpt = new IntPtr((void*)stream);
            object obj = Marshal.GetObjectForIUnknown(idpt);
            WPFPageHost.hostedPage.mc.SetPreviewFilteredPic (obj);
	    }	    
    }

    internal static void SetPreviewFilteredSize(int nImageID, int CX, int CY, int LoadSizeCX, int LoadSizeCY) {
        WPFPageHost.hostedPage.mc.SetPreviewFilteredSize (nImageID, CX, CY, LoadSizeCX, LoadSizeCY);
    }

    internal static void UpdateFilter(int nImageID) {
        WPFPageHost.hostedPage.mc.UpdateFilter (nImageID);
    }

    internal static void SelectPreviewPic(int nImageID, int nCallerID) {
        WPFPageHost.hostedPage.mc.SelectPreviewPic (nImageID, nCallerID);
    }

    internal static int GetPreviewedImageID() {
        return WPFPageHost.hostedPage.mc.GetPreviewedImageID();
    }
    

    internal static void DescriptorsChangedForImage(int nImgID) {
        WPFPageHost.hostedPage.mc.DescriptorsChangedForImage (nImgID);
    }

    internal static void ShowSlideShowControls(int X, int Y) {
        WPFPageHost.hostedPage.mc.ShowSlideShowControls(X, Y);
    }

    internal static void CloseSlideShowController() {
        WPFPageHost.hostedPage.mc.CloseSlideShowController ();
    }

    internal static double GetScaleFactor() {
        return WPFPageHost.hostedPage.mc.ScaleFactor;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsMouseOverImagePreview() {
        return WPFPageHost.hostedPage.mc.MouseOverImagePreview;
    }

    internal static void SetColorPickerMode([MarshalAs(UnmanagedType.U1)] bool IsOn) {
        WPFPageHost.hostedPage.mc.ColorPickerMode = IsOn;
    }

    /// <summary>
    /// The preview's bitmap handle is returned as a raw pointer for native callers; a zero handle
    /// becomes a null pointer.
    /// </summary>
    internal static void* GetFilteredBitmapHandle() {
        IntPtr h = WPFPageHost.hostedPage.mc.wndPreview.FilteredBitmapHandle();

        return h.ToPointer();
    }

    /// <summary>
    /// Shows a new progress window and returns its index, which SetProgressBarPos,
    /// ShowHideProgressCancel, IsProgressCancelClicked and DestroyProgressBar hand to
    /// SLProgress.GetProgBar. When there is no hosted page yet, a StudioLineMainFrame is created
    /// with false and shown first, and the bar is shown on its Main instead of the hosted control.
    /// </summary>
    internal static int CreateProgressBar() {
        StudioLineMainFrame mw;
	    SLProgress progBar = new SLProgress ();
        
        if (WPFPageHost.hostedPage == null) {
            mw = new StudioLineMainFrame(false);
            mw.Show();
		    return progBar.Show (mw.Main);
	    }
	    
	    return progBar.Show(WPFPageHost.hostedPage.mc);
    }

    internal static void SetProgressBarPos(int ProgBarIdx, int nPos) {
	    // An index that GetProgBar does not resolve to a bar is ignored.
	    SLProgress progBar = SLProgress.GetProgBar (ProgBarIdx);
	    if (progBar != null) {
		    progBar.Position = nPos;
	    }
    }

    internal static void ShowHideProgressCancel(int progBarIdx, [MarshalAs(UnmanagedType.U1)] bool bVisible) {    
	    SLProgress progBar = SLProgress.GetProgBar (progBarIdx);
	    if (progBar != null) {
		    progBar.ShowHideCancel (bVisible);
	    }	
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProgressCancelClicked(int progBarIdx) {	
	    // An index with no bar reports false, so a caller polling for cancellation keeps going.
	    SLProgress progBar = SLProgress.GetProgBar (progBarIdx);
	    if (progBar != null) {
		    return progBar.CancelClicked;
	    }	
	    return false;
    }

    internal static void DestroyProgressBar(int progBarIdx) {
	    // The window is destroyed before the index is removed from SLProgress; an index with no
	    // bar does nothing.
	    SLProgress progBar = SLProgress.GetProgBar (progBarIdx);
	    if (progBar != null) {
		    progBar.DestroyWnd();
		    SLProgress.RemoveProgBar (progBarIdx);	    
	    }        
    }

    /// <summary>
    /// The native frame window handle is kept as an IntPtr in MainView.MainFrameHandle for managed
    /// code.
    /// </summary>
    internal static void SetMainFrameHandle(HWND__* hwnd) {
	    IntPtr h = new IntPtr((void*)hwnd);
        MainView.MainFrameHandle = h;
    }

    internal static void RepositionFrames(int x, int y, int cx, int cy) {
        // Control positions are updated only once the page host is initialized, but the frames are
        // repositioned with the given rectangle in every case.
        if (WPFPageHost.Initialized) {
            WPFPageHost.hostedPage.mc.UpdatePositions();
        }
        
        StudioLineMainFrame.RepositionFrames(x, y, cx, cy);
    }

    internal static MCTransfer* Construct(MCTransfer* b) {
        return b;
    }

    internal static void Destruct(MCTransfer* b) {}

    internal static PrintManaged* Construct(PrintManaged* b) {
        return b;
    }
    
    internal static void Destruct(PrintManaged* b) {}

    /// <summary>
    /// Maps the native database action to a routed command: edit completion becomes DBChanged and
    /// activation DBActivated. Any other action keeps Undefined, and RaiseDBEvent is still called
    /// with it.
    /// </summary>
    internal static void OnDBAction(SLDBManaged* b, SLDBManaged.SLDBAction eAction) {
        SLDBCommandArgs cmdArgs = new SLDBCommandArgs(SLRoutedDBEventCommands.Undefined, 0);
        switch (eAction) {
            case SLDBManaged.SLDBAction.SLDBActionEditComplete:
                cmdArgs.m_eEventCmd = SLRoutedDBEventCommands.DBChanged;
                break;
            case SLDBManaged.SLDBAction.SLDBActionActivate:
                cmdArgs.m_eEventCmd = SLRoutedDBEventCommands.DBActivated;
                break;
        }

        RaiseDBEvent(cmdArgs);
    }

    internal static void Destruct(SLDBManaged* b) {}

    /// <summary>
    /// Copies the tree's first 32-bit word into the iterator's first word and returns the iterator,
    /// which relies on pointers being 32 bits wide.
    /// </summary>
    internal static std._Tree_iterator* End(std._Tree* b, std._Tree_iterator* g) {
	    *(int*)g = *(int*)b;
	    return g;
    }

    internal static void FreeHeadNode(std._Tree_val* b) {
	    // The head node is freed with the same count and size, 1 and 20, that Erase uses for tree
	    // nodes.
	    Deallocate (b->_Myhead, 1, 20);
    }

    /// <summary>
    /// Head and size are cleared first, then the head node returned by BuyHeadNode is stored;
    /// FreeHeadNode releases it.
    /// </summary>
    internal static std._Tree_val* Construct(std._Tree_val* b, std.allocator* _Parg) {
	    b->_Myhead = null;
	    b->_Mysize = 0;
	    b->_Myhead = BuyHeadNode (b);
	    return b;
    }

    /// <summary>
    /// Frees a subtree while recursing only on right children: each pass erases the right subtree,
    /// destroys and deallocates the current node, then moves to its left child, looping until a
    /// node whose _Isnil is set. A chain of left children is therefore handled by the loop rather
    /// than by deeper calls.
    /// </summary>
    internal static void Erase(std._Tree* b, std._Tree_node* _Rootnode) {
	    std._Tree_node* leftNode = _Rootnode;
	    if (_Rootnode->_Isnil == '\0') {
		    do {
			    Erase (b, _Rootnode->_Right);
			    // The left child is read before the node is destroyed and deallocated, since the
			    // node's memory must not be read after that.
			    leftNode = _Rootnode->_Left;
			    Destruct (&_Rootnode->_Myval);
			    Deallocate (_Rootnode, 1, 20);
			    _Rootnode = leftNode;
		    }
		    while (leftNode->_Isnil == '\0');
	    }
    }

    internal static void RemoveAll(CList<CStringPair>* b) {
	    CList<CStringPair>.CNode* i;
	    // Each node's second value is destructed before moving on; the node is still readable here
	    // because the block chain is freed only after the walk ends.
	    for (i = b->_Myhead; i != null; Destruct (&i->_Myval.second), i = i->_Next)
	    {
	    }
	    // Head, tail, size and free list are cleared so the list reads as empty before its block
	    // chain at _Pfirstblock is freed and dropped.
	    b->_Myhead = null;
	    b->_Mytail = null;
	    b->_Mysize = 0;
	    b->_Pfree = null;
	    FreeDataChain (b->_Pfirstblock);
	    b->_Pfirstblock = null;
    }

    internal static uint GetPrivateProfileString(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpDefault, sbyte* lpReturnedString, uint nSize, sbyte* lpFileName) {
	    // Forwards to the ANSI GetPrivateProfileStringA with the same arguments and returns its
	    // count unchanged.
	    return GetPrivateProfileStringA (lpAppName, lpKeyName, lpDefault, lpReturnedString, nSize, lpFileName);
    }

    /// <summary>
    /// Computes b minus date into g as an OLE date span. Negative OLE dates store the time of day
    /// as a positive fraction after a negative day count, so values at or below the small negative
    /// threshold are first mapped onto a continuous scale: for -1.25, Ceiling gives -1 and the
    /// value becomes -1 - (-0.25) = -0.75.
    /// </summary>
    internal static ATL.COleDateTimeSpan* Subtract(ATL.COleDateTime* b, ATL.COleDateTimeSpan* g, ATL.COleDateTime* date) {
	    double startDate = b->m_dt;
	    double startValue;
	    if (startDate > -5.787037037037037E-06) {
		    startValue = startDate;
	    }
	    else {
		    double startDays = System.Math.Ceiling(startDate);
		    startValue = startDays - (startDate - startDays);
	    }

	    double endDate = date->m_dt;
	    double endValue;
	    if (endDate > -5.787037037037037E-06) {
		    endValue = endDate;
	    }
	    else {
		    double endDays = System.Math.Ceiling(endDate);
		    endValue = endDays - (endDate - endDays);
	    }

	    // With start -1.25 and end 0.5 the span is -0.75 - 0.5 = -1.25. Status stays 0 unless the
	    // span lies outside the ±3615896.9999999539 bound, where it is set to 1.
	    double value = startValue - endValue;
	    g->m_span = value;
	    g->m_status = 0;
	    if (value < -3615896.9999999539 || value > 3615896.9999999539) {
		    g->m_status = 1;
	    }
	    return g;
    }

    /// <summary>
    /// Memory from GdiplusNew comes from the GDI+ allocator and is to be released with
    /// GdiplusDelete.
    /// </summary>
    internal static void GdiplusDelete(void* in_pVoid) {
	    GdipFree (in_pVoid);
    }

    internal static void* GdiplusNew(uint in_size) {
	    return GdipAlloc (in_size);
    }

    /// <summary>
    /// Deletes the native graphics object held by the wrapper, so the wrapper must not draw
    /// afterwards.
    /// </summary>
    internal static void Destruct(Gdiplus.Graphics* b) {
	    GdipDeleteGraphics (b->nativeGraphics);
    }

    /// <summary>
    /// A nonzero GDI+ status is stored in lastResult and returned; success returns 0 without
    /// clearing an earlier lastResult. SetInterpolationMode, SetSmoothingMode and DrawImage follow
    /// the same pattern.
    /// </summary>
    internal static Gdiplus.Status SetTextRenderingHint(Gdiplus.Graphics* b, Gdiplus.TextRenderingHint newMode) {
	    Gdiplus.Status status = GdipSetTextRenderingHint (b->nativeGraphics, newMode);
	    Gdiplus.Status result;
	    if (status != 0) {
		    b->lastResult = status;
		    result = status;
	    }
	    else {
		    result = 0;
        }

        return result;
    }

    internal static Gdiplus.Status SetInterpolationMode(Gdiplus.Graphics* b, Gdiplus.InterpolationMode interpolationMode) {
	    Gdiplus.Status status = GdipSetInterpolationMode (b->nativeGraphics, interpolationMode);
	    Gdiplus.Status result;
	    if (status != 0) {
		    b->lastResult = status;
		    result = status;
	    }
	    else {
		    result = 0;
        }

        return result;
    }

    internal static Gdiplus.Status SetSmoothingMode(Gdiplus.Graphics* b, Gdiplus.SmoothingMode smoothingMode) {
	    Gdiplus.Status status = GdipSetSmoothingMode (b->nativeGraphics, smoothingMode);
	    Gdiplus.Status result;
	    if (status != 0) {
		    b->lastResult = status;
		    result = status;
	    }
	    else {
		    result = 0;
        }

        return result;
    }

    internal static Gdiplus.Status DrawImage(Gdiplus.Graphics* b, Gdiplus.Image* image, int x, int y) {
	    Gdiplus.GpImage* nativeImage;
	    // A null Image wrapper becomes a null native image instead of being dereferenced.
	    if (image != null) {
		    nativeImage = image->nativeImage;
	    }
	    else {
		    nativeImage = null;
	    }

	    Gdiplus.Status status = GdipDrawImageI (b->nativeGraphics, nativeImage, x, y);
	    Gdiplus.Status result;
	    if (status != 0) {
		    b->lastResult = status;
		    result = status;
	    }
	    else {
		    result = 0;
        }

        return result;
    }

    internal static int CreateDirectory(sbyte* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes) {
        return CreateDirectoryA(lpPathName, lpSecurityAttributes);
    }

    /// <summary>
    /// Allocates the shared Data_t block, sets its reference count field to 0 and m_wReserved to 1,
    /// then converts the 8-bit string to a BSTR. The flag records whether the try block completed;
    /// if ConvertStringToBSTR throws, the finally block deletes the allocation so it does not leak.
    /// </summary>
    internal static _bstr_t* Construct(_bstr_t* b, sbyte* s) {
        _bstr_t.Data_t* ptr = (_bstr_t.Data_t*)@new(sizeof(_bstr_t.Data_t));
        bool flag = false;
        _bstr_t.Data_t* result;
        try {
            if (ptr != null) {
                ptr->m_RefCount = 0;
                ptr->m_wReserved = 1;
                ptr->m_wsz = ConvertStringToBSTR(s);
                result = ptr;
                flag = true;
            }
            else {
                result = null;
                flag = true;
            }
        }
        finally {
            if (!flag) {
                delete(ptr, sizeof(_bstr_t.Data_t));
            }
        }
        *(_bstr_t.Data_t**)b = result;
        // When allocation returned null, b's data pointer has already been set to null before
        // _com_issue_error is raised with the code shown.
        if (result == null) {
            _com_issue_error(-2147024882);
        }

        return b;
    }

    /// <summary>
    /// Creating the dialog sets _mbInitialized, which OnSize checks, so resizes that arrive before
    /// Create are ignored.
    /// </summary>
    internal static void Create(SLWpfFilterPresets* b, CWnd* pWnd) {
	    Create (b->_mDialog, pWnd);
	    b->_mbInitialized = 1;
    }

    internal static void OnSize(SLWpfFilterPresets* b, int cx, int cy) {
        if (0 == b->_mbInitialized) {
            return;
        }
		
	    Resize (b->_mDialog, cx, cy);
    }

    internal static void ClearFilterPresetList(SLWpfFilterPresets* b) {
        // GetFilterPresets yields null until a FilterPresets object has been assigned to the
        // handle, and in that state these calls do nothing.
        FilterPresets filterPresets = GetFilterPresets(&b->_mDialog->_mFilterPresets);
        if (filterPresets != null) {
            filterPresets.ClearFilterPresetList();
        }
    }

    internal static void SetCopyButtonPressed(SLWpfFilterPresets* b, [MarshalAs(UnmanagedType.U1)] bool bPressed) {
        FilterPresets filterPresets = GetFilterPresets(&b->_mDialog->_mFilterPresets);
        if (filterPresets != null) {
            filterPresets.SetCopyButtonPressed(bPressed);
        }
    }

    internal static void SetSaveButtonState(SLWpfFilterPresets* b, [MarshalAs(UnmanagedType.U1)] bool bEnabled) {
        FilterPresets filterPresets = GetFilterPresets(&b->_mDialog->_mFilterPresets);
        if (filterPresets != null) {
            filterPresets.SetSaveButtonState(bEnabled);
        }
    }

    /// <summary>
    /// Rebuilds the GCHandle from the integer in h and returns its target cast to FilterPresets; h
    /// must hold a handle made by Construct.
    /// </summary>
    [SecuritySafeCritical]
    internal static FilterPresets GetFilterPresets(FilterPresetsRoot* b) {
        IntPtr value = new IntPtr(b->h);
        GCHandle gchandle = (GCHandle)value;
        return (FilterPresets)gchandle.Target;
    }

    /// <summary>
    /// Resizes the dialog, then reads two capabilities of the screen device context, which is
    /// released right away. When the first exceeds 96, each size is scaled to 96-based units before
    /// SetSizeGrid: cx 300 at 144 gives 300 / 144 * 96 = 200. Otherwise the sizes pass through
    /// unchanged. Only the first value decides the branch, though each axis is scaled by its own
    /// value.
    /// </summary>
    internal static void Resize(SLWpfFilterPresetsHost* b, int cx, int cy) {
	    Resize (&b->_mDialog, cx, cy);
	    HDC__* dc = GetDC (null);
	    int deviceCaps = GetDeviceCaps (dc, 88);
	    int deviceCaps2 = GetDeviceCaps (dc, 90);
	    ReleaseDC (null, dc);
	    if (deviceCaps > 96) {
		    GetFilterPresets(&b->_mFilterPresets).SetSizeGrid ((int)((double)cx / deviceCaps * 96.0), (int)((double)cy / deviceCaps2 * 96.0));
	    }
	    else {
		    GetFilterPresets(&b->_mFilterPresets).SetSizeGrid (cx, cy);
        }

    }

    /// <summary>
    /// Replaces the target of the existing handle in place, so h keeps its value; Construct must
    /// have run first.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static FilterPresetsRoot* SetFilterPresets(FilterPresetsRoot* b, FilterPresets t) {
        IntPtr value = new IntPtr(b->h);
        GCHandle gchandle = (GCHandle)value;
        gchandle.Target = t;
        return b;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void Destruct(FilterPresetsRoot* b) {
        IntPtr value = new IntPtr(b->h);
        GCHandle gchandle = (GCHandle)value;
        gchandle.Free();
        b->h = 0;
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores its value in the 32-bit h field, which
    /// requires the handle value to fit in 32 bits.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static FilterPresetsRoot* Construct(FilterPresetsRoot* b) {
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        b->h = (int)value.ToPointer();
        return b;
    }

    /// <summary>
    /// The first 32-bit word holds the GCHandle of the open HMZipFile; setting it to 0 marks the
    /// archive as closed for IsClosed and Close.
    /// </summary>
    internal static ZipArchiveM* Construct(ZipArchiveM* b) {
        *(int*)b = 0;
        return b;
    }

    internal static void Destruct(ZipArchiveM* b) {
        Close(b);
    }

    /// <summary>
    /// A zero word makes this a no-op, so Destruct after an explicit Close, or a second Close, does
    /// nothing. Otherwise the zip file is closed, disposed when it implements IDisposable, its
    /// handle freed and the word zeroed.
    /// </summary>
    internal static void Close(ZipArchiveM* b) {
        void* p = (void*)(*(int*)b);
        if (p != null) {
            IntPtr value = new IntPtr(p);
            GCHandle gchandle = (GCHandle)value;
            HMZipArchiveLib.HMZipFile hmzipFile = (HMZipArchiveLib.HMZipFile)gchandle.Target;
            hmzipFile.Close();

            IDisposable disposable = hmzipFile as IDisposable;

            if (disposable != null) {
                disposable.Dispose();
            }

            gchandle.Free();
            *(int*)b = 0;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsClosed(ZipArchiveM* b) {
        return *(void**)b == null;
    }

    internal static MCEmailTransfer* Construct(MCEmailTransfer* b) {
        return b;
    }

    internal static void Destruct(MCEmailTransfer* b) {}
    
    /// <summary>
    /// Adds the image-creating and uploading thread counters. When none are running and callback
    /// data is given, it requests that the message box close and sets its result to 0. The count is
    /// returned either way: one image thread and no uploads returns 1 and leaves the data
    /// untouched.
    /// </summary>
    internal static int CloseMessageBoxIfIdle(CSLMessageBoxWithCallbackData* pCallbackData) {
	    int num = s_nThreadsCreatingImages + s_nThreadsUploading;
	    if (pCallbackData != null && num < 1) {
            pCallbackData->_mbActivateRequestCloseMessageBoxIfOpen = 1;
		    pCallbackData->_mlMessageBoxDialogResult = 0;
	    }

        return num;
    }

    internal static void FreeHeadNode(std._List_val* b) {
	    Deallocate (b->_Myhead, 1, 12);
    }

    /// <summary>
    /// Resets the list to empty and frees its block chain; int values get no per-node destructor
    /// call.
    /// </summary>
    internal static void RemoveAll(CList<int>* b) {
	    CList<int>.CNode* i;
	    for (i = b->_Myhead; i != null; i = i->_Next)
	    {
	    }

	    b->_Myhead = null;
	    b->_Mytail = null;
	    b->_Mysize = 0;
	    b->_Pfree = null;
	    FreeDataChain (b->_Pfirstblock);
	    b->_Pfirstblock = null;
    }

    /// <summary>
    /// Same reset as the pair list, except that each node's whole value is destructed during the
    /// walk.
    /// </summary>
    internal static void RemoveAll(CList<ATL.CString>* b) {
	    CList<ATL.CString>.CNode* i;
	    for (i = b->_Myhead; i != null; Destruct (&i->_Myval), i = i->_Next)
	    {
	    }

	    b->_Myhead = null;
	    b->_Mytail = null;
	    b->_Mysize = 0;
	    b->_Pfree = null;
	    FreeDataChain (b->_Pfirstblock);
	    b->_Pfirstblock = null;
    }

    internal static NewObjectTree* Construct(NewObjectTree* b) {
        return b;
    }

    internal static void Destruct(NewObjectTree* b) {}

    /// <summary>
    /// The position holds a zero-based index plus one, so 0 means no more items. The index before
    /// the update is returned, and the list control's reply plus one is stored back: for pos 3 the
    /// result is 2, and a reply of -1 sets pos to 0, ending the walk.
    /// </summary>
    internal static int GetNextSelectedItem(CListCtrl* b, __POSITION** pos) {
        uint num = (uint)(*(int*)pos - 1);
        *(int*)pos = SendMessageA(b->_mhWnd, 4108U, num, 2) + 1;
        return (int)num;
    }

    internal static CRuntimeClass* bpi() {
        return ccu();
    }

    /// <summary>
    /// Passes the exchange to ccy with the embedded _mDialog first, then binds each button, list,
    /// preset and text member to its resource ID through DDX_Control.
    /// </summary>
    internal static void bpn(SLLicenseManagement* b, CDataExchange* pDX) {
	    ccy (&b->_mDialog, pDX);
	    DDX_Control (pDX, 1177, &b->_mBtnAdd);
	    DDX_Control (pDX, 1179, &b->_mBtnRemove);
	    DDX_Control (pDX, 1682, &b->_mBtnOptions);
	    DDX_Control (pDX, 1732, &b->_mBtnCopy);
	    DDX_Control (pDX, 1733, &b->_mBtnSave);
	    DDX_Control (pDX, 1001, &b->_mLstFilterPresets);
	    DDX_Control (pDX, 1050, &b->_mFilterPresets);
	    DDX_Control (pDX, 1083, &b->_mStatusText);
	    DDX_Control (pDX, 2, &b->_mStatic);
    }

    internal static AFX_MSGMAP* bpo(SLLicenseManagement* b) {
        return bpp();
    }

    internal static void bpr(SLLicenseManagement* b) {
        cdb((CSLDialog*)b);
    }

    internal static void bps(SLLicenseManagement* b) {
        cda((CSLDialog*)b);
    }

    /// <summary>
    /// The search starts from uint.MaxValue; the reply plus one is 0 only when the control answers
    /// -1, so hasSelection becomes 0 then and 1 otherwise. ccq receives that value for
    /// _mFilterPresets, and the notification result is always set to 0.
    /// </summary>
    internal static void bpw(SLLicenseManagement* b, tagNMHDR* pNMHDR, int* pResult) {
        int hasSelection = 0;
        int selectedRow = SendMessageA(b->_mLstFilterPresets._mhWnd, 4108U, uint.MaxValue, 2) + 1;
        hasSelection = (selectedRow == 0) ? 0 : 1;

        ccq(&b->_mFilterPresets, hasSelection);

        *pResult = 0;
    }

    internal static WindowsVersion.WinVersion GetPlatform(WindowsVersion* b) {
        return (WindowsVersion.WinVersion)b->_mePlatform;
    }

    internal static void CollectGarbage() {
        // Forces a blocking collection of all generations.
        GC.Collect();
    }

    /// <summary>
    /// Takes ownership of src for the wrapper. When src is already the stored BSTR, it returns at
    /// once, because freeing first would release the very string being attached. Otherwise the old
    /// string is freed with SysFreeString and replaced. The uint casts treat pointers as 32 bits
    /// wide.
    /// </summary>
    internal static void Attach(ATL.CComBSTR* b, char* src) {
	    uint bstr = (uint)b->m_str;
	    if (bstr == (uint)src) {
		    return;
	    }

	    SysFreeString (bstr);
	    b->m_str = src;
    }
}
