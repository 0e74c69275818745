/*
 * Chooses the key backlight colour, with Blue as 0 and Red as 1.
 */
namespace evdaro.XKeys
{
    public enum BacklightModes
    {
        Blue,
        Red
    }
}
