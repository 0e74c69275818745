using System;
using System.Drawing;

namespace BrightIdeasSoftware
{	
	/// <summary>
	/// The render delegate can be used to completely change the drawing of a row or subitem.
	/// </summary>
	/// <param name="e">All paramters for the drawing operation</param>
	/// <param name="g">The graphics context to be used for drawing</param>
	/// <param name="r">The bounds of the subitem cell to be drawn</param>
	/// <param name="rowObject">The model object to be drawn</param>
	/// <returns>
	/// Return true to indicate that the renderer has finished its work for this drawing operation.
	/// </returns>
	/// <remarks>This delegate will be incovked for each cell being drawn. Invocations are cached.
	/// It is important that the renderer be as efficient as possible.
	/// </remarks>
	/// <example>
	/// <para>This sample re-implements the standard icon and text renderer.
	/// In your own renderer, you would use this space to completely change the way a cell appears.
	/// </para>
	/// <code lang="C#">
	/// private bool MyTextAndImageRenderer(EventArgs e, Graphics g, Rectangle r, Object rowObject) {
    ///     DrawTextAndImageEventArgs args = (DrawTextAndImageEventArgs)e;
    /// 
    ///     Rectangle imageBounds = args.SubItemBounds;
    ///     Rectangle textBounds = args.BestTextBounds;
    /// 
    ///     // Draw the image.
    ///     if (args.Image != null) {
    ///         // The docs say that Graphic.DrawImage() will resize the image to fit the dimensions of the rectangles.
    ///         // This is not true. The Bitmap.GetThumbnailImage() method does this correctly.
    ///         Image image = args.Image;
    ///         if (args.ItemHasOwnImage) {
    ///             image = args.Image.GetThumbnailImage(imageBounds.Width, imageBounds.Height, null, IntPtr.Zero);
    ///             args.Graphics.DrawImage(image, imageBounds.X, imageBounds.Y);
    ///         } else {
    ///             image = args.Image.GetThumbnailImage(16, 16, null, IntPtr.Zero);
    ///             args.Graphics.DrawImageUnscaled(image, imageBounds.X, args.ItemBounds.Top + 1);
    ///         }
    ///     }
    /// 
    ///     // Draw the text
    ///     if (args.Text.Length > 0) {
    ///         this.DefaultRenderer.DrawTextInRectangle(args.Graphics, textBounds, args.Text);
    ///     }
    /// 
    ///     return true;
    /// }
    /// </code>
    /// </example>
	public delegate bool RenderDelegate(EventArgs e, Graphics g, Rectangle r, object rowObject);
}
