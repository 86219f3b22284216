/*
 * Declares an empty internal class in each of four namespaces; none of the classes has members or
 * code.
 */
namespace Evtetix.Cvb.Imaging {
	internal class NamespaceDoc {
	}
}

namespace Evtetix.Cvb.Imaging.Processing {
	internal class NamespaceDoc {
	}
}

namespace Evtetix.Cvb.Visualizing {
	internal class NamespaceDoc {
	}
}

namespace Evtetix.Cvb.Driver.Exceptions {
	internal class NamespaceDoc {
	}
}
