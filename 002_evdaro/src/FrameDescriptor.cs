/// <summary>
/// Holds the width, height and pixel format of a decoded frame. Descriptors compare equal and hash
/// alike when all three values match, so one can be checked against another by value.
/// </summary>
internal class FrameDescriptor
{
    public FrameDescriptor(int width, int height, FrameFormat format)
    {
        Width = width;
        Height = height;
        Format = format;
    }

    public int Width { get; }

    public int Height { get; }

    public FrameFormat Format { get; }

    /// <summary>
    /// A zero size or FrameFormat.Unknown marks the descriptor as not yet set, like the one
    /// H264Decoder starts with.
    /// </summary>
    public bool IsValid => Width != 0 && Height != 0 && Format != FrameFormat.Unknown;

    protected bool ValuesEqual(FrameDescriptor other)
    {
        if (Width != other.Width || Height != other.Height || Format != other.Format)
            return false;
        
        return true;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj))
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        // The exact type check keeps a derived descriptor from equalling a base one even when all
        // three values match.
        if (obj.GetType() != GetType())
            return false;

        return ValuesEqual((FrameDescriptor)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Mixes the three fields with the multiplier 397; unchecked lets the products wrap on
            // overflow instead of throwing.
            int hashCode = Width;
            hashCode = (hashCode * 397) ^ Height;
            hashCode = (hashCode * 397) ^ (int)Format;
            return hashCode;
        }
    }
}
