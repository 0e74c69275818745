using System;
using System.IO;
using System.Windows;

namespace IDCam
{
	/// <summary>
	/// Asks for a name and opens the new competition "name\name.idCamCompetition" in CompetitionLocation (an
	/// existing one of that name is opened as it is). The name starts as the current date and time.
	/// </summary>
	public partial class NewCompetitionWindow : Window
	{
		public NewCompetitionWindow(object owner)
		{
			Owner = owner as Window ?? Application.Current.MainWindow;
			InitializeComponent();
			NameTextBox.Text = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
		}

		void OkButton_Click(object sender, RoutedEventArgs e)
		{
			var name = NameTextBox.Text.Trim();
			if (name.Length == 0)
			{
				return;
			}
			var cameraManager = (Application.Current as App).CameraManager;
			cameraManager.LoadCompetition(Path.Combine(cameraManager.Settings.CompetitionLocation, name, name + Globals.CompetitionFilenameExtension));
			DialogResult = true;
		}
	}
}
