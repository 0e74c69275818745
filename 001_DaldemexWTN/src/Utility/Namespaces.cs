// Namespaces that files of this library import, and that hold nothing they use.
namespace Daldemex.WTN.Utils
{
}

namespace Daldemex.WTN.Rs485.WtnLog
{
}
