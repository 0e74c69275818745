using System;
using System.ComponentModel;
using System.Windows.Forms;
using evdaro.UserInterface;

namespace evdaro.Settings
{
    /// <summary>
    /// Base of the evdaro settings classes; property change notification and the property grid dialog.
    /// </summary>
    [Serializable]
    public abstract class BaseSettings : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged; an empty name tells bindings that every property changed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Edits the object in place in the property grid dialog. Returns true when the dialog was
        /// closed with OK; changes are applied while editing either way.
        /// </summary>
        public static bool ShowDialog(object settings, string title)
        {
            using (var dialog = new EditSettings(settings))
            {
                if (!string.IsNullOrEmpty(title))
                {
                    dialog.Text = title;
                }
                return dialog.ShowDialog() == DialogResult.OK;
            }
        }
    }
}
