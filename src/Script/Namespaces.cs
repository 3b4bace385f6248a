// Namespaces that game files import ("using ...;") but take no type from: QuavoTo.MenuItems (UIModule, SoundModule,
// SteamModule), GraphNovel.Common and GraphNovel.Models (ModalChapterStart, ModalCommandList), GameNovel (GameSettingUI),
// Personal.Core (PurchaseManager), ElviVan (SearchScreen).
namespace QuavoTo.MenuItems { }
namespace GraphNovel.Common { }
namespace GraphNovel.Models { }
namespace GameNovel { }
namespace Personal.Core { }
namespace ElviVan { }
