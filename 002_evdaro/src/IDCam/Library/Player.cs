using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using evdaro.Assorted;
using OptiCx.Exchange.Serialisation.Input;

namespace IDCam.Library
{
  /// <summary>
  /// Replays the competition's stored frames by stepping the selected frame marker in real time on
  /// a background thread.
  /// </summary>
  public class Player
  {
    /// <summary>
    /// Liefert oder setzt die Möglichen Modi
    /// </summary>
    public enum PlayModes
    {
      /// <summary>
      /// Wiedergabe gestoppt
      /// </summary>
      Stopped,

      /// <summary>
      /// Aktuell Wiedergabe läuft
      /// </summary>
      Playing,

      /// <summary>
      /// Wiedergabe pausiert
      /// </summary>
      Paused
    }

    /// <summary>
    /// Liefert oder setzt den Play-Mode
    /// </summary>
    PlayModes playMode;

    /// <summary>
    /// Liefert oder setzt die Kameras
    /// </summary>
    CameraManager cameraManager;

    /// <summary>
    /// Liefert oder setzt den Play-Thread
    /// </summary>
    Thread playThread;

    /// <summary>
    /// Beschreibt, dass der Mode der Wiedergabe geändert wurde
    /// </summary>
    EventHandler playModeChanged;

    /// <summary>
    /// Liefert oder setzt den Play-Mode
		/// </summary>
		public PlayModes PlayMode
    {
      get { return playMode; }
      set
      {
        playMode = value;
        Events.OnEvent(playModeChanged, this, null);
      }
    }

    /// <summary>
    /// Initialisiert einen neuen Player für die Wiedergabe
    /// </summary>
    /// <param name="cameraManager"></param>
    public Player(CameraManager cameraManager)
    {
      this.cameraManager = cameraManager;
    }

    /// <summary>
    /// Spielt den Inhalt der Kamera ab
    /// </summary>
    public void Play()
    {
      // Only one playback thread ever runs, so Play also resumes from Paused without starting a
      // second thread.
      if (playThread == null)
      {
        playThread = new Thread(DoPlay);
        playThread.IsBackground = true;
        playThread.Start();
      }
      
      PlayMode = PlayModes.Playing;
    }

    /// <summary>
    /// Pausiert die Aufnahme / Wiedergabe
    /// </summary>
    public void Pause()
    {
      // Pausing only changes the mode; the thread keeps running and waits until the mode is
      // Playing again.
      if (playThread != null)
      {
        PlayMode = Player.PlayModes.Paused;
      }
    }

    /// <summary>
    /// Spielt den Inhalt der Kamera ab
    /// </summary>
    void DoPlay()
    {
      while (true)
      {
        if (PlayMode == PlayModes.Playing)
        {
          try
          {
            FrameMarker actualFrameMarker = cameraManager.Competition.SelectedFrameMarker;
            // With no selection, playback starts from the first frame.
            if (actualFrameMarker == null)
            {
              actualFrameMarker = cameraManager.Competition.Frames.FirstOrDefault();
            }

            if (actualFrameMarker != null)
            {
              int actualIndex = cameraManager.Competition.Frames.IndexOf(actualFrameMarker);
              // At the last frame nothing advances and the selection stays where it is.
              if (actualIndex < (cameraManager.Competition.Frames.Count - 1))
              {
                FrameMarker nextFrameMarker = cameraManager.Competition.Frames[actualIndex + 1];
                // Waits the real time gap between two frames. Example: timestamps 40 ms apart give
                // a 40 ms sleep, while a 5 s gap is capped to 1000 ms below.
                int sleepTime = (int)nextFrameMarker.Timestamp.Subtract(actualFrameMarker.Timestamp).TotalMilliseconds;

                if (sleepTime > 1000)
                {
                  sleepTime = 1000;
                }

                Thread.Sleep(sleepTime);
                // Playback moves forward only by setting the selected marker, so other code sees
                // the same current frame.
                cameraManager.Competition.SelectedFrameMarker = nextFrameMarker;
              }
            }
            else
            {
              Thread.Sleep(100);
            }
          }
          catch (Exception)
          {
          }
        }
        else
        {
          // Polls the mode every 100 ms while stopped or paused.
          Thread.Sleep(100);
        }
      }
    }

    /// <summary>
    /// Stoppt die Wiedergabe
    /// </summary>
    public void Stop()
    {
      if (playThread != null)
      {
        playThread.Abort();
        playThread = null;
      }

      PlayMode = PlayModes.Stopped;
    }

    /// <summary>
    /// Beschreibt, dass der Mode der Wiedergabe geändert wurde
    /// </summary>
    public event EventHandler PlayModeChanged
    {
      // Explicit accessors combine delegates into the field that the PlayMode setter raises.
      add { playModeChanged = System.Delegate.Combine(playModeChanged, value) as System.EventHandler; }
      remove { playModeChanged = System.Delegate.Remove(playModeChanged, value) as System.EventHandler; }
    }
  }
}
