/*
 * Test window that feeds hand-entered impulses, passings and a fixed OptiExchange message into an
 * AdditionalTiming instance as if they had come from hardware. Each button reads its text boxes on
 * the UI thread and then makes the call on a new thread. The timing code therefore runs off the UI
 * thread, in the same way as real device input.
 */
using System.Windows;
using evdaro.Communication.Timing;
using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary
{
    public partial class DebugWindow : Window
    {
        private AdditionalTiming _additionalTiming;
        
        public DebugWindow(AdditionalTiming additionalTiming)
        {
            InitializeComponent();
            _additionalTiming = additionalTiming;
        }

        /// <summary>
        /// Sends a Regular channel impulse with an empty first argument and the bib typed in,
        /// through the same OnChannel entry point that a timing device uses. The clock text is
        /// parsed into a Time before the thread starts, so an invalid entry fails here on the UI
        /// thread.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var bib = BibTextBox.Text;
            var time = new Time(ClockTextBox.Text, true);
            var channel = ChannelTextBox.Text;
            new System.Threading.Thread((() =>
            {
                _additionalTiming.OnChannel(null,new ChannelEventArgs("", bib)
                {
                    Time = time, Channel = channel, ChannelType = ChannelTypes.Regular
                });
            })).Start();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            new System.Threading.Thread((() =>
            {
            })).Start();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            new System.Threading.Thread((() =>
            {
            })).Start();
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            // Runs TestBalock on its own thread so that handling the block does not block the
            // window.
            new System.Threading.Thread((TestBalock)).Start();
        }

        /// <summary>
        /// Hands a fixed "/UPDATE|" message holding a referee list to the block handler, as if
        /// OptiExchange had received it.
        /// </summary>
        private void TestBalock()
        {
            _additionalTiming.OptiExchange_BlockReceived(null,@"/UPDATE|{""Referees"":[{""Ix"":14,""Name"":""a"",""Firstname"":""a"",""CategoryGroup"":-1,""IsPresent"":true,""IsActive"":false,""DataComplete"":""1"",""AllStatus"":""C""},{""Ix"":15,""Name"":""b"",""Firstname"":""b"",""CategoryGroup"":-1,""IsPresent"":true,""IsActive"":false,""DataComplete"":""1"",""AllStatus"":""C""},{""Ix"":16,""Name"":""c"",""Firstname"":""c"",""CategoryGroup"":-1,""IsPresent"":true,""IsActive"":false,""DataComplete"":""1"",""AllStatus"":""C""},{""Ix"":17,""Name"":""d"",""Firstname"":""d"",""CategoryGroup"":-1,""IsPresent"":true,""IsActive"":false,""DataComplete"":""1"",""AllStatus"":""C""},{""Ix"":18,""Name"":""e"",""Firstname"":""e"",""CategoryGroup"":-1,""IsPresent"":true,""IsActive"":true,""DataComplete"":""1"",""AllStatus"":""C""},{""Ix"":19,""Name"":""f"",""Firstname"":""f"",""CategoryGroup"":-1,""IsPresent"":true,""IsActive"":false,""DataComplete"":""1"",""AllStatus"":""C""},{""Ix"":20,""Name"":""g"",""Firstname"":""g"",""CategoryGroup"":-1,""IsPresent"":false,""IsActive"":false,""DataComplete"":""1"",""AllStatus"":""C""},{""Ix"":21,""Name"":""h"",""Firstname"":""h"",""CategoryGroup"":-1,""IsPresent"":true,""IsActive"":false,""DataComplete"":""1"",""AllStatus"":""C""},{""Ix"":22,""Name"":""i"",""Firstname"":""i"",""CategoryGroup"":-1,""IsPresent"":true,""IsActive"":false,""DataComplete"":""1"",""AllStatus"":""C""}]}");
            
        }

        /// <summary>
        /// Simulates a transponder passing that already carries a bib, so it goes down the
        /// already-mapped path of TimingEvents_Passing instead of the channel path.
        /// </summary>
        private void button1_Copy_Click(object sender, RoutedEventArgs e)
        {
            var code = CodeTextBox.Text;
            var bib = BibTextBox.Text;
            var time = new Time(ClockTextBox.Text, true);
            var channel = ChannelTextBox.Text;
            new System.Threading.Thread((() =>
            {
                _additionalTiming.TimingEvents_Passing(null,new PassingEventArgs(code) 
                { 
                    Bib = bib,
                    Time = time, Channel = channel, ChannelType = ChannelTypes.Regular
                });
            })).Start();
        }
    }
}
