// Namespaces that src/ imports with `using` but takes no type from.
namespace SkyWarDataControl { }
namespace SkyWarConstants { }
namespace SkyWarGame { }
namespace Extentions { }
namespace SevenDaysStar { }
