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
