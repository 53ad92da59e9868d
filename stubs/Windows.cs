// Stand-in: the Windows calls of the native side (user32, gdi32, kernel32, oleaut32).
// One table of windows behind the window calls, the display behind the DC calls,
// files for real through System.IO, and BSTRs on the stand-in heap.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

unsafe partial class Module1
{
	internal class StubWindow
	{
		public int Parent, Id, X, Y, Width, Height;
		public bool Visible = true, Enabled = true;
		public readonly List<(uint msg, uint wParam, int lParam)> Sent = new(), Posted = new();
		public readonly List<int> SelectedRows = new();
	}

	internal static readonly List<StubWindow> s_windows = new();
	internal static int s_nLogPixelsX = 96, s_nLogPixelsY = 96;

	internal static int CreateWindow(int hWndParent, int nID)
	{
		s_windows.Add(new StubWindow { Parent = hWndParent, Id = nID });
		return s_windows.Count;
	}

	static StubWindow WindowOf(int hWnd) => hWnd > 0 && hWnd <= s_windows.Count ? s_windows[hWnd - 1] : null;

	internal static int GetParent(int hWnd) => WindowOf(hWnd)?.Parent ?? 0;

	internal static HWND__* GetParent(HWND__* hWnd) => (HWND__*)GetParent((int)hWnd);

	internal static int GetDlgItem(int hDlg, int nID) => s_windows.FindIndex(w => w.Parent == hDlg && w.Id == nID) + 1;

	internal static int IsWindowVisible(int hWnd) => WindowOf(hWnd)?.Visible == true ? 1 : 0;

	/// <summary>
	/// Returns 1 for any known window, while Windows returns nonzero only when the window was
	/// disabled before the call.
	/// </summary>
	internal static int EnableWindow(int hWnd, int bEnable)
	{
		var wnd = WindowOf(hWnd);
		if (wnd == null)
		{
			return 0;
		}

		wnd.Enabled = bEnable != 0;
		return 1;
	}

	internal static int MoveWindow(int hWnd, int X, int Y, int nWidth, int nHeight, int bRepaint)
	{
		var wnd = WindowOf(hWnd);
		if (wnd == null)
		{
			return 0;
		}

		(wnd.X, wnd.Y, wnd.Width, wnd.Height) = (X, Y, nWidth, nHeight);
		return 1;
	}

	internal static int UpdateWindow(int hWnd)
	{
		SendMessageA(hWnd, 15u, 0u, 0);
		return WindowOf(hWnd) != null ? 1 : 0;
	}

	internal static int SendMessageA(HWND__* hWnd, uint Msg, uint wParam, int lParam) => SendMessageA((int)hWnd, Msg, wParam, lParam);

	/// <summary>
	/// Messages are only recorded and no window procedure runs. Apart from the one code handled
	/// below, each message returns 0.
	/// </summary>
	internal static int SendMessageA(int hWnd, uint Msg, uint wParam, int lParam)
	{
		var wnd = WindowOf(hWnd);
		if (wnd == null)
		{
			return 0;
		}

		wnd.Sent.Add((Msg, wParam, lParam));
		if (Msg == 4108u)
		{
			int next = -1;
			foreach (var row in wnd.SelectedRows)
			{
				if (row > (int)wParam && (next < 0 || row < next))
				{
					next = row;
				}
			}

			return next;
		}

		return 0;
	}

	internal static int PostMessageA(int hWnd, uint Msg, uint wParam, int lParam)
	{
		var wnd = WindowOf(hWnd);
		wnd?.Posted.Add((Msg, wParam, lParam));
		return wnd != null ? 1 : 0;
	}

	static int s_nDCs;

	internal static HDC__* GetDC(int hWnd) => (HDC__*)++s_nDCs;

	internal static HDC__* GetDC(HWND__* hWnd) => GetDC((int)hWnd);

	internal static int ReleaseDC(int hWnd, HDC__* hDC) => hDC != null ? 1 : 0;

	internal static int ReleaseDC(HWND__* hWnd, HDC__* hDC) => ReleaseDC((int)hWnd, hDC);

	internal static int GetDeviceCaps(HDC__* hdc, int index) => index == 88 ? s_nLogPixelsX : index == 90 ? s_nLogPixelsY : 0;

	internal static int DeleteFileA(sbyte* lpFileName)
	{
		var path = new string(lpFileName);
		if (!File.Exists(path))
		{
			return 0;
		}

		File.Delete(path);
		return 1;
	}

	internal static int CreateDirectoryA(sbyte* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
	{
		var path = Path.GetFullPath(new string(lpPathName));
		if (Directory.Exists(path) || File.Exists(path) || !Directory.Exists(Path.GetDirectoryName(path)))
		{
			return 0;
		}

		Directory.CreateDirectory(path);
		return 1;
	}

	/// <summary>
	/// A null section or key reads as an empty name here, whereas Windows then lists all section or
	/// key names. Quotes around a value are also kept here, while Windows strips them.
	/// </summary>
	internal static uint GetPrivateProfileStringA(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpDefault, sbyte* lpReturnedString, uint nSize, sbyte* lpFileName)
	{
		string value = lpDefault != null ? new string(lpDefault).TrimEnd() : "";
		string section = new string(lpAppName), key = new string(lpKeyName), path = new string(lpFileName);
		if (File.Exists(path))
		{
			bool inSection = false;
			foreach (var raw in File.ReadAllLines(path))
			{
				var line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
				}
				else if (inSection && line.IndexOf('=') is var eq and > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
				{
					value = line.Substring(eq + 1).Trim();
					break;
				}
			}
		}

		if (nSize == 0)
		{
			return 0;
		}

		var bytes = Encoding.Default.GetBytes(value);
		int count = (int)Math.Min((uint)bytes.Length, nSize - 1);
		for (int i = 0; i < count; i++)
		{
			lpReturnedString[i] = (sbyte)bytes[i];
		}

		lpReturnedString[count] = 0;
		return (uint)count;
	}

	/// <summary>
	/// A null string throws here, while SysAllocString returns NULL for a null pointer.
	/// </summary>
	internal static char* SysAllocString(string s)
	{
		var block = (byte*)@new(4 + (s.Length + 1) * 2);
		*(int*)block = s.Length * 2;
		var bstr = (char*)(block + 4);
		for (int i = 0; i < s.Length; i++)
		{
			bstr[i] = s[i];
		}

		return bstr;
	}

	internal static void SysFreeString(int bstrString) => SysFreeString((uint)bstrString);

	internal static void SysFreeString(uint bstrString)
	{
		if (bstrString != 0)
		{
			delete((byte*)bstrString - 4);
		}
	}
}
