/*
 * Declares the Windows Script Host shortcut COM interface through which the installer edits a
 * desktop .lnk file. Each member is bound by its dispatch ID, and strings cross the COM boundary
 * as BSTR. The caller casts the object returned by WshShell.CreateShortcut to this interface, sets
 * the properties, and then calls Save.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IWshRuntimeLibrary
{
	[TypeIdentifier]
	[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	[ComImport]
	[DefaultMember("FullName")]
	public interface IWshShortcut
	{
		/// <summary>
		/// Read-only; it returns the shortcut's file path and is the interface's default member.
		/// </summary>
		[DispId(0)]
		string FullName { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(1001)]
		string Description
		{
			[DispId(1001)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;

			[DispId(1001)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		[DispId(1003)]
		string IconLocation
		{
			[DispId(1003)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;

			[DispId(1003)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		[DispId(1005)]
		string TargetPath
		{
			[DispId(1005)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;

			[DispId(1005)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		/// <summary>
		/// Property assignments take effect in the .lnk file only when Save is called.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2001)]
		void Save();
	}
}
