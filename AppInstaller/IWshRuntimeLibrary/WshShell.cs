using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// COM interface of the Windows Script Host shell object (IWshShell3, the default interface
    /// of the WshShell class, CLSID 72C24DD5-D70A-438B-8A42-98424B88AFB8). The Guid and the DispId
    /// identify the interface and its member to COM and must stay exactly as written. Only
    /// CreateShortcut is declared: _VtblGap1_4 holds the four slots before it (SpecialFolders,
    /// Environment, Run, Popup). TypeIdentifier lets this local declaration count as the same type
    /// as other declarations of the interface.
    /// </summary>
    [ComImport, Guid("41904400-BE18-11D3-A28B-00104BD35090"), TypeIdentifier]
    public interface WshShell
    {
        void _VtblGap1_4();

        /// <summary>
        /// Opens the shortcut at pathLink, or a new one when no file is there; nothing is written
        /// until IWshShortcut.Save is called.
        /// </summary>
        [DispId(0x3ea), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        IWshShortcut CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string pathLink);
    }

}
