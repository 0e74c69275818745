using evdaro.Math3D;
using evdaro.Communication;
using evdaro.Communication.Serial;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// TimyDevices reuses these ordinals, for example Daldemex_Timy_Stopwatch = 7 and
    /// Daldemex_Timy_LapTimer = 26. New members may only be added at the end, and existing ones must
    /// never be reordered.
    /// </summary>
    public enum Devices
    {
        Daldemex_Tdc_8000,
        Daldemex_Tdc_4000,
        Daldemex_Comet_Stopwatch,
        Daldemex_Comet_Memotimer,
        Daldemex_S3,
        Daldemex_S4_Channel,
        Daldemex_S4_Sequential,
        Daldemex_Timy_Stopwatch,
        Daldemex_Timy_Backup,
        Daldemex_Timy_PCTimer,
        Daldemex_Timy_Speed,
        Daldemex_Timy_TrackTimer,
        Daldemex_Opti,
        Daldemex_Tdc_8000_Speed,
        Daldemex_Tdc_8000_ShowJumping,
        Daldemex_Tdc_8000_Parallel,
        Daldemex_SelftimerSF3,
        Daldemex_Timy_ParallelDiff,
        TagHeuer_Cp540,
        TagHeuer_ChronelecDecoder,
        evdaro_TransponderManager,
        MyLaps_Orbits,
        MyLaps_P3Protocol,
        RaceResult_RaceResultSystem,
        Daldemex_Timy_TrainingRef,
        MyLaps_ToolkitTcpIpExporter,
        Daldemex_Timy_LapTimer,
        DigitechTiming_Master,
        evdaro_SerialHandshake,
        Macsha_All4One,
        Matrix_Powertag,
        Daldemex_Mt1,
        Daldemex_Ted2,
        Daldemex_Asc3,
        Microgate_Rei2,
    }
}
