// Stands in for Microsoft.WindowsAPICodePack.Dialogs' TaskDialog: shown as a Windows Forms message box.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	[Flags]
	public enum TaskDialogStandardButtons
	{
		None = 0,
		Ok = 1,
		Yes = 2,
		No = 4,
		Cancel = 8
	}

	public enum TaskDialogStandardIcon
	{
		None,
		Warning,
		Error,
		Information
	}

	public class TaskDialog
	{
		public string Caption { get; set; }
		public string Text { get; set; }
		public TaskDialogStandardIcon Icon { get; set; }
		public TaskDialogStandardButtons StandardButtons { get; set; }
		public IntPtr OwnerWindowHandle { get; set; }

		public void Show()
		{
			var buttons = (StandardButtons & TaskDialogStandardButtons.Yes) != 0 ? MessageBoxButtons.YesNo
				: (StandardButtons & TaskDialogStandardButtons.Cancel) != 0 ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK;
			var icon = Icon == TaskDialogStandardIcon.Error ? MessageBoxIcon.Error
				: Icon == TaskDialogStandardIcon.Warning ? MessageBoxIcon.Warning
				: Icon == TaskDialogStandardIcon.Information ? MessageBoxIcon.Information : MessageBoxIcon.None;
			// Ignores OwnerWindowHandle and returns no result, unlike the real Show, which returns
			// a TaskDialogResult.
			MessageBox.Show(Text, Caption, buttons, icon);
		}
	}
}
