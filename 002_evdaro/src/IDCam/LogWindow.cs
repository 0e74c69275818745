using System.Diagnostics;
using System.Windows.Controls;
using AvalonDock;

namespace IDCam
{
	/// <summary>
	/// Dock pane with the log entries written while it is open (Logging writes each traced entry to Trace).
	/// </summary>
	public class LogWindow : DockableContent
	{
		readonly TextBox textBox = new TextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
		readonly TraceListener listener;

		public LogWindow()
		{
			Title = "Log";
			Content = textBox;
			listener = new LogListener(this);
			Trace.Listeners.Add(listener);
			Closing += (sender, e) => Trace.Listeners.Remove(listener);
		}

		void Append(string text)
		{
			Dispatcher.BeginInvoke(new System.Action(() =>
			{
				textBox.AppendText(text);
				textBox.ScrollToEnd();
			}));
		}

		class LogListener : TraceListener
		{
			readonly LogWindow window;

			public LogListener(LogWindow window)
			{
				this.window = window;
			}

			public override void Write(string message) => window.Append(message);

			public override void WriteLine(string message) => window.Append(message + "\r\n");
		}
	}
}
