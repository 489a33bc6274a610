/*
 * Backs the main window by binding registry-stored settings, the service named DuoService and four
 * registry-backed lists (process patching targets, shared folders, forwarded ports, instances) to
 * properties and RelayCommands. A one-second DispatcherTimer refreshes the shared
 * ServiceController, probes the local web endpoint and re-raises every status-dependent
 * notification, so tooltips and button states follow the service within a tick. Setting properties
 * write straight to the registry in their setters; list additions append to the bound Keys
 * collection and then save, and removals drop the item before deleting its registry key. Start,
 * stop and sandbox moves run on pool threads behind a progress dialog that is shown without
 * awaiting and hidden after a fixed three-second pause. A licence change reported by
 * _PatreonClient fans out to the same dependent properties here and on every instance.
 */
using DuoManager.Dialogs;
using DuoManager.Helpers;

using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;

using ModernWpf.Controls;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace DuoManager.ViewModels
{
    partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared controller read by the properties and command predicates. ServiceController
        /// caches its Status until Refresh is called, which RefreshServiceControls does on every
        /// tick, so reads elsewhere can lag by up to a second. Reading Status throws
        /// InvalidOperationException when the service is not installed, which is why every read in
        /// this class sits inside a try.
        /// </summary>
        private ServiceController _DuoService = new ServiceController("DuoService");

        /// <summary>
        /// Ticks on the dispatcher of the thread that builds this view model; it is started in the
        /// constructor and nothing in this class stops it.
        /// </summary>
        private DispatcherTimer _DuoServicePollTimer = new DispatcherTimer();

        /// <summary>
        /// StartWithWindows reads Enabled from this wrapper and persists changes through SaveValue.
        /// </summary>
        private ServiceAutoStartViewModel _StartWithWindows = new ServiceAutoStartViewModel("DuoService");

        /// <summary>
        /// Each RegistryValueViewModel wraps one DWORD under HKLM\SOFTWARE\Duo and is given its
        /// value kind and a final numeric argument. The properties below read DWordValue and
        /// persist every set through SaveValue.
        /// </summary>
        private RegistryValueViewModel _Verbosity = new RegistryValueViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo", "Verbosity", Microsoft.Win32.RegistryValueKind.DWord, 3U);

        private RegistryValueViewModel _HostHidIsolation = new RegistryValueViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo", "HostHidIsolation", Microsoft.Win32.RegistryValueKind.DWord, 1U);

        private RegistryValueViewModel _SteamIsolation = new RegistryValueViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo", "SteamIsolation", Microsoft.Win32.RegistryValueKind.DWord, 1U);

        private RegistryValueViewModel _RestartGPUsOnSandboxShutdown = new RegistryValueViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo", "RestartGPUsOnSandboxShutdown", Microsoft.Win32.RegistryValueKind.DWord, 0U);

        private RegistryValueViewModel _Port = new RegistryValueViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo", "Port", Microsoft.Win32.RegistryValueKind.DWord, 38299U);

        /// <summary>
        /// Created in the constructor. The two sandbox wrappers take their last argument from
        /// instance properties, which C# field initializers cannot reference.
        /// </summary>
        private RegistryValueViewModel _EnableProcessPatching;

        private RegistryValueViewModel _SandboxStorage;

        private RegistryValueViewModel _SandboxMemory;

        /// <summary>
        /// Source of IsPaid. The constructor hooks its PropertyChanged event for "Licensed".
        /// </summary>
        private PatreonClient _PatreonClient = new PatreonClient();

        /// <summary>
        /// Each enumerator lists the subkeys of one key under HKLM\SOFTWARE\Duo and uses the given
        /// Load function for them. Keys is the bound ObservableCollection, SaveKeys persists it and
        /// DeleteKey removes one entry's key.
        /// </summary>
        private RegistryKeyEnumeratorViewModel _ProcessPatchingTargets = new RegistryKeyEnumeratorViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo\ProcessPatchingTargets", ProcessPatchingTarget.Load);

        private RegistryKeyEnumeratorViewModel _SharedDirectories = new RegistryKeyEnumeratorViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo\SharedDirectories", SharedDirectory.Load);

        private RegistryKeyEnumeratorViewModel _ForwardedPorts = new RegistryKeyEnumeratorViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo\ForwardedPorts", ForwardedPort.Load);

        /// <summary>
        /// CanCreateInstance reads the count of this collection: a free user may create an instance
        /// only while it is empty.
        /// </summary>
        private RegistryKeyEnumeratorViewModel _Instances = new RegistryKeyEnumeratorViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo\Instances", Instance.Load);


        /// <summary>
        /// The field initializers have already run, so every wrapper used below exists.
        /// MaximumSandboxMemory must be set before _SandboxMemory is built, because
        /// MinimumSandboxMemory caps 4 at that maximum. The commands are created before the timer
        /// starts, since each tick calls OnCanExecuteChanged on them.
        /// </summary>
        public MainViewModel()
        {
            _EnableProcessPatching = new RegistryValueViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo", "EnableProcessPatching", Microsoft.Win32.RegistryValueKind.DWord, 0U);

            // On every construction this overwrites the stored value with the result of the
            // compatibility-layer check. The wrapper has to exist first because the setter writes
            // through it.
            EnableProcessPatching = IsApplicationCompatibilityLayerInstalled();

            _SandboxStorage = new RegistryValueViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo", "SandboxStorage", Microsoft.Win32.RegistryValueKind.DWord, MinimumSandboxStorage);

            MaximumSandboxMemory = GetMaximumSandboxMemory();

            _SandboxMemory = new RegistryValueViewModel(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Duo", "SandboxMemory", Microsoft.Win32.RegistryValueKind.DWord, MinimumSandboxMemory);

            _CreateInstanceCommand = new RelayCommand(CreateInstance, CanCreateInstance);

            _StartServiceCommand = new RelayCommand(StartService, CanStartService);

            _StopServiceCommand = new RelayCommand(StopService, CanStopService);

            _OpenWebUICommand = new RelayCommand(OpenWebUI, CanOpenWebUI);

            _SetSandboxLocationCommand = new RelayCommand(SetSandboxLocation, CanSetSandboxLocation);

            _AddProcessPatchingTargetCommand = new RelayCommand(AddProcessPatchingTarget);

            _ShareFolderCommand = new RelayCommand(ShareFolder);

            _ForwardPortCommand = new RelayCommand(ForwardPort);

            _DuoServicePollTimer.Tick += RefreshServiceControls;

            _DuoServicePollTimer.Interval = TimeSpan.FromSeconds(1.0);

            _DuoServicePollTimer.Start();

            // Reacts only to a "Licensed" change. It re-raises each property here and on each
            // instance that depends on IsPaid, and it re-evaluates CreateInstanceCommand, whose
            // CanExecute also checks IsPaid.
            _PatreonClient.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName!="Licensed")
                {
                    return;
                }

                OnPropertyChanged("IsPaid");

                OnPropertyChanged("CreateInstanceCommandToolTip");

                OnPropertyChanged("SuperSamplingFactorToolTip");

                OnPropertyChanged("ForceSDRToolTip");

                OnPropertyChanged("SandboxSupported");

                OnPropertyChanged("SandboxedToolTip");

                OnPropertyChanged("SDRWhiteLevelToolTip");

                CreateInstanceCommand.OnCanExecuteChanged();

                // The foreach casts each RegistryKeyViewModel in Instances to Instance, so every
                // entry has to be an Instance.
                foreach (Instance instance in Instances)
                {
                    instance.OnPropertyChanged("IsPaid");

                    instance.OnPropertyChanged("SandboxSupported");

                    instance.OnPropertyChanged("SuperSamplingFactorToolTip");

                    instance.OnPropertyChanged("ForceSDRToolTip");

                    instance.OnPropertyChanged("SandboxedToolTip");

                    instance.OnPropertyChanged("SDRWhiteLevelToolTip");
                }
            };
        }


        public string VersionNumber
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                return $"{version.Major}.{version.Minor}.{version.Build}";
            }
        }

        /// <summary>
        /// Reads CurrentBuildNumber and CurrentBuild from the 64-bit registry view and returns the
        /// larger parsed value, so one missing or non-numeric entry is covered by the other. If the
        /// key or both values are absent or unparsable, the result is 0, which fails the 22631
        /// checks in SandboxedToolTip and SandboxSupported. The registry is read again on every
        /// get.
        /// </summary>
        public uint OSBuildNumber
        {
            get
            {
                uint CurrentBuildNumber = 0U;

                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    if (hklm != null)
                    {
                        using (RegistryKey hklm_CurrentVersion = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false))
                        {
                            if (hklm_CurrentVersion != null)
                            {
                                Object CurrentBuildNumberObject = hklm_CurrentVersion.GetValue("CurrentBuildNumber");

                                Object CurrentBuildObject = hklm_CurrentVersion.GetValue("CurrentBuild");

                                uint CurrentBuild = 0U;

                                if (CurrentBuildNumberObject != null)
                                {
                                    // TryParse leaves 0 in the out variable when it fails, so a
                                    // bad value behaves like a missing one.
                                    UInt32.TryParse(CurrentBuildNumberObject.ToString(), out CurrentBuildNumber);
                                }

                                if (CurrentBuildObject != null)
                                {
                                    UInt32.TryParse(CurrentBuildObject.ToString(), out CurrentBuild);
                                }

                                // For example, "22631" and "22631" give 22631, and "abc" and
                                // "22000" give 22000.
                                CurrentBuildNumber = Math.Max(CurrentBuildNumber, CurrentBuild);
                            }
                        }
                    }
                }

                return CurrentBuildNumber;
            }
        }

        private RelayCommand _CreateInstanceCommand;

        public RelayCommand CreateInstanceCommand
        {
            get
            {
                return _CreateInstanceCommand;
            }

            private set
            {
                _CreateInstanceCommand = value;
            }
        }

        /// <summary>
        /// Asks for a name, then adds an enabled instance with a scale and supersampling factor of
        /// 100, a random port and the first graphics adapter, and saves it to the registry at once.
        /// Cancelling the dialog changes nothing. CanExecute is not raised here; the next timer
        /// tick re-evaluates it, so a free user's button disables within a second of adding the
        /// first instance.
        /// </summary>
        async private void CreateInstance()
        {
            try
            {
                NewInstanceDialog dialog = new NewInstanceDialog();

                dialog.Owner = Application.Current.MainWindow;

                if (await dialog.ShowAsync()==ContentDialogResult.Primary)
                {
                    Instance newInstance = new Instance();

                    // The name is used as typed, and it also becomes the DisplayName.
                    newInstance.Name = dialog.InstanceNameTextBox.Text;

                    newInstance.DisplayName = newInstance.Name;

                    newInstance.Enabled = true;

                    newInstance.ScaleFactor = 100;

                    newInstance.SuperSamplingFactor = 100;

                    // Random.Next excludes its upper bound, so the port falls between 10000 and
                    // 65534.
                    newInstance.Port = (new Random()).Next(10000, 65535);

                    // With no adapter listed the render adapter stays unset.
                    newInstance.RenderAdapter = newInstance.AvailableGraphicsAdapters.FirstOrDefault()?.Description;

                    _Instances.Keys.Add(newInstance);

                    // Persists the whole collection, including the new entry.
                    _Instances.SaveKeys();

                    OnPropertyChanged("CreateInstanceCommandToolTip");
                }
            }
            catch (InvalidOperationException)
            {
                //suppress dialog sharing violation exception
            }
        }

        /// <summary>
        /// Returns false while the service is running or start-pending. Otherwise only the first
        /// instance is free: with Count 1 and IsPaid false the result is false, and with Count 0 it
        /// is true.
        /// </summary>
        private bool CanCreateInstance()
        {
            return !IsServiceRunning && (Instances.Count==0 || IsPaid);
        }

        /// <summary>
        /// StartPending counts as running, so configuration edits are blocked from the moment a
        /// start begins. Any failure to read the status, such as the service not being installed,
        /// reads as not running.
        /// </summary>
        public bool IsServiceRunning
        {
            get
            {
                try
                {
                    return _DuoService.Status==ServiceControllerStatus.Running || _DuoService.Status==ServiceControllerStatus.StartPending;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Timer tick handler, run once a second on the dispatcher. Refresh drops the cached status
        /// so the checks below, and every property that reads _DuoService, see the current state.
        /// The web endpoint is probed only while the service is Running; any other state or an
        /// error marks it offline. Afterwards every status-dependent tooltip and command state is
        /// re-raised, here and on each instance, whether or not anything changed.
        /// </summary>
        private void RefreshServiceControls(object sender, EventArgs e)
        {
            lock (_DuoServicePollTimer)
            {
                try
                {
                    _DuoService.Refresh();

                    if (_DuoService.Status==ServiceControllerStatus.Running)
                    {
                        // UpdateWebUIStatus is async void and returns at its first await, so
                        // WebUIOnline is set later, after this handler has finished.
                        UpdateWebUIStatus(sender, e);
                    }
                    else
                    {
                        WebUIOnline = false;
                    }
                }
                catch
                {
                    WebUIOnline = false;
                }

                OnPropertyChanged("IsServiceRunning");

                OnPropertyChanged("CreateInstanceCommandToolTip");

                OnPropertyChanged("SuperSamplingFactorToolTip");

                OnPropertyChanged("ForceSDRToolTip");

                OnPropertyChanged("StartServiceButtonText");

                OnPropertyChanged("StartServiceCommandToolTip");

                OnPropertyChanged("StopServiceCommandToolTip");

                OnPropertyChanged("SandboxedToolTip");

                OnPropertyChanged("SDRWhiteLevelToolTip");

                _CreateInstanceCommand.OnCanExecuteChanged();

                _StartServiceCommand.OnCanExecuteChanged();

                _StopServiceCommand.OnCanExecuteChanged();

                _SetSandboxLocationCommand.OnCanExecuteChanged();

                foreach (Instance instance in Instances)
                {
                    instance.DeleteInstanceCommand.OnCanExecuteChanged();

                    instance.OnPropertyChanged("DeleteInstanceCommandToolTip");

                    instance.OnPropertyChanged("TestUserCredentialsCommandToolTip");

                    instance.OnPropertyChanged("SandboxedToolTip");

                    instance.OnPropertyChanged("SuperSamplingFactorToolTip");

                    instance.OnPropertyChanged("ForceSDRToolTip");

                    instance.OnPropertyChanged("SDRWhiteLevelToolTip");

                    instance.OnPropertyChanged("IsServiceRunning");
                }
            }
        }

        /// <summary>
        /// Follows IsServiceRunning, so StartPending also shows "Restart", although CanStartService
        /// disables the button in that state.
        /// </summary>
        public string StartServiceButtonText
        {
            get
            {
                if (IsServiceRunning)
                {
                    return "Restart";
                }

                return "Start";
            }
        }

        private RelayCommand _StartServiceCommand;

        public RelayCommand StartServiceCommand
        {
            get
            {
                return _StartServiceCommand;
            }

            private set
            {
                _StartServiceCommand = value;
            }
        }

        /// <summary>
        /// Each tooltip getter returns the first blocking reason in a fixed order, or null for no
        /// tooltip. The running-service check comes first, so a free user who already has an
        /// instance sees the service message while the service runs.
        /// </summary>
        public string CreateInstanceCommandToolTip
        {
            get
            {
                if (IsServiceRunning)
                {
                    return "Configuration changes blocked by running service";
                }

                if (!IsPaid && Instances.Count!=0)
                {
                    return "Free users are limited to one instance";
                }

                return null;
            }
        }

        /// <summary>
        /// Uses the same order, with the licence as the only condition after the service check.
        /// </summary>
        public string SuperSamplingFactorToolTip
        {
            get
            {
                if (IsServiceRunning)
                {
                    return "Configuration changes blocked by running service";
                }

                if (!IsPaid)
                {
                    return "Free users don't have access to supersampling";
                }

                return null;
            }
        }

        public string ForceSDRToolTip
        {
            get
            {
                if (IsServiceRunning)
                {
                    return "Configuration changes blocked by running service";
                }

                if (!IsPaid)
                {
                    return "Free users can't alter the virtual monitor image format";
                }

                return null;
            }
        }

        /// <summary>
        /// Reasons in priority order: running service, OS build below 22631, VirtualMachinePlatform
        /// disabled, then licence. Each get queries the build number and the feature state afresh.
        /// </summary>
        public string SandboxedToolTip
        {
            get
            {
                if (IsServiceRunning)
                {
                    return "Configuration changes blocked by running service";
                }

                if (OSBuildNumber<22631)
                {
                    return "Duo only supports sandboxing on Windows 11 23H2+";
                }

                if (!DismFeatureChecker.IsFeatureEnabled("VirtualMachinePlatform"))
                {
                    return "The VirtualMachinePlatform feature has been disabled";
                }

                if (!IsPaid)
                {
                    return "Free users don't have access to sandboxed instances";
                }

                return null;
            }
        }

        /// <summary>
        /// Non-null only in pending states, which mirrors CanStartService. A failure to read the
        /// status gives no tooltip even though the command is then disabled.
        /// </summary>
        public string StartServiceCommandToolTip
        {
            get
            {
                try
                {
                    if (_DuoService.Status!=ServiceControllerStatus.Running && _DuoService.Status!=ServiceControllerStatus.Stopped)
                    {
                        return "Service is in-between states";
                    }
                }
                catch
                {
                }

                return null;
            }
        }

        public string SDRWhiteLevelToolTip
        {
            get
            {
                if (IsServiceRunning)
                {
                    return "Configuration changes blocked by running service";
                }

                if (!IsPaid)
                {
                    return "Free users can't adjust SDR white level";
                }

                return null;
            }
        }

        /// <summary>
        /// Restarts a running service by requesting /restart from its own HTTP endpoint; otherwise
        /// it starts the service through the service manager and waits up to 10 seconds for
        /// Running. The work uses its own ServiceController on a pool thread rather than the shared
        /// _DuoService, which the timer refreshes on the dispatcher. Every error is swallowed, so a
        /// failure shows only through the status the timer reports afterwards.
        /// </summary>
        async private void StartService()
        {
            try
            {
                ProgressRingDialog dialog = new ProgressRingDialog();

                dialog.Owner = Application.Current.MainWindow;

                // Reads the cached status, which can lag by a tick. The worker below decides
                // between restart and start from a fresh controller.
                dialog.Title = _DuoService.Status==ServiceControllerStatus.Running ? "Restarting Duo..." : "Starting Duo...";

                // Not awaited, so the dialog stays open while the work runs, and Hide closes it at
                // the end.
                dialog.ShowAsync();

                await Task.Run(() =>
                {
                    using (ServiceController sc = new ServiceController("DuoService"))
                    {
                        try
                        {
                            if (sc.Status==ServiceControllerStatus.Running)
                            {
                                using (HttpClient httpClient = new HttpClient())
                                {
                                    try
                                    {
                                        // Wait blocks this pool thread until the request finishes.
                                        // A failed request is ignored, and the code still goes on
                                        // to the Running check below.
                                        httpClient.GetAsync($"http://127.0.0.1:{this.Port}/restart").Wait();
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            else
                            {
                                sc.Start();
                            }
                        }
                        catch
                        {

                        }

                        try
                        {
                            sc.Refresh();

                            // After a restart request the status may still read Running, in which
                            // case the wait is skipped.
                            if (sc.Status!=ServiceControllerStatus.Running)
                            {
                                // WaitForStatus throws a TimeoutException after 10 seconds, and
                                // the catch absorbs it.
                                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10.0));
                            }
                        }
                        catch
                        {
                        }
                    }
                });

                // A fixed three-second pause before hiding the dialog, applied whether or not the
                // work succeeded. The dispatcher is free during the await, so timer ticks keep
                // updating the controls underneath.
                await Task.Delay(3000);

                dialog.Hide();
            }
            catch (InvalidOperationException)
            {
                //suppress dialog sharing violation exception
            }
        }

        /// <summary>
        /// Enabled only in the two settled states; pending states and read errors disable both
        /// start and restart.
        /// </summary>
        private bool CanStartService()
        {
            try
            {
                return _DuoService.Status==ServiceControllerStatus.Running || _DuoService.Status==ServiceControllerStatus.Stopped;
            }
            catch
            {
                return false;
            }
        }

        private RelayCommand _StopServiceCommand;

        public RelayCommand StopServiceCommand
        {
            get
            {
                return _StopServiceCommand;
            }

            private set
            {
                _StopServiceCommand = value;
            }
        }

        public string StopServiceCommandToolTip
        {
            get
            {
                try
                {
                    // Any state other than Running, including StartPending, shows this message.
                    if (_DuoService.Status!=ServiceControllerStatus.Running)
                    {
                        return "Service isn't running";
                    }
                }
                catch
                {
                }

                return null;
            }
        }

        public string WebUICommandToolTip
        {
            get
            {
                if (!WebUIOnline)
                {
                    return "Service isn't running";
                }

                return null;
            }
        }

        private RelayCommand _OpenWebUICommand;

        public RelayCommand OpenWebUICommand
        {
            get
            {
                return _OpenWebUICommand;
            }

            private set
            {
                _OpenWebUICommand = value;
            }
        }

        /// <summary>
        /// Stops the service unless it is already Stopped, then waits with no timeout for Stopped,
        /// on a pool thread with its own controller. Errors are swallowed, so the progress dialog
        /// stays up until that wait ends and then for three more seconds.
        /// </summary>
        async private void StopService()
        {
            try
            {
                ProgressRingDialog dialog = new ProgressRingDialog();

                dialog.Owner = Application.Current.MainWindow;

                dialog.Title = "Stopping Duo...";

                dialog.ShowAsync();

                await Task.Run(() =>
                {
                    using (ServiceController sc = new ServiceController("DuoService"))
                    {
                        try
                        {
                            if (sc.Status!=ServiceControllerStatus.Stopped)
                            {
                                sc.Stop();

                                sc.WaitForStatus(ServiceControllerStatus.Stopped);
                            }
                        }
                        catch
                        {
                        }
                    }
                });

                await Task.Delay(3000);

                dialog.Hide();
            }
            catch (InvalidOperationException)
            {
                //suppress dialog sharing violation exception
            }
        }

        /// <summary>
        /// Only Running enables stop. StartPending does not, even though IsServiceRunning counts it
        /// as running.
        /// </summary>
        private bool CanStopService()
        {
            try
            {
                return _DuoService.Status==ServiceControllerStatus.Running;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each setter in this block writes to the registry immediately through SaveValue before
        /// raising PropertyChanged, so every binding update is a persisted change.
        /// </summary>
        public bool StartWithWindows
        {
            get
            {
                return _StartWithWindows.Enabled;
            }

            set
            {
                _StartWithWindows.Enabled = value;

                _StartWithWindows.SaveValue();

                OnPropertyChanged("StartWithWindows");
            }
        }

        /// <summary>
        /// Clamps to 4 in both directions: a stored 7 reads as 4, and setting 9 stores 4. The type
        /// is unsigned, so there is no lower bound to check.
        /// </summary>
        public uint Verbosity
        {
            get
            {
                return (_Verbosity.DWordValue>4) ? 4U : _Verbosity.DWordValue;
            }

            set
            {
                _Verbosity.DWordValue = (value>4) ? 4U : value;

                _Verbosity.SaveValue();

                OnPropertyChanged("Verbosity");
            }
        }

        /// <summary>
        /// Any non-zero DWORD reads as true, and writes store exactly 1 or 0; the three flags below
        /// work the same way.
        /// </summary>
        public bool HostHidIsolation
        {
            get
            {
                return _HostHidIsolation.DWordValue!=0;
            }

            set
            {
                _HostHidIsolation.DWordValue = (value ? 1U : 0U);

                _HostHidIsolation.SaveValue();

                OnPropertyChanged("HostHidIsolation");
            }
        }

        public bool SteamIsolation
        {
            get
            {
                return _SteamIsolation.DWordValue!=0;
            }

            set
            {
                _SteamIsolation.DWordValue = (value ? 1U : 0U);

                _SteamIsolation.SaveValue();

                OnPropertyChanged("SteamIsolation");
            }
        }

        public bool EnableProcessPatching
        {
            get
            {
                return _EnableProcessPatching.DWordValue!=0;
            }

            set
            {
                _EnableProcessPatching.DWordValue = (value ? 1U : 0U);

                _EnableProcessPatching.SaveValue();

                OnPropertyChanged("EnableProcessPatching");
            }
        }

        public bool RestartGPUsOnSandboxShutdown
        {
            get
            {
                return _RestartGPUsOnSandboxShutdown.DWordValue!=0;
            }

            set
            {
                _RestartGPUsOnSandboxShutdown.DWordValue = (value ? 1U : 0U);

                _RestartGPUsOnSandboxShutdown.SaveValue();

                OnPropertyChanged("RestartGPUsOnSandboxShutdown");
            }
        }

        /// <summary>
        /// Stored as given, with no range check in this setter.
        /// </summary>
        public uint Port
        {
            get
            {
                return _Port.DWordValue;
            }

            set
            {
                _Port.DWordValue = value;

                _Port.SaveValue();

                OnPropertyChanged("Port");
            }
        }

        /// <summary>
        /// The setter does not clamp. MinimumSandboxStorage and MaximumSandboxStorage (40 and 512)
        /// are exposed separately and are not enforced here.
        /// </summary>
        public uint SandboxStorage
        {
            get
            {
                return _SandboxStorage.DWordValue;
            }

            set
            {
                _SandboxStorage.DWordValue = value;

                _SandboxStorage.SaveValue();

                OnPropertyChanged("SandboxStorage");
            }
        }

        public uint MinimumSandboxStorage
        {
            get
            {
                return 40U;
            }
        }

        public uint MaximumSandboxStorage
        {
            get
            {
                return 512U;
            }
        }

        /// <summary>
        /// Not clamped either. The bounds come from MinimumSandboxMemory and MaximumSandboxMemory.
        /// </summary>
        public uint SandboxMemory
        {
            get
            {
                return _SandboxMemory.DWordValue;
            }

            set
            {
                _SandboxMemory.DWordValue = value;

                _SandboxMemory.SaveValue();

                OnPropertyChanged("SandboxMemory");
            }
        }

        /// <summary>
        /// Normally 4. On a machine whose rounded-up memory is under 4 GiB, the minimum drops to
        /// that total (3 GiB gives 3), which keeps the minimum at or below the maximum.
        /// </summary>
        public uint MinimumSandboxMemory
        {
            get
            {
                return Math.Min(4U, MaximumSandboxMemory);
            }
        }

        /// <summary>
        /// Rounds total physical memory up to whole GiB by adding one GiB minus one byte before
        /// shifting right by 30: exactly 8 GiB gives 8, and 8 GiB plus one byte gives 9. It is
        /// called once, from the constructor.
        /// </summary>
        private uint GetMaximumSandboxMemory()
        {
            ComputerInfo Info = new ComputerInfo();

            const uint OneGiB = 1U << 30;

            ulong BytesOfPhysicalMemory = Info.TotalPhysicalMemory;

            return (uint)((BytesOfPhysicalMemory+OneGiB-1) >> 30);
        }

        /// <summary>
        /// Set once by the constructor from GetMaximumSandboxMemory.
        /// </summary>
        public uint MaximumSandboxMemory
        {
            get;

            private set;
        }

        public PatreonClient PatreonClient
        {
            get
            {
                return _PatreonClient;
            }
        }

        /// <summary>
        /// Read live from the client. Changes reach the bindings through the "Licensed" handler in
        /// the constructor.
        /// </summary>
        public bool IsPaid
        {
            get
            {
                return PatreonClient.Licensed;
            }
        }

        /// <summary>
        /// The same conditions as SandboxedToolTip without the running-service check;
        /// CanSetSandboxLocation combines it with that check.
        /// </summary>
        public bool SandboxSupported
        {
            get
            {
                return IsPaid && (OSBuildNumber>=22631) && DismFeatureChecker.IsFeatureEnabled("VirtualMachinePlatform");
            }
        }

        public ObservableCollection<RegistryKeyViewModel> ProcessPatchingTargets
        {
            get
            {
                return _ProcessPatchingTargets.Keys;
            }
        }

        private RelayCommand _AddProcessPatchingTargetCommand;

        public RelayCommand AddProcessPatchingTargetCommand
        {
            get
            {
                return _AddProcessPatchingTargetCommand;
            }

            private set
            {
                _AddProcessPatchingTargetCommand = value;
            }
        }

        /// <summary>
        /// Lets the user pick one or more existing .exe files and adds one target per file, keyed
        /// by ProcessPatchingTarget.HashKeyName of its full path. A file whose hashed key already
        /// exists (compared case-insensitively) is skipped. Each new target joins Keys before the
        /// next file is checked, so duplicates within one selection are skipped too.
        /// </summary>
        private void AddProcessPatchingTarget()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            dialog.Title = "Add Applications";

            dialog.Multiselect = true;

            dialog.CheckFileExists = true;

            dialog.Filter = "Executable Files (*.exe)|*.exe";

            // ShowDialog returns bool?, and a null result is treated like cancel.
            if (dialog.ShowDialog()??false)
            {
                foreach (string imagePath in dialog.FileNames)
                {
                    string imagePathHash = ProcessPatchingTarget.HashKeyName(imagePath);

                    bool exists = (from existing in _ProcessPatchingTargets.Keys.OfType<ProcessPatchingTarget>() where String.Compare(existing.Name, imagePathHash, true)==0 select existing).Any();

                    if (!exists)
                    {
                        ProcessPatchingTarget target = new ProcessPatchingTarget();

                        target.Name = imagePathHash;

                        target.ImagePath = imagePath;

                        _ProcessPatchingTargets.Keys.Add(target);
                    }
                }

                // Runs once after the loop, even when every chosen file was skipped.
                _ProcessPatchingTargets.SaveKeys();
            }
        }

        /// <summary>
        /// Removes the item from the bound collection first, then deletes its registry key;
        /// UnshareFolder, UnforwardPort and DeleteInstance follow the same order.
        /// </summary>
        internal void RemoveProcessPatchingTarget(ProcessPatchingTarget processPatchingTarget)
        {
            _ProcessPatchingTargets.Keys.Remove(processPatchingTarget);

            _ProcessPatchingTargets.DeleteKey(processPatchingTarget);
        }

        public ObservableCollection<RegistryKeyViewModel> SharedDirectories
        {
            get
            {
                return _SharedDirectories.Keys;
            }
        }

        private RelayCommand _ShareFolderCommand;

        public RelayCommand ShareFolderCommand
        {
            get
            {
                return _ShareFolderCommand;
            }

            private set
            {
                _ShareFolderCommand = value;
            }
        }

        /// <summary>
        /// Accepts only drive-letter paths of the form X:\..., so a null from a cancelled or failed
        /// picker, UNC paths and anything shorter than three characters are ignored. Each share
        /// gets a fresh GUID key name and starts read-only.
        /// </summary>
        private void ShareFolder()
        {
            string folderPath = OpenFolderDialog("Share Folder", "Share Folder");

            if (folderPath!=null && folderPath.Length>2 && folderPath[1]==':' && folderPath[2]=='\\')
            {
                SharedDirectory directory = new SharedDirectory();

                directory.Name = Guid.NewGuid().ToString();

                directory.HostDirectory = folderPath;

                // Trailing backslashes are trimmed: "D:\Data\" maps to "D:\Data", and a drive root
                // such as "D:\" becomes "D:".
                directory.SandboxDirectory = folderPath.TrimEnd('\\');

                // Only the root of C: is redirected, and the match is case-insensitive. "C:\"
                // trims to "C:" and becomes C:\HostDrive, while "C:\Games" keeps its own path.
                if (String.Compare(directory.SandboxDirectory, "C:", true)==0)
                {
                    directory.SandboxDirectory = @"C:\HostDrive";
                }

                directory.Writable = false;

                _SharedDirectories.Keys.Add(directory);

                _SharedDirectories.SaveKeys();
            }
        }

        internal void UnshareFolder(SharedDirectory sharedDirectory)
        {
            _SharedDirectories.Keys.Remove(sharedDirectory);

            _SharedDirectories.DeleteKey(sharedDirectory);
        }


        private RelayCommand _SetSandboxLocationCommand;

        public RelayCommand SetSandboxLocationCommand
        {
            get
            {
                return _SetSandboxLocationCommand;
            }

            private set
            {
                _SetSandboxLocationCommand = value;
            }
        }

        /// <summary>
        /// Moves the sandbox image files to a folder the user picks. The current location defaults
        /// to C:\Program Files\Duo\config\sandbox and is replaced by a non-empty string value of
        /// SandboxStorageLocation under HKLM\SOFTWARE\Duo.
        /// </summary>
        async private void SetSandboxLocation()
        {
            try
            {
                string currentStorageLocation = @"C:\Program Files\Duo\config\sandbox";

                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey hklmDuo = hklm.OpenSubKey(@"SOFTWARE\Duo"))
                    {
                        if (hklmDuo!=null)
                        {
                            // A value of another registry kind fails the as-cast and leaves the
                            // default in place.
                            string maybeCurrentStorageLocation = hklmDuo.GetValue("SandboxStorageLocation", currentStorageLocation) as String;

                            if (maybeCurrentStorageLocation!=null && maybeCurrentStorageLocation.Length>0)
                            {
                                currentStorageLocation = maybeCurrentStorageLocation;
                            }
                        }
                    }
                }

                string newStorageLocation = OpenFolderDialog("Set Storage Location", "Set Storage Location");

                // Proceeds only for a drive-letter path that differs from the current one. The
                // comparison is textual and case-insensitive, so "D:\sandbox" and "d:\SANDBOX"
                // count as the same place.
                if (newStorageLocation!=null && newStorageLocation.Length>2 && newStorageLocation[1]==':' && newStorageLocation[2]=='\\' && String.Compare(currentStorageLocation, newStorageLocation, true)!=0)
                {
                    // The four files a move handles, as source and destination pairs. Missing
                    // sources are skipped without counting as failures, so a location that holds
                    // only sandbox.vhdx copies just that file.
                    var targetStorage = new Dictionary<string, string>()
                    {
                        { Path.Combine(currentStorageLocation, "install.wim"), Path.Combine(newStorageLocation, "install.wim") },
                        { Path.Combine(currentStorageLocation, "language.cab"), Path.Combine(newStorageLocation, "language.cab") },
                        { Path.Combine(currentStorageLocation, "zygote.vhdx"), Path.Combine(newStorageLocation, "zygote.vhdx") },
                        { Path.Combine(currentStorageLocation, "sandbox.vhdx"), Path.Combine(newStorageLocation, "sandbox.vhdx") },
                    };

                    ProgressRingDialog dialog = new ProgressRingDialog();

                    dialog.Owner = Application.Current.MainWindow;

                    dialog.Title = "Moving Sandbox";

                    dialog.ShowAsync();

                    // Copies first and commits after: the registry is switched and the sources are
                    // deleted only when every present source has copied. If any copy fails, each
                    // listed file found at the destination is deleted and the registry keeps the
                    // old location.
                    await Task.Run(() =>
                    {
                        bool allFilesCopied = true;

                        foreach (var file in targetStorage)
                        {
                            if (File.Exists(file.Key))
                            {
                                try
                                {
                                    // Creates the destination folder if needed, and File.Copy
                                    // overwrites any file already there.
                                    Directory.CreateDirectory(Path.GetDirectoryName(file.Value));

                                    File.Copy(file.Key, file.Value, true);
                                }
                                catch
                                {
                                    allFilesCopied = false;
                                }
                            }
                        }

                        if (allFilesCopied)
                        {
                            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                            {
                                using (RegistryKey hklmDuo = hklm.CreateSubKey(@"SOFTWARE\Duo"))
                                {
                                    if (hklmDuo!=null)
                                    {
                                        hklmDuo.DeleteValue("SandboxStorageLocation", false);

                                        hklmDuo.SetValue("SandboxStorageLocation", newStorageLocation, Microsoft.Win32.RegistryValueKind.String);
                                    }
                                }
                            }

                            foreach (var file in targetStorage)
                            {
                                // A failed source deletion is ignored, so an old copy can remain
                                // after a successful move.
                                if (File.Exists(file.Key))
                                {
                                    try
                                    {
                                        File.Delete(file.Key);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (var file in targetStorage)
                            {
                                if (File.Exists(file.Value))
                                {
                                    try
                                    {
                                        File.Delete(file.Value);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    });

                    await Task.Delay(3000);

                    dialog.Hide();
                }
            }
            catch (InvalidOperationException)
            {
                //suppress dialog sharing violation exception
            }
        }

        /// <summary>
        /// Blocked while the service runs, and also whenever SandboxSupported is false.
        /// </summary>
        private bool CanSetSandboxLocation()
        {
            return !IsServiceRunning && SandboxSupported;
        }


        public ObservableCollection<RegistryKeyViewModel> ForwardedPorts
        {
            get
            {
                return _ForwardedPorts.Keys;
            }
        }

        private RelayCommand _ForwardPortCommand;

        public RelayCommand ForwardPortCommand
        {
            get
            {
                return _ForwardPortCommand;
            }

            private set
            {
                _ForwardPortCommand = value;
            }
        }

        /// <summary>
        /// Adds a forwarded port under a fresh GUID key name, using the dialog's description,
        /// protocol, host port and sandbox port as returned, then saves the collection.
        /// </summary>
        async private void ForwardPort()
        {
            try
            {
                ForwardPortDialog dialog = new ForwardPortDialog();

                dialog.Owner = Application.Current.MainWindow;

                if (await dialog.ShowAsync()==ContentDialogResult.Primary)
                {
                    ForwardedPort port = new ForwardedPort();

                    port.Name = Guid.NewGuid().ToString();

                    port.Description = dialog.Description;

                    port.Protocol = dialog.Protocol;

                    port.HostPort = dialog.HostPort;

                    port.SandboxPort = dialog.SandboxPort;

                    _ForwardedPorts.Keys.Add(port);

                    _ForwardedPorts.SaveKeys();
                }
            }
            catch (InvalidOperationException)
            {
                //suppress dialog sharing violation exception
            }
        }

        internal void UnforwardPort(ForwardedPort forwardedPort)
        {
            _ForwardedPorts.Keys.Remove(forwardedPort);

            _ForwardedPorts.DeleteKey(forwardedPort);
        }


        /// <summary>
        /// Declares the shell file dialog's COM interface in vtable order; for an IUnknown-based
        /// ComImport interface, each method's position decides which slot it calls. The
        /// parameterless entries only hold positions so that Show, SetOptions, SetTitle,
        /// SetOkButtonLabel and GetResult reach the right slots. Removing or reordering any entry
        /// would send later calls to the wrong method.
        /// </summary>
        [ComImport]
        [Guid("42F85136-DB7E-439C-85F1-E4075D135FC8")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileDialog
        {
            void Show(IntPtr parent);
            void SetFileTypes();
            void SetFileTypeIndex();
            void GetFileTypeIndex();
            void Advise();
            void Unadvise();
            void SetOptions(uint options);
            void GetOptions(out uint options);
            void SetDefaultFolder();
            void SetFolder(IntPtr psi);
            void GetFolder();
            void GetCurrentSelection();
            void SetFileName();
            void GetFileName();
            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string title);
            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string title);
            void SetFileNameLabel();
            void GetResult(out IShellItem psi);
            void AddPlace();
            void SetDefaultExtension();
            void Close();
            void SetClientGuid();
            void ClearClientData();
            void SetFilter();
        }

        /// <summary>
        /// Follows the same vtable-order rule. Only GetDisplayName is called.
        /// </summary>
        [ComImport]
        [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            void BindToHandler();
            void GetParent();
            void GetDisplayName(uint sigdnName, out IntPtr ppszName);
            void GetAttributes();
            void Compare();
        }
        /// <summary>
        /// FOS_PICKFOLDERS turns the open dialog into a folder picker, and SIGDN_FILESYSPATH asks
        /// GetDisplayName for a file-system path.
        /// </summary>
        private const uint FOS_PICKFOLDERS = 0x00000020;
        private const uint SIGDN_FILESYSPATH = 0x80058000;

        /// <summary>
        /// Shows the shell folder picker owned by the main window and returns the chosen path, or
        /// null if anything fails. On cancel, Show returns a failure HRESULT that interop raises as
        /// an exception, and the catch maps it to null; an item with no file-system path fails in
        /// GetDisplayName the same way.
        /// </summary>
        public static string OpenFolderDialog(string title, string okButtonLabel)
        {
            IFileDialog dialog = (IFileDialog)new FileOpenDialog();

            // Replaces the dialog's options with FOS_PICKFOLDERS alone rather than adding to the
            // current ones.
            dialog.SetOptions(FOS_PICKFOLDERS);

            if (title!=null)
            {
                dialog.SetTitle(title);
            }

            if (okButtonLabel!=null)
            {
                dialog.SetOkButtonLabel(okButtonLabel);
            }

            IntPtr owner = new WindowInteropHelper(Application.Current.MainWindow).Handle;

            try
            {
                dialog.Show(owner);

                dialog.GetResult(out IShellItem item);

                item.GetDisplayName(SIGDN_FILESYSPATH, out IntPtr ptr);

                string folder = Marshal.PtrToStringUni(ptr);

                // GetDisplayName allocates the string with the COM task allocator, so it is freed
                // here once it has been copied into a managed string.
                Marshal.FreeCoTaskMem(ptr);

                return folder;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Bound list of instances. CanCreateInstance reads its count, and the licence and timer
        /// handlers walk it to notify each instance.
        /// </summary>
        public ObservableCollection<RegistryKeyViewModel> Instances
        {
            get
            {
                return _Instances.Keys;
            }
        }

        /// <summary>
        /// Asks for confirmation in a dialog built in code, then removes the instance from the
        /// collection and deletes its registry key. Only the tooltip is raised here;
        /// CreateInstanceCommand's state catches up on the next timer tick.
        /// </summary>
        async internal void DeleteInstance(Instance instance)
        {
            try
            {
                ConfirmationDialog dialog = new ConfirmationDialog();

                dialog.Owner = Application.Current.MainWindow;

                dialog.Title = "Deleting " + instance.Name;

                dialog.PrimaryButtonContent = "Delete";

                SimpleStackPanel panel = new SimpleStackPanel();

                panel.Children.Add(new System.Windows.Controls.TextBlock() { Text = "Are you sure you wish to delete this instance?", VerticalAlignment=VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 5) });

                panel.Children.Add(new System.Windows.Controls.TextBlock() { Text = "This action is irreversible!", FontWeight = FontWeights.Bold, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red), VerticalAlignment=VerticalAlignment.Center });

                dialog.Content = panel;

                if (await dialog.ShowAsync()==ContentDialogResult.Primary)
                {
                    _Instances.Keys.Remove(instance);

                    _Instances.DeleteKey(instance);

                    OnPropertyChanged("CreateInstanceCommandToolTip");
                }
            }
            catch (InvalidOperationException)
            {
                //suppress dialog sharing violation exception
            }
        }

        /// <summary>
        /// Starts open.
        /// </summary>
        private bool _IsPaneOpen = true;

        public bool IsPaneOpen
        {
            get
            {
                return _IsPaneOpen;
            }

            set
            {
                _IsPaneOpen = value;

                OnPropertyChanged("IsPaneOpen");

                // Each instance recomputes IconMargin when the pane opens or closes.
                foreach (RegistryKeyViewModel instance in this.Instances)
                {
                    instance.OnPropertyChanged("IconMargin");
                }
            }
        }

        /// <summary>
        /// Maintained by the timer path: true after any HTTP response from the local port, false
        /// otherwise.
        /// </summary>
        private bool _WebUIOnline = false;

        public bool WebUIOnline
        {
            get
            {
                return _WebUIOnline;
            }

            // Raises the tooltip and OpenWebUICommand state together, so the Open button follows
            // every probe; it raises them even when the value is unchanged.
            set
            {
                _WebUIOnline = value;

                OnPropertyChanged("WebUIOnline");

                OnPropertyChanged("WebUICommandToolTip");

                OpenWebUICommand.OnCanExecuteChanged();
            }
        }

        public async void UpdateWebUIStatus(object sender, EventArgs e)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    await httpClient.GetAsync($"http://127.0.0.1:{Port}");

                    WebUIOnline = true;
                }
                catch
                {
                    WebUIOnline = false;
                }
            }
        }

        /// <summary>
        /// Launches the URL through Process.Start and ignores any failure to launch. The command is
        /// disabled anyway while WebUIOnline is false.
        /// </summary>
        private void OpenWebUI()
        {
            try
            {
                Process.Start($"http://127.0.0.1:{this.Port}");
            }
            catch
            {

            }
        }

        private bool CanOpenWebUI()
        {
            return WebUIOnline;
        }

        /// <summary>
        /// Returns true only when all three files exist and the machine-wide __COMPAT_LAYER
        /// environment value lists LoadAppHelp as one of its space-separated tokens. The files are
        /// AcRes.dll in both the System and SystemX86 folders, plus the database under
        /// apppatch\CustomSDB. Any missing file, key or value gives false.
        /// </summary>
        private bool IsApplicationCompatibilityLayerInstalled()
        {
            // shim file exists
            if ((new[] {

                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "AcRes.dll"),

                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "AcRes.dll"),

                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"apppatch\CustomSDB\{558f7556-3078-a346-a1fa-1b3b45a8b1ff}.sdb")

                })
            .Any(file=>!File.Exists(file)))
            {
                return false;
            }

            //compatibility layer environment value contains LoadAppHelp
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey hklmCompatLayer = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", false))
                {
                    if (hklmCompatLayer!=null)
                    {
                        // Matches whole tokens case-sensitively: "RunAsInvoker LoadAppHelp" gives
                        // true, while "LoadAppHelpX" or "loadapphelp" gives false.
                        return (hklmCompatLayer.GetValue("__COMPAT_LAYER", null) is object compatLayer) ? compatLayer.ToString().Split(' ').Contains("LoadAppHelp") : false;
                    }
                }
            }

            return false;
        }
    }
}
