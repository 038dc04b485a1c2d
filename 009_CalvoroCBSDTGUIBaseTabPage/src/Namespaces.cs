// Namespaces that files of this part import but that hold no type anywhere in the repository; nothing is used
// from them (TableTabPageAdv: Calvoro.CB.SDT.Utils.XML; DataLinkedTabPage: Calvoro.CBIB.Public.Enums).
namespace Calvoro.CB.SDT.Utils.XML { }

namespace Calvoro.CBIB.Public.Enums { }
