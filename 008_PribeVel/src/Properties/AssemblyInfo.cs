using System.Runtime.CompilerServices;

// The tests reach the line parser; the simulated box (stubs/ControlBoxSim) follows the protocol
// definitions made here (line end, codes, CRC) instead of repeating them.
[assembly: InternalsVisibleTo("Calvoro.Tests")]
[assembly: InternalsVisibleTo("ControlBoxSim")]
