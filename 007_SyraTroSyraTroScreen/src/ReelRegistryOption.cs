/*
 * Defines the subapplication and window-mode choices, each with an Undefined member.
 */
namespace SyraTro.SyraTroScreen {
	public enum Subapp {
		Edit,
		Rewind,
		ProtocolViewer,
		Report,
		ReelAdmin,
		Undefined
	};

	public enum WindowMode {
		Maximized,
		TC_Parallel,
		TC_Integrated,
		Undefined
	};
}
