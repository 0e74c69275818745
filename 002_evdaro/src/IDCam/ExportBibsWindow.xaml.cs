using System.IO;
using System.Linq;
using System.Windows;
using evdaro.Competition;
using Microsoft.Win32;

namespace IDCam
{
	/// <summary>
	/// The competition's evaluation markers that have a bib, one "bib;time" line each in time order, saved to a text file.
	/// </summary>
	public partial class ExportBibsWindow : Window
	{
		public ExportBibsWindow()
		{
			Owner = Application.Current.MainWindow;
			InitializeComponent();
			var competition = (Application.Current as App).CameraManager.Competition;
			BibsTextBox.Text = string.Join("\r\n", competition.EvaluationMarker.Where(m => !string.IsNullOrEmpty(m.Bib))
				.Select(m => m.Bib + ";" + m.Timestamp.ToString(Precision.p1_10000, true, RoundingMode.Trim)));
		}

		void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			var saveFileDialog = new SaveFileDialog { Filter = "Text (*.txt)|*.txt", FileName = "Bibs.txt" };
			if (saveFileDialog.ShowDialog() == true)
			{
				File.WriteAllText(saveFileDialog.FileName, BibsTextBox.Text);
			}
		}
	}
}
