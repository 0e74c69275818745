using System.Windows.Input;
using System.Xml.Serialization;

namespace evdaro.Settings
{
    /// <summary>
    /// One keyboard binding, a command name and the key (with modifier keys) that triggers it.
    /// </summary>
    public class CommandBinding
    {
        /// <summary>
        /// For the XML serializer.
        /// </summary>
        public CommandBinding()
        {
        }

        /// <summary>
        /// A command without a key, e.g. an enum value; its ToString is the command name.
        /// </summary>
        public CommandBinding(object command)
        {
            Command = command?.ToString();
        }

        public CommandBinding(string command, Key key) : this(command, ModifierKeys.None, key)
        {
        }

        public CommandBinding(string command, ModifierKeys modifiers, Key key)
        {
            Command = command;
            Modifiers = modifiers;
            Key = key;
        }

        [XmlAttribute]
        public string Command { get; set; }

        [XmlAttribute]
        public ModifierKeys Modifiers { get; set; }

        /// <summary>
        /// Key.None for a command that has no key.
        /// </summary>
        [XmlAttribute]
        public Key Key { get; set; }

        /// <summary>
        /// The command name: callers turn a binding back into their command through it.
        /// </summary>
        public override string ToString()
        {
            return Command;
        }
    }
}
