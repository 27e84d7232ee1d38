/*
 * Declares the COM interface of a Windows Script Host shortcut, so managed code can set a .lnk
 * file's target, arguments, working directory, description and icon and then save it. Members are
 * bound by vtable position, so their order and the _VtblGap placeholders must match the COM
 * interface exactly. TypeIdentifier with the Guid lets the runtime treat this as the same type as
 * any other declaration with that GUID.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComImport, DefaultMember("FullName"), Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), TypeIdentifier]
    public interface IWshShortcut
    {
        /// <summary>
        /// DispId 0 makes FullName the default member, matching the DefaultMember attribute. The
        /// property is read-only.
        /// </summary>
        [DispId(0)]
        string FullName
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(0x3e8)]
        string Arguments
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3e8)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3e8)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(0x3e9)]
        string Description
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3e9)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3e9)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Each _VtblGap placeholder stands in for the members named beside it and keeps the
        /// members after it at their slots. The number after the last underscore is how many slots
        /// it covers.
        /// </summary>
        void _VtblGap1_2(); // Hotkey get/set

        [DispId(0x3eb)]
        string IconLocation
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3eb)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3eb)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        void _VtblGap2_1(); // RelativePath set

        [DispId(0x3ed)]
        string TargetPath
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3ed)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3ed)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        void _VtblGap3_2(); // WindowStyle get/set

        [DispId(0x3ef)]
        string WorkingDirectory
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3ef)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3ef)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        void _VtblGap4_1(); // Load

        /// <summary>
        /// Save writes the shortcut to the file named by FullName, so the properties are set before
        /// it is called.
        /// </summary>
        [DispId(0x7d1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Save();
    }

}
