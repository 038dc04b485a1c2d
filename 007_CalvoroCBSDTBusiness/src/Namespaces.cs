// A namespace that Context.cs imports but that holds no type anywhere in the repository; nothing is used from it.
namespace Calvoro.CB.SDT.Business.Base { }
