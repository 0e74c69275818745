// A namespace AdditionalTiming.cs imports and uses nothing from; declared empty so the using resolves.
namespace evdaro.AdditionalTimingLibrary.DUSB { }
