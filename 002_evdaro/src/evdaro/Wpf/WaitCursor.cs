using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace evdaro.Wpf
{
    /// <summary>
    /// Shows the wait cursor over an element until the UI thread is idle again.
    /// </summary>
    public static class WaitCursor
    {
        /// <summary>
        /// Shows the wait cursor over <paramref name="element"/> now; its previous cursor comes back by itself once
        /// the work started on the UI thread has finished and the dispatcher is idle. Call it on the element's thread.
        /// </summary>
        public static void Start(FrameworkElement element)
        {
            // A second call before the restore keeps the first call's cursor to come back to.
            if (element == null || element.Cursor == Cursors.Wait)
                return;
            Cursor previous = element.Cursor;
            element.Cursor = Cursors.Wait;
            Mouse.UpdateCursor();
            element.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => element.Cursor = previous));
        }
    }
}
