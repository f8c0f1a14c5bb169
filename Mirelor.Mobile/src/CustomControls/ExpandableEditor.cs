/*
 * An editor that measures itself again on each text change. It subscribes in the constructor and
 * unsubscribes in the finalizer.
 */
using Xamarin.Forms;



namespace Mirelor.Mobile.CustomControls

{
	public class ExpandableEditor : Editor

	{

		public ExpandableEditor()

		{
			TextChanged += OnTextChanged;

		}

		~ExpandableEditor(){
			TextChanged -= OnTextChanged;
		}

		private void OnTextChanged(object sender, TextChangedEventArgs e){
			InvalidateMeasure();
		}
	}

}
