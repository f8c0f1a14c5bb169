/*
 * The bitmap is encoded to JPEG bytes twice: once for the preview and once, after ExtractSubset,
 * for the result. Both image sources open a fresh MemoryStream over those byte arrays each time
 * they load, so each image can be read more than once.
 */
using System;
using System.IO;
using Mirelor.Mobile.Helpers;
using SkiaSharp;
using Xamarin.Forms;

namespace Mirelor.Mobile.Views.Screens
{
    /// <summary>
    /// Shows the picked photo; Done crops it to the centred square the round profile picture
    /// shows, hands the crop back through GlobalConstants.croppedImage and returns.
    /// </summary>
    public class PhotoCroppingPage : ContentPage
    {
        private readonly SKBitmap _bitmap;

        public PhotoCroppingPage(SKBitmap bitmap)
        {
            _bitmap = bitmap;
            var doneButton = new Button { Text = Translations.Translations.DoneLbl };
            doneButton.Clicked += Done_Clicked;
            // The bytes are encoded once here. The lambda gives a new stream on every load,
            // because a stream that has been read through is spent.
            var original = Encode(bitmap);
            Content = new StackLayout
            {
                Children =
                {
                    new Image { Source = ImageSource.FromStream(() => new MemoryStream(original)), VerticalOptions = LayoutOptions.FillAndExpand },
                    doneButton
                }
            };
        }

        private async void Done_Clicked(object sender, EventArgs e)
        {
            int side = Math.Min(_bitmap.Width, _bitmap.Height);
            var cropped = new SKBitmap();
            // A 4000×3000 bitmap gives side 3000 and a rectangle starting at (500, 0), so equal
            // strips are cut from left and right. With an odd difference the integer division
            // sends the extra pixel to the right or bottom strip.
            _bitmap.ExtractSubset(cropped, SKRectI.Create((_bitmap.Width - side) / 2, (_bitmap.Height - side) / 2, side, side));
            var data = Encode(cropped);
            GlobalConstants.croppedImage = ImageSource.FromStream(() => new MemoryStream(data));
            // The crop is stored before popping, so it is already set when the page beneath comes
            // back to the front.
            await Navigation.PopAsync();
        }

        private static byte[] Encode(SKBitmap bitmap)
        {
            // The SKImage and the encoded SKData are both disposed once ToArray has copied their
            // bytes out.
            using (var image = SKImage.FromBitmap(bitmap))
            using (var encoded = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                return encoded.ToArray();
        }
    }
}
