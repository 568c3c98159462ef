/*
 * A plain Entry subclass with an empty constructor, adding no behaviour of its own.
 */
using Xamarin.Forms;

namespace InstantApp.Views.Controls
{
    public class iEntry: Entry
    {
        public iEntry()
        {
            
        }
    }
}
