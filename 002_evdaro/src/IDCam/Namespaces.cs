namespace OptiCx.Exchange.Serialisation.Input { }
namespace System.Monads.Collections { }
namespace ScreensExchange { }
