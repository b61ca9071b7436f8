using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
	/// <summary>
	/// COM shell object of the Windows Script Host (IWshShell3), created from the WScript.Shell
	/// CLSID. Only CreateShortcut is declared, so it is called through IDispatch by its DispId.
	/// </summary>
	[TypeIdentifier]
	[ComImport]
	[Guid("41904400-BE18-11D3-A28B-00104BC35E3A")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface WshShell
	{
		/// <summary>
		/// Gives an IWshShortcut for the .lnk path; nothing is written until its Save.
		/// </summary>
		[DispId(1002)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object CreateShortcut([In][MarshalAs(UnmanagedType.BStr)] string PathLink);
	}
}
