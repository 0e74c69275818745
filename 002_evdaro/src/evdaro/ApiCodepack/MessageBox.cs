/*
 * Shows a modal message with a chosen button set and icon, using one of two back ends. When
 * ApiCodepack.RunningOnVista is true it shows a Windows API Code Pack TaskDialog; otherwise it
 * shows the WinForms MessageBox. The two shorter Show overloads pass blank strings for the missing
 * caption or footer and forward to the five-argument overload. That overload turns the class's own
 * Buttons and Icons values into the back end's types through the matching To... mapper.
 */
using System;
using System.Windows.Forms;

using Microsoft.WindowsAPICodePack.Dialogs;

namespace evdaro.ApiCodepack

{
    public class MessageBox
    {
        /// <summary>
        /// These are library-neutral button sets, and each value has a case in both button mappers
        /// below. A value added here without a case in those mappers makes Show throw
        /// NotSupportedException.
        /// </summary>
        public enum Buttons { Ok, OkCancel, YesNo }
        public enum Icons { None, Information, Warning, Error }

        public static void Show(string text)
        {
            Show(text, "", "", Buttons.Ok, Icons.None);
        }

        public static void Show(string text, string caption, Buttons buttons, Icons icon)
        {
            Show(text, caption, "", buttons, icon);
        }

        public static void Show(string text, string caption, string footer, Buttons buttons, Icons icon)
        {

            if (ApiCodepack.RunningOnVista)
            {
                TaskDialog dialog = new TaskDialog();
            
                // Setting the owner to the handle returned by GetActiveWindow ties the task dialog
                // to that window instead of leaving it unowned.
                dialog.OwnerWindowHandle = ApiCodepack.GetActiveWindow();
                dialog.Caption = caption;

                dialog.Text = text;
                dialog.StandardButtons = ToTaskDialogButtons(buttons);
                dialog.Icon = ToTaskDialogIcon(icon);
                dialog.Show();
                
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(text, caption, ToMessageBoxButtons(buttons), ToMessageBoxIcon(icon));
            }
        }
        /// <summary>
        /// Maps to WinForms icons, and Information becomes Asterisk, which WinForms defines with
        /// the same value as MessageBoxIcon.Information. A value outside the enum, such as
        /// (Icons)7, falls to the default case and throws.
        /// </summary>
        private static MessageBoxIcon ToMessageBoxIcon(Icons icon)
        {
            switch (icon)
            {
                case Icons.None:
                    return MessageBoxIcon.None;
                case Icons.Information:
                    return MessageBoxIcon.Asterisk;
                case Icons.Warning:
                    return MessageBoxIcon.Warning;
                case Icons.Error:
                    return MessageBoxIcon.Error;
                default:
                    throw new NotSupportedException();
            }
        }

        private static TaskDialogStandardIcon ToTaskDialogIcon(Icons icon)
        {
            switch (icon)
            {
                case Icons.None:
                    return TaskDialogStandardIcon.None;
                case Icons.Information:
                    return TaskDialogStandardIcon.Information;
                case Icons.Warning:
                    return TaskDialogStandardIcon.Warning;
                case Icons.Error:
                    return TaskDialogStandardIcon.Error;
                default:
                    throw new NotSupportedException();
            }
        }


        private static MessageBoxButtons ToMessageBoxButtons(Buttons buttons)
        {
            switch (buttons)
            {
                case Buttons.Ok:
                    return MessageBoxButtons.OK;
                case Buttons.OkCancel:
                    return MessageBoxButtons.OKCancel;
                case Buttons.YesNo:
                    return MessageBoxButtons.YesNo;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// TaskDialog buttons are flags, so compound sets are combined with OR. OkCancel becomes Ok
        /// | Cancel and YesNo becomes Yes | No, matching the single WinForms values that
        /// ToMessageBoxButtons returns.
        /// </summary>
        private static TaskDialogStandardButtons ToTaskDialogButtons(Buttons buttons)
        {
            switch (buttons)
            {
                case Buttons.Ok:
                    return TaskDialogStandardButtons.Ok;
                case Buttons.OkCancel:
                    return TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel;
                case Buttons.YesNo:
                    return TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
