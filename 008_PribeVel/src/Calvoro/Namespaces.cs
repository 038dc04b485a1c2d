// Namespaces that sources of this part import but that hold no type of their own here.
namespace Calvoro.Tools.DIP
{
}

namespace Calvoro.CB.Utils
{
}
