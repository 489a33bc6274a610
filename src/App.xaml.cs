/*
 * Runs a single instance of the app, guarded by a machine-wide named mutex, and sets process-wide
 * networking and tooltip behaviour. It then creates the main window with a fresh MainViewModel as
 * its DataContext.
 */
using System.Net;
using System.Threading;
using System.Windows;
using DuoManager.ViewModels;

namespace DuoManager
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		private Mutex g_Mutex;

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// The out flag is true only when this call created the mutex. Creating it with initial
			// ownership lets the Exit handler release it.
			g_Mutex = new Mutex(true, "Global\\DuoManager", out var isRunOnce);
			if (isRunOnce == true)
			{
				System.Windows.Application.Current.Exit += (s, ev) => { g_Mutex.ReleaseMutex(); };
				System.Net.ServicePointManager.ServerCertificateValidationCallback += (s, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None || (s is HttpWebRequest request && request.RequestUri.IsLoopback);
				// Tooltips on every FrameworkElement now also show while the element is disabled.
				System.Windows.Controls.ToolTipService.ShowOnDisabledProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(true));
				
				MainWindow = new MainWindow();
				MainWindow.DataContext = new MainViewModel();
				MainWindow.Show();
			}
			else
			{
				MessageBox.Show("An instance of this application is already open.", "Duo Manager", MessageBoxButton.OK, MessageBoxImage.Information);
				Shutdown();
			}
		}
	}
}
