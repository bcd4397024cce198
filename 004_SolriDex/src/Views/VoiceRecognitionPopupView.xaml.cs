/*
 * Popup that shows dictated text: callers pass text to UpdateText, which sets the DictationText
 * bindable property, and the XAML picks it up through bindings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceRecognitionPopupView : Popup.PopupViewBase
    {
        public string DictationText
        {
            get => (string)GetValue(DictationTextProperty);
            set => SetValue(DictationTextProperty, value);
        }
        public BindableProperty DictationTextProperty = BindableProperty.Create(nameof(DictationText), typeof(string), typeof(VoiceRecognitionPopupView), null, BindingMode.TwoWay);
        public VoiceRecognitionPopupView()
        {
            InitializeComponent();
            // The view is its own binding context, so XAML bindings read DictationText from this
            // instance.
            this.BindingContext = this;
        }
        public void UpdateText(string text)
        {
            this.DictationText = text;
        }
    }
}
