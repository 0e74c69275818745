using IDCam.Localization;

namespace IDCam.Library
{
    /// <summary>
    /// Log texts of the image cache.
    /// </summary>
    internal static class CamLoc
    {
        internal static string Exception_On_Camera_Timeout => Strings.ResourceManager.GetString("Exception_On_Camera_Timeout");
        internal static string Exception_On_Camera_Load_Image => Strings.ResourceManager.GetString("Exception_On_Camera_Load_Image");
    }
}
