using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
  /// <summary>
  /// Object with the event args for a passing detection
  /// </summary>
  public class PassingEventArgs : EventArgs
  {
    /// <summary>
    /// Starts empty, so Bib is never null before a value is assigned.
    /// </summary>
    private string m_bib = "";
    private int m_bibInteger;
    private string m_bibPrefix;
    private string m_code;
    private string m_channel;
    private ChannelTypes m_channelType;
    private Time m_time;
    private bool m_isStoredDetection;

    /// <summary>
    /// Gets or sets the bib.
    /// </summary>
    /// <value>The bib.</value>
    public string Bib
    {
      get
      {
        return m_bib;
      }
      set
      {
        m_bib = value;

        int bib;
        string prefix;
        // The split rules are those of TimingEvents.ParseBib, which the other event args share.
        TimingEvents.ParseBib(m_bib, out bib, out prefix);
        this.BibInteger = bib;
        this.BibPrefix = prefix;
      }
    }

    /// <summary>
    /// Gets or sets the bib integer.
    /// </summary>
    /// <value>The bib integer.</value>
    public int BibInteger
    {
      get
      {
        return m_bibInteger;
      }
      set
      {
        this.m_bibInteger = value;
      }
    }

    /// <summary>
    /// Gets or sets the bib prefix.
    /// </summary>
    /// <value>The bib prefix.</value>
    public string BibPrefix
    {
      get
      {
        return m_bibPrefix;
      }
      set
      {
        this.m_bibPrefix = value;
      }
    }

    /// <summary>
    /// Gets or sets the code.
    /// </summary>
    /// <value>The code.</value>
    public string Code
    {
      get
      {
        return m_code;
      }
      set
      {
        m_code = value;
      }
    }

    /// <summary>
    /// Gets or sets the channel.
    /// </summary>
    /// <value>The channel.</value>
    public string Channel
    {
      get
      {
        return m_channel;
      }
      set
      {
        m_channel = value;
      }
    }

    /// <summary>
    /// Gets or sets the type of the channel.
    /// </summary>
    /// <value>The type of the channel.</value>
    public ChannelTypes ChannelType
    {
      get
      {
        return m_channelType;
      }
      set
      {
        m_channelType = value;
      }
    }

    /// <summary>
    /// Gets or sets the time.
    /// </summary>
    /// <value>The time.</value>
    public Time Time
    {
      get
      {
        return m_time;
      }
      set
      {
        m_time = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this line contained a 
    /// stored detection
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is stored detection; otherwise, <c>false</c>.
    /// </value>
    public bool IsStoredDetection
    {
      get
      {
        return m_isStoredDetection;
      }
      set
      {
        m_isStoredDetection = value;
      }
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="PassingEventArgs"/> class.
    /// </summary>
    /// <param name="code">The code.</param>
    public PassingEventArgs (string code)
    {
      this.Code = code;
    }
  }
}
