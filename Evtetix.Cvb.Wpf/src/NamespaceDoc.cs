/*
 * Declares an empty internal class named NamespaceDoc in each of eight namespaces under
 * Evtetix.Cvb.Wpf. The classes have no members, and nothing shown uses them.
 */
namespace Evtetix.Cvb.Wpf {
	internal class NamespaceDoc {
	}
}

namespace Evtetix.Cvb.Wpf.Imaging {
	internal class NamespaceDoc {
	}
}

namespace Evtetix.Cvb.Wpf.ImageEditorTools {
	internal class NamespaceDoc {
	}
}

namespace Evtetix.Cvb.Wpf.Converters {
	internal class NamespaceDoc {
	}
}

namespace Evtetix.Cvb.Wpf.Controls {
	/// <summary>
	/// The name doesn't clash because each copy sits in a different namespace.
	/// </summary>
	internal class NamespaceDoc {
	}
}

namespace Evtetix.Cvb.Wpf.BitOverlays {
	internal class NamespaceDoc {
	}
}

namespace Evtetix.Cvb.Wpf.Behaviors {
	internal class NamespaceDoc {
	}
}

namespace Evtetix.Cvb.Wpf.Adorners {
	internal class NamespaceDoc {
	}
}
