/*
 * Holds one process-patching target, stored under HKLM\SOFTWARE\Duo\ProcessPatchingTargets\<Name>
 * in the 64-bit registry view. Load builds an item from an existing subkey. Setting ImagePath
 * writes the value to the registry at once and refreshes the derived FileName and Icon. Name must
 * be set before ImagePath, because the setter builds the key path from Name. Removal is passed on
 * to the main window's MainViewModel.
 */
using DuoManager.Helpers;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DuoManager.ViewModels
{
    internal class ProcessPatchingTarget : RegistryKeyViewModel
    {
        /// <summary>
        /// The MD5 digest comes out as 32 lowercase hex characters: BitConverter writes
        /// dash-separated pairs, and the dashes are stripped.
        /// </summary>
        public static string HashKeyName(string keyName)
        {
            //NOTE: Hash the name with MD5 to ensure it is safe to use as a registry key name and file name!
            using (var hasher = MD5.Create())
                return BitConverter.ToString(hasher.ComputeHash(Encoding.UTF8.GetBytes(keyName))).Replace("-", "").ToLower();
        }

        private string _ImagePath;

        /// <summary>
        /// Each set writes to the registry at once. It also raises change notices for Icon and
        /// FileName, since both are derived from this path.
        /// </summary>
        public string ImagePath
        {
            get => _ImagePath;
            set
            {
                _ImagePath = value;
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("Icon");
                OnPropertyChanged("FileName");

                //Update Registry
                using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var key = root.CreateSubKey($@"SOFTWARE\Duo\ProcessPatchingTargets\{Name}"))
                    {
                        if (key != null)
                        {
                            // Deleting first, with a missing value ignored, leaves only the newly
                            // written string value.
                            key.DeleteValue("ImagePath", false);
                            key.SetValue("ImagePath", ImagePath, RegistryValueKind.String);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Path.GetFileName returns null for a null path, so this is null until ImagePath is set.
        /// </summary>
        public string FileName => Path.GetFileName(ImagePath);

        public ImageSource Icon
        {
            get
            {
                // A missing file gives no icon, instead of the shell's generic one.
                if (File.Exists(ImagePath))
                    return GetIcon(ImagePath, false);
                return null;
            }
        }

        public RelayCommand RemoveProcessPatchingTargetCommand { get; private set; }

        public ProcessPatchingTarget()
        {
            RemoveProcessPatchingTargetCommand = new RelayCommand(() => RemoveProcessPatchingTarget());
        }

        private void RemoveProcessPatchingTarget()
        {
            // This works only while the main window's DataContext is a MainViewModel; any other
            // type makes the cast throw.
            var vm = (MainViewModel)Application.Current.MainWindow.DataContext;
            vm.RemoveProcessPatchingTarget(this);
        }

        /// <summary>
        /// Asks the shell for the file's icon, small or large as bSmall chooses, and turns the
        /// native handle into a WPF bitmap.
        /// </summary>
        public static ImageSource GetIcon(string strPath, bool bSmall)
        {
            Interop.SHFILEINFO info = new Interop.SHFILEINFO(true);
            int cbFileInfo = Marshal.SizeOf(info);
            Interop.SHGFI flags;
            if (bSmall)
                flags = Interop.SHGFI.Icon | Interop.SHGFI.SmallIcon | Interop.SHGFI.UseFileAttributes;
            else
                flags = Interop.SHGFI.Icon | Interop.SHGFI.UseFileAttributes;

            Interop.SHGetFileInfo(strPath, 256, out info, (uint)cbFileInfo, flags);

            IntPtr hIcon = info.hIcon;
            var retVal = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            // The native icon handle is released once the bitmap has been created from it.
            Interop.DestroyIcon(hIcon);
            return retVal;
        }

        /// <summary>
        /// Returns null when the subkey has no ImagePath value, so the enumerator skips that
        /// subkey.
        /// </summary>
        public static ProcessPatchingTarget Load(RegistryKey key)
        {
            var imagePath = key.GetValue("ImagePath");
            if (imagePath == null)
                return null;
            var item = new ProcessPatchingTarget();
            // The last segment of the full key path becomes the Name, e.g.
            // "HKEY_LOCAL_MACHINE\SOFTWARE\Duo\ProcessPatchingTargets\abc" gives "abc".
            item.Name = key.Name.Split('\\').Last();
            // Set after Name because the setter writes the same value back to this subkey.
            item.ImagePath = imagePath.ToString();
            return item;
        }

        /// <summary>
        /// Nothing is written here, because the ImagePath setter already persists the only stored
        /// value.
        /// </summary>
        public override void Save(RegistryKey key)
        {
        }
    }
}
