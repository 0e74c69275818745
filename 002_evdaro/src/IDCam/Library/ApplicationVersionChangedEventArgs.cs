/*
 * Event arguments that carry one ApplicationVersions value, read and written through a plain
 * property with no checks.
 */
using System;
using ul = IDCam.ApplicationVersion;
using System.Windows;

namespace IDCam.Library
{
  public class ApplicationVersionChangedEventArgs : EventArgs
  {
    ul.ApplicationVersions applicationVersion;

    public ul.ApplicationVersions ApplicationVersion
    {
      get { return applicationVersion; }
      set { applicationVersion = value; }
    }
  }
}
