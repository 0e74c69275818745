/*
 * Event data holding one settable text message, which stays null until a caller assigns it.
 */
using System;

namespace IDCam
{
  public class CompetitionLoadingEventArgs : EventArgs
  {
    // Fields

    private string mes;

    // Properties

    public string Message
    { 
      get { return this.mes; }
      set { this.mes = value; }
    }

    // Constructor

    public CompetitionLoadingEventArgs()
    {
    }
  }
}
