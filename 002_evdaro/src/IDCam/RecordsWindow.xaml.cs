/*
 * A dockable panel that navigates the loaded competition's frames and markers and edits its
 * evaluation markers. On initialization it takes the running App as its data context, builds one
 * frame column per camera, and subscribes to play-mode changes and competition loads, rebuilding
 * the columns whenever a competition loads. Most button, mouse and key handlers forward straight
 * to Competition navigation methods. The delete checkbox stores a start timestamp when checked;
 * when unchecked it offers to delete the frames between that timestamp and the current one,
 * together with nearby evaluation and record markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evdaro.Wpf;
using AvalonDock;
using System.Windows.Media.Imaging;
using IDCam.Library;
using evdaro.Competition;
using IDCam.Localization;

namespace IDCam
{
	public partial class RecordsWindow : DockableContent
	{
		/// <summary>
		/// Set in RecordsWindow_Initialized; every handler reads through it, so none of them can
		/// run correctly before initialization.
		/// </summary>
		App Application;

		/// <summary>
		/// Starts as an empty array rather than null, and is replaced as a whole each time the
		/// columns are rebuilt.
		/// </summary>
		internal SelectedFrameControl[] SelectedFrameControls = new SelectedFrameControl[0];

		/// <summary>
		/// Bounds of the delete range: Time1 is captured when the delete checkbox is checked and
		/// Time2 when it is unchecked.
		/// </summary>
		Time Time1, Time2;

		public RecordsWindow( ) {
			InitializeComponent( );
		}

		void RecordsWindow_Initialized(object sender,EventArgs e){
			Application = System.Windows.Application.Current as App;
			DataContext = Application;
			InitializeSelectedFrameControls( );
			// Keeps the play button icon in sync with the player's state.
			Application.CameraManager.Player.PlayModeChanged += new EventHandler( Player_PlayModeChanged );
			Application.CameraManager.CompetitionLoaded += CameraManager_CompetitionLoaded;
		}

		void CameraManager_CompetitionLoaded(object sender,EventArgs e){
			// Invoke runs the rebuild on the window's dispatcher thread, because WPF grid children
			// may only be changed on the UI thread.
			Application.Dispatcher.Invoke( ( ) => {
				InitializeSelectedFrameControls( );
			} );
		}

		internal void InitializeSelectedFrameControls( ) {
			// With no competition loaded, the existing columns are left as they are.
			if( Application.CameraManager.Competition == null ) {
				return;
			}
			// Clears old controls and columns first, so a rebuild never stacks on top of a
			// previous layout.
			SelectedFrameGrid.Children.Clear( );
			SelectedFrameGrid.ColumnDefinitions.Clear( );
			//this time, also create #Cameras windows if the last save has more cameras than the settings. 
			var cameraAmount = Math.Max( Application.CameraManager.Competition.MaximumCameras, Application.CameraManager.Settings.Cameras.Length );
			SelectedFrameControls = new SelectedFrameControl[cameraAmount];
			for( int i = 0 ; i < SelectedFrameControls.Length ; i++ ) {
				// One star per column, so all columns share the grid width equally.
				var width = new GridLength(1,GridUnitType.Star );
				SelectedFrameGrid.ColumnDefinitions.Add( new ColumnDefinition( ) {
					Width = width
				} );
				// The binding path carries the index i, so the control's DataContext follows
				// whatever marker later occupies that slot, not only the one passed in here.
				var frameControl = new SelectedFrameControl( i,Application.CameraManager.Competition.SelectedCameraFrameMarkers[i],false );
				(frameControl ).SetValue( Grid.ColumnProperty,i );
				(frameControl ).SetBinding( FrameworkElement.DataContextProperty,"CameraManager.Competition.SelectedCameraFrameMarkers["+i+"]" );
				(frameControl ).Margin = new Thickness( 2,8,2,8 );
				SelectedFrameGrid.Children.Add( frameControl );
				// Kept so other code can reach the control for camera i by index.
				SelectedFrameControls[i] = frameControl;
			}
		}

		void RecordsWindow_Loaded(object sender,RoutedEventArgs e){

		}

		void FirstTimelineButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToFirstMarker( );
		}

		void PreviousTimelineButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToPreviousMarker( );
		}

		void NextTimelineButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToNextMarker( );
		}

		void LastTimelineButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToLastMarker( );
		}

		void FirstFrameButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToFirstFrame( );
		}

		void PreviousFrameButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToPreviousFrame( true );
		}

		void NextFrameButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToNextFrame( true );
		}

		void LastFrameButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToLastFrame( );
		}

		void FirstRecordButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToFirstRecordMarker( );
		}

		void PreviousRecordButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToPreviousRecordMarker( );
		}

		void NextRecordButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToNextRecordMarker( );
		}

		void LastRecordButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToLastRecordMarker( );
		}

		void FirstEvaluationButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToFirstEvaluationMarker( );
		}

		void PreviousEvaluationButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToPreviousEvaluationMarker( );
		}

		void NextEvaluationButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToNextEvaluationMarker( );
		}

		void LastEvaluationButton_Click(object sender,RoutedEventArgs e){
			Application.CameraManager.Competition.GoToLastEvaluationMarker( );
		}

		void BibTextBox_KeyUp(object sender,KeyEventArgs e){
			// Only Return triggers a search; other keys are ignored.
			if( e.Key != Key.Return ) {
				return;
			}

			// Selecting the text afterwards lets the next typed bib replace it.
			Application.CameraManager.Competition.GoToNextEvaluationMarker( BibTextBox.Text );
			BibTextBox.SelectAll( );
		}

		void TimeTextBox_KeyUp(object sender,KeyEventArgs e){
			if( e.Key != Key.Return ) {
				return;
			}

			// The true flag passed to Time differs from the runtime box, which passes false.
			Application.CameraManager.Competition.GoToNextFrame( new Time( TimeTextBox.Text,true ) );
			TimeTextBox.SelectAll( );
		}

		void AddEvaulationMarkerButton_Click(object sender,RoutedEventArgs e){
			// Holding left Shift forces the same mode that the setting turns on permanently.
			Application.CreateEvaluationMarker( Application.Settings.UseSingleMatchingRecordMarkerForAddNewEvaluationMarker || Keyboard.IsKeyDown( Key.LeftShift ) );
		}

		void EditEvaluationMarkerButton_Click(object sender,RoutedEventArgs e){
			if( Application.CameraManager.Competition.SelectedEvaluationMarker == null ) {
				return;
			}
			var window = new EditEvaluationMarkerWindow( Application.CameraManager.Competition.SelectedEvaluationMarker );
			// ShowDialog blocks until the editor closes; only then is the competition saved and
			// the current frame redrawn to show the edits.
			window.ShowDialog( );
			Application.CameraManager.Competition.Save( );
			Application.CameraManager.UpdateCurrentFrame( );
		}

		void DeleteEvaulationMarkerButton_Click(object sender,RoutedEventArgs e){
			if( Application.CameraManager.Competition.SelectedEvaluationMarker == null ) {
				return;
			}
			// Removes the marker, then saves and redraws so the removal is persisted and visible.
			Application.CameraManager.Competition.EvaluationMarker.Remove( Application.CameraManager.Competition.SelectedEvaluationMarker );
			Application.CameraManager.Competition.Save( );
			Application.CameraManager.UpdateCurrentFrame( );
		}

		void Selector_SelectionChanged(object sender,SelectionChangedEventArgs e){
			// Edit and delete are only usable with a selected evaluation; their icons are dimmed
			// to half opacity otherwise.
			EditEvaluationMarkerButton.IsEnabled = EvaluationsComboBox.SelectedItem != null;
			EditEvaluationMarkerImage.Opacity = ( EvaluationsComboBox.SelectedItem != null )
				? 1.0
				: 0.5;
			DeleteEvaulationMarkerButton.IsEnabled = EvaluationsComboBox.SelectedItem != null;
			DeleteEvaluationMarkerImage.Opacity = ( EvaluationsComboBox.SelectedItem != null )
				? 1.0
				: 0.5;
		}

		/// <summary>
		/// Same action as pressing Return in the time box.
		/// </summary>
		void FrameTimeEvaluationMarkerIncrease_MouseLeftButtonDown(object sender,MouseButtonEventArgs e){
			Application.CameraManager.Competition.GoToNextFrame( new Time( TimeTextBox.Text,true ) );
			TimeTextBox.SelectAll( );
		}

		void EvaluationMarkerBibIncrease_MouseLeftButtonDown(object sender,MouseButtonEventArgs e){
			Application.CameraManager.Competition.GoToNextEvaluationMarker( BibTextBox.Text );
			BibTextBox.SelectAll( );
		}

		void FocusLabel_MouseLeftButtonDown(object sender,MouseButtonEventArgs e){
			FocusElement.Focus( );
		}

		void PlayButton_Click(object sender,RoutedEventArgs e){
			var player = Application.CameraManager.Player;
			// Toggles: Playing pauses; any other mode starts playback.
			if( player.PlayMode == Player.PlayModes.Playing ) {
				player.Pause( );
				return;
			}
			if( player.PlayMode != Player.PlayModes.Playing ) {
				player.Play( );
				return;
			}
		}

		void Player_PlayModeChanged(object sender,EventArgs e){
			// Any play mode other than the three handled raises NotSupportedException.
			switch( ( sender as Player ).PlayMode ) {
				case Player.PlayModes.Stopped:
				case Player.PlayModes.Paused:
					( PlayButton.Content as System.Windows.Controls.Image ).Source = new BitmapImage( new Uri( "/res/play.png",UriKind.Relative ) );
					break;
				case Player.PlayModes.Playing:
					( PlayButton.Content as System.Windows.Controls.Image ).Source = new BitmapImage( new Uri( "/res/pause.png",UriKind.Relative ) );
					break;
				default:
					throw new NotSupportedException( );
			}
		}

		void FocusElement_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			FocusElement.Focus( );
		}

		void DeleteCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			// Null when no frame is selected, which makes the later uncheck do nothing.
			Time1 = Application.CameraManager.Competition.SelectedFrameMarker?.Timestamp;
		}

		async void DeleteCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (Time1 == null)
			{
				return;
			}
			Time2 = Application.CameraManager.Competition.SelectedFrameMarker?.Timestamp;

			// One list per camera, indexed by camera number, so the confirmation can report a
			// total before anything is deleted.
			List<List<FrameMarker>> framesPerCamera = new List<List<FrameMarker>>();
			int amount = 0;
			for (int i = 0; i < Application.CameraManager.Settings.Cameras.Length; i++)
			{
				List<FrameMarker> frasmes = Application.CameraManager.Competition.Frames.Where(x => {
					return x.CameraIndex == i &&
					x.Timestamp >= Time1 &&
					x.Timestamp <= Time2;
				}).ToList();
				framesPerCamera.Add(frasmes);
				amount += frasmes.Count;
			}
			// Nothing is deleted unless the user confirms with OK.
			var result = MessageBox.Show(Translation.GetText("RecordsWindow_DeleteBetween", Time1.ToString(), Time2.ToString(), amount.ToString()),
							 Strings.Warning,
							 MessageBoxButton.OKCancel,
							 MessageBoxImage.Exclamation);
			if (result == MessageBoxResult.OK)
			{
				// The wait cursor stays until the main window cursor is reset to the arrow once
				// the deletion loop has finished.
				WaitCursor.Start(this);
				for (int i = 0; i < Application.Settings.Cameras.Length; i++)
				{
					// Indexes the per-camera lists built above by the same camera number.
					var frames = framesPerCamera[i];
					if (frames.Any())
					{
						foreach (var frame in frames)
						{
							Application.CameraManager.Competition.DeleteFrame(frame);
						}
						// The marker window is widened by the matching interval around the first
						// and last matched frame in Frames order; for frames from 10 to 12 with an
						// interval of 0.5, markers from 9.5 to 12.5 are removed.
						var start = frames.FirstOrDefault().Timestamp - Application.CameraManager.Settings.EvaluationMarkerToFrameMarkerMatchingInterval;
						var end = frames.LastOrDefault().Timestamp + Application.CameraManager.Settings.EvaluationMarkerToFrameMarkerMatchingInterval;
						// ToList takes a snapshot, so removing markers does not modify the
						// collection while it is being enumerated.
						var evaluations = Application.CameraManager.Competition.EvaluationMarker.Where(x => start <= x.Timestamp && x.Timestamp <= end).ToList();

						foreach (var evaluation in evaluations)
						{
							Application.CameraManager.Competition.EvaluationMarker.Remove(evaluation);
						}
						// Record markers are cleared over the same widened window as evaluation
						// markers.
						var records = Application.CameraManager.Competition.RecordMarker.Where(x => start <= x.Timestamp && x.Timestamp <= end).ToList();
						foreach (var record in records)
						{
							Application.CameraManager.Competition.RecordMarker.Remove(record);
						}
					}
				}
				Application.MainWindow.Cursor = Cursors.Arrow;			
			}
		}

		private void RuntimeTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Return)
			{
				return;
			}

			// Parses the runtime text with false, and jumps to the next frame carrying that
			// runtime.
			Application.CameraManager.Competition.GoToNextFrameWithRuntime(new Time(RuntimeTextBox.Text, false));
			RuntimeTextBox.SelectAll();
		}
	}
}
