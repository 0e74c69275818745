/*
 * Holds one channel's settings for a view bound through INotifyPropertyChanged: channel number,
 * name, edge type and rising and falling delay times, plus display strings and visibility flags
 * derived from them. Setting Type is the only place that raises change events, and it raises them
 * for the two visibility flags.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelraVik.OptiC3
{
    public class ChannelSettings : INotifyPropertyChanged
    {
        private ChannelTypes type;

        public int Channel { get; set; }

        public string Name { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public ChannelTypes Type
        {
            get => type;
            set
            {
                type = value;
                // Type's own name is not raised, only the two flags that depend on it.
                OnPropertyChanged(nameof(IsDelaytimeRisingVisible));
                OnPropertyChanged(nameof(IsDelaytimeFallingVisible));
            }
        }

        public string ChannelString => $"C{Channel}";

        /// <summary>
        /// Seconds and Fractions / 100 each print as two digits; for example, Seconds 3 and
        /// Fractions 500 give "03.05".
        /// </summary>
        public string DelaytimeRisingString => DelaytimeRising.Seconds.ToString("00") + "." + (DelaytimeRising.Fractions / 100).ToString("00");

        public string DelaytimeFallingString => DelaytimeFalling.Seconds.ToString("00") + "." + (DelaytimeFalling.Fractions / 100).ToString("00");

        public string TypeString
        {
            get
            {
                switch (Type)
                {
                    case ChannelTypes.Falling:
                        return "F";
                    case ChannelTypes.Rising:
                        return "R";
                    case ChannelTypes.Both:
                        return "B";
                    default:
                        // Any Type value other than the three named cases throws here.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public bool IsDelaytimeRisingVisible => Type == ChannelTypes.Both || Type == ChannelTypes.Rising;

        public bool IsDelaytimeFallingVisible => Type == ChannelTypes.Both || Type == ChannelTypes.Falling;

        /// <summary>
        /// When no name is passed, CallerMemberName supplies the calling member's name.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Both delays start at half a second.
        /// </summary>
        public evdaro.Competition.Time DelaytimeRising { get; set; } = evdaro.Competition.Time.FromSeconds(0.5f);

        public evdaro.Competition.Time DelaytimeFalling { get; set; } = evdaro.Competition.Time.FromSeconds(0.5f);
    }
}
