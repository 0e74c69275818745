using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace evdaro.UserInterface
{
    /// <summary>
    /// Property grid editor that picks an image file and returns its path.
    /// </summary>
    public class ImageFileNameEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Cancelling the dialog keeps the old value.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var dialog = new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif|*.*|*.*", FileName = value as string })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : value;
            }
        }
    }
}
