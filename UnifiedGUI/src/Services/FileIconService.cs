/*
 * Reads the shell's small and large icons, display name and type name of files and special folders
 * through SHGetFileInfo on pool threads, via delegate BeginInvoke. A caller starts a read with a
 * Request method and a callback, then hands the IAsyncResult to the matching Get...FromResult
 * method, which ends the call and returns null if the read threw. The pairing matters: End casts
 * the delegate back to Func<string, T>, so a result given to another Get method also yields null.
 * Icons become frozen bitmaps and their handles are destroyed on the worker, so results can be
 * used on the UI thread.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UnifiedGUI.Services
{
    /// <summary>
    /// Shell icons and type names of files, read on a pool thread. Each Request method starts the
    /// read and calls back with an IAsyncResult, which the matching Get...FromResult method turns
    /// into the result.
    /// </summary>
    internal static class FileIconService
    {
        #region Shell interop
        /// <summary>
        /// Sequential layout with inline fixed-size strings matches the native record; its size
        /// goes to every call as cbFileInfo via Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// 260 characters, the shell's maximum path length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        /// Flag bits combined per call: ICON asks for a handle, SMALLICON or LARGEICON (zero, the
        /// default) picks its size, and PIDL makes the first argument an item ID list instead of a
        /// path.
        /// </summary>
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_DISPLAYNAME = 0x200;
        private const uint SHGFI_TYPENAME = 0x400;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_PIDL = 0x8;
        /// <summary>
        /// The drives folder, which has no file-system path and is reached by item ID list.
        /// </summary>
        private const int CSIDL_DRIVES = 0x11;

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll")]
        private static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        #endregion

        #region Results
        private class FileInfoResult
        {
            public ImageSource Image;
            public string DisplayName;
            public string TypeName;
        }
        #endregion

        #region Requests
        public static IAsyncResult RequestInfo(string fileName, AsyncCallback callback)
        {
            // No state object is passed; the callback gets the IAsyncResult whose delegate End
            // later casts back.
            return new Func<string, FileInfoResult>(ReadInfo).BeginInvoke(fileName, callback, null);
        }

        public static IAsyncResult RequestLargeImage(string fileName, AsyncCallback callback)
        {
            return new Func<string, ImageSource>(ReadLargeImage).BeginInvoke(fileName, callback, null);
        }

        /// <summary>
        /// The name is a special folder's name (Desktop, MyComputer, ...) or a named folder with no
        /// path.
        /// </summary>
        public static IAsyncResult RequestSpecialFolderImages(string name, AsyncCallback callback)
        {
            return new Func<string, Tuple<ImageSource, ImageSource>>(ReadSpecialFolderImages).BeginInvoke(name, callback, null);
        }
        #endregion

        #region Results from requests
        /// <summary>
        /// The small icon; displayName and fileType are the shell's names for the file.
        /// </summary>
        public static ImageSource GetInfoFromResult(IAsyncResult res, out string displayName, out string fileType)
        {
            // On a failed read all three outputs are null.
            FileInfoResult info = End<FileInfoResult>(res);
            displayName = info != null ? info.DisplayName : null;
            fileType = info != null ? info.TypeName : null;
            return info != null ? info.Image : null;
        }

        public static ImageSource GetLargeImageFromResult(IAsyncResult res)
        {
            return End<ImageSource>(res);
        }

        /// <summary>
        /// The small and the large icon.
        /// </summary>
        public static Tuple<ImageSource, ImageSource> GetFolderImagesFromResult(IAsyncResult res)
        {
            return End<Tuple<ImageSource, ImageSource>>(res);
        }

        /// <summary>
        /// Sizes as the shell shows them: 500 gives "500 bytes", 2048 gives "2 KB", 3145728 gives
        /// "3 MB".
        /// </summary>
        public static string GetSizeText(long size)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            // Divides by 1024 until below it or TB is reached: 1536 becomes 1.5 KB, and 1024^5
            // bytes stays at 1024 TB.
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                ++unit;
            }
            // Bytes are whole numbers; larger units keep up to two decimals with trailing zeros
            // dropped, in the current culture's format.
            return (unit == 0 ? value.ToString("0") : value.ToString("0.##")) + " " + units[unit];
        }
        #endregion

        #region Helpers
        private static T End<T>(IAsyncResult res) where T : class
        {
            try
            {
                // Ending the call rethrows any exception from the worker, which the catch turns
                // into null along with a failed cast.
                return ((Func<string, T>)((AsyncResult)res).AsyncDelegate).EndInvoke(res);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static FileInfoResult ReadInfo(string fileName)
        {
            var info = new SHFILEINFO();
            // The return value is ignored; if the shell fills nothing, hIcon stays zero and the
            // image is null.
            SHGetFileInfo(fileName, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_SMALLICON | SHGFI_DISPLAYNAME | SHGFI_TYPENAME);
            // A blank display name falls back to the path's file name, e.g. C:\a\b.txt gives
            // b.txt; the type name is passed on as the shell gave it.
            return new FileInfoResult
            {
                Image = ToImage(info.hIcon),
                DisplayName = string.IsNullOrEmpty(info.szDisplayName) ? Path.GetFileName(fileName) : info.szDisplayName,
                TypeName = info.szTypeName
            };
        }

        private static ImageSource ReadLargeImage(string fileName)
        {
            var info = new SHFILEINFO();
            SHGetFileInfo(fileName, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_LARGEICON);
            return ToImage(info.hIcon);
        }

        private static Tuple<ImageSource, ImageSource> ReadSpecialFolderImages(string name)
        {
            Environment.SpecialFolder folder;
            var small = new SHFILEINFO();
            var large = new SHFILEINFO();
            // Only MyComputer takes the item-ID route, since it has no path to hand to
            // SHGetFileInfo.
            if (Enum.TryParse(name, out folder) && folder == Environment.SpecialFolder.MyComputer)
            {
                IntPtr pidl;
                // A nonzero HRESULT means no ID list came back, and the whole request yields null.
                if (SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL_DRIVES, out pidl) != 0)
                {
                    return null;
                }
                SHGetFileInfo(pidl, 0, ref small, (uint)Marshal.SizeOf(small), SHGFI_PIDL | SHGFI_ICON | SHGFI_SMALLICON);
                SHGetFileInfo(pidl, 0, ref large, (uint)Marshal.SizeOf(large), SHGFI_PIDL | SHGFI_ICON | SHGFI_LARGEICON);
                // The ID list comes from the shell's COM allocator and is freed once both icons
                // are read.
                Marshal.FreeCoTaskMem(pidl);
            }
            else
            {
                // Named folders without a path take the icons of the user's own folder.
                string path = Enum.TryParse(name, out folder) ? Environment.GetFolderPath(folder) : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                SHGetFileInfo(path, 0, ref small, (uint)Marshal.SizeOf(small), SHGFI_ICON | SHGFI_SMALLICON);
                SHGetFileInfo(path, 0, ref large, (uint)Marshal.SizeOf(large), SHGFI_ICON | SHGFI_LARGEICON);
            }
            // Either icon is null when the shell gave no handle for it.
            return Tuple.Create(ToImage(small.hIcon), ToImage(large.hIcon));
        }

        /// <summary>
        /// A frozen image, so the UI thread can use it; the icon handle is released.
        /// </summary>
        private static ImageSource ToImage(IntPtr hIcon)
        {
            // A zero handle means the shell returned no icon.
            if (hIcon == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                BitmapSource image = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // Freezing lets threads other than the pool thread that made the bitmap use it.
                image.Freeze();
                return image;
            }
            finally
            {
                // The handle is destroyed whether or not the conversion succeeds, so each icon
                // handle obtained here is released once.
                DestroyIcon(hIcon);
            }
        }
        #endregion
    }
}
