using System;

namespace evdaro.Communication.Timing
{
  /// <summary>
  /// Object with the event args of a Timing.Speed event.
  /// </summary>
  public class SpeedEventArgs : EventArgs
  {
    private string m_bib;
    private int m_bibInternal;
    private string m_bibPrefix;
    /// <summary>
    /// Defaults to KilometersPerHour, the first enum member, when the channel matches no known
    /// unit.
    /// </summary>
    private SpeedType m_type;
    private string m_channel;
    private decimal m_speed;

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
        // No parsing on assignment, so changing Bib later leaves BibInteger and BibPrefix stale.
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
    /// Gets or sets the type of the speed.
    /// </summary>
    /// <value>The type of the speed.</value>
    public SpeedType Type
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
    /// Gets or sets the speed.
    /// </summary>
    /// <value>The speed.</value>
    public decimal Speed
    {
      get
      {
        return m_speed;
      }
      set
      {
        m_speed = value;
      }
    }

    public SpeedEventArgs(string bib, string channel)
    {
      this.Bib = bib;

      int bibInteger;
      string bibPrefix;
      TimingEvents.ParseBib(bib, out bibInteger, out bibPrefix);
      this.BibInteger = bibInteger;
      this.BibPrefix = bibPrefix;

      // The channel must be set before the speed type is derived from it, and a null channel
      // throws in SpeedTypeFromChannel.
      this.Channel = channel;
      this.SpeedTypeFromChannel();
    }


    public SpeedEventArgs(int bib, string channel)
    {
      this.Bib = bib.ToString();
      this.BibInteger = bib;
      this.BibPrefix = "";

      this.Channel = channel;
      this.SpeedTypeFromChannel();
    }

    /// <summary>
    /// The match ignores case, so "KPH" and "kph" both give KilometersPerHour; any other text
    /// leaves Type unchanged.
    /// </summary>
    private void SpeedTypeFromChannel()
    {
      // ToLower uses the current culture.
      switch (this.Channel.ToLower())
      {
        case "kph":
          this.Type = SpeedType.KilometersPerHour;
          break;

        case "mph":
          this.Type = SpeedType.MilesPerHour;
          break;

        case "mps":
          this.Type = SpeedType.MetersPerSecond;
          break;

      }
    }

    /// <summary>
    /// Indicate the type of speed: kph, mph, mps
    /// </summary>
    public enum SpeedType
    {
      KilometersPerHour,
      MilesPerHour,
      MetersPerSecond
    };
  }
}
