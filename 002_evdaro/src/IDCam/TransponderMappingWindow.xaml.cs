/*
 * Edits the camera manager's transponder-to-bib mapping table. The window binds to
 * CameraManager.Settings, Clear empties the table, and Load appends rows parsed from a chosen file
 * by TransponderMappingFile. Loading never clears the table first, so loading twice duplicates
 * rows.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace IDCam
{
	/// <summary>
	/// Interaction logic for TransponderMappingWindow.xaml
	/// </summary>
	public partial class TransponderMappingWindow : Window
	{
		private App App;

		public TransponderMappingWindow()
		{
			InitializeComponent();
		}

		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			App = Application.Current as App;
			// Without an App instance no DataContext is set and the window shows nothing.
			if (App == null)
			{
				return;
			}
			DataContext = App.CameraManager.Settings;
		}

		private void ClearButton_Click(object sender, RoutedEventArgs e)
		{
			App.CameraManager.Settings.TransponderMapping.Rows.Clear();
		}

		private void LoadButton_Click(object sender, RoutedEventArgs e)
		{
			var openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Any File (*.*)|*.*";
			var result = openFileDialog.ShowDialog();
			if (result != true)
			{
				return;
			}
			// Read and parse errors are swallowed, and rows added before the failure stay in the
			// table.
			try
			{
				TransponderMappingFile.Load(App.CameraManager.Settings.TransponderMapping, File.ReadAllLines(openFileDialog.FileName));
			}
			catch (Exception) { }
		}
	}

	/// <summary>
	/// The transponder file's rows ("code;bib[;code...]"), appended to Settings.TransponderMapping (Code, Bib).
	/// </summary>
	internal static class TransponderMappingFile
	{
		internal static void Load(DataTable mapping, string[] lines)
		{
			foreach (var line in lines)
			{
				// Semicolon, comma, space and tab all separate fields, and empty fields are
				// dropped. So "A1;;12" gives ["A1","12"], and a line with fewer than two fields is
				// skipped.
				var splitLine = line.Split(new[] { ";", ",", " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
				if (splitLine.Length < 2)
				{
					continue;
				}

				// The second field is the bib, and every other field is a code mapped to it.
				// "T1,5,T2" adds (T1,5) and (T2,5). No duplicate check is made.
				var name = splitLine[1];
				AddTransponder(mapping, splitLine[0], name);
				if (splitLine.Length > 2)
				{
					for (var i = 2; i < splitLine.Length; ++i)
					{
						AddTransponder(mapping, splitLine[i], name);
					}
				}
			}
		}

		static void AddTransponder(DataTable mapping, string code, string name)
		{
			// The table must have Code and Bib columns, or the assignments below throw.
			var newRow = mapping.NewRow();
			newRow["Code"] = code;
			newRow["Bib"] = name;
			mapping.Rows.Add(newRow);
		}
	}
}
