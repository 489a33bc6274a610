/*
 * Represents one auto-start entry as a registry subkey, path-of-collection\Name, under
 * HKEY_LOCAL_MACHINE in the 64-bit view. Each property setter writes its value through to that
 * subkey immediately. Load rebuilds an entry from an existing key, and Save writes all three
 * values into a caller-supplied key. Removal finds the owning Instance by the name taken from the
 * collection path and delegates to it.
 */
using Microsoft.Win32;
using System.Linq;

namespace DuoManager.ViewModels
{
	internal class AutoStartApplication : RegistryKeyViewModel
	{
		private string _ApplicationPath;
		public string ApplicationPath
		{
			get => _ApplicationPath;
			set
			{
				_ApplicationPath = value;
				OnPropertyChanged(nameof(ApplicationPath));
				// CreateSubKey opens or creates the entry's key. Name must therefore be set before
				// these setters run, otherwise the value is written under the wrong key.
				using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (var subKey = key.CreateSubKey(_CollectionRegistryKeyPath + "\\" + Name))
				{
					if (subKey != null)
					{
						// Deleting before setting replaces the value even when the stored kind
						// differs.
						subKey.DeleteValue(nameof(ApplicationPath), false);
						subKey.SetValue(nameof(ApplicationPath), ApplicationPath, RegistryValueKind.String);
					}
				}
			}
		}
		private string _Arguments;
		public string Arguments
		{
			get => _Arguments;
			set
			{
				_Arguments = value;
				OnPropertyChanged(nameof(Arguments));
				using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (var subKey = key.CreateSubKey(_CollectionRegistryKeyPath + "\\" + Name))
				{
					if (subKey != null)
					{
						subKey.DeleteValue(nameof(Arguments), false);
						subKey.SetValue(nameof(Arguments), Arguments, RegistryValueKind.String);
					}
				}
			}
		}
		private bool _RunAsSystem;
		public bool RunAsSystem
		{
			get => _RunAsSystem;
			set
			{
				_RunAsSystem = value;
				OnPropertyChanged(nameof(RunAsSystem));
				using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (var subKey = key.CreateSubKey(_CollectionRegistryKeyPath + "\\" + Name))
				{
					if (subKey != null)
					{
						subKey.DeleteValue(nameof(RunAsSystem), false);
						// The bool is stored as DWORD 1 or 0.
						subKey.SetValue(nameof(RunAsSystem), RunAsSystem ? 1 : 0, RegistryValueKind.DWord);
					}
				}
			}
		}

		public RelayCommand RemoveAutoStartApplicationCommand { get; private set; }

		private string _CollectionRegistryKeyPath;
		public AutoStartApplication(string collectionRegistryKeyPath)
		{
			_CollectionRegistryKeyPath = collectionRegistryKeyPath;
			RemoveAutoStartApplicationCommand = new RelayCommand(RemoveAutoStartApplication);
		}

		private void RemoveAutoStartApplication()
		{
			try
			{
				var viewModel = (MainViewModel)System.Windows.Application.Current.MainWindow.DataContext;
				// The second-to-last path segment is taken as the instance name. For example,
				// X\Inst\Apps gives Inst. Any failure, such as a missing main window, is
				// swallowed.
				string instanceName = _CollectionRegistryKeyPath.Split('\\').Reverse().ElementAt(1);
				var instance = viewModel.Instances.FirstOrDefault(i => i.Name == instanceName) as Instance;
				if (instance != null)
					instance.RemoveAutoStartApplication(this);
			}
			catch { }
		}

		public static AutoStartApplication Load(RegistryKey key)
		{
			var applicationPath = key.GetValue(nameof(ApplicationPath));
			var arguments = key.GetValue(nameof(Arguments));
			var runAsSystem = key.GetValue(nameof(RunAsSystem));
			// An entry without ApplicationPath or Arguments yields null. A missing or non-integer
			// RunAsSystem value becomes false.
			if (applicationPath == null || arguments == null)
				return null;
			var runAsSystemInt = 0;
			int.TryParse(runAsSystem?.ToString(), out runAsSystemInt);
			// The collection path drops the hive segment and the entry's own segment. For example,
			// HKEY_LOCAL_MACHINE\X\Y\Entry gives X\Y with Name Entry. Name comes first in the
			// initializer, so the write-through setters that follow target that key.
			return new AutoStartApplication(string.Join("\\", key.Name.Split('\\').Skip(1).Reverse().Skip(1).Reverse())) { Name = key.Name.Split('\\').Last(), ApplicationPath = applicationPath.ToString(), Arguments = arguments.ToString(), RunAsSystem = runAsSystemInt == 0 ? false : true };
		}

		/// <summary>
		/// Writes to the given key rather than to the key derived from Name.
		/// </summary>
		public override void Save(RegistryKey key)
		{
			key.DeleteValue(nameof(ApplicationPath), false);
			key.SetValue(nameof(ApplicationPath), ApplicationPath, RegistryValueKind.String);
			key.DeleteValue(nameof(Arguments), false);
			key.SetValue(nameof(Arguments), Arguments, RegistryValueKind.String);
			key.DeleteValue(nameof(RunAsSystem), false);
			key.SetValue(nameof(RunAsSystem), RunAsSystem ? 1 : 0, RegistryValueKind.DWord);
		}
	}
}
