/*
 * Connects a native dialog and page host to managed WPF objects through raw pointers read at fixed
 * byte offsets. Several native root structures keep a managed object reachable by storing a 32-bit
 * GCHandle in their first int. The Construct, Get, Set and Destruct helpers for each root type
 * allocate, read, retarget and free that handle. Allocate and Deallocate must be called with the
 * same count and size, because the size decides whether an over-aligned block was handed out. Most
 * other methods pass native strings, window handles and settings to WPFPageHost.hostedPage.mc,
 * converting ANSI buffers to managed strings. Pixel sizes are converted to 96-per-inch units using
 * the screen DPI.
 */
using StudioLineUI;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;

#pragma warning disable CA2101, SYSLIB1054, IDE0060, CA1901, CA1401, IDE1006, CA1067, IDE0300, CA2014, IDE0034

unsafe partial class Module1
{
	internal static HmString* Construct(HmString* b, ATL.CString *stringSrc)
	{
		// Copying the empty string's header into b first leaves b holding a valid empty string, so
		// the Assign that follows overwrites an initialized value instead of uninitialized memory.
		var emptyString = HmGetEmptyString();
		*(int*)b = *(int*)emptyString;
		Assign(b, GetString((ATL.CSimpleStringT*)stringSrc));
		return b;
	}

	/// <summary>
	/// Unlike Construct, this assumes b already holds a valid string, and it returns b so calls can
	/// be chained.
	/// </summary>
	internal static HmString* Assign(HmString* b, ATL.CString* stringSrc)
	{
		Assign(b, GetString((ATL.CSimpleStringT*)stringSrc));
		return b;
	}

	internal static void SetNew(SLWPFWatermarkDlgHost* b, bool bNew)
	{
		*(bool*)((byte*)b + 36) = bNew;
	}

	internal static void SetXMLConfig(SLWPFWatermarkDlgHost* b, char* szXMLConfigStream, sbyte* strXMLDir, bool bDefaultEmpty)
	{
		// The call is forwarded only when a container exists. With no container the XML
		// configuration is dropped without any error.
		var container = GetContainer(b);
		if (container != null)
		{
			SetXMLConfig(container, szXMLConfigStream, strXMLDir, bDefaultEmpty);
		}
	}

	internal static CRuntimeClass* GetWatermarkDlgBaseClass()
	{
		return GetDialogClass();
	}

	internal static void DoDataExchange(SLWatermarkDlg* b, CDataExchange* pDX)
	{
	}

	internal static AFX_MSGMAP* GetMessageMap(SLWatermarkDlg* b)
	{
		return GetDialogMessageMap();
	}

	internal static void CloseDialog(SLWatermarkDlg* b, bool bCancel, bool bNotifyParent)
	{
		// The dialog's window handle sits 136 bytes before b. The parent's own handle is read from
		// offset 32 of the wrapper returned by FromHandle.
		var parentWnd = FromHandle(GetParent(*(int*)((byte*)b - 136)));
		// Notification needs the flag, a parent wrapper and a nonzero parent handle. Both messages
		// go out before the dialog is closed, so the parent hears of it while the dialog still
		// exists.
		if (bNotifyParent && parentWnd != null && *(int*)((byte*)parentWnd + 32) != 0)
		{
			// Message 1032 is sent synchronously, so the parent handles it before this method goes
			// on, and only when a container is attached. Message 1033 is posted and is queued
			// whether or not a container exists.
			if (GetContainer((SLWPFWatermarkDlgHost*)b) != null)
			{
				SendMessageA(*(int*)((byte*)parentWnd + 32), 1032u, 0u, 0);
			}

			PostMessageA(*(int*)((byte*)parentWnd + 32), 1033u, 0u, 0);
		}

		if (bCancel)
		{
			// The CDialog base lies 168 bytes before b. The flag at offset 44 is set only after
			// OnOK or OnCancel has returned.
			OnCancel((CDialog*)((byte*)b - 168));
		}
		else
		{
			OnOK((CDialog*)((byte*)b - 168));
		}

		*(sbyte*)((byte*)b + 44) = 1;
	}

	internal static void OnSize(SLWatermarkDlg* b, int cx, int cy)
	{
		// The grid root at b+180 is the root at offset 12 of the host at b+168, the same root that
		// Resize tests. A resize therefore happens only once a grid is attached.
		if (GetGrid((SLWPFDlgHostGridRoot*)((byte*)b + 180)) is not null)
		{
			Resize((SLWPFDlgHost*)((byte*)b + 168), cx, cy);
		}
	}

	[SecuritySafeCritical]
	internal static WaterMark GetWaterMark(WaterMarkRoot* b)
	{
		// The root's first int holds the GCHandle value. Casting it back gives the handle, and
		// Target returns the managed object or null.
		IntPtr intPtr = new IntPtr(*(int*)b);
		return (WaterMark)((GCHandle)intPtr).Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static WaterMarkRoot* SetWaterMark(WaterMarkRoot* b, WaterMark t)
	{
		// Only the target of the existing handle is replaced, so no new handle is allocated and
		// the root keeps its handle value.
		IntPtr intPtr = new IntPtr(*(int*)b);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		return b;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void Destruct(WaterMarkRoot* b)
	{
		// The handle is freed and the field zeroed. After this, Get or Set on the same root would
		// no longer refer to a live handle.
		IntPtr intPtr = new IntPtr(*(int*)b);
		((GCHandle)intPtr).Free();
		*(int*)b = 0;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static WaterMarkRoot* Construct(WaterMarkRoot* b)
	{
		// A handle with a null target is allocated so that SetWaterMark can later retarget it. Its
		// value is truncated to 32 bits to fit the root's int field.
		IntPtr value = (IntPtr)GCHandle.Alloc(null);
		*(int*)b = (int)value.ToPointer();
		return b;
	}

	[SecuritySafeCritical]
	internal static SLWPFDlgHostGrid GetGrid(SLWPFDlgHostGridRoot* b)
	{
		IntPtr intPtr = new IntPtr(*(int*)b);
		return (SLWPFDlgHostGrid)((GCHandle)intPtr).Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static SLWPFDlgHostGridRoot* SetGrid(SLWPFDlgHostGridRoot* b, SLWPFDlgHostGrid t)
	{
		IntPtr intPtr = new IntPtr(*(int*)b);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		return b;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void Destruct(SLWPFDlgHostGridRoot* b)
	{
		IntPtr intPtr = new IntPtr(*(int*)b);
		((GCHandle)intPtr).Free();
		*(int*)b = 0;
	}

	[SpecialName]
	internal static SLWPFDlgHostGridRoot* Construct(SLWPFDlgHostGridRoot* b, SLWPFDlgHostGridRoot* r)
	{
		// Copy construction allocates a second handle to the same target instead of sharing r's
		// handle. Each root can then be destructed on its own without freeing the other's handle.
		IntPtr intPtr = new IntPtr(*(int*)r);
		GCHandle gCHandle = (GCHandle)intPtr;
		IntPtr value = (IntPtr)GCHandle.Alloc(gCHandle.Target);
		*(int*)b = (int)value.ToPointer();
		return b;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void Destruct(SLActionRoot* b)
	{
		IntPtr intPtr = new IntPtr(*(int*)b);
		((GCHandle)intPtr).Free();
		*(int*)b = 0;
	}

	[SpecialName]
	internal static SLActionRoot* Construct(SLActionRoot* b, SLActionRoot* r)
	{
		// As with the grid root, the copy gets its own handle pointing at r's target, so both
		// roots must be destructed separately.
		IntPtr intPtr = new IntPtr(*(int*)r);
		GCHandle gCHandle = (GCHandle)intPtr;
		IntPtr value = (IntPtr)GCHandle.Alloc(gCHandle.Target);
		*(int*)b = (int)value.ToPointer();
		return b;
	}

	internal static void RemoveAll(CStringList* b)
	{
		// Walking starts at the head pointer at offset 4. Each node's first pointer is the next
		// node, and its CString sits 8 bytes in. The next pointer is read before the string is
		// destructed.
		var node = *(CStringList.CNode**)((byte*)b + 4);
		CStringList.CNode* next;
		for (; node != null; node = next)
		{
			next = *(CStringList.CNode**)node;
			Destruct((ATL.CString*)((byte*)node + 8));
		}

		*(int*)((byte*)b + 12) = 0;
		*(int*)((byte*)b + 16) = 0;
		*(int*)((byte*)b + 8) = 0;
		*(int*)((byte*)b + 4) = 0;
		// Only after every string has been destructed is the block chain at offset 20 freed.
		// Freeing it first would release the nodes that hold the strings.
		FreeDataChain(*(int*)((byte*)b + 20));
		*(int*)((byte*)b + 20) = 0;
	}

	internal static int DeleteFile(sbyte* lpFileName)
	{
		return DeleteFileA(lpFileName);
	}

	internal static void Destruct(CObject* b)
	{
	}

	internal static void DeleteCObject(void* p)
	{
		delete(p);
	}

	internal static nint ChildHwndSourceHook(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
	{
		// For message 135 the hook marks the message handled and returns 140. Every other message
		// passes through with zero and leaves handled unchanged.
		if (msg != 135)
		{
			return IntPtr.Zero;
		}

		handled = true;
		return new IntPtr(140);
	}

	internal static void Resize(SLWPFDlgHost* b, int nWidth, int nHeight)
	{
		if (GetGrid((SLWPFDlgHostGridRoot*)((byte*)b + 12)) is not null)
		{
			// Window handles are taken from offset 32 of the wrappers for the handles stored at
			// offsets 16 and 8.
			IsWindowVisible(*(int*)((byte*)FromHandle(*(int*)((byte*)b + 16)) + 32));
			IsWindowVisible(*(int*)((byte*)FromHandle(*(int*)((byte*)b + 8)) + 32));
			var hdc = GetDC(0);
			// The screen device context supplies the horizontal and vertical DPI, and it is
			// released before the values are used.
			int dpiX = GetDeviceCaps(hdc, 88);
			var dpiY = GetDeviceCaps(hdc, 90);
			ReleaseDC(0, hdc);
			// Pixels are converted to 96-per-inch units. For example, 1200 pixels at 144 DPI
			// become 1200 / 144 * 96 = 800. The same root is read again for each property.
			GetGrid((SLWPFDlgHostGridRoot*)((byte*)b + 12)).Width = (double)nWidth / dpiX * 96.0;
			GetGrid((SLWPFDlgHostGridRoot*)((byte*)b + 12)).Height = (double)nHeight / dpiY * 96.0;
			// The child window at offset 8 keeps its size in pixels, and the final 0 asks
			// MoveWindow not to repaint.
			MoveWindow(*(int*)((byte*)b + 8), 0, 0, nWidth, nHeight, 0);
		}
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static SLWPFDlgHostGridRoot* Construct(SLWPFDlgHostGridRoot* b)
	{
		// Same as the watermark root: the handle starts with a null target and is filled later
		// through SetGrid.
		IntPtr value = (IntPtr)GCHandle.Alloc(null);
		*(int*)b = (int)value.ToPointer();
		return b;
	}

	[SecuritySafeCritical]
	internal static SLAction GetAction(SLActionRoot* b)
	{
		IntPtr intPtr = new IntPtr(*(int*)b);
		return (SLAction)((GCHandle)intPtr).Target;
	}

	internal static void* Allocate(uint _Count, uint _Sz, bool _Try_aligned_allocation)
	{
		// A count of zero returns null without allocating. Deallocate accepts the same count and
		// size, and delete then receives that null.
		if (_Count == 0)
		{
			return null;
		}

		// This rejects any product above uint.MaxValue before multiplying. For example, a count of
		// 0x40000001 with size 4 fails here instead of wrapping to 4 bytes.
		if (uint.MaxValue / _Sz < _Count)
		{
			_Throw_bad_array_new_length();
		}

		void* result;
		uint num = _Count * _Sz;
		// Large requests get 35 extra bytes: enough to round up to a 32-byte boundary and still
		// leave 4 bytes to store the raw pointer.
		if (_Try_aligned_allocation && num >= 4096)
		{
			uint num2 = num + 35;
			if (num2 <= num)
			{
				_Throw_bad_array_new_length();
			}

			uint num3 = (uint)@new(num2);
			if (num3 == 0)
			{
				_invalid_parameter_noinfo_noreturn();
			}

			// Example: raw block 0x1000 gives (0x1000 + 35) & -32 = 0x1020. The raw address is
			// stored at 0x101C, and the offset from the raw block is always between 4 and 35.
			result = (void*)(((int)num3 + 35) & -32);
			*(int*)((byte*)result - 4) = (int)num3;
		}
		else
		{
			result = @new(num);
			if (result == null)
			{
				_invalid_parameter_noinfo_noreturn();
			}
		}

		return result;
	}

	internal static void Deallocate(void* _Ptr, uint _Count, uint _Sz)
	{
		// The overflow test mirrors Allocate. Callers must pass the same count and size that
		// Allocate received, because the product alone decides whether the over-aligned layout is
		// assumed.
		if (_Count > uint.MaxValue / _Sz)
		{
			_invalid_parameter_noinfo_noreturn();
		}

		if (_Count * _Sz >= 4096)
		{
			// These checks confirm the layout Allocate built: the pointer is 32-byte aligned, and
			// the stored raw pointer lies below it by 4 to 35 bytes. Only then is the raw block
			// passed to delete.
			if (((int)_Ptr & 0x1F) != 0)
			{
				_invalid_parameter_noinfo_noreturn();
			}

			var num = (uint)(*(int*)((byte*)_Ptr - 4));
			if (num >= (nuint)(nint)_Ptr)
			{
				_invalid_parameter_noinfo_noreturn();
			}

			uint num2 = (uint)((int)_Ptr - (int)num);
			if (num2 < 4)
			{
				_invalid_parameter_noinfo_noreturn();
			}

			if (num2 > 35)
			{
				_invalid_parameter_noinfo_noreturn();
			}

			_Ptr = (void*)num;
		}

		delete(_Ptr);
	}

	internal static void Free(_bstr_t* b)
	{
		// Zeroing the pointer after the release makes a second call a no-op.
		var num = (uint)(*(int*)b);
		if (num != 0)
		{
			ReleaseData(num);
			*(int*)b = 0;
		}
	}

	internal static void Free(_bstr_t.Data_t* b)
	{
		var num = (uint)(*(int*)b);
		if (num != 0)
		{
			// The BSTR at offset 0 and the buffer at offset 4 are released separately, each only
			// when nonzero and each zeroed afterward.
			SysFreeString(num);
			*(int*)b = 0;
		}

		num = (uint)(*(int*)((byte*)b + 4));
		if (num != 0)
		{
			DeleteArray(num);
			*(int*)((byte*)b + 4) = 0;
		}
	}

	internal static void Destruct(CameraICCProfileDB* b)
	{
		// The database is torn down through its GlobalsDB layout.
		Destruct((GlobalsDB*)b);
	}

	internal static void delete(void* _0, void* _1)
	{
	}

	internal static void ThrowError(int hr)
	{
		// The out-of-memory HRESULT becomes an MFC memory exception. Every other code, including
		// this one if AfxThrowMemoryException were to return, becomes an OLE exception carrying
		// hr.
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}

		AfxThrowOleException(hr);
	}

	internal static void Destruct(ATL.CComBSTR* b)
	{
		SysFreeString(*(int*)b);
	}

	internal static void RegisterCameraICCProfileDBCleanup()
	{
		// The destructor is registered to run when the module shuts down, so the database must not
		// be used after that point.
		_atexit_m(&DestructCameraICCProfileDB);
	}

	internal static void LoadWindowPlacement(CExrResDlgDummy* b, sbyte* pszSection, sbyte* pszEntry, bool bForceHideWindow)
	{
	}

	internal static bool bah(SLActionPerformCommandM* b, StudioLineUI.SLCommandArgs args)
	{
		var flag = false;
		// Only a boxed int is examined. The value minus one selects the case, so 3 reaches case 2
		// and calls bws(4, 0). Values 10 and 11 reuse the arguments of values 1 and 2.
		if (args.m_EventObject.GetType() == typeof(int))
		{
			switch ((int)(StudioLineUI.SLUserFlags)(object)args.m_EventObject - 1)
			{
				case 0:
					flag = bws(1, 0);
					break;
				case 1:
					flag = bws(2, 0);
					break;
				case 2:
					flag = bws(4, 0);
					break;
				case 3:
					flag = bws(8, 0);
					break;
				case 4:
					flag = bws(16, 0);
					break;
				case 5:
					flag = bws(32, 0);
					break;
				case 6:
					flag = bws(64, 0);
					break;
				case 7:
					flag = bws(128, 0);
					break;
				case 8:
					flag = bws(256, 0);
					break;
				case 9:
					flag = bws(1, 0);
					break;
				case 10:
					flag = bws(2, 0);
					break;
				case 11:
					flag = bws(67108864, 0);
					break;
			}
		}

		// The event object is always replaced with a boxed 1 or 0. Non-int or unmatched values
		// give 0 and a false return.
		args.m_EventObject = (flag ? 1 : 0);
		return flag;
	}

	internal static bool bai(SLActionPerformCommandM* b, StudioLineUI.SLCommandArgs args)
	{
		var flag = false;
		if (args.m_EventObject.GetType() == typeof(int))
		{
			// Feature flag n maps to allowed feature n + 1 for 0 through 23, so 5 gives 6. Flag 24
			// maps to 27.
			switch ((SLFeatureFlags)(object)args.m_EventObject)
			{
				case 0:
					flag = bwr((SLFeatures.eAllowedFeature)1);
					break;
				case (SLFeatureFlags)1:
					flag = bwr((SLFeatures.eAllowedFeature)2);
					break;
				case (SLFeatureFlags)2:
					flag = bwr((SLFeatures.eAllowedFeature)3);
					break;
				case (SLFeatureFlags)3:
					flag = bwr((SLFeatures.eAllowedFeature)4);
					break;
				case (SLFeatureFlags)4:
					flag = bwr((SLFeatures.eAllowedFeature)5);
					break;
				case (SLFeatureFlags)5:
					flag = bwr((SLFeatures.eAllowedFeature)6);
					break;
				case (SLFeatureFlags)6:
					flag = bwr((SLFeatures.eAllowedFeature)7);
					break;
				case (SLFeatureFlags)7:
					flag = bwr((SLFeatures.eAllowedFeature)8);
					break;
				case (SLFeatureFlags)8:
					flag = bwr((SLFeatures.eAllowedFeature)9);
					break;
				case (SLFeatureFlags)9:
					flag = bwr((SLFeatures.eAllowedFeature)10);
					break;
				case (SLFeatureFlags)10:
					flag = bwr((SLFeatures.eAllowedFeature)11);
					break;
				case (SLFeatureFlags)11:
					flag = bwr((SLFeatures.eAllowedFeature)12);
					break;
				case (SLFeatureFlags)12:
					flag = bwr((SLFeatures.eAllowedFeature)13);
					break;
				case (SLFeatureFlags)13:
					flag = bwr((SLFeatures.eAllowedFeature)14);
					break;
				case (SLFeatureFlags)14:
					flag = bwr((SLFeatures.eAllowedFeature)15);
					break;
				case (SLFeatureFlags)15:
					flag = bwr((SLFeatures.eAllowedFeature)16);
					break;
				case (SLFeatureFlags)16:
					flag = bwr((SLFeatures.eAllowedFeature)17);
					break;
				case (SLFeatureFlags)17:
					flag = bwr((SLFeatures.eAllowedFeature)18);
					break;
				case (SLFeatureFlags)18:
					flag = bwr((SLFeatures.eAllowedFeature)19);
					break;
				case (SLFeatureFlags)19:
					flag = bwr((SLFeatures.eAllowedFeature)20);
					break;
				case (SLFeatureFlags)20:
					flag = bwr((SLFeatures.eAllowedFeature)21);
					break;
				case (SLFeatureFlags)21:
					flag = bwr((SLFeatures.eAllowedFeature)22);
					break;
				case (SLFeatureFlags)22:
					flag = bwr((SLFeatures.eAllowedFeature)23);
					break;
				case (SLFeatureFlags)23:
					flag = bwr((SLFeatures.eAllowedFeature)24);
					break;
				case (SLFeatureFlags)24:
					flag = bwr((SLFeatures.eAllowedFeature)27);
					break;
			}

			// Here the event object is rewritten only when it was an int. Otherwise it is left
			// unchanged and false is returned.
			args.m_EventObject = (flag ? 1 : 0);
			return flag;
		}

		return false;
	}

	internal static CManaged* Construct(CManaged* b)
	{
		return b;
	}

	internal static void WPFButtonClicked(object sender, MyPageEventArgs args)
	{
		// Both strings are copied to unmanaged ANSI buffers and freed after PerformAction returns,
		// so PerformAction must not keep the pointers.
		var action = (sbyte*)Marshal.StringToHGlobalAnsi(args.Action);
		var ptr = (sbyte*)Marshal.StringToHGlobalAnsi(args.ActionParam);
		PerformAction(action, ptr, 0);
		Marshal.FreeHGlobal((IntPtr)action);
		Marshal.FreeHGlobal((IntPtr)ptr);
	}

	internal static void GetSearchString(ATL.CString* strValue)
	{
		// The temporary ANSI buffer is freed right after Assign, so the CString must not keep the
		// pointer.
		var ptr = (sbyte*)Marshal.StringToHGlobalAnsi(WPFPageHost.hostedPage.mc.SearchString);
		Assign(strValue, ptr);
		Marshal.FreeHGlobal((IntPtr)ptr);
	}

	internal static void ClearSearchString()
	{
		WPFPageHost.hostedPage.mc.ClearSearchString();
	}

	internal static void Resize(CManaged* b, int nWidth, int nHeight)
	{
		var dC = GetDC(0);
		var deviceCaps = GetDeviceCaps(dC, 88);
		var deviceCaps2 = GetDeviceCaps(dC, 90);
		ReleaseDC(0, dC);
		// The page itself is given raw pixel sizes. The inner control gets the 96-per-inch size
		// truncated to int, for example 1500 pixels at 120 DPI becomes 1200.
		WPFPageHost.hostedPage.Width = nWidth;
		WPFPageHost.hostedPage.Height = nHeight;
		((FrameworkElement)WPFPageHost.hostedPage.mc).Width = (int)((double)nWidth / deviceCaps * 96.0);
		((FrameworkElement)WPFPageHost.hostedPage.mc).Height = (int)((double)nHeight / deviceCaps2 * 96.0);
		// The window is moved without repainting. The GUI is then refreshed and UpdateWindow
		// forces the paint, and that order keeps the redraw after the layout change.
		MoveWindow(*(int*)b, 0, 0, nWidth, nHeight, 0);
		WPFPageHost.hostedPage.mc.RefreshGUI();
		UpdateWindow(*(int*)b);
	}

	internal static void SetAlbumTree(HWND__* hWnd)
	{
		WPFPageHost.hostedPage.mc.AlbumTree = new IntPtr(hWnd);
	}

	internal static void SetThumbsView(HWND__* hWnd)
	{
		GetParent(hWnd);
		WPFPageHost.hostedPage.mc.ThumbsView = new IntPtr(hWnd);
	}

	internal static void SetMetaView(HWND__* hWnd)
	{
		WPFPageHost.hostedPage.mc.MetaView = new IntPtr(hWnd);
	}

	internal static void SetGeoViewDialogWnd(HWND__* hWnd)
	{
		WPFPageHost.hostedPage.mc.GeoViewDialogWnd = new IntPtr(hWnd);
	}

	internal static void SetTagsView(HWND__* hWnd)
	{
		WPFPageHost.hostedPage.mc.TagsView = new IntPtr(hWnd);
	}

	internal static void SetFilterWindows(HWND__* hWnd, HWND__* hWndRight)
	{
		WPFPageHost.hostedPage.mc.FilterWindow = new IntPtr(hWnd);
		WPFPageHost.hostedPage.mc.FilterWindowRight = new IntPtr(hWndRight);
	}

	internal static void SetTimeLineTree(HWND__* hWnd)
	{
		// The following setters keep the first nonzero handle they receive. Later calls are
		// ignored until the stored value is zero again.
		if (WPFPageHost.hostedPage.mc.TimeLineTree == IntPtr.Zero)
		{
			WPFPageHost.hostedPage.mc.TimeLineTree = new IntPtr(hWnd);
		}
	}

	internal static void SetFilterView(HWND__* hWnd)
	{
		if (WPFPageHost.hostedPage.mc.FilterView == IntPtr.Zero)
		{
			WPFPageHost.hostedPage.mc.FilterView = new IntPtr(hWnd);
		}
	}

	internal static void SetWebView(HWND__* hWnd)
	{
		if (WPFPageHost.hostedPage.mc.WebView == IntPtr.Zero)
		{
			WPFPageHost.hostedPage.mc.WebView = new IntPtr(hWnd);
		}
	}

	internal static void SetWebLayoutView(HWND__* hWnd)
	{
		if (WPFPageHost.hostedPage.mc.WebLayoutView == IntPtr.Zero)
		{
			WPFPageHost.hostedPage.mc.WebLayoutView = new IntPtr(hWnd);
		}
	}

	internal static void SetCollagenView(HWND__* hWnd)
	{
		if (WPFPageHost.hostedPage.mc.CollagenView == IntPtr.Zero)
		{
			WPFPageHost.hostedPage.mc.CollagenView = new IntPtr(hWnd);
		}
	}

	internal static void SetFilteredIAView(HWND__* hWnd)
	{
		if (WPFPageHost.hostedPage.mc.FilteredIAView == IntPtr.Zero)
		{
			WPFPageHost.hostedPage.mc.FilteredIAView = new IntPtr(hWnd);
		}
	}

	internal static void SetObjectTreeView(HWND__* hWnd)
	{
		if (WPFPageHost.hostedPage.mc.ObjectTreeView == IntPtr.Zero)
		{
			WPFPageHost.hostedPage.mc.ObjectTreeView = new IntPtr(hWnd);
		}
	}

	internal static void SetImageRating(int nStars)
	{
		WPFPageHost.hostedPage.mc.ImageRating = nStars;
	}

	internal static void SetCurrentThumbSize(int nValue)
	{
		WPFPageHost.hostedPage.mc.CurrentThumbSize = nValue;
	}

	internal static void CheckNewSelection()
	{
		WPFPageHost.hostedPage.mc.CheckNewSelection();
	}

	internal static void OnClearDisplay()
	{
		WPFPageHost.hostedPage.mc.OnClearDisplay();
	}

	internal static void OnRefreshDisplay()
	{
		WPFPageHost.hostedPage.mc.OnRefreshDisplay();
    }

	internal static void OnSelectionChanged()
	{
		WPFPageHost.hostedPage.mc.OnSelectionChanged();
    }

	internal static void StartIndexing()
	{
		WPFPageHost.hostedPage.mc.StartIndexing();
	}

	internal static void SetConnectionString(sbyte* szDBFilePath, sbyte* szSQLDBName)
	{
		// The database path is set before the connection string built from the same path and name.
		SetImgDBPath(szDBFilePath);
		WPFPageHost.hostedPage.mc.ConnectionString = new string(GetConnectionString(szDBFilePath, szSQLDBName));
	}

	internal static void SetImgVarsConnectionString(sbyte* szDBFilePath, sbyte* szSQLDBName, sbyte* szParsedImgVarsTableName)
	{
		SetImgVarsDBPath(szDBFilePath);
		// The managed string is copied from the returned ANSI buffer, as is the parsed table name.
		WPFPageHost.hostedPage.mc.ImgVarsConnectionString = new string(GetConnectionString(szDBFilePath, szSQLDBName));
		WPFPageHost.hostedPage.mc.ImgVarsParsedTableName = new string(szParsedImgVarsTableName);
	}

	internal static void SetDataPath(sbyte* Directory)
	{
		WPFPageHost.hostedPage.mc.DataPath = new string(Directory);
	}

	internal static void SetProduct(sbyte* Product, sbyte* Version)
	{
		WPFPageHost.hostedPage.mc.SetProduct(new string(Product), new string(Version));
	}

	/// <summary>
	/// The key text is turned into a managed string and passed along with the three date parts.
	/// </summary>
	internal static void bbs(sbyte* Keys, int nDemoYear, int nDemoMonth, int nDemoDay)
	{
		var text = new string(Keys);
		WPFPageHost.hostedPage.mc.SetKeys(text, nDemoYear, nDemoMonth, nDemoDay);
	}

	internal static void StudioLineClosing()
	{
		// The initialization flag is checked here, so this method can be called even if the hosted
		// page never came up.
		if (WPFPageHost.s_bHostedPageInitialized)
		{
			WPFPageHost.hostedPage.mc.StudioLineClosing();
		}
	}

	internal static void SetImgDBPath(sbyte* DataBase)
	{
		WPFPageHost.hostedPage.mc.ImgDBPath = new string(DataBase);
	}

	internal static void SetImgVarsDBPath(sbyte* DataBase)
	{
		WPFPageHost.hostedPage.mc.ImgVarsDBPath = new string(DataBase);
	}

	internal static void SetInstalledFontNames(sbyte* szFonts)
	{
		WPFPageHost.hostedPage.mc.InstalledFontNames = new string(szFonts);
	}

	internal static void SetMostRecentDirs(sbyte* DirsXML)
	{
		WPFPageHost.hostedPage.mc.MostRecentDirs = new string(DirsXML);
	}

	internal static void SetMostRecentPages(sbyte* PagesXML)
	{
		WPFPageHost.hostedPage.mc.MostRecentPages = new string(PagesXML);
	}

	internal static void RebuildIndex()
	{
		WPFPageHost.hostedPage.mc.RebuildIndex();
	}
	internal static void SetCurrentPageInfo(sbyte* strPage, bool bHasLocalLayout, bool bShowLayoutTemplate)
	{
		WPFPageHost.hostedPage.mc.UI_SetCurrentPageInfo(new string(strPage), bHasLocalLayout, bShowLayoutTemplate);
	}

	internal static void SetPageAlignment(int nAlignH, int nAlignV)
	{
		WPFPageHost.hostedPage.mc.SetPageAlignment(nAlignH, nAlignV);
	}

	internal static void SetPageRolloverMode(bool bIsRollover)
	{
		WPFPageHost.hostedPage.mc.PageRolloverMode = bIsRollover;
	}

	internal static void ResetMouseInMenu(int nCommand)
	{
		WPFPageHost.hostedPage.mc.bMouseInMenu = false;
	}

	internal static void SetMenuClosed(int nCommand)
	{
		WPFPageHost.hostedPage.mc.MenuClosed = true;
	}

	internal static void HideFilterView()
	{
		WPFPageHost.hostedPage.mc.FilterViewVisible = false;
	}

	internal static void OpenGeoExplorer()
	{
		WPFPageHost.hostedPage.mc.OpenGeoExplorer();
	}

	internal static void UpdateDetailViewMode(int nMode, int nScreenLayout)
	{
		WPFPageHost.hostedPage.mc.UpdateDetailViewMode(nMode, nScreenLayout);
	}

	internal static void UpdateKeywordPane(sbyte* szBaseDir, bool bOperatorAND)
	{
		WPFPageHost.hostedPage.mc.UpdateKeywordPane(new string(szBaseDir), bOperatorAND);
	}

	internal static void UpdateKeywordListTitle(sbyte* szTitle)
	{
		WPFPageHost.hostedPage.mc.UpdateKeywordListTitle(new string(szTitle));
	}

	internal static void UpdateKeywordFilter(sbyte* szSearchText)
	{
		WPFPageHost.hostedPage.mc.UpdateKeywordFilter(new string(szSearchText));
	}

	internal static void SetDragDropEffects(uint Effect)
	{
		// Values 0, 1, 2, 4 and 0x80000000 map to None, Copy, Move, Link and Scroll. Any other
		// value, such as 3 or 5, falls through to All.
		if (Effect > 2u)
		{
			if (Effect == 4u)
			{
				WPFPageHost.hostedPage.mc.lastDnDArgs.Effects = DragDropEffects.Link;
				return;
			}

			if (Effect == 2147483648u)
			{
				WPFPageHost.hostedPage.mc.lastDnDArgs.Effects = DragDropEffects.Scroll;
				return;
			}
		}
		else
		{
			switch (Effect)
			{
				case 2u:
					WPFPageHost.hostedPage.mc.lastDnDArgs.Effects = DragDropEffects.Move;
					return;
				case 0u:
					WPFPageHost.hostedPage.mc.lastDnDArgs.Effects = DragDropEffects.None;
					return;
				case 1u:
					WPFPageHost.hostedPage.mc.lastDnDArgs.Effects = DragDropEffects.Copy;
					return;
			}
		}

		WPFPageHost.hostedPage.mc.lastDnDArgs.Effects = DragDropEffects.All;
    }

	internal static void SetElementToolTip(sbyte* Element, sbyte* Tip)
	{
		WPFPageHost.hostedPage.mc.SetElementToolTip(new string(Element), new string(Tip));
	}

	internal static void EnableElement(sbyte* Element, bool bEnable)
	{
		WPFPageHost.hostedPage.mc.EnableElement(new string(Element), bEnable);
    }

	internal static void SetImageArchiveFlatMode(int Mode)
	{
		// Any nonzero mode turns flat mode on.
		WPFPageHost.hostedPage.mc.ImageArciveFlatMode = Mode != 0;
	}

	internal static void OpenWelcomeDemoDialog()
	{
		WPFPageHost.hostedPage.mc.OpenWelcomeDemoDialog();
	}

	internal static void CloseWelcomeDialog()
	{
		WPFPageHost.hostedPage.mc.CloseWelcomeDialog();
	}

	internal static void OpenAboutDialog()
	{
		WPFPageHost.hostedPage.mc.OpenAboutDialog();
	}

	internal static void SetDescriptorsDlgName(sbyte* strFolderName)
	{
		WPFPageHost.hostedPage.mc.DescriptorsDlgName(new string(strFolderName));
	}

	internal static void SetProfileWebAddress(sbyte* szURL, bool bOpenLocal, bool bOpenWWW)
	{
		// The address is stored together with both flags that say whether it opens locally or on
		// the web.
		WPFPageHost.hostedPage.mc.ProfileWebAddress = new string(szURL);
		WPFPageHost.hostedPage.mc.ProfileBrowseLocal = bOpenLocal;
		WPFPageHost.hostedPage.mc.ProfileBrowseWWW = bOpenWWW;
	}
}
