/*
 * Entry subclass with no members of its own, so it behaves exactly like Entry.
 */
using Xamarin.Forms;

namespace InstantApp.Views.Controls
{
	public class iPassword : Entry
	{
		public iPassword()
		{
		}
	}
}
