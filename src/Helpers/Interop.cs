/*
 * Declares the shell32 call that gets a file's icon and type information, and the user32 call that
 * frees such an icon. Also declares the COM class of the common file-open dialog. SHFILEINFO
 * mirrors the native Unicode structure, so its inline strings are fixed at 260 and 80 characters.
 */
using System;
using System.Runtime.InteropServices;

namespace DuoManager.Helpers
{
    internal static class Interop
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;

            /// <summary>
            /// An empty structure; the argument only tells this constructor from the default one.
            /// </summary>
            public SHFILEINFO(bool empty)
            {
                hIcon = IntPtr.Zero;
                iIcon = 0;
                dwAttributes = 0;
                szDisplayName = string.Empty;
                szTypeName = string.Empty;
            }
        }

        [Flags]
        public enum SHGFI : uint
        {
            SmallIcon = 0x000000001,
            /// <summary>
            /// With this flag, the path need not exist; the shell chooses the icon from the name
            /// and dwFileAttributes alone.
            /// </summary>
            UseFileAttributes = 0x000000010,
            Icon = 0x000000100
        }

        /// <summary>
        /// cbFileInfo has to be the marshalled size of SHFILEINFO. When Icon is requested, the
        /// handle returned in hIcon belongs to the caller and has to be freed with DestroyIcon.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, out SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }

    /// <summary>
    /// The common file dialog's COM class; MainViewModel.OpenFolderDialog casts it to IFileDialog.
    /// </summary>
    [ComImport]
    [Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7")]
    internal class FileOpenDialog
    {
    }
}
