/*
 * Gives the code its Timing by casting DataContext, which yields null for anything else.
 */
using System.Windows.Controls;

namespace evdaro.Communication.Timing.Wpf
{
    public partial class TimingUserControl : UserControl
    {
        private Timing TimingPort
        {
            get
            {
                return this.DataContext as Timing;
            }
        }
    }
}
