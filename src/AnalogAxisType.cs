/// <summary>
/// Byte-backed set of four analog axis sources, valued 0 through 3 in order.
/// </summary>
public enum AnalogAxisType : byte
{
	Axis_Mouse, Axis_Xbox, Axis_Playstation, Axis_Misc
}
