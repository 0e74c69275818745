namespace PelraVik.OptiC3.Analysis { }
namespace PelraVik.OptiC3.Cameras { }
namespace PelraVik.OptiC3.Rendita { }
namespace PelraVik.OptiC3.Shared { }
namespace Screens.Assorted { }
namespace Screens.Visuals.Exchange { }
