using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml.Serialization;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace evdaro.Settings
{
    /// <summary>
    /// The keyboard bindings of a program, read from an XML file that is created with the defaults.
    /// </summary>
    public abstract class CommandBindings
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(List<CommandBinding>), new XmlRootAttribute("CommandBindings"));

        private string filename;
        private List<CommandBinding> bindings = new List<CommandBinding>();

        /// <summary>
        /// The bindings a new file starts with.
        /// </summary>
        protected abstract List<CommandBinding> GetDefaultBindings();

        /// <summary>
        /// Every command that can be bound, for the overview window.
        /// </summary>
        protected abstract List<CommandBinding> GetAllBindings();

        /// <summary>
        /// Reads the bindings from the file. A missing file is written with the default bindings.
        /// A file that cannot be read is left as it is for the user to mend, and the defaults are
        /// used meanwhile.
        /// </summary>
        protected void Initialize(string filename)
        {
            this.filename = filename;
            if (!File.Exists(filename))
            {
                bindings = GetDefaultBindings();
                string folder = Path.GetDirectoryName(Path.GetFullPath(filename));
                Directory.CreateDirectory(folder);
                using (var stream = File.Create(filename))
                {
                    serializer.Serialize(stream, bindings);
                }
                return;
            }
            try
            {
                using (var stream = File.OpenRead(filename))
                {
                    bindings = (List<CommandBinding>)serializer.Deserialize(stream);
                }
            }
            catch (InvalidOperationException ex)
            {
                Trace.WriteLine("Command bindings " + filename + " could not be read, using the defaults: " + ex.GetBaseException().Message);
                bindings = GetDefaultBindings();
            }
        }

        /// <summary>
        /// The command bound to the pressed key with exactly the modifiers held, or null. With Alt
        /// held WPF reports Key.System and the key itself in SystemKey.
        /// </summary>
        public object GetCommand(KeyEventArgs e)
        {
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            return FindCommand(key, e.KeyboardDevice.Modifiers);
        }

        /// <summary>
        /// The command bound to the key without modifiers, or null.
        /// </summary>
        public object GetCommand(Key key)
        {
            return FindCommand(key, ModifierKeys.None);
        }

        private object FindCommand(Key key, ModifierKeys modifiers)
        {
            if (key == Key.None)
            {
                return null;
            }
            return bindings.FirstOrDefault(b => b.Key == key && b.Modifiers == modifiers)?.Command;
        }

        /// <summary>
        /// Lists every command with its keys. The file can be opened from there; it is read again
        /// when the window closes, so edits take effect at once.
        /// </summary>
        public void ShowWindow()
        {
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            list.Columns.Add("Command", 220);
            list.Columns.Add("Keys", 300);
            var commands = GetAllBindings().Select(b => b.Command).Union(bindings.Select(b => b.Command));
            foreach (string command in commands)
            {
                var keys = bindings.Where(b => b.Command == command && b.Key != Key.None).Select(b => KeyText(b));
                list.Items.Add(new ListViewItem(new[] { command, string.Join(", ", keys) }));
            }

            var openButton = new Button { Text = "Open file", AutoSize = true };
            openButton.Click += (sender, e) => Process.Start(filename);
            var closeButton = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(closeButton);
            buttons.Controls.Add(openButton);
            var fileLabel = new Label { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(4), Text = filename };

            using (var form = new Form { Text = "Command bindings", Size = new Size(580, 600), StartPosition = FormStartPosition.CenterScreen, ShowInTaskbar = false, MinimizeBox = false, CancelButton = closeButton })
            {
                form.Controls.Add(list);
                form.Controls.Add(fileLabel);
                form.Controls.Add(buttons);
                form.ShowDialog();
            }
            Initialize(filename);
        }

        /// <summary>
        /// The key as shown to the user, e.g. "Control, Shift" + F12 gives "Control+Shift+F12".
        /// </summary>
        private static string KeyText(CommandBinding binding)
        {
            string key = binding.Key.ToString();
            return binding.Modifiers == ModifierKeys.None ? key : binding.Modifiers.ToString().Replace(", ", "+") + "+" + key;
        }
    }
}
