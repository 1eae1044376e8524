/// <summary>
/// Four internal step kinds, numbered zero to three by declaration order, WALK first.
/// </summary>
internal enum Step {

	WALK,
	WEAPON,
	PICKUP,
	PORTAL
}
