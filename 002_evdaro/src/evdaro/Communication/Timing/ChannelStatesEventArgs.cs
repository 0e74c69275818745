using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
  /// <summary>
  /// Object with the event args of a Timing.ChannelState event.
  /// </summary>
  public class ChannelStatesEventArgs : EventArgs
  {
    /// <summary>
    /// One flag per device channel; its length is whatever the sender provides.
    /// </summary>
    private bool[] m_channels;
    private Time m_timeOfDay;
    


    /// <summary>
    /// Gets or sets the time of day.
    /// </summary>
    /// <value>The time of day.</value>
    public Time TimeOfDay
    {
      get
      {
        return m_timeOfDay;
      }
      set
      {
        m_timeOfDay = value;
      }
    }
    /// <summary>
    /// Gets or sets the channels.
    /// </summary>
    /// <value>The channels.</value>
    public bool[] Channels
    {
      get
      {
        return m_channels;
      }
      set
      {
        m_channels = value;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelStatesEventArgs" /> class.
    /// </summary>
    public ChannelStatesEventArgs()
    {
      // Starts as an empty array, not null, so callers can enumerate it without a null check.
      this.Channels = new bool[0];
    }

  }
}
