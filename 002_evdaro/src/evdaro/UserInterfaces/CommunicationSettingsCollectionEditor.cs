using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using evdaro.UserInterface;

namespace evdaro.UserInterfaces
{
    /// <summary>
    /// Replaces the standard collection editor with the CommunicationSettingsCollection dialog.
    /// </summary>
    public class CommunicationSettingsCollectionEditor : CollectionEditor
    {
        private CommunicationSettingsCollection _editor;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationSettingsCollectionEditor"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public CommunicationSettingsCollectionEditor(Type type)
            : base(type)
        {
            
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Gets the editor style used by the <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)" /> method.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that can be used to gain additional context information.</param>
        /// <returns>
        /// A <see cref="P:System.Drawing.Design.UITypeEditor.EditorStyle" /> value that indicates the style of editor used by <see cref="M:System.Drawing.Design.UITypeEditor.EditValue" />. If the <see cref="T:System.Drawing.Design.UITypeEditor" /> does not support this method, then <see cref="Overload:System.Drawing.Design.UITypeEditor.GetEditStyle" /> returns <see cref="F:System.Drawing.Design.UITypeEditorEditStyle.None" />.
        /// </returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Edits the specified object's value using the editor style indicated by the <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle" /> method.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that can be used to gain additional context information.</param>
        /// <param name="provider">An <see cref="T:System.IServiceProvider" /> that this editor can use to obtain services.</param>
        /// <param name="value">The object to edit.</param>
        /// <returns>
        /// The new value of the object. If the value of the object has not changed, this should return the same object it was passed.
        /// </returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // A value that is not a CommunicationSettings array is replaced by an empty array,
            // so the editor starts empty.
            _editor = new CommunicationSettingsCollection(value as evdaro.Communication.CommunicationSettings[] ?? new evdaro.Communication.CommunicationSettings[0]);
            if (_editor.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return value;
            // Returns a new array only when the dialog is confirmed with OK; otherwise the
            // original array is kept.
            return _editor.GetCommunicationSettings();
        }
        #endregion
    }
}
