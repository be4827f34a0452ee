/*
 * Saves and restores a window's position and show state as an XML string. GetPlacement reads the
 * placement from user32 and serializes the WINDOWPLACEMENT struct with the shared XmlSerializer.
 * SetPlacement deserializes such a string and applies it. The struct's field layout must match the
 * native one.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

public static class WindowPlacement
{
	private static Encoding encoding = new UTF8Encoding();
	private static XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));

	[DllImport("user32.dll")]
	private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

	[DllImport("user32.dll")]
	private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

	// 復元時に最大化で復元しないようにする．SW_SHOWNORMALにすると通常で復元する．
	private const int SW_SHOWNORMAL = 1;
	private const int SW_SHOWMINIMIZED = 2;

	/// <summary>
	/// Does nothing for a null or empty string, and any exception while parsing or applying is
	/// caught and ignored.
	/// </summary>
	public static void SetPlacement(IntPtr windowHandle, string placementXml)	{
		if (string.IsNullOrEmpty(placementXml)) {
			return;
		}
		try {
			byte[] xmlBytes = encoding.GetBytes(placementXml);
			WINDOWPLACEMENT placement;
			using (MemoryStream memoryStream = new MemoryStream(xmlBytes)) {
				placement = (WINDOWPLACEMENT)serializer.Deserialize(memoryStream);
			}
			// The native call requires length to hold the struct size, so it is set here rather
			// than taken from the XML.
			placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
			placement.flags = 0;
			// 復元時に最大化で復元しないように．復元時にメイン画面の最大化やタスクアイコンの左クリックで最大化するようになる．
			placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
			SetWindowPlacement(windowHandle, ref placement);
		}
		catch (System.Exception) {
			// Parsing placement XML failed. Fail silently.
		}
	}

	public static string GetPlacement(IntPtr windowHandle) {
		WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
		GetWindowPlacement(windowHandle, out placement);

		using (MemoryStream memoryStream = new MemoryStream()) {
			// The XML is written in memory as UTF-8, and the bytes are decoded back into a string
			// for storage.
			using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8)) {
				serializer.Serialize(xmlTextWriter, placement);
				byte[] xmlBytes = memoryStream.ToArray();
				return encoding.GetString(xmlBytes);
			}
		}
	}
}

/// <summary>
/// Left, Top, Right, Bottom follow the native rectangle order embedded in WINDOWPLACEMENT.
/// </summary>
[Serializable]
public struct RECT
{
	public int Left;        // x position of upper-left corner
	public int Top;         // y position of upper-left corner
	public int Right;       // x position of lower-right corner
	public int Bottom;      // y position of lower-right corner

	public RECT(int left, int top, int right, int bottom) {
		Left = left;
		Top = top;
		Right = right;
		Bottom = bottom;
	}
}

[Serializable]
public struct POINT
{
	public int X;
	public int Y;

	public POINT(int x, int y) {
		X = x;
		Y = y;
	}
}

// WINDOWPLACEMENT (user32) の構造体
[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct WINDOWPLACEMENT
{
	/// <summary>
	/// The fields stay in native order so the sequential layout matches what user32 reads and
	/// writes; showCmd holds values such as SW_SHOWNORMAL or SW_SHOWMINIMIZED.
	/// </summary>
	public int length;
	public int flags;
	public int showCmd;
	public POINT minPosition;
	public POINT maxPosition;
	public RECT normalPosition;
}
