// Namespaces that files of this library import, and that hold nothing they use.
namespace daldemex_wtn_library
{
}

namespace daldemex_wtn_library.Timerslave
{
}

namespace daldemex_wtn_timetick_apps_lib
{
}

namespace hLib
{
}
