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

	/// <summary>
	/// Ascent and descent in metres, distance in metres and span in seconds of the part shown or
	/// selected.
	/// </summary>
	public class ComputedValues : EventArgs
	{
		public double ascent;
		public double descent;
		public double distance;
		public double span;

		public ComputedValues(double ascent, double descent, double distance, double span)
		{
			this.ascent = ascent;
			this.descent = descent;
			this.distance = distance;
			this.span = span;
		}
	}
}
