/*
 * Pair of settable strings, holding one setting as a name and a value.
 */
namespace IDCam.Lorvolia.TimingClasses.Classes
{
    class LiteDbSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
