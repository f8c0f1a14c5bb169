using Xamarin.Forms;

namespace Mirelor.Mobile.CustomControls
{
    /// <summary>
    /// A list view whose platform renderer keeps vertical drags inside the list.
    /// </summary>
    public class CustomListView : ListView
    {
    }
}
