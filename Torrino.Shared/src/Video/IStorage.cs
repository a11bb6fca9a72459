/*
 * Declares the COM structured-storage IStorage interface for .NET interop. The interface is bound
 * to the interface id in the Guid attribute and derives from IUnknown, and the file also holds the
 * STGC commit flags and STGM mode flags its methods take. Because the interface is IUnknown-based,
 * the runtime calls its members by vtable slot, so the order of method declarations must match the
 * native interface. Reordering, inserting or removing a member sends calls to the wrong native
 * method.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Torrino.Shared.Video
{
    [Guid("0000000b-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IStorage
    {
        /// <summary>
        /// PreserveSig makes each member return the native HRESULT as an int instead of throwing,
        /// so callers must check for a negative value themselves. The out interface is only
        /// meaningful when the call succeeds.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CreateStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] STGM grfMode, [In] int reserved1, [In] int reserved2, out IStream ppstm);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int OpenStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] IntPtr reserved1, [In] STGM grfMode, [In] int reserved2, out IStream ppstm);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CreateStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] STGM grfMode, [In] int reserved1, [In] int reserved2, out IStorage ppstg);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int OpenStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] IStorage pstgPriority, [In] STGM grfMode, [In] int snbExclude, [In] int reserved, out IStorage ppstg);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CopyTo([In] int ciidExclude, [In] Guid[] rgiidExclude, [In] string[] snbExclude, [In] IStorage pstgDest);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int MoveElementTo([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] IStorage pstgDest, [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, [In] STGM grfFlags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Commit([In] STGC grfCommitFlags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Revert();

        /// <summary>
        /// The enumerator comes back as a plain object marshalled from an interface pointer, so
        /// callers must cast it to the enumerator interface they expect.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int EnumElements([In] int reserved1, [In] IntPtr reserved2, [In] int reserved3, [MarshalAs(UnmanagedType.Interface)] out object ppenum);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DestroyElement([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int RenameElement([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName, [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetElementTimes([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] ref System.Runtime.InteropServices.ComTypes.FILETIME pctime, [In] ref System.Runtime.InteropServices.ComTypes.FILETIME patime, [In] ref System.Runtime.InteropServices.ComTypes.FILETIME pmtime);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetClass([In, MarshalAs(UnmanagedType.LPStruct)] Guid clsid);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetStateBits([In] int grfStateBits, [In] int grfMask);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pStatStg, [In] int grfStatFlag);
    }

    /// <summary>
    /// Flags for Commit can be combined with bitwise or; Default is zero, so passing no other bit
    /// requests a plain commit.
    /// </summary>
    [Flags]
    internal enum STGC
    {
        Default = 0,
        Overwrite = 1,
        OnlyIfCurrent = 2,
        DangerouslyCommitMerelyToDiskCache = 4,
        Consolidate = 8
    }

    /// <summary>
    /// Open and create modes combine one access value, one share value and other bits; for example,
    /// ReadWrite | ShareExclusive | Create gives 0x2 | 0x10 | 0x1000 = 0x1012.
    /// </summary>
    [Flags]
    internal enum STGM
    {
        /// <summary>
        /// Read, FailIfThere and Direct are all zero, so each means only the absence of its
        /// alternatives, and HasFlag on any of them is always true.
        /// </summary>
        Read = 0x00000000,
        Write = 0x00000001,
        ReadWrite = 0x00000002,
        ShareDenyNone = 0x00000040,
        /// <summary>
        /// ShareDenyRead is 0x30, the union of the ShareExclusive and ShareDenyWrite bits, so test
        /// share modes by masking with 0x70 and comparing the result, not with HasFlag.
        /// </summary>
        ShareDenyRead = 0x00000030,
        ShareDenyWrite = 0x00000020,
        ShareExclusive = 0x00000010,
        Priority = 0x00040000,
        Create = 0x00001000,
        Convert = 0x00020000,
        FailIfThere = 0x00000000,
        Direct = 0x00000000,
        Transacted = 0x00010000,
        NoScratch = 0x00100000,
        NoSnapShot = 0x00200000,
        Simple = 0x08000000,
        DirectSWMR = 0x00400000,
        DeleteOnRelease = 0x04000000
    }
}
