/*
 * Drives the main window. A NavigationView selection of either the settings item or an Instance
 * swaps the content frame. Web UI polling is stopped on the outgoing instance and started on the
 * incoming one. Changes to the view model's Instances collection move the selection automatically.
 * A title bar element found by type-name search gets double-click maximize and drag handling. The
 * unlock-benefits button runs a chain of dialogs that verify a Patreon login or a Ko-Fi email code
 * through the view model's PatreonClient and the static KoFiClient.
 */
using ModernWpf.Controls;
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DuoManager.ViewModels;
using DuoManager.Dialogs;
using DuoManager.Pages;

namespace DuoManager
{
	/// <summary>
	/// Logique d'interaction pour MainWindow.xaml.
	/// </summary>
	public partial class MainWindow : ControlzEx.WindowChromeWindow
	{
		public MainWindow()
		{
			InitializeComponent();

			// Ajout de l'événement SelectionChanged pour gérer la sélection dans le menu
			NavView.SelectionChanged += NavView_SelectionChanged;
		}

		/// <summary>
		/// Takes the first visual descendant whose type name contains "TitleBarControl". If none is
		/// found, the custom drag and maximize handling is simply never attached.
		/// </summary>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Attach the TitleBarControl's MouseLeftButtonDown event manually
			var titleBarControl = FindVisualChildByPartialTypeNameMatch(this, "TitleBarControl");
			if (titleBarControl != null)
			{
				titleBarControl.MouseLeftButtonDown += TitleBar_MouseLeftButtonDown;
			}
		}

		/// <summary>
		/// Depth-first search that tests each child before descending into it and returns the first
		/// match. If the matching element is not a FrameworkElement, the cast yields null and that
		/// null is returned at once, so the search stops without looking further.
		/// </summary>
		private FrameworkElement FindVisualChildByPartialTypeNameMatch(DependencyObject parent, string partialTypeName)
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);

				if (child.GetType().Name.Contains(partialTypeName))
				{
					return child as FrameworkElement;
				}

				// Recursively search deeper
				var result = FindVisualChildByPartialTypeNameMatch(child, partialTypeName);
				if (result != null)
					return result;
			}
			return null;
		}

		private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Play well with maximizing
			if (e.ClickCount == 2)
			{
				this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
				return;
			}

			// Play well with dragging maximized window
			if (this.WindowState == WindowState.Maximized)
			{
				// Leaving the maximized state changes the window size, so Left and Top are reset
				// before dragging starts. The cursor position is relative to the window.
				var relativeMousePosition = e.GetPosition(this);
				double leftScreenDistance = relativeMousePosition.X;
				double rightScreenDistance = this.ActualWidth - relativeMousePosition.X;

				// Within 350 units of the left edge, Left becomes X minus X, which is 0.
				if (leftScreenDistance < 350)
				{
					this.WindowState = WindowState.Normal;
					this.Left = relativeMousePosition.X - leftScreenDistance;
				}
				else if (rightScreenDistance < 350)
				{
					this.WindowState = WindowState.Normal;
					this.Left = relativeMousePosition.X + rightScreenDistance - this.ActualWidth;
				}
				else
				{
					this.WindowState = WindowState.Normal;
					// Otherwise the window is placed so the cursor sits at its horizontal middle,
					// using ActualWidth as read after the state change.
					this.Left = relativeMousePosition.X - this.ActualWidth / 2;
				}

				// Subtracting the caption height puts the cursor inside the restored window's
				// caption band.
				this.Top = relativeMousePosition.Y - SystemParameters.CaptionHeight;
			}

			// Drag the window around without resizing
			DragMove();
		}

		private void NavigationView_Loaded(object sender, RoutedEventArgs e)
		{
			var navigationView = sender as NavigationView;

			// Select the settings item
			var settingsItem = (NavigationViewItem)navigationView.SettingsItem;
			// Selecting the settings item here fires SelectionChanged, so the settings page is the
			// first page shown.
			navigationView.SelectedItem = settingsItem;

			// Subscribe to changes to the Instances collection
			var viewModel = DataContext as MainViewModel;
			// The subscription is made only when the DataContext is a MainViewModel, as App sets
			// it.
			if (viewModel != null)
			{
				viewModel.Instances.CollectionChanged += Instances_CollectionChanged;
			}
		}

		private void Instances_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Automatically select inserted instances
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				// Wait for the item to be available in the ListView before selecting
				var timer = new DispatcherTimer();
				timer.Interval = TimeSpan.FromMilliseconds(1);
				timer.Tick += (s, a) =>
				{
					timer.Stop();
					NavView.SelectedItem = e.NewItems[0];
				};
				timer.Start();
			}
			// Select the settings item in case the current item was deleted
			else if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset)
				NavView.SelectedItem = NavView.SettingsItem;
		}

		private void NavView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
		{
			// Selections that are neither a navigation item nor an Instance, such as null, leave
			// the current page untouched.
			if (args.SelectedItem is not NavigationViewItem && args.SelectedItem is not Instance)
				return;

			var currentPage = ContentFrame.Content as ModernWpf.Controls.Page;
			if (currentPage != null)
			{
				// The outgoing page is detached first. Polling on its instance stops, and clearing
				// DataContext releases its bindings before the new page is created.
				var currentInstance = currentPage.DataContext as Instance;
				if (currentInstance != null)
					currentInstance.StopPollingWebUI();

				currentPage.DataContext = null;
			}

			if (args.SelectedItem is NavigationViewItem && args.SelectedItem == sender.SettingsItem)
			{
				var settingsPage = new SettingsPage();
				settingsPage.DataContext = DataContext;
				ContentFrame.Navigate(settingsPage);
			}
			else if (args.SelectedItem is Instance)
			{
				var instance = args.SelectedItem as Instance;
				// Polling starts before navigation, so the new page is bound to an instance that
				// is already polling.
				instance.StartPollingWebUI();

				var instancePage = new InstancePage();
				instancePage.DataContext = instance;
				ContentFrame.Navigate(instancePage);
			}
		}

		private void NavView_PaneOpening(NavigationView sender, object args)
		{
			// The button panel is laid out horizontally while the pane is open and vertically
			// while it is closed. The state is mirrored into IsPaneOpen for bindings.
			ButtonPanel.Orientation = Orientation.Horizontal;
			((MainViewModel)DataContext).IsPaneOpen = true;
		}

		private void NavView_PaneClosing(NavigationView sender, NavigationViewPaneClosingEventArgs args)
		{
			ButtonPanel.Orientation = Orientation.Vertical;
			((MainViewModel)DataContext).IsPaneOpen = false;
		}

		/// <summary>
		/// Shared success message for both the Patreon and the Ko-Fi paths.
		/// </summary>
		private async Task ShowSupporterThankYouMessage()
		{
			var dialog = new NotificationDialog();
			dialog.Owner = this;
			dialog.Title = "A message from VellaRel";
			dialog.Message.Text = "Thank you so much for your contribution!" + Environment.NewLine + Environment.NewLine + "You now have access to the following supporter benefits:" + Environment.NewLine + Environment.NewLine + "● Built-in HDR support (on Windows 11 23H2+)" + Environment.NewLine + "● High refresh rate support (up to 500Hz)" + Environment.NewLine + "● Access to additional instances";
			dialog.PrimaryButtonContent = "Dismiss";
			dialog.DefaultButton = ContentDialogButton.Primary;
			await dialog.ShowAsync();
		}

		private async void UnlockBenefitsButton_Click(object sender, RoutedEventArgs e)
		{
			var viewModel = (MainViewModel)DataContext;
			var patreonClient = viewModel.PatreonClient;

			try
			{
				var platformPicker = new PlatformPickerDialog();
				platformPicker.Owner = this;

				var platformPickerResult = await platformPicker.ShowAsync();
				// Any result other than Primary from the platform picker ends the flow without
				// further dialogs.
				if (platformPickerResult == ContentDialogResult.Primary)
				{
					if (platformPicker.SelectedPlatform == PlatformPickerDialog.Platform.Patreon)
					{
						var loginDialog = new OAuthDialog(patreonClient);
						loginDialog.Owner = this;
						await loginDialog.ShowAsync();
						if (loginDialog.Authenticated)
						{
							var progressRingDialog = new ProgressRingDialog();
							progressRingDialog.Owner = this;
							progressRingDialog.Title = "Checking Patreon";
							// ShowAsync is not awaited, so the ring stays visible while the
							// license check runs below.
							progressRingDialog.ShowAsync(); // Keep open until we manually close it via progressRingDialog.Hide();

							await patreonClient.UpdateLicenseStatus();

							// The fixed delay runs after the check finishes, so the ring stays up
							// for the check time plus three seconds.
							await Task.Delay(3000);
							progressRingDialog.Hide();

							if (patreonClient.Licensed)
							{
								await ShowSupporterThankYouMessage();
							}
							else
							{
								var dialog = new NotificationDialog();
								dialog.Owner = this;
								dialog.Title = "A message from VellaRel";
								dialog.Message.Text = "You haven't donated the 10$ minimum to unlock the benefits yet!" + Environment.NewLine + Environment.NewLine + "That is okay, but if you enjoy Duo, please consider donating to unlock the following benefits:" + Environment.NewLine + Environment.NewLine + "● Built-in HDR support (on Windows 11 23H2+)" + Environment.NewLine + "● High refresh rate support (up to 500Hz)" + Environment.NewLine + "● Access to additional instances";
								dialog.PrimaryButtonContent = "Dismiss";
								dialog.DefaultButton = ContentDialogButton.Primary;
								await dialog.ShowAsync();
							}
						}
					}
					else if (platformPicker.SelectedPlatform == PlatformPickerDialog.Platform.KoFi)
					{
						var emailDialog = new EmailDialog();
						emailDialog.Owner = this;
						emailDialog.Title = "Verify Ko-Fi Account";
						emailDialog.PrimaryButtonContent = "Request Verification Code";
						var emailResult = await emailDialog.ShowAsync();
						// A cancelled dialog or a blank email ends the Ko-Fi flow silently.
						if (emailResult == ContentDialogResult.Primary && string.IsNullOrWhiteSpace(emailDialog.Email) == false)
						{
							var progressRingDialog = new ProgressRingDialog();
							progressRingDialog.Owner = this;
							progressRingDialog.Title = "Requesting Verification Code";
							progressRingDialog.ShowAsync(); // Keep open until we manually close it via progressRingDialog.Hide();

							bool verificationCodeRequested = false;
							try
							{
								// A failure here is swallowed. It leaves the flag false, which
								// leads to the error dialog further down.
								await KoFiClient.RequestVerificationCodeAsync(emailDialog.Email);
								verificationCodeRequested = true;
							}
							catch { }

							await Task.Delay(3000);
							progressRingDialog.Hide();

							if (verificationCodeRequested)
							{
								// Prompts repeatedly until a code is accepted or the user cancels
								// or submits a blank code. Each invalid code shows a notice and
								// then prompts again.
								while (true)
								{
									var verificationCodeDialog = new VerificationCodeDialog(emailDialog.Email);
									verificationCodeDialog.Owner = this;
									verificationCodeDialog.PrimaryButtonContent = "Activate Supporter Benefits";
									var verificationCodeResult = await verificationCodeDialog.ShowAsync();
									if (verificationCodeResult == ContentDialogResult.Primary && string.IsNullOrWhiteSpace(verificationCodeDialog.VerificationCode) == false)
									{
										progressRingDialog = new ProgressRingDialog();
										progressRingDialog.Owner = this;
										progressRingDialog.Title = "Checking Verification Code";
										progressRingDialog.ShowAsync(); // Keep open until we manually close it via progressRingDialog.Hide();

										bool isVerificationCodeValid = false;
										try
										{
											// An exception from the check is treated the same as
											// an invalid code.
											isVerificationCodeValid = await KoFiClient.CheckVerificationCodeAsync(verificationCodeDialog.Email, verificationCodeDialog.VerificationCode);
										}
										catch { }

										if (isVerificationCodeValid)
										{
											await KoFiClient.CreateLicenseAsync(verificationCodeDialog.Email, verificationCodeDialog.VerificationCode);
											// After the license is created, the shared
											// PatreonClient reloads its state from the registry,
											// so both platforms report through the same client.
											patreonClient.DeserializeFromRegistry();
										}

										await Task.Delay(3000);
										progressRingDialog.Hide();

										if (isVerificationCodeValid)
										{
											await ShowSupporterThankYouMessage();
											break;
										}
										else
										{
											var dialog = new NotificationDialog();
											dialog.Owner = this;
											dialog.Title = "Invalid Verification Code";
											dialog.Message.Text = "The verification code you entered is invalid or couldn't be verified.";
											dialog.PrimaryButtonContent = "Dismiss";
											dialog.DefaultButton = ContentDialogButton.Primary;
											await dialog.ShowAsync();
										}
									}
									else
										break;
								}
							}
							else
							{
								var dialog = new NotificationDialog();
								dialog.Owner = this;
								dialog.Title = "Error";
								dialog.Message.Text = "We couldn't request a verification code for your E-Mail address.";
								dialog.PrimaryButtonContent = "Dismiss";
								dialog.DefaultButton = ContentDialogButton.Primary;
								await dialog.ShowAsync();
							}
						}
					}
				}
			}
			catch (InvalidOperationException) { }
		}
	}
}
