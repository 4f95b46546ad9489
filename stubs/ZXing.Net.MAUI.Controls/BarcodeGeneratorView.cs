// Stand-in for ZXing.Net.MAUI.Controls' BarcodeGeneratorView: a view that encodes Value in Format.
// The encoding is ZXing.Net's; with no screen, the encoded matrix is kept in Matrix instead of drawn.
using ZXing.Common;

namespace ZXing.Net.Maui
{
    public enum BarcodeFormat
    {
        QrCode,
    }
}

namespace ZXing.Net.Maui.Controls
{
    public class BarcodeGeneratorView : View
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(string), typeof(BarcodeGeneratorView), null, propertyChanged: Encode);

        public static readonly BindableProperty FormatProperty =
            BindableProperty.Create(nameof(Format), typeof(BarcodeFormat), typeof(BarcodeGeneratorView), BarcodeFormat.QrCode, propertyChanged: Encode);

        public static readonly BindableProperty ForegroundColorProperty =
            BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(BarcodeGeneratorView), Colors.Black);

        public string? Value
        {
            get => (string?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public BarcodeFormat Format
        {
            get => (BarcodeFormat)GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }

        public Color ForegroundColor
        {
            get => (Color)GetValue(ForegroundColorProperty);
            set => SetValue(ForegroundColorProperty, value);
        }

        /// <summary>The encoded symbol, or null while there is no value.</summary>
        public BitMatrix? Matrix { get; private set; }

        static void Encode(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (BarcodeGeneratorView)bindable;
            view.Matrix = string.IsNullOrEmpty(view.Value) ? null : new MultiFormatWriter().encode(view.Value, ZXing.BarcodeFormat.QR_CODE, 0, 0);
        }
    }
}
