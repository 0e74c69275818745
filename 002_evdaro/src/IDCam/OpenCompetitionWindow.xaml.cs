/*
 * Lets the user choose a competition to open, either from the folders under the configured
 * competition location or through a file dialog. On load, the first competition file in each
 * subfolder, except the last loaded one, becomes a list entry. A background worker then counts
 * each entry's frames in parallel and updates the status text when it finishes. The chosen entry
 * is left in SelectedCompetition, and DialogResult is set to true.
 */
using evdaro.Wpf;
using LiteDB;
using Microsoft.Win32;
using ScreensExchange;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IDCam
{
	public partial class OpenCompetitionWindow : Window
	{
		/// <summary>
		/// Set on load. If the current application is not App, no list is built.
		/// </summary>
		private App _app;
		internal ObservableCollection<ExistingCompetition> existingCompetitions = new ObservableCollection<ExistingCompetition>();
		internal ExistingCompetition SelectedCompetition;
		/// <summary>
		/// Counts frames after the list is shown, so the window appears before the counting ends.
		/// </summary>
		private BackgroundWorker _bg_loadFramesCount = null;

		public OpenCompetitionWindow()
		{
			this.Owner = Application.Current.MainWindow;
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			_app = Application.Current as App;
			if (_app == null)
				return;

			foreach (string dir in Directory.GetDirectories(_app.CameraManager.Settings.CompetitionLocation))
			{
				// Only the first matching file in each folder is used, and folders without one are
				// skipped.
				string file = Directory.GetFiles(dir, "*" + Globals.CompetitionFilenameExtension).FirstOrDefault();
				if (file == null)
					continue;
				// The competition that was loaded last is left out of the list.
				if (file == _app.CameraManager.Settings.LastLoadedCompetition)
					continue;

				ExistingCompetition c = new ExistingCompetition();
				c.Filename = file;
				c.Name = System.IO.Path.GetFileNameWithoutExtension(file);

				existingCompetitions.Add(c);
			}

			CompetitionsListBox.ItemsSource = existingCompetitions;

			// The list is complete before the worker starts, so the worker goes over a fixed set.
			// Each FramesCount update raises change notices as the counts arrive.
			_bg_loadFramesCount = new BackgroundWorker();
			_bg_loadFramesCount.WorkerSupportsCancellation = true;
			_bg_loadFramesCount.DoWork += _bg_DoWork;
			_bg_loadFramesCount.RunWorkerCompleted += _bg_RunWorkerCompleted;
			_bg_loadFramesCount.RunWorkerAsync();
		}
		private void _bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			Dispatcher.Invoke(delegate ()
			{
				// Dispatcher.Invoke runs the text change on the window's UI thread.
				SearchingTextBlock.Text = Texts.GetText(TextCode.SearchingFinished);
			});
		}
		private void _bg_DoWork(object sender, DoWorkEventArgs e)
		{
			// Each task reads its competition's Filename and writes only that competition's
			// FramesCount.
			Parallel.ForEach(existingCompetitions, delegate (ExistingCompetition competition)
			{
				string competitionDirectoryPath = Path.GetDirectoryName(competition.Filename);
				string framesFolderPath = Path.Combine(competitionDirectoryPath, Globals.FrameFolderName);
				// A frames folder takes priority, and its count is the number of files with the
				// frame extension: 12 such files give 12.
				if (Directory.Exists(framesFolderPath))
				{
					string[] frames = Directory.GetFiles(framesFolderPath, "*" + Globals.FrameFilenameExtension);
					competition.FramesCount = frames.Length;
					return;
				}
				else
				{
					try
					{
						// Without a frames folder, the count is the number of ReducedDatabaseFrame
						// documents in the database beside the competition file.
						using (LiteDatabase db = new LiteDatabase(Path.Combine(competitionDirectoryPath, Globals.DatabaseName)))
						{
							var col = db.GetCollection<ReducedDatabaseFrame>();
							competition.FramesCount = col.Count();
						}
					}
					catch (Exception)
					{
						// Any failure while opening or reading the database leaves the count at
						// -1.
						competition.FramesCount = -1;
					}
				}
			});
		}

		private void CompetitionsListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ExistingCompetition c = CompetitionsListBox.SelectedItem as ExistingCompetition;
			if (c != null)
			{
				this.SelectedCompetition = c;
				// Setting DialogResult closes the dialog, and ShowDialog then returns true.
				DialogResult = true;
				Texts.CachedTexts?.Clear();
			}
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void Label_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var openFileDialog = new Microsoft.Win32.OpenFileDialog();
			openFileDialog.Filter = "Competition (*" + Globals.CompetitionFilenameExtension + ")|*" + Globals.CompetitionFilenameExtension;
			var result = openFileDialog.ShowDialog();
			if (result == true)
			{
				// A competition picked through the dialog gets only Filename, so Name stays null
				// and FramesCount stays -1.
				this.SelectedCompetition = new ExistingCompetition() { Filename = openFileDialog.FileName };
				DialogResult = true;
			}
		}
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// This only requests cancellation and does not hold back the close.
			if (_bg_loadFramesCount.IsBusy)
				_bg_loadFramesCount.CancelAsync();
		}
	}

}
