namespace Daldemex.WTN.Utils
{
}

namespace Daldemex.WTN.Rs485.WtnLog
{
}
