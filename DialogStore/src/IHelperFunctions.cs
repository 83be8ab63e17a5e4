/*
 * Declares one method that turns date and time parts into a long, returning a status.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DialogStore {
	public interface IHelperFunctions {
		[PreserveSig]
		int DateTimeToUnix (int year, int month, int day, int hour, int minute, int
			second, out long time);
	}
}
