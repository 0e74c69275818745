using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using evdaro.Assorted;

namespace evdaro.ExceptionHandling
{
	/// <summary>
	/// Global handler that logs unhandled exceptions through Logging.DefaultLogging and shows them.
	/// Catches exceptions nobody handled: on the WPF UI thread (the program keeps running), on Windows Forms
	/// threads, on other threads (the process ends after the message) and in unobserved tasks (logged only).
	/// </summary>
	public static class ExceptionHandler
	{
		static int attached;

		/// <summary>
		/// Installs the handlers; later calls do nothing. Call it after the WPF Application exists so its UI thread
		/// is covered too.
		/// </summary>
		public static void Attach()
		{
			if (Interlocked.Exchange(ref attached, 1) == 1)
				return;
			AppDomain.CurrentDomain.UnhandledException += (sender, e) => Report(e.ExceptionObject as Exception, true);
			System.Windows.Forms.Application.ThreadException += (sender, e) => Report(e.Exception, true);
			TaskScheduler.UnobservedTaskException += (sender, e) =>
			{
				Report(e.Exception, false);
				e.SetObserved();
			};
			if (System.Windows.Application.Current != null)
			{
				System.Windows.Application.Current.DispatcherUnhandledException += (sender, e) =>
				{
					Report(e.Exception, true);
					e.Handled = true;
				};
			}
		}

		/// <summary>
		/// Logs the exception and, when asked, shows it; errors while doing so are dropped, as there is nobody left to catch them.
		/// </summary>
		static void Report(Exception exception, bool show)
		{
			if (exception == null)
				return;
			try
			{
				evdaro.Logging.Logging.DefaultLogging?.Log("Unhandled exception", exception, null, true);
			}
			catch (Exception)
			{
			}
			if (!show)
				return;
			try
			{
				string title = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
				System.Windows.MessageBox.Show(exception.ToCombinedString("  ", false, int.MaxValue), title,
					System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}
			catch (Exception)
			{
			}
		}
	}
}
