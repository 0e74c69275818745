using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
  /// <summary>
  /// The passed seconds or points of a rider
  /// </summary>
  public class SecondsOrPointsEventArgs : EventArgs
  {
    /// <summary>
    /// Unlike the passing and channel args, this Bib setter does no parsing, so the integer and
    /// prefix are set only by the constructors.
    /// </summary>
    private string m_bib;
    private int m_bibInternal;
    private string m_bibPrefix;
    private string m_channel;
    private ChannelTypes m_channelType;
    private decimal m_value;
    private Types m_type;
    private Time m_time;

    /// <summary>
    /// Bib of the rider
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
    /// Device channel of timer or hardkeys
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
    /// Passed seconds or points
    /// </summary>
    public decimal Value
    {
      get
      {
        return m_value;
      }
      set
      {
        m_value = value;
      }
    }

    /// <summary>
    /// Type of the seconds or points
    /// </summary>
    public Types Type
    {
      get
      {
        return m_type;
      }
      set
      {
        m_type = value;
      }
    }

    /// <summary>
    /// Parses the bib once here, because the Bib setter does not.
    /// </summary>
    public SecondsOrPointsEventArgs(string bib)
    {
      this.Bib = bib;

      int bibInteger;
      string bibPrefix;
      TimingEvents.ParseBib(bib, out bibInteger, out bibPrefix);
      this.BibInteger = bibInteger;
      this.BibPrefix = bibPrefix;
    }

    /// <summary>
    /// The integer is taken as given and the prefix is empty, so no parsing is needed.
    /// </summary>
    public SecondsOrPointsEventArgs(int bib)
    {
      this.Bib = bib.ToString();
      this.BibInteger = bib;
      this.BibPrefix = "";
    }

    /// <summary>
    /// Value of passed seconds or points as string
    /// </summary>
    public string ValueString
    {
      get
      {
        // Always shows two decimals, for example 3.5 becomes "3.50"; the decimal separator follows
        // the current culture.
        return this.Value.ToString("0.00");
      }
    }

    /// <summary>
    /// Not set by either constructor, so it stays null unless assigned.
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
    /// Indicate which time is passed
    /// </summary>
    public enum Types
    {
      Countdown,
      Timeout,
      Runtime,
      RuntimeWithTimePenalties,
      TimePenalties,
      Fault,
      Faults,
      FaultsAndPenalties,
    };
  }
}
