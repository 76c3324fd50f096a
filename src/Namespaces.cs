// Namespaces that files import and from which nothing is used yet.
namespace Brilarex.Data.WinNoEh { }
namespace Brilarex.Bridges { }
namespace Zenvoro.Content.AssetBundles.WinNoEh { }
namespace Zenvoro.Content.ARP.XML { }
namespace Zenvoro.Utility.Coherent { }
namespace Zenvoro.Exceptions { }
namespace eldalio.Ext { }
namespace eldalio.Utils { }
namespace eldalio.Events { }
namespace eldalio.Web { }
namespace UIData { }
