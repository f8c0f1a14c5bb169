namespace Mirelor.Mobile.Android2
{
    public partial class Resource
    {
        public partial class Drawable
        {
            // aapt resource value: 0x7f080001
            public const int hide = 2131230721;

            // aapt resource value: 0x7f080002
            public const int icon = 2131230722;

            // aapt resource value: 0x7f080003
            public const int show = 2131230723;

            static Drawable()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Drawable()
            {
            }
        }
    }
}
