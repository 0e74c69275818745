using System.Windows;
using System.Windows.Controls;
using evdaro.Competition;

namespace IDCam
{
	/// <summary>
	/// Edits an evaluation marker's bib and description; DataContext is the marker. The Time and FrameMarker
	/// constructors start a new manual marker at that time, which the caller adds when ShowDialog returns true.
	/// Cancel leaves the marker as it was.
	/// </summary>
	public partial class EditEvaluationMarkerWindow : Window
	{
		public EditEvaluationMarkerWindow(Time timestamp) : this(new EvaluationMarker { Timestamp = timestamp })
		{
		}

		public EditEvaluationMarkerWindow(FrameMarker frameMarker) : this(frameMarker.Timestamp)
		{
		}

		public EditEvaluationMarkerWindow(EvaluationMarker evaluationMarker)
		{
			InitializeComponent();
			DataContext = evaluationMarker;
		}

		void OkButton_Click(object sender, RoutedEventArgs e)
		{
			BibTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			DescriptionTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			DialogResult = true;
		}
	}
}
