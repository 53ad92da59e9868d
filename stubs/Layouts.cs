// Stand-in: the native StudioLine, MFC, ATL, STL and GDI+ structures that Module1 points into.
// Fields keep the names the bridge uses; pointers that the bridge reads as ints are ints (x86 layout),
// and explicit offsets are those the bridge reads (a CWnd keeps its window handle at +32).
using System.Runtime.InteropServices;

unsafe struct HWND__ { }
unsafe struct HDC__ { }
unsafe struct IStream { }
unsafe struct tagNMHDR { }
unsafe struct __POSITION { }
unsafe struct CObject { }
unsafe struct CRuntimeClass { public sbyte* m_lpszClassName; public int m_nObjectSize; }
unsafe struct AFX_MSGMAP { public void* pfnGetBaseMap; public void* lpEntries; }
unsafe struct _SECURITY_ATTRIBUTES { }
unsafe struct CDataExchange { public int m_bSaveAndValidate; public CWnd* m_pDlgWnd; }

[StructLayout(LayoutKind.Explicit, Size = 64)]
unsafe struct CWnd { [FieldOffset(32)] public HWND__* _mhWnd; }
[StructLayout(LayoutKind.Explicit, Size = 64)]
unsafe struct CListCtrl { [FieldOffset(32)] public HWND__* _mhWnd; }
[StructLayout(LayoutKind.Explicit, Size = 168)]
unsafe struct CDialog { [FieldOffset(32)] public HWND__* _mhWnd; [FieldOffset(64)] public int _mnModalResult; }
[StructLayout(LayoutKind.Explicit, Size = 168)]
unsafe struct CSLDialog { [FieldOffset(32)] public HWND__* _mhWnd; [FieldOffset(64)] public int _mnModalResult; }

unsafe struct SLLicenseManagement
{
	public CSLDialog _mDialog;
	public CWnd _mBtnAdd, _mBtnRemove, _mBtnOptions, _mBtnCopy, _mBtnSave;
	public CListCtrl _mLstFilterPresets;
	public CWnd _mFilterPresets, _mStatusText, _mStatic;
}

unsafe struct CSLMessageBoxWithCallbackData { public int _mbActivateRequestCloseMessageBoxIfOpen; public int _mlMessageBoxDialogResult; }
unsafe struct WindowsVersion { public int _mePlatform; public enum WinVersion { } }

// gcroot<T> of the grid, the watermark, the action and the filter presets: a GCHandle kept in 32 bits
unsafe struct SLWPFDlgHostGridRoot { public int h; }
unsafe struct WaterMarkRoot { public int h; }
unsafe struct SLActionRoot { public int h; }
unsafe struct FilterPresetsRoot { public int h; }

// The dialog host: +8 the HwndSource's window, +12 the grid's root, +16 the dialog's window
[StructLayout(LayoutKind.Explicit, Size = 20)]
unsafe struct SLWPFDlgHost { [FieldOffset(8)] public int _mhWndSource; [FieldOffset(12)] public SLWPFDlgHostGridRoot _mGrid; [FieldOffset(16)] public int _mhWndParent; }
unsafe struct SLWpfFilterPresetsHost { public SLWPFDlgHost _mDialog; public FilterPresetsRoot _mFilterPresets; }
unsafe struct SLWpfFilterPresets { public SLWpfFilterPresetsHost* _mDialog; public int _mbInitialized; }

// The watermark dialog: its CDialog lies 168 bytes before it, its SLWPFDlgHost 168 bytes after
unsafe struct CContainer { public char* _mszXMLConfigStream; public ATL.CString _mstrXMLDir; public int _mbDefaultEmpty; }
[StructLayout(LayoutKind.Explicit, Size = 188)]
unsafe struct SLWPFWatermarkDlgHost { [FieldOffset(4)] public CContainer* _mpContainer; [FieldOffset(36)] public byte _mbNew; [FieldOffset(44)] public byte _mbClosed; [FieldOffset(168)] public SLWPFDlgHost _mDialog; }
[StructLayout(LayoutKind.Explicit, Size = 188)]
unsafe struct SLWatermarkDlg { }

unsafe struct CManaged { public int _mhWnd; }
unsafe struct ZipArchiveM { public void* _mpZip; }
unsafe struct HmString { public int m_pszData; }
unsafe struct GlobalsDB { public ATL.CString _mstrConnection; }
unsafe struct CameraICCProfileDB { public GlobalsDB _mBase; }
unsafe struct SLActionPerformCommandM { }
unsafe struct CExrResDlgDummy { }
unsafe struct MCTransfer { }
unsafe struct MCEmailTransfer { }
unsafe struct PrintManaged { }
unsafe struct NewObjectTree { }
unsafe struct SLDBManaged { public enum SLDBAction { SLDBActionEditComplete, SLDBActionActivate } }
static class SLFeatures { public enum eAllowedFeature { } }

unsafe struct _bstr_t
{
	public Data_t* m_Data;

	[StructLayout(LayoutKind.Explicit, Size = 12)]
	public struct Data_t { [FieldOffset(0)] public char* m_wsz; [FieldOffset(4)] public int m_RefCount; [FieldOffset(8)] public int m_wReserved; }
}

// MFC CStringList: head read at +4, then +8, +12, +16 cleared, the plex chain at +20; a node's next at +0, its element at +8
[StructLayout(LayoutKind.Explicit, Size = 32)]
unsafe struct CStringList
{
	[FieldOffset(4)] public CNode* _Myhead;
	[FieldOffset(12)] public int _Mysize;
	[FieldOffset(16)] public int _Pfree;
	[FieldOffset(20)] public int _Pfirstblock;
	[FieldOffset(24)] public CNode* _Mytail;

	[StructLayout(LayoutKind.Explicit, Size = 24)]
	public struct CNode { [FieldOffset(0)] public CNode* _Next; [FieldOffset(8)] public ATL.CString _Myval; [FieldOffset(16)] public CNode* _Prev; }
}

// MFC CList<T>, with the members the bridge names
unsafe struct CList<T> where T : unmanaged
{
	public CNode* _Myhead, _Mytail;
	public int _Mysize;
	public CNode* _Pfree;
	public void* _Pfirstblock;

	public struct CNode { public CNode* _Next, _Prev; public T _Myval; }
}

unsafe struct CStringPair { public ATL.CString first, second; }

namespace ATL
{
	/// <summary>
	/// ATL keeps a header with the length and reference count just before the characters; this stub
	/// holds a plain address with no header.
	/// </summary>
	unsafe struct CString { public int m_pszData; }
	unsafe struct CSimpleStringT { public int m_pszData; }
	unsafe struct CComBSTR { public char* m_str; }
	unsafe struct COleDateTime { public double m_dt; public int m_status; }
	unsafe struct COleDateTimeSpan { public double m_span; public int m_status; }
}

namespace std
{
	// _Tree_node: a head node is its own parent and children, with _Isnil set
	unsafe struct _Tree_node { public _Tree_node* _Left, _Parent, _Right; public char _Color, _Isnil; public ATL.CString _Myval; }
	unsafe struct _Tree { public _Tree_node* _Myhead; public uint _Mysize; }
	unsafe struct _Tree_val { public _Tree_node* _Myhead; public uint _Mysize; }
	unsafe struct allocator { }
	unsafe struct _Tree_iterator { public _Tree_node* _Ptr; }
	unsafe struct _List_val { public void* _Myhead; public uint _Mysize; }
}

namespace Gdiplus
{
	unsafe struct GpGraphics { }
	unsafe struct GpImage { }
	unsafe struct Graphics { public GpGraphics* nativeGraphics; public Status lastResult; }
	unsafe struct Image { public GpImage* nativeImage; public Status lastResult; }
	enum Status { }
	enum TextRenderingHint { }
	enum InterpolationMode { }
	enum SmoothingMode { }
}
