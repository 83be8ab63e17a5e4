using System;



namespace AltitudeProfile
{


	/// <summary>
	/// Raised when the profile view has to be repainted.
	/// </summary>
	public delegate void NeedRedrawEventHandler(object sender, EventArgs e);

	/// <summary>
	/// Carries computed values to subscribers as the event argument.
	/// </summary>
	public delegate void ValuesComputedEventHandler(object sender, ComputedValues e);
}
