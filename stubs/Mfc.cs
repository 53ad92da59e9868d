// Stand-in: the MFC, ATL, COM and STL helpers of the native side: CWnd handle map, dialog ends and
// data exchange, runtime classes and message maps, exceptions, CString/HmString/_bstr_t strings
// on the stand-in heap, container nodes and plex blocks.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

unsafe partial class Module1
{
	static readonly Dictionary<int, IntPtr> s_wndMap = new();
	static CRuntimeClass* s_pDialogClass, s_pSLDialogClass;
	static AFX_MSGMAP* s_pDialogMap, s_pSLDialogMap;
	static HmString* s_pEmptyString;

	internal static CWnd* FromHandle(int hWnd)
	{
		if (hWnd == 0)
		{
			return null;
		}

		if (!s_wndMap.TryGetValue(hWnd, out var wnd))
		{
			s_wndMap[hWnd] = wnd = (IntPtr)@new(sizeof(CWnd));
			((CWnd*)wnd)->_mhWnd = (HWND__*)hWnd;
		}

		return (CWnd*)wnd;
	}

	static void EndDialog(CDialog* b, int nResult)
	{
		b->_mnModalResult = nResult;
		if (WindowOf((int)b->_mhWnd) is StubWindow wnd)
		{
			wnd.Visible = false;
		}
	}

	/// <summary>
	/// Ends with IDOK (1) without first calling UpdateData(TRUE), unlike MFC's CDialog::OnOK, which
	/// validates the dialog's data and stays open when that fails.
	/// </summary>
	internal static void OnOK(CDialog* b) => EndDialog(b, 1);

	internal static void OnCancel(CDialog* b) => EndDialog(b, 2);

	internal static void cda(CSLDialog* b) => OnOK((CDialog*)b);

	internal static void cdb(CSLDialog* b) => OnCancel((CDialog*)b);

	internal static void ccy(CSLDialog* b, CDataExchange* pDX)
	{
		// The dialog's base exchange: the dialog itself has no controls of its own to exchange.
	}

	internal static void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl)
	{
		if (rControl->_mhWnd == null)
		{
			// Only records the control's handle in this stub; MFC's DDX_Control also subclasses
			// the window so its messages reach the CWnd.
			rControl->_mhWnd = (HWND__*)GetDlgItem((int)pDX->m_pDlgWnd->_mhWnd, nIDC);
		}
	}

	internal static void DDX_Control(CDataExchange* pDX, int nIDC, CListCtrl* rControl) => DDX_Control(pDX, nIDC, (CWnd*)rControl);

	internal static void ccq(CWnd* b, int bEnable) => EnableWindow((int)b->_mhWnd, bEnable);

	static CRuntimeClass* RuntimeClass(ref CRuntimeClass* pClass, string name, int size)
	{
		if (pClass == null)
		{
			pClass = (CRuntimeClass*)@new(sizeof(CRuntimeClass));
			pClass->m_lpszClassName = NewString(name);
			pClass->m_nObjectSize = size;
		}

		return pClass;
	}

	static AFX_MSGMAP* MessageMap(ref AFX_MSGMAP* pMap)
	{
		if (pMap == null)
		{
			pMap = (AFX_MSGMAP*)@new(sizeof(AFX_MSGMAP));
			pMap->lpEntries = @new(24);
		}

		return pMap;
	}

	internal static CRuntimeClass* GetDialogClass() => RuntimeClass(ref s_pDialogClass, "CDialog", sizeof(CDialog));

	internal static CRuntimeClass* ccu() => RuntimeClass(ref s_pSLDialogClass, "CSLDialog", sizeof(CSLDialog));

	internal static AFX_MSGMAP* GetDialogMessageMap() => MessageMap(ref s_pDialogMap);

	internal static AFX_MSGMAP* bpp() => MessageMap(ref s_pSLDialogMap);

	internal static void AfxThrowMemoryException() => throw new OutOfMemoryException();

	internal static void AfxThrowOleException(int sc) => throw new COMException(null, sc);

	internal static void _com_issue_error(int hr) => throw new COMException(null, hr);

	internal static sbyte* NewString(string s)
	{
		var bytes = Encoding.Default.GetBytes(s);
		var psz = (sbyte*)@new(bytes.Length + 1);
		Marshal.Copy(bytes, 0, (IntPtr)psz, bytes.Length);
		return psz;
	}

	static void AssignString(int* pszData, sbyte* psz)
	{
		var copy = (int)NewString(new string(psz));
		FreeString(pszData);
		*pszData = copy;
	}

	static void FreeString(int* pszData)
	{
		if (*pszData != 0 && (s_pEmptyString == null || *pszData != s_pEmptyString->m_pszData))
		{
			delete((void*)*pszData);
		}

		*pszData = 0;
	}

	internal static HmString* HmGetEmptyString()
	{
		if (s_pEmptyString == null)
		{
			s_pEmptyString = (HmString*)@new(sizeof(HmString));
			s_pEmptyString->m_pszData = (int)NewString("");
		}

		return s_pEmptyString;
	}

	internal static void Assign(HmString* b, sbyte* psz) => AssignString(&b->m_pszData, psz);

	internal static sbyte* GetString(ATL.CSimpleStringT* b) => (sbyte*)(b->m_pszData != 0 ? b->m_pszData : HmGetEmptyString()->m_pszData);

	internal static void Assign(ATL.CString* b, sbyte* psz) => AssignString(&b->m_pszData, psz);

	internal static void Destruct(ATL.CString* b) => FreeString(&b->m_pszData);

	internal static char* ConvertStringToBSTR(sbyte* psz) => psz != null ? SysAllocString(new string(psz)) : null;

	internal static void ReleaseData(uint pData)
	{
		var data = (_bstr_t.Data_t*)pData;
		if (--data->m_wReserved == 0)
		{
			Free(data);
			delete(data);
		}
	}

	internal static void DeleteArray(uint psz) => delete((void*)psz);

	internal static std._Tree_node* BuyHeadNode(std._Tree_val* b)
	{
		var node = (std._Tree_node*)Allocate(1, (uint)sizeof(std._Tree_node), false);
		node->_Left = node->_Parent = node->_Right = node;
		node->_Color = (char)1;
		node->_Isnil = (char)1;
		return node;
	}

	internal static void FreeDataChain(int pBlocks) => FreeDataChain((void*)pBlocks);

	internal static void FreeDataChain(void* pBlocks)
	{
		while (pBlocks != null)
		{
			var next = (void*)*(int*)pBlocks;
			delete(pBlocks);
			pBlocks = next;
		}
	}

	internal static void _Throw_bad_array_new_length() => throw new OutOfMemoryException("bad array new length");
}
