using System.Windows;
using AvalonDock;

namespace IDCam
{
	/// <summary>
	/// Dock pane with the OptiC3 photofinish strip of the selected frame (shown when Settings.EnableOptiC3Photofinish).
	/// </summary>
	public class PhotofinishWindow : DockableContent
	{
		public PhotofinishWindow()
		{
			Title = "Photofinish";
			DataContext = Application.Current;
			var control = new PhotofinishControl();
			control.SetBinding(DataContextProperty, "CameraManager.Competition.SelectedFrameMarker");
			Content = control;
		}
	}
}
