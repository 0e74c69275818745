using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace IDCam
{
	/// <summary>
	/// Outside components whose use the about box names.
	/// </summary>
	[Flags]
	public enum ThirdPartyLicenses
	{
		None = 0,
		AvalonDock = 1,
	}

	/// <summary>
	/// About box: the product name (with the program's version when <paramref name="showVersion"/>), the info text and
	/// any extra text.
	/// </summary>
	public class AboutScreen : Form
	{
		public AboutScreen(string productName, string info, string extraInfo, bool showVersion)
		{
			Text = productName;
			Size = new Size(420, 260);
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;

			var text = productName + (showVersion ? " " + Assembly.GetExecutingAssembly().GetName().Version : "") + "\r\n\r\n" + info;
			if (!string.IsNullOrEmpty(extraInfo))
				text += "\r\n\r\n" + extraInfo;
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(12) });
			Controls.Add(okButton);
			AcceptButton = CancelButton = okButton;
		}
	}

	/// <summary>
	/// The about box of the Daldemex edition, naming the outside components used.
	/// </summary>
	public class AboutScreenDALDEMEX : AboutScreen
	{
		public AboutScreenDALDEMEX(string productName, string info, ThirdPartyLicenses thirdPartyLicenses)
			: base(productName, info, thirdPartyLicenses == ThirdPartyLicenses.None ? "" : "Uses: " + thirdPartyLicenses, true)
		{
		}
	}
}
