using System.Runtime.CompilerServices;

// The WPF library (part 010) uses the internal native wrappers (ImgLib, callbacks, ...) of this
// assembly instead of compiling its own copies.
[assembly: InternalsVisibleTo("Evtetix.Cvb.Wpf")]
// The tests reach the internal rules (telemetry backend, status and symbology maps, ...) directly.
[assembly: InternalsVisibleTo("Evtetix.Tests")]
