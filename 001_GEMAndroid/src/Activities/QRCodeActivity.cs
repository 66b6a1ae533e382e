using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using QRCoder;

namespace Gem.Droid
{
    /// <summary>
    /// Shows the user's own phone number as a QR code, for a friend to scan.
    /// </summary>
    [Activity(Label = "@string/qr_code", Theme = "@style/Theme.Gem", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class QRCodeActivity : BaseActivity
    {
        /// <summary>
        /// Pixels of one module (square) of the code.
        /// </summary>
        private const int PixelsPerModule = 10;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.QRCode);

            var ivQRCode = FindViewById<ImageView>(Resource.Id.ivQRCode);
            var tvPhoneNumber = FindViewById<TextView>(Resource.Id.tvPhoneNumber);

            // The plus is added here, so UserName is read as a number without one; the label and
            // the code carry the same string.
            var phoneNumber = "+" + UserName;
            tvPhoneNumber.Typeface = MediumFont;
            tvPhoneNumber.Text = phoneNumber;

            // The "tel:" prefix encodes a phone URI for a scanner to dial. Level Q restores about
            // a quarter of damaged modules.
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode("tel:" + phoneNumber, QRCodeGenerator.ECCLevel.Q))
            {
                // Each module is drawn 10 pixels square, so the bitmap's side grows with the
                // code's module count.
                var png = new PngByteQRCode(data).GetGraphic(PixelsPerModule);
                ivQRCode.SetImageBitmap(BitmapFactory.DecodeByteArray(png, 0, png.Length));
            }
        }
    }
}
