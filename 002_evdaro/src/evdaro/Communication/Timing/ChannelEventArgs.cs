using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
  /// <summary>
  /// Object with the event args of a Timing.ChannelPassing event.
  /// </summary>
  public class ChannelEventArgs : EventArgs
  {
    /// <summary>
    /// Starts empty, so Bib never returns null for an instance whose bib was never set.
    /// </summary>
    private string m_bib = "";
    /// <summary>
    /// Kept in step with m_bib only through the Bib setter; writing BibInteger directly leaves Bib
    /// unchanged.
    /// </summary>
    private int m_bibInternal;
    private string m_bibPrefix;
    private string m_channel;
    private ChannelTypes m_channelType;
    private Time m_time;
    private int m_group;
    private bool m_flanke;
    private Time m_runtime;
    private string m_line;

    /// <summary>
    /// Bib of the passing detection
    /// </summary>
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
        // The integer part and prefix come from TimingEvents.ParseBib, so the split rules live
        // there and not in this class.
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
        return m_bibInternal;
      }
      set
      {
        this.m_bibInternal = value;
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
    /// Channel of the passing detectio
    /// </summary>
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
    /// Type of channel
    /// </summary>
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
    /// Time of passing detection
    /// </summary>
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
    /// Gets or sets the group.
    /// </summary>
    /// <value>The group.</value>
    public int Group
    {
      get
      {
        return m_group;
      }
      set
      {
        m_group = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is flanke.
    /// </summary>
    /// <value><c>true</c> if this instance is flanke; otherwise, <c>false</c>.</value>
    public bool Flanke
    {
      get
      {
        return m_flanke;
      }
      set
      {
        m_flanke = value;
      }
    }

    /// <summary>
    /// Gets or sets the Runtime of the bib
    /// </summary>
    /// <value>The runtime.</value>
    public Time Runtime
    {
      get
      {
        return m_runtime;
      }
      set
      {
        m_runtime = value;
      }
    }

    /// <summary>
    /// Gets or sets the line.
    /// </summary>
    /// <value>The line.</value>
    public string Line
    {
      get
      {
        return m_line;
      }
      set
      {
        m_line = value;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelEventArgs"/> class.
    /// </summary>
    public ChannelEventArgs()
      : this ("")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelEventArgs"/> class.
    /// </summary>
    /// <param name="line">The line.</param>
    public ChannelEventArgs(string line)
    {
      this.Line = line;
      // Every constructor that chains here starts with Flanke false; the PassingEventArgs
      // constructor does not chain, so it relies on the field default, which is also false.
      this.Flanke = false;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelEventArgs" /> class.
    /// </summary>
    /// <param name="line">The line.</param>
    /// <param name="bib">The bib.</param>
    public ChannelEventArgs(string line, string bib)
      : this(line)
    {
      // Assigning through the property splits the bib into BibInteger and BibPrefix as a side
      // effect.
      this.Bib = bib;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelEventArgs" /> class.
    /// </summary>
    /// <param name="line">The line.</param>
    /// <param name="bib">The bib.</param>
    public ChannelEventArgs(string line, int bib)
      : this(line)
    {
      // The Bib setter already parses the text; the next two assignments then force the integer
      // back to the given value and the prefix to empty, whatever the parser returned.
      this.Bib = bib.ToString();
      this.BibInteger = bib;
      this.BibPrefix = "";
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelEventArgs"></see> class.
    /// </summary>
    /// <param name="e">The <see cref="evdaro.Communication.Timing.PassingEventArgs"></see> instance containing the event data.</param>
    public ChannelEventArgs(PassingEventArgs e)
    {
      this.Bib = e.Bib;
      this.Channel = e.Channel;
      this.ChannelType = e.ChannelType;
      this.Time = e.Time;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // Time is formatted through its own ToString, and a null Channel or Time shows up as an
      // empty segment.
      return string.Format("Channel: {0}, Bib: {1}, Time: {2}, Flanke: {3}", this.Channel, this.Bib, this.Time, this.Flanke);
    }
  }
}
