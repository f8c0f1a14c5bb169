/*
 * An editor that calls InvalidateMeasure on every text change, so its layout measures it again.
 */
using Xamarin.Forms;



namespace Mirelor.Mobile.CustomControls

{
	public class CustomEditor : Editor

	{

		public CustomEditor()

		{
			TextChanged += (object sender, TextChangedEventArgs e) => {
				InvalidateMeasure();
			};
		}

	}

}
