using System.Runtime.CompilerServices;

// The state machine and its helpers are internal; the tests drive them directly.
[assembly: InternalsVisibleTo("SyraTro.Tests")]
