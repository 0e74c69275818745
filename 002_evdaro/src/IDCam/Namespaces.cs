// Namespaces that IDCam files import but use nothing from; declared empty so those using directives resolve.
namespace OptiCx.Exchange.Serialisation.Input { }
namespace System.Monads.Collections { }
namespace ScreensExchange { }
