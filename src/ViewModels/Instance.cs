/*
 * Backs one instance's settings page. Each configurable value lives in a field and is written to
 * the instance's subkey under HKLM in the 64-bit registry view as soon as it is set. Load rebuilds
 * an object from such a key, and Save writes every value back in one pass. Load sets Name before
 * anything else because every setter, and the auto-start application list, builds its registry
 * path from Name. Commands talk to a local HTTP service to start, stop, pair and open the web
 * page. Two one-second dispatcher timers poll that service and the instance's own port, and the
 * results drive command availability and tooltips.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using DuoManager.Dialogs;
using DuoManager.Helpers;
using JeremyAnsel.DirectX.Dxgi;
using ModernWpf;
using ModernWpf.Controls;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace DuoManager.ViewModels
{
	/// <summary>
	/// Many members cast Application.Current.MainWindow.DataContext to MainViewModel. Reading them
	/// therefore requires the main window to exist with that view model attached.
	/// </summary>
	internal class Instance : RegistryKeyViewModel
	{
		#region Interop

		/// <summary>
		/// Imported by export ordinal, not by name. PreserveSig = false turns a failing HRESULT
		/// into a thrown exception, which GetUserAvatarUri swallows.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "#261", CharSet = CharSet.Unicode, PreserveSig = false)]
		internal static extern void SHGetUserPicturePath(string name, GetUserPictureFlags flags, StringBuilder path, int pathLength);

		/// <summary>
		/// Extended variant that also fills a second buffer with the picture's source path. The
		/// wrapper passes null for the preferred extension.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "#810", CharSet = CharSet.Unicode, PreserveSig = false)]
		internal static extern void SHGetUserPicturePathEx(string name, GetUserPictureFlags flags, string desiredSrcExt, StringBuilder path, int pathLength, StringBuilder srcPath, int srcLength);

		/// <summary>
		/// Combinable flag bits for the two shell calls. Both wrappers pass only CreatePicturesDir.
		/// </summary>
		[Flags]
		internal enum GetUserPictureFlags : uint
		{
			Directory = 0x00000001,
			DefaultDirectory = 0x00000002,
			CreatePicturesDir = 0x80000000
		}

		/// <summary>
		/// With no name, it falls back to the account running the process. The buffer's Capacity is
		/// passed as its length, so the native call can fill up to 1024 characters.
		/// </summary>
		public static string GetUserPicturePath(string userName = null)
		{
			if (userName is null)
				userName = Environment.UserName;

			StringBuilder folderBuilder = new StringBuilder(1024);
			SHGetUserPicturePath(userName, GetUserPictureFlags.CreatePicturesDir, folderBuilder, folderBuilder.Capacity);
			return folderBuilder.ToString();
		}

		/// <summary>
		/// Returns the picture path and reports the source path through srcPath, using the same
		/// 1024-character buffers as the single-result overload.
		/// </summary>
		public static string GetUserPicturePath(string userName, out string srcPath)
		{
			StringBuilder folderBuilder = new StringBuilder(1024);
			StringBuilder srcPathBuilder = new StringBuilder(1024);
			SHGetUserPicturePathEx(userName, GetUserPictureFlags.CreatePicturesDir, null, folderBuilder, folderBuilder.Capacity, srcPathBuilder, srcPathBuilder.Capacity);
			srcPath = srcPathBuilder.ToString();

			// Rewrites a path starting with two backslashes onto the system drive. Example:
			// "\\X\ProgramData\a.png" has its next backslash at index 3, so "\ProgramData\a.png"
			// is kept. With a system folder of "C:\Windows\System32", the result is
			// "C:\ProgramData\a.png".
			if (srcPath.StartsWith(@"\\"))
				srcPath = Environment.GetFolderPath(Environment.SpecialFolder.System).Substring(0, 2) + srcPath.Substring(srcPath.IndexOf('\\', 2));

			return folderBuilder.ToString();
		}

		#endregion

		#region Properties

		public Uri IconUri
		{
			get => _IconUri;
			set
			{
				_IconUri = value;
				OnPropertyChanged(nameof(IconUri));
			}
		}
		private Uri _IconUri;

		public ImageSource Icon
		{
			get => _Icon;
			set
			{
				_Icon = value;
				OnPropertyChanged(nameof(Icon));
			}
		}
		private ImageSource _Icon;

		/// <summary>
		/// Gives a 5-unit left margin only while the main pane is open. No change notification is
		/// raised here, so bindings refresh only when something else notifies.
		/// </summary>
		public Thickness IconMargin => ((MainViewModel)Application.Current.MainWindow.DataContext).IsPaneOpen ? new Thickness(5, 0, 0, 0) : new Thickness(0);

		/// <summary>
		/// Returns the account picture as an absolute file URI when the name is non-blank and the
		/// file exists. A blank name, a missing file or any exception from the shell call falls
		/// back to the packaged Guest image.
		/// </summary>
		private static Uri GetUserAvatarUri(string userName)
		{
			if (!string.IsNullOrWhiteSpace(userName))
			{
				try
				{
					string srcPath;
					string picturePath = GetUserPicturePath(userName, out srcPath);

					if (File.Exists(picturePath))
						return new Uri(picturePath, UriKind.Absolute);
				}
				catch
				{
				}
			}

			return new Uri("pack://application:,,,/Images/Guest.png");
		}

		/// <summary>
		/// OnLoad makes EndInit read the whole image at once, so the file is not held open
		/// afterwards. Freeze makes the bitmap read-only and usable from any thread.
		/// </summary>
		private static ImageSource GetUserAvatar(string userName)
		{
			BitmapImage avatar = new BitmapImage();
			avatar.BeginInit();
			avatar.CacheOption = BitmapCacheOption.OnLoad;
			avatar.UriSource = GetUserAvatarUri(userName);
			avatar.EndInit();
			avatar.Freeze();
			return avatar;
		}

		/// <summary>
		/// Created only in LinkRegistryKeys once Name changes. Until then it is null, and reading
		/// AutoStartApplications dereferences it.
		/// </summary>
		private RegistryKeyEnumeratorViewModel _AutoStartApplications;

		public ObservableCollection<RegistryKeyViewModel> AutoStartApplications => _AutoStartApplications.Keys;

		public ObservableCollection<string> AvailableUserNames { get; set; } = [];

		/// <summary>
		/// Filled once in the constructor. Entries are unique by both LUID and description.
		/// </summary>
		public ObservableCollection<GraphicsAdapterInfo> AvailableGraphicsAdapters { get; private set; } = [];

		public string DisplayName
		{
			get => _DisplayName;

			set
			{
				_DisplayName = value;
				OnPropertyChanged(nameof(DisplayName));

				// Every persisted setter follows this pattern. It stores the field, notifies, then
				// opens or creates the instance's subkey and rewrites the single value. The path
				// is built from Name, so setting this before Name targets the path ending in
				// "Instances\".
				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
				{
					if (key is not null)
					{
						// Passing false makes DeleteValue a no-op when the value is absent,
						// instead of an error.
						key.DeleteValue(nameof(DisplayName), false);
						key.SetValue(nameof(DisplayName), DisplayName, RegistryValueKind.String);
					}
				}
			}
		}
		private string _DisplayName;

		public string UserName
		{
			get => _UserName;

			set
			{
				_UserName = value;
				OnPropertyChanged(nameof(UserName));
				// The tooltip and the test command's availability both depend on UserName, so they
				// are refreshed whenever it changes.
				OnPropertyChanged(nameof(TestUserCredentialsCommandToolTip));
				TestUserCredentialsCommand.OnCanExecuteChanged();

				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
				{
					if (key is not null)
					{
						key.DeleteValue(nameof(UserName), false);
						key.SetValue(nameof(UserName), UserName, RegistryValueKind.String);

						// The icon is refreshed only inside this branch, so it follows the name
						// only when the registry key could be opened.
						IconUri = GetUserAvatarUri(UserName);
					}
				}
			}
		}
		private string _UserName;

		public string Password
		{
			get => _Password;

			set
			{
				_Password = value;
				OnPropertyChanged(nameof(Password));
				OnPropertyChanged(nameof(TestUserCredentialsCommandToolTip));
				TestUserCredentialsCommand.OnCanExecuteChanged();

				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
				{
					if (key is not null)
					{
						key.DeleteValue(nameof(Password), false);
						// Stored encrypted, with the property name as the second argument. Load
						// reverses this with DecryptString using the same argument, so the two
						// must stay in step.
						key.SetValue(nameof(Password), CryptographyHelper.EncryptString(Password, nameof(Password)), RegistryValueKind.String);
					}
				}
			}
		}
		private string _Password;

		public bool Enabled
		{
			get => _Enabled;

			set
			{
				_Enabled = value;
				OnPropertyChanged(nameof(Enabled));

				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
				{
					if (key is not null)
					{
						key.DeleteValue(nameof(Enabled), false);
						// Booleans are persisted as DWORD 1 or 0. Load treats any nonzero value as
						// true.
						key.SetValue(nameof(Enabled), _Enabled ? 1 : 0, RegistryValueKind.DWord);
					}
				}
			}
		}
		private bool _Enabled;

		public bool Sandboxed
		{
			get => _Sandboxed;

			set
			{
				_Sandboxed = value;
				OnPropertyChanged(nameof(Sandboxed));

				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
				{
					if (key is not null)
					{
						key.DeleteValue(nameof(Sandboxed), false);
						key.SetValue(nameof(Sandboxed), _Sandboxed ? 1 : 0, RegistryValueKind.DWord);
					}
				}
			}
		}
		private bool _Sandboxed;

		public bool HideVMSuffix
		{
			get => _HideVMSuffix;

			set
			{
				_HideVMSuffix = value;
				OnPropertyChanged(nameof(HideVMSuffix));

				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
				{
					if (key is not null)
					{
						key.DeleteValue(nameof(HideVMSuffix), false);
						key.SetValue(nameof(HideVMSuffix), _HideVMSuffix ? 1 : 0, RegistryValueKind.DWord);
					}
				}
			}
		}
		private bool _HideVMSuffix;

		public int Port
		{
			get => _Port;

			set
			{
				_Port = value;
				OnPropertyChanged(nameof(Port));

				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
				{
					if (key is not null)
					{
						key.DeleteValue(nameof(Port), false);
						key.SetValue(nameof(Port), Port, RegistryValueKind.DWord);
					}
				}
			}
		}
		private int _Port;

		public string RenderAdapter
		{
			get => _RenderAdapter;

			set
			{
				_RenderAdapter = value;
				OnPropertyChanged(nameof(RenderAdapter));
				// SelectedGraphicsAdapter is derived from RenderAdapter by description, so it is
				// re-notified whenever this changes.
				OnPropertyChanged(nameof(SelectedGraphicsAdapter));

				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
				{
					if (key is not null)
					{
						key.DeleteValue(nameof(RenderAdapter), false);
						// A null adapter leaves the value deleted, so "no adapter" is stored as an
						// absent value rather than an empty string.
						if (RenderAdapter is not null)
							key.SetValue(nameof(RenderAdapter), RenderAdapter, RegistryValueKind.String);
					}
				}
			}
		}
		private string _RenderAdapter;

		public bool IsScaleFactorStatic
		{
			get => _IsScaleFactorStatic;

			set
			{
				_IsScaleFactorStatic = value;
				OnPropertyChanged(nameof(IsScaleFactorStatic));

				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
				{
					if (key is not null)
					{
						key.DeleteValue(nameof(IsScaleFactorStatic), false);
						key.SetValue(nameof(IsScaleFactorStatic), _IsScaleFactorStatic ? 1 : 0, RegistryValueKind.DWord);
					}
				}
			}
		}
		private bool _IsScaleFactorStatic;

		/// <summary>
		/// Maps the flag to 1 or 0 for binding. On assignment, only 1 selects static and any other
		/// number clears it.
		/// </summary>
		public uint ScaleFactorType
		{
			get => _IsScaleFactorStatic ? 1u : 0u;
			set => IsScaleFactorStatic = value == 1;
		}

		public int ScaleFactor
		{
			get => _ScaleFactor;

			set
			{
				_ScaleFactor = value;
				OnPropertyChanged(nameof(ScaleFactor));

				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
				{
					if (key is not null)
					{
						key.DeleteValue(nameof(ScaleFactor), false);
						key.SetValue(nameof(ScaleFactor), ScaleFactor, RegistryValueKind.DWord);
					}
				}
			}
		}
		private int _ScaleFactor;

		public RelayCommand StartInstanceCommand { get; private set; }

		private async void StartInstance()
		{
			try
			{
				// The progress dialog is shown without awaiting, so the request runs while it is
				// visible.
				ProgressRingDialog Progress = new ProgressRingDialog();
				Progress.Owner = Application.Current.MainWindow;
				Progress.Title = $"Starting {Name}...";
				Progress.ShowAsync();

				using (HttpClient http = new HttpClient())
					try
					{
						// Uses the main view model's port, or 38299 when that view model is null.
						// Network or HTTP failures are ignored, and the polling timer reports the
						// actual outcome.
						await http.GetAsync($"http://127.0.0.1:{((MainViewModel)Application.Current.MainWindow.DataContext)?.Port ?? 38299}/instances/{Name}/start");
					}
					catch
					{
					}

				// The dialog stays up a fixed 3 seconds after the request, however quickly the
				// service answered. Any InvalidOperationException in the sequence ends it
				// silently.
				await Task.Delay(3000);
				Progress.Hide();
			}
			catch (InvalidOperationException)
			{
			}
		}

		/// <summary>
		/// Start is offered only when the local service answers and the instance is not already
		/// reported as running. StopInstance below uses the opposite condition on InstanceEnabled.
		/// </summary>
		private bool CanStartInstance()
		{
			return WebUIOnline && !InstanceEnabled;
		}

		public RelayCommand StopInstanceCommand { get; private set; }

		private async void StopInstance()
		{
			try
			{
				ProgressRingDialog Progress = new ProgressRingDialog();
				Progress.Owner = Application.Current.MainWindow;
				Progress.Title = $"Stopping {Name}...";
				Progress.ShowAsync();

				using (HttpClient http = new HttpClient())
					try
					{
						await http.GetAsync($"http://127.0.0.1:{((MainViewModel)Application.Current.MainWindow.DataContext)?.Port ?? 38299}/instances/{Name}/stop");
					}
					catch
					{
					}

				await Task.Delay(3000);
				Progress.Hide();
			}
			catch (InvalidOperationException)
			{
			}
		}

		private bool CanStopInstance()
		{
			return WebUIOnline && InstanceEnabled;
		}

		public RelayCommand OpenWebUICommand { get; private set; }

		private void OpenWebUI()
		{
			try
			{
				Process.Start($"https://{(Sandboxed ? Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Duo", "SandboxIp", "127.0.0.1") as string : "127.0.0.1")}:{Port + 1}");
			}
			catch
			{
			}
		}

		public RelayCommand ShowPairDialogCommand { get; private set; }

		private static bool IsExternalIpAddress(string ipAddress) => !(new String[] { "10.", "192.168.", "172." }).Any((range) => ipAddress.StartsWith(range));

		/// <summary>
		/// True when the interface's physical address string starts with either listed prefix,
		/// compared case-insensitively.
		/// </summary>
		private static bool IsHyperVAdapter(NetworkInterface networkInterface)
		{
			foreach (string mac in new String[] { "00-15-5D", "00-03-FF" })
				if (networkInterface.GetPhysicalAddress().ToString().StartsWith(mac, StringComparison.OrdinalIgnoreCase))
					return true;

			return false;
		}

		private static bool HasDefaultGateway(NetworkInterface networkInterface)
		{
			IPInterfaceProperties properties = networkInterface.GetIPProperties();
			return properties.GatewayAddresses.Any();
		}

		/// <summary>
		/// Walks interfaces in enumeration order and takes the first IPv4, non-loopback,
		/// private-prefix address. Only interfaces that are up, are not loopback, have a default
		/// gateway and fail IsHyperVAdapter are considered. If nothing qualifies or enumeration
		/// throws, it returns 127.0.0.1.
		/// </summary>
		private static IPAddress FindFirstLocalIPAddress()
		{
			IPAddress local = IPAddress.Parse("127.0.0.1");

			try
			{
				foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
					if (!IsHyperVAdapter(networkInterface) && networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback && HasDefaultGateway(networkInterface))
					{
						IEnumerable<UnicastIPAddressInformation> addresses = networkInterface.GetIPProperties().UnicastAddresses.Where((address) =>
							!IPAddress.IsLoopback(address.Address) && address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IsExternalIpAddress(address.Address.ToString())
						);

						if (addresses.Count() > 0)
						{
							// The first matching address wins, and the break stops the search at
							// the first qualifying interface.
							local = addresses.First().Address;
							break;
						}
					}
			}
			catch
			{
			}

			return local;
		}

		/// <summary>
		/// Lists local machine accounts whose Enabled is true; a null Enabled counts as disabled.
		/// Each principal is disposed after it is checked. On an exception, the names gathered so
		/// far are returned.
		/// </summary>
		internal static string[] GetAvailableUserNames()
		{
			List<string> userNames = [];

			try
			{
				using (PrincipalContext principalContext = new PrincipalContext(ContextType.Machine))
				using (PrincipalSearcher searcher = new PrincipalSearcher(new UserPrincipal(principalContext)))
				using (PrincipalSearchResult<Principal> users = searcher.FindAll())
					foreach (Principal user in users)
						using (user)
							if (user is UserPrincipal userPrincipal)
								if (userPrincipal.Enabled ?? false)
									userNames.Add(userPrincipal.SamAccountName);
			}
			catch
			{
			}

			return [.. userNames];
		}

		private static IPAddress _FirstLocalIPAddress = null;

		/// <summary>
		/// Computed lazily once per process and then reused by every instance, so later network
		/// changes are not reflected.
		/// </summary>
		public static IPAddress FirstLocalIPAddress
		{
			get
			{
				if (_FirstLocalIPAddress is null)
					_FirstLocalIPAddress = FindFirstLocalIPAddress();

				return _FirstLocalIPAddress;
			}
		}

		/// <summary>
		/// Shows the address and port a client should pair with. The primary button opens the PIN
		/// page through OpenWebUIPinPage, and the dialog is awaited until dismissed.
		/// </summary>
		private async void ShowPairDialog()
		{
			try
			{
				PairInstanceDialog dialog = new PairInstanceDialog
				{
					Owner = Application.Current.MainWindow,
					Title = "Pair Instructions for " + Name,
					InstanceURITextBox = { Text = $"{FirstLocalIPAddress}:{Port}" }
				};

				dialog.PrimaryButtonClick += new TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs>(OpenWebUIPinPage);
				_ = await dialog.ShowAsync();
			}
			catch (InvalidOperationException)
			{
			}
		}

		/// <summary>
		/// Shared by OpenWebUICommand and ShowPairDialogCommand. Both need the instance's own port
		/// to answer.
		/// </summary>
		private bool CanOpenWebUI()
		{
			return SunshineOnline;
		}

		private void OpenWebUIPinPage(ContentDialog sender, ContentDialogButtonClickEventArgs args)
		{
			try
			{
				Process.Start($"https://{(Sandboxed ? Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Duo", "SandboxIp", "127.0.0.1") as string : "127.0.0.1")}:{Port + 1}/pin");
			}
			catch
			{
			}

			// Cancelling the primary-button click keeps the pair dialog open after the PIN page is
			// launched.
			args.Cancel = true;
		}

		// https://stackoverflow.com/a/47734556
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct DXGI_ADAPTER_DESC
		{
			/// <summary>
			/// Marshalled inline as a fixed 128-character Unicode buffer, matching the native
			/// struct layout.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string Description;
			public uint VendorId;
			public uint DeviceId;
			public uint SubSysId;
			public uint Revision;
			/// <summary>
			/// nuint keeps these fields pointer-sized, so the layout matches in both 32- and 64-bit
			/// processes.
			/// </summary>
			public nuint DedicatedVideoMemory;
			public nuint DedicatedSystemMemory;
			public nuint SharedSystemMemory;
			public LUID AdapterLuid;
		}

		/// <summary>
		/// Low and high halves of a locally unique identifier, laid out in declaration order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct LUID
		{
			public uint LowPart;
			public int HighPart;
		}

		[ComImport]
		// Specifies  GUID for the interface.
		[Guid("AEC22FB8-76F3-4639-9BE0-28EB43A67A2E")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IDXGIObject
		{
			/// <summary>
			/// PreserveSig returns the raw HRESULT as an int instead of throwing, so callers must
			/// check it.
			/// </summary>
			[PreserveSig]
			int SetPrivateData(ref Guid Name, uint DataSize, IntPtr pData);
			[PreserveSig]
			int SetPrivateDataInterface(ref Guid Name,
				[MarshalAs(UnmanagedType.IUnknown)]
				object pUnknown);
			[PreserveSig]
			int GetPrivateData(ref Guid Name, ref uint pDataSize, IntPtr pData);
			[PreserveSig]
			int GetParent(ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppParent);
		}

		[ComImport]
		[Guid("29038F61-3839-4626-91FD-086879011A05")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IDXGIAdapter
		{
			[PreserveSig]
			int GetDesc(out DXGI_ADAPTER_DESC desc);
		}

		[ComImport,
		Guid("7B7166EC-21C7-44AE-B21A-C9AE321AE369"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IDXGIFactory : IDXGIObject
		{
			[PreserveSig]
			int EnumAdapters(uint Adapter, out IDXGIAdapter ppAdapter);
			[PreserveSig]
			int MakeWindowAssociation(IntPtr WindowHandle, uint Flags);
			[PreserveSig]
			int GetWindowAssociation(out IntPtr pWindowHandle);
			[PreserveSig]
			int CreateSwapChain([MarshalAs(UnmanagedType.IUnknown)] object pDevice, IntPtr pDesc, out IntPtr ppSwapChain);
			[PreserveSig]
			int CreateSoftwareAdapter(IntPtr Module, out IDXGIAdapter ppAdapter);
		}

		[DllImport("dxgi.dll")]
		public static extern int CreateDXGIFactory(ref Guid riid, out IDXGIFactory ppFactory);

		/// <summary>
		/// The unchecked cast is needed because this HRESULT's hex value exceeds int.MaxValue.
		/// </summary>
		public const int DXGI_ERROR_NOT_FOUND = unchecked((int)0x887A0002);

		/// <summary>
		/// Uses the managed DXGI wrapper to enumerate adapters and disposes each one after reading
		/// its description. Adapters are appended to AvailableGraphicsAdapters in enumeration
		/// order.
		/// </summary>
		private void GetAvailableGraphicsAdapters()
		{
			using (DxgiFactory1 dxgiFactory = DxgiFactory1.Create())
				foreach (var dxgiAdapter in dxgiFactory.EnumAdapters())
					using (dxgiAdapter)
					{
						DxgiAdapterDesc1 desc = dxgiAdapter.Description;

						// Any adapter with a type flag set is skipped, so only adapters whose
						// flags equal None are listed.
						if (desc.AdapterType != DxgiAdapterFlag.None)
							continue;

						// Adapters already present by LUID are skipped, so repeated calls add no
						// duplicates.
						if (AvailableGraphicsAdapters.Any(a => a.AdapterLuid == desc.AdapterLuid))
							continue;

						// Duplicate descriptions are also skipped. RenderAdapter and
						// SelectedGraphicsAdapter match by description, so two identical names
						// could not be told apart.
						if (AvailableGraphicsAdapters.Any(a => a.Description == desc.AdapterDescription))
							continue;

						AvailableGraphicsAdapters.Add(new GraphicsAdapterInfo(desc.AdapterDescription, desc.AdapterLuid, desc.DedicatedVideoMemory));
					}
		}

		/// <summary>
		/// Returns null when no listed adapter matches the stored description. Setting null clears
		/// RenderAdapter, which deletes the registry value.
		/// </summary>
		public GraphicsAdapterInfo? SelectedGraphicsAdapter
		{
			get => AvailableGraphicsAdapters.FirstOrDefault((adapter) => adapter.Description == RenderAdapter);
			set => RenderAdapter = value?.Description;
		}

		public RelayCommand TestUserCredentialsCommand { get; private set; }

		/// <summary>
		/// Shows the result dialog at once with "Pending..." and checks the credentials on a worker
		/// thread. The title and message are rewritten with the outcome once the worker finishes.
		/// </summary>
		private async void TestUserCredentials()
		{
			try
			{
				NotificationDialog dialog = new NotificationDialog();
				dialog.Owner = Application.Current.MainWindow;
				dialog.Title = "User Credentials Test Result";
				dialog.Message.Text = "Pending...";
				dialog.PrimaryButtonContent = "Dismiss";
				dialog.DefaultButton = ContentDialogButton.Primary;

				Task<ContentDialogResult> dialogTask = dialog.ShowAsync();
				try
				{
					// Runs on the thread pool so the account lookups and logon checks do not block
					// the dispatcher. The result is applied to the dialog after the await returns.
					int error = await Task.Run(() =>
					{
						int err = CredentialChecker.ValidateCredentials(UserName, Password);

						// Only result 1909 triggers repair: the local account is enabled if
						// disabled and unlocked if locked, then validated again. Exceptions in
						// this step keep the previous error code.
						if (err == 1909)
							try
							{
								using (PrincipalContext pc = new PrincipalContext(ContextType.Machine))
								using (UserPrincipal user = UserPrincipal.FindByIdentity(pc, UserName))
									if (user is not null)
									{
										if (user.Enabled == false)
										{
											user.Enabled = true;
											user.Save();
										}

										if (user.IsAccountLockedOut())
											user.UnlockAccount();

										err = CredentialChecker.ValidateCredentials(UserName, Password);

										// A retry that still fails repeats the enable and unlock
										// steps, so the account is left enabled and unlocked
										// either way.
										if (err != 0)
										{
											if (user.Enabled == false)
											{
												user.Enabled = true;
												user.Save();
											}

											if (user.IsAccountLockedOut())
												user.UnlockAccount();
										}
									}
							}
							catch
							{
							}

						return err;
					});

					// A nonzero code is shown as the system message text for that Win32 error
					// code, and 0 is shown as success.
					dialog.Title = error == 0 ? "Your user credentials are valid" : new Win32Exception(error).Message;
					dialog.Message.Text = error == 0 ? "You're good to go!" : "Correct your input and try again!";
				}
				catch
				{
				}

				// Waits for the user to dismiss the dialog. Earlier exceptions are swallowed, so
				// the dialog is awaited even when validation failed to run.
				_ = await dialogTask;
			}
			catch (InvalidOperationException)
			{
			}
		}

		private bool CanTestUserCredentials()
		{
			// A null UserName makes the comparison false, so null and empty both disable the
			// command.
			return UserName?.Length > 0;
		}

		public string SDRWhiteLevelToolTip => ((MainViewModel)Application.Current.MainWindow.DataContext).SDRWhiteLevelToolTip;

		public int SuperSamplingFactor
		{
			get => _SuperSamplingFactor;
			set
			{
				_SuperSamplingFactor = value;
				OnPropertyChanged(nameof(SuperSamplingFactor));

				using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (var key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
					if (key is not null)
					{
						key.DeleteValue(nameof(SuperSamplingFactor), false);
						key.SetValue(nameof(SuperSamplingFactor), SuperSamplingFactor, RegistryValueKind.DWord);
					}
			}
		}
		/// <summary>
		/// Defaults for a fresh object. Load overwrites them with clamped or parsed registry
		/// values.
		/// </summary>
		private int _SuperSamplingFactor = 100;

		public bool ForceSDR
		{
			get => _ForceSDR;
			set
			{
				_ForceSDR = value;
				OnPropertyChanged(nameof(ForceSDR));

				using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (var key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
					if (key is not null)
					{
						key.DeleteValue(nameof(ForceSDR), false);
						key.SetValue(nameof(ForceSDR), ForceSDR ? 1 : 0, RegistryValueKind.DWord);
					}
			}
		}
		private bool _ForceSDR = false;

		public int SDRWhiteLevel
		{
			get => _SDRWhiteLevel;
			set
			{
				_SDRWhiteLevel = value;
				OnPropertyChanged(nameof(SDRWhiteLevel));

				using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (var key = baseKey.CreateSubKey(@"SOFTWARE\Duo\Instances\" + Name))
					if (key is not null)
					{
						key.DeleteValue(nameof(SDRWhiteLevel), false);
						key.SetValue(nameof(SDRWhiteLevel), SDRWhiteLevel, RegistryValueKind.DWord);
					}
			}
		}
		private int _SDRWhiteLevel = 400;

		public RelayCommand AddAutoStartApplicationCommand { get; private set; }

		private void AddAutoStartApplication()
		{
			// Starts in Program Files and filters for executables, though the second filter entry
			// allows any file.
			OpenFileDialog picker = new OpenFileDialog();
			picker.Filter = "Executable Files (*.exe)|*.exe|All Files (*.*)|*.*";
			picker.Title = "Select Auto Start Application for " + Name;
			picker.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

			if (picker.ShowDialog() ?? false)
			{
				// The new entry lives under the instance's AutoStartApplications subkey. A fresh
				// GUID name keeps subkey names from colliding between entries.
				AutoStartApplication application = new AutoStartApplication($@"SOFTWARE\Duo\Instances\{Name}\AutoStartApplications");
				application.Name = Guid.NewGuid().ToString();
				application.ApplicationPath = picker.FileName;
				application.Arguments = string.Empty;
				application.RunAsSystem = false;
				_AutoStartApplications.Keys.Add(application);
				// The entry is added to the in-memory list first, then SaveKeys writes the list to
				// the registry.
				_AutoStartApplications.SaveKeys();
			}
		}

		private bool CanAddAutoStartApplication()
		{
			// Adding is blocked while the service runs and until Name has created the auto-start
			// enumerator.
			return !IsServiceRunning && _AutoStartApplications is not null;
		}

		/// <summary>
		/// Removes the entry from the bound collection and deletes its registry key, keeping view
		/// and registry in step.
		/// </summary>
		internal void RemoveAutoStartApplication(AutoStartApplication autoStartApplication)
		{
			_AutoStartApplications.Keys.Remove(autoStartApplication);
			_AutoStartApplications.DeleteKey(autoStartApplication);
		}

		/// <summary>
		/// Rebuilds the auto-start enumerator whenever Name changes, because its registry path
		/// includes Name. The add command is then re-queried, since it depends on the enumerator
		/// existing.
		/// </summary>
		private void LinkRegistryKeys(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Name))
			{
				_AutoStartApplications = new RegistryKeyEnumeratorViewModel(RegistryHive.LocalMachine, $@"SOFTWARE\Duo\Instances\{Name}\AutoStartApplications", AutoStartApplication.Load);
				AddAutoStartApplicationCommand.OnCanExecuteChanged();
			}
		}

		/// <summary>
		/// Every command is created before anything can raise PropertyChanged, because setters such
		/// as UserName call OnCanExecuteChanged on them.
		/// </summary>
		public Instance()
		{
			StartInstanceCommand = new RelayCommand(StartInstance, CanStartInstance);
			StopInstanceCommand = new RelayCommand(StopInstance, CanStopInstance);
			OpenWebUICommand = new RelayCommand(OpenWebUI, CanOpenWebUI);
			ShowPairDialogCommand = new RelayCommand(ShowPairDialog, CanOpenWebUI);
			DeleteInstanceCommand = new RelayCommand(DeleteInstance, CanDeleteInstance);
			TestUserCredentialsCommand = new RelayCommand(TestUserCredentials, CanTestUserCredentials);
			AddAutoStartApplicationCommand = new RelayCommand(AddAutoStartApplication, CanAddAutoStartApplication);

			// Each new object enumerates adapters and local users itself, so Load can look up
			// adapters right after construction.
			GetAvailableGraphicsAdapters();

			string[] userNames = GetAvailableUserNames();

			foreach (string userName in userNames)
				AvailableUserNames.Add(userName);

			// UserName is still null here, so this yields the Guest image. Load sets the real icon
			// later.
			IconUri = GetUserAvatarUri(UserName);

			// Subscribed last, so the Name assignment in Load reaches LinkRegistryKeys.
			PropertyChanged += LinkRegistryKeys;
		}

		#endregion

		#region Heartbeat Polling

		/// <summary>
		/// Set by UpdateSunshineStatus. Changing it refreshes the tooltip and the availability of
		/// both web-page commands.
		/// </summary>
		public bool SunshineOnline
		{
			get => _SunshineOnline;

			private set
			{
				_SunshineOnline = value;
				OnPropertyChanged(nameof(SunshineOnline));
				OnPropertyChanged(nameof(SunshineCommandToolTip));
				OpenWebUICommand.OnCanExecuteChanged();
				ShowPairDialogCommand.OnCanExecuteChanged();
			}
		}
		private bool _SunshineOnline = false;

		/// <summary>
		/// Returns null when starting is allowed, so no tooltip shows. Otherwise it explains why
		/// the start command is disabled.
		/// </summary>
		public string StartInstanceCommandToolTip
		{
			get
			{
				if (!WebUIOnline)
					return "Service isn't running";
				else if (InstanceEnabled)
					return "Instance already running";
				else
					return null;
			}
		}

		public string StopInstanceCommandToolTip
		{
			get
			{
				if (!WebUIOnline)
					return "Service isn't running";
				else if (!InstanceEnabled)
					return "Instance isn't running";
				else
					return null;
			}
		}

		public bool IsServiceRunning => ((MainViewModel)Application.Current.MainWindow.DataContext).IsServiceRunning;

		public string DeleteInstanceCommandToolTip => IsServiceRunning ? "Configuration changes blocked by running service" : null;

		/// <summary>
		/// The service check takes precedence over the missing-user message.
		/// </summary>
		public string TestUserCredentialsCommandToolTip => IsServiceRunning ? "Configuration changes blocked by running service" : string.IsNullOrWhiteSpace(UserName) ? "You must choose a user first" : null;

		public bool IsPaid => ((MainViewModel)Application.Current.MainWindow.DataContext).IsPaid;
		public bool SandboxSupported => ((MainViewModel)Application.Current.MainWindow.DataContext).SandboxSupported;
		public string SandboxedToolTip => ((MainViewModel)Application.Current.MainWindow.DataContext).SandboxedToolTip;
		public string SuperSamplingFactorToolTip => ((MainViewModel)Application.Current.MainWindow.DataContext).SuperSamplingFactorToolTip;
		public string ForceSDRToolTip => ((MainViewModel)Application.Current.MainWindow.DataContext).ForceSDRToolTip;

		public string SunshineCommandToolTip
		{
			get
			{
				if (!SunshineOnline)
					return "Sunshine isn't running";
				else
					return null;
			}
		}

		/// <summary>
		/// True whenever the local service returned any HTTP response. Changing it refreshes the
		/// start and stop tooltips and commands.
		/// </summary>
		public bool WebUIOnline
		{
			get => _WebUIOnline;
			private set
			{
				_WebUIOnline = value;
				OnPropertyChanged(nameof(WebUIOnline));
				OnPropertyChanged(nameof(StartInstanceCommandToolTip));
				OnPropertyChanged(nameof(StopInstanceCommandToolTip));
				StartInstanceCommand.OnCanExecuteChanged();
				StopInstanceCommand.OnCanExecuteChanged();
			}
		}
		private bool _WebUIOnline = false;

		public bool InstanceEnabled
		{
			get => _InstanceEnabled;
			private set
			{
				_InstanceEnabled = value;
				OnPropertyChanged(nameof(InstanceEnabled));
				StartInstanceCommand.OnCanExecuteChanged();
				StopInstanceCommand.OnCanExecuteChanged();
			}
		}
		private bool _InstanceEnabled = false;

		/// <summary>
		/// Null means not polling. StartPollingWebUI and StopPollingWebUI use this to avoid
		/// creating or stopping timers twice.
		/// </summary>
		private DispatcherTimer? _InstanceStatusPollingTimer;
		private DispatcherTimer? _SunshinePollingTimer;

		/// <summary>
		/// Queries the local service for this instance's state. Any response sets WebUIOnline,
		/// because GetAsync does not throw on error status codes.
		/// </summary>
		public async void UpdateInstanceStatus()
		{
			using (HttpClient http = new HttpClient())
				try
				{
					HttpResponseMessage response = await http.GetAsync($"http://127.0.0.1:{((MainViewModel)Application.Current.MainWindow.DataContext)?.Port ?? 38299}/instances/{Name}");
					WebUIOnline = true;
					string str = await response.Content.ReadAsStringAsync();
					bool result;

					// The body is trimmed and parsed case-insensitively as a boolean. Anything
					// other than "true" or "false" counts as not running.
					if (bool.TryParse(str.Trim(), out result))
						InstanceEnabled = result;
					else
						InstanceEnabled = false;
				}
				catch
				{
					// A network failure marks both the service and the instance as offline.
					WebUIOnline = false;
					InstanceEnabled = false;
				}
		}

		/// <summary>
		/// Treats any HTTP response from the instance's port as online, on the same host choice as
		/// OpenWebUI. Only an exception marks it offline.
		/// </summary>
		public async void UpdateSunshineStatus()
		{
			using (HttpClient http = new HttpClient())
				try
				{
					await http.GetAsync($"http://{(Sandboxed ? Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Duo", "SandboxIp", "127.0.0.1") as string : "127.0.0.1")}:{Port}/serverinfo");
					SunshineOnline = true;
				}
				catch
				{
					SunshineOnline = false;
				}
		}

		/// <summary>
		/// Starts each timer only if it is absent, so repeated calls are idempotent. Ticks run on
		/// the dispatcher thread. An async handler does not wait for the previous request, so slow
		/// responses can overlap.
		/// </summary>
		public void StartPollingWebUI()
		{
			if (_InstanceStatusPollingTimer is null)
			{
				_InstanceStatusPollingTimer = new DispatcherTimer();
				_InstanceStatusPollingTimer.Interval = TimeSpan.FromSeconds(1);
				_InstanceStatusPollingTimer.Tick += (sender, e) => UpdateInstanceStatus();
				_InstanceStatusPollingTimer.Start();
			}

			if (_SunshinePollingTimer is null)
			{
				_SunshinePollingTimer = new DispatcherTimer();
				_SunshinePollingTimer.Interval = TimeSpan.FromSeconds(1);
				_SunshinePollingTimer.Tick += (sender, e) => UpdateSunshineStatus();
				_SunshinePollingTimer.Start();
			}
		}

		/// <summary>
		/// Stops both timers and drops them, so a later StartPollingWebUI creates fresh ones.
		/// </summary>
		public void StopPollingWebUI()
		{
			if (_InstanceStatusPollingTimer is not null)
			{
				_InstanceStatusPollingTimer.Stop();
				_InstanceStatusPollingTimer = null;
			}

			if (_SunshinePollingTimer is not null)
			{
				_SunshinePollingTimer.Stop();
				_SunshinePollingTimer = null;
			}
		}

		#endregion
		#region Delete Instance

		public RelayCommand DeleteInstanceCommand { get; private set; }

		private void DeleteInstance()
		{
			((MainViewModel)Application.Current.MainWindow.DataContext).DeleteInstance(this);
		}

		private bool CanDeleteInstance()
		{
			return !IsServiceRunning;
		}
		#endregion
		#region Registry Value Conversion

		/// <summary>
		/// Reads every value from the key with fallbacks, builds a new object and assigns the
		/// values through the setters. Each setter writes its value back to the registry, so
		/// loading also rewrites the key and re-encrypts the password.
		/// </summary>
		public static Instance Load(RegistryKey key)
		{
			object rawDisplayName = key.GetValue(nameof(DisplayName));
			object rawUserName = key.GetValue(nameof(UserName));

			object rawPassword = key.GetValue(nameof(Password));

			try
			{
				// If decryption throws, the stored string is kept as-is and used as the password.
				rawPassword = CryptographyHelper.DecryptString(rawPassword as string, nameof(Password));
			}
			catch
			{
			}

			object rawEnabled = key.GetValue(nameof(Enabled));
			object rawSandboxed = key.GetValue(nameof(Sandboxed));
			object rawPort = key.GetValue(nameof(Port));
			object rawIsScaleFactorStatic = key.GetValue(nameof(IsScaleFactorStatic));
			object rawScaleFactor = key.GetValue(nameof(ScaleFactor));
			object rawSuperSamplingFactor = key.GetValue(nameof(SuperSamplingFactor));
			object rawForceSDR = key.GetValue(nameof(ForceSDR));
			object rawSDRWhiteLevel = key.GetValue(nameof(SDRWhiteLevel));
			object rawHideVMSuffix = key.GetValue(nameof(HideVMSuffix));
			object renderAdapterValue = key.GetValue(nameof(RenderAdapter));

			int enabled = 0;
			int sandboxed = 0;
			int port = 0;
			int isScaleFactorStatic = 0;
			int scaleFactor = 100;
			int superSamplingFactor = 100;
			int forceSDR = 0;
			int sDRWhiteLevel = 400;
			int hideVMSuffix = 0;

			// A missing value parses from the fallback string, but a present, unparsable one makes
			// TryParse output 0. Example: a stored "abc" for SDRWhiteLevel yields 0, not 400.
			int.TryParse(rawEnabled is not null ? rawEnabled.ToString() : "0", out enabled);
			int.TryParse(rawSandboxed is not null ? rawSandboxed.ToString() : "0", out sandboxed);
			int.TryParse(rawPort is not null ? rawPort.ToString() : "0", out port);
			int.TryParse(rawIsScaleFactorStatic is not null ? rawIsScaleFactorStatic.ToString() : "0", out isScaleFactorStatic);
			int.TryParse(rawScaleFactor is not null ? rawScaleFactor.ToString() : "100", out scaleFactor);
			int.TryParse(rawSuperSamplingFactor is not null ? rawSuperSamplingFactor.ToString() : "100", out superSamplingFactor);
			int.TryParse(rawForceSDR is not null ? rawForceSDR.ToString() : "0", out forceSDR);
			int.TryParse(rawSDRWhiteLevel is not null ? rawSDRWhiteLevel.ToString() : "400", out sDRWhiteLevel);
			int.TryParse(rawHideVMSuffix is not null ? rawHideVMSuffix.ToString() : "0", out hideVMSuffix);

			// Clamped to the range 100 to 500. Example: 750 becomes 500, and 0 from a failed parse
			// becomes 100.
			if (scaleFactor < 100)
				scaleFactor = 100;
			else if (scaleFactor > 500)
				scaleFactor = 500;

			if (superSamplingFactor < 100)
				superSamplingFactor = 100;
			else if (superSamplingFactor > 500)
				superSamplingFactor = 500;

			Instance vm = new Instance();

			// Takes the last path segment of the key. Example: a key ending in "\Instances\Desk1"
			// gives "Desk1".
			vm.Name = key.Name.Split('\\').Last();
			// Name is set first, so this and every later setter write into the instance's own
			// subkey.
			vm.DisplayName = rawDisplayName is not null ? rawDisplayName.ToString() : string.Empty;
			vm.UserName = rawUserName is not null ? rawUserName.ToString() : string.Empty;
			vm.Password = rawPassword is not null ? rawPassword.ToString() : string.Empty;
			vm.Enabled = enabled != 0;
			vm.Sandboxed = sandboxed != 0;
			vm.Port = port;
			vm.IsScaleFactorStatic = isScaleFactorStatic != 0;
			vm.ScaleFactor = scaleFactor;
			vm.SuperSamplingFactor = superSamplingFactor;
			vm.ForceSDR = forceSDR != 0;
			vm.SDRWhiteLevel = sDRWhiteLevel;
			vm.HideVMSuffix = hideVMSuffix != 0;
			vm.IconUri = GetUserAvatarUri(vm.UserName);

			// Prefers the stored adapter by description. Otherwise it takes the one with the most
			// dedicated video memory, or null when none is listed.
			GraphicsAdapterInfo? adapter = vm.AvailableGraphicsAdapters.FirstOrDefault(a => a.Description == (renderAdapterValue as string));

			if (adapter is null)
				adapter = vm.AvailableGraphicsAdapters.OrderByDescending((adapter) => adapter.DedicatedVideoMemory).FirstOrDefault();

			// Assigning here writes RenderAdapter back, so a fallback choice is persisted
			// immediately.
			vm.SelectedGraphicsAdapter = adapter;

			return vm;
		}

		/// <summary>
		/// Writes every value into the given key in one pass. Null strings are stored as empty, and
		/// the password is encrypted as in its setter.
		/// </summary>
		public override void Save(RegistryKey key)
		{
			key.DeleteValue(nameof(DisplayName), false);
			key.SetValue(nameof(DisplayName), DisplayName ?? string.Empty, RegistryValueKind.String);

			key.DeleteValue(nameof(UserName), false);
			key.SetValue(nameof(UserName), UserName ?? string.Empty, RegistryValueKind.String);

			key.DeleteValue(nameof(Password), false);
			key.SetValue(nameof(Password), CryptographyHelper.EncryptString(Password ?? string.Empty, nameof(Password)), RegistryValueKind.String);

			key.DeleteValue(nameof(Enabled), false);
			key.SetValue(nameof(Enabled), Enabled ? 1 : 0, RegistryValueKind.DWord);

			key.DeleteValue(nameof(Sandboxed), false);
			key.SetValue(nameof(Sandboxed), Sandboxed ? 1 : 0, RegistryValueKind.DWord);

			key.DeleteValue(nameof(Port), false);
			key.SetValue(nameof(Port), Port, RegistryValueKind.DWord);

			key.DeleteValue(nameof(IsScaleFactorStatic), false);
			key.SetValue(nameof(IsScaleFactorStatic), IsScaleFactorStatic ? 1 : 0, RegistryValueKind.DWord);

			key.DeleteValue(nameof(ScaleFactor), false);
			key.SetValue(nameof(ScaleFactor), ScaleFactor, RegistryValueKind.DWord);

			key.DeleteValue(nameof(SuperSamplingFactor), false);
			key.SetValue(nameof(SuperSamplingFactor), SuperSamplingFactor, RegistryValueKind.DWord);

			key.DeleteValue(nameof(ForceSDR), false);
			key.SetValue(nameof(ForceSDR), ForceSDR ? 1 : 0, RegistryValueKind.DWord);

			key.DeleteValue(nameof(SDRWhiteLevel), false);
			key.SetValue(nameof(SDRWhiteLevel), SDRWhiteLevel, RegistryValueKind.DWord);

			key.DeleteValue(nameof(HideVMSuffix), false);
			key.SetValue(nameof(HideVMSuffix), HideVMSuffix ? 1 : 0, RegistryValueKind.DWord);

			key.DeleteValue(nameof(RenderAdapter), false);

			// RenderAdapter is kept only if it names an adapter listed on this machine; otherwise
			// it stays deleted.
			if (AvailableGraphicsAdapters.Any((a) => a.Description == RenderAdapter))
				key.SetValue(nameof(RenderAdapter), RenderAdapter, RegistryValueKind.String);
		}

		#endregion
	}
}
