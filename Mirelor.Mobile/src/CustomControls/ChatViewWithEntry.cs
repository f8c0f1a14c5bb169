/*
 * A content view whose constructor sets no content and adds no behavior.
 */
using Xamarin.Forms;



namespace Mirelor.Mobile.CustomControls

{
	public class ChatViewWithEntry : ContentView

	{

		public ChatViewWithEntry()

		{

		}

	}

}
