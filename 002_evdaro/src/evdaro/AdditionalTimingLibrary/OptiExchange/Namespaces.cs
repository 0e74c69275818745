namespace evdaro.AdditionalTimingLibrary.OptiExchange.Algeconnector { }
namespace evdaro.AdditionalTimingLibrary.OptiExchange.DaldemexDisplay { }
namespace evdaro.AdditionalTimingLibrary.OptiExchange.DaldemexVersatileExchange { }
namespace evdaro.AdditionalTimingLibrary.OptiExchange.Fastline { }
namespace evdaro.AdditionalTimingLibrary.OptiExchange.FinishLynx { }
namespace IDCam.Loop { }
namespace NDILib.DTO { }
namespace ScreensInternals.Interop.Exchange { }
namespace evdaro.Common.IO
{
    // Target of the unused alias "file" in DaldemexVersatileExchangeOutput.cs.
    static class File { }
}
