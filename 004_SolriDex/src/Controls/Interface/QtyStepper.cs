/*
 * Provides a quantity stepper made of a minus button, a numeric entry and a plus button laid over
 * a gray outline. Button taps, typed text and bound values all flow into the Quantity bindable
 * property. Its change handler rewrites the entry text, restyles the minus button and reports the
 * new value through SendNewQuanity. The InitialBinding flag holds back the first report unless a
 * user action has already cleared it. With DeleteWhenZero on, the minus button shows an X at zero,
 * and a further tap raises DeleteTriggered.
 */
using PanCardView.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Helpers;



namespace SolriDex.Controls.Interface
{
    public class QtyStepper : Grid
    {

        public delegate void SendResultEventHandler(object source, long newQuantity);

        /// <summary>
        /// A single settable delegate rather than an event; it receives the stepper and the new
        /// quantity after each reported change.
        /// </summary>
        public SendResultEventHandler SendNewQuanity { set; get; }

        /// <summary>
        /// Invoked with null event args when minus would go below zero while DeleteWhenZero is set.
        /// </summary>
        public EventHandler DeleteTriggered { set; get; }

        /// <summary>
        /// True until the first Quantity change or any user edit; while true, the next change
        /// updates the display but is not sent to SendNewQuanity.
        /// </summary>
        private bool InitialBinding { get; set; } = true;

        public static readonly BindableProperty DeleteWhenZeroProperty =
            BindableProperty.Create(
            propertyName: "DeleteWhenZero",
            returnType: typeof(Boolean),
            declaringType: typeof(QtyStepper),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty StepSizeProperty =
            BindableProperty.Create(
            propertyName: "StepSize",
            returnType: typeof(long),
            declaringType: typeof(QtyStepper),
            defaultValue: 1L,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty QuantityProperty =
            BindableProperty.Create(
            propertyName: "Quantity",
            returnType: typeof(long),
            declaringType: typeof(QtyStepper),
            defaultValue: 0L,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (b, o, n) =>
            {
                // Xamarin.Forms calls this only when the stored value actually changes, so setting
                // the same quantity again neither refreshes the text nor reports it.
                if(b is QtyStepper stepper && n is long quantity)
                {
                    stepper.QtyBox.Text = quantity.ToString();

                    // The minus button's look is recomputed only here, so it reflects
                    // DeleteWhenZero as of the last Quantity change.
                    if (stepper.DeleteWhenZero)
                    {
                        if(quantity <= 0)
                        {
                            stepper.MinusButton.Style = StyleHelper.GetStyle("ButtonDanger");
                            stepper.MinusButton.Text = "X";
                        }
                        else
                        {
                            stepper.MinusButton.Style = StyleHelper.GetStyle("SkuQtyStepper");
                            stepper.MinusButton.Text = "-";
                        }
                    }

                    if (stepper.InitialBinding)
                    {
                        stepper.InitialBinding = false;
                        return;
                    }
                    stepper.SendNewQuanity?.Invoke(stepper, quantity);
                }
            });

        public Boolean DeleteWhenZero
        {
            get { return (Boolean)GetValue(QtyStepper.DeleteWhenZeroProperty); }
            set { SetValue(QtyStepper.DeleteWhenZeroProperty, value); }
        }

        public long StepSize
        {
            get { return (long)GetValue(QtyStepper.StepSizeProperty); }
            set { SetValue(QtyStepper.StepSizeProperty, value); }
        }

        public long Quantity
        {
            get { return (long)GetValue(QtyStepper.QuantityProperty); }
            set { SetValue(QtyStepper.QuantityProperty, value); }
        }

        private BorderlessEntry QtyBox { set; get; }
        private CustomButton MinusButton { set; get; }
        private CustomButton PlusButton { set; get; }

        public QtyStepper()
        {
            this.HeightRequest = 35;
            this.ColumnSpacing = 0;
            this.RowSpacing = 0;

            this.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star), },
                new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star), },
                new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star), }
            };

            // Bindings are not applied yet, so the entry shows the default 0 until the first
            // Quantity change.
            QtyBox = new BorderlessEntry
            {
                Style = StyleHelper.GetStyle("SkuQtyEntry"),
                Keyboard = Keyboard.Numeric,
                Margin = new Thickness(1),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Quantity.ToString(),
                EnableVerticalScroll = false,
                EnableHorizontalScroll = false,
                SelectOnFocus = true
            };

            if(Device.RuntimePlatform == Device.Android)
            {
                QtyBox.Margin = new Thickness(1, 1, 1, -6);
            }
            var style = StyleHelper.GetStyle("SkuQtyStepper");

            // Commit, each keystroke and losing focus all run the same parse, so the value stays
            // in sync however editing ends.
            QtyBox.Completed += QtyBox_TextChanged;
            QtyBox.TextChanged += QtyBox_TextChanged;
            QtyBox.Unfocused += QtyBox_TextChanged;
            Thickness zero = new Thickness(0);
            
            MinusButton = new CustomButton
            {
                Text = "-",
                Style = style,
                CustomCornerRadius = RadiusType.None,
                HeightRequest = 35,
                CornerRadius = 0,
                Padding = zero,
                Margin=new Thickness(1,1,0,1)
            };

            MinusButton.Clicked += MinusButton_Clicked;

            PlusButton = new CustomButton
            {
                Text = "+",
                Style = style,
                CustomCornerRadius = RadiusType.None,
                HeightRequest = 35,
                CornerRadius = 0,
                Padding = zero,
                Margin = new Thickness(0, 1, 1,1)
            };
            PlusButton.Clicked += PlusButton_Clicked;

            var grayColor = StyleHelper.GetStyle("QtyBoxGray");

            // The gray outline spans all three columns behind the controls; the one-unit margins
            // on the buttons and on the white middle box let it show through as a border.
            var outline = new BoxView
                {
                    Style = grayColor,
                    Margin = zero,
                };

            this.Children.Add(outline);
            this.Children.Add(MinusButton);

            this.Children.Add(new BoxView { Color=Color.White, Margin=new Thickness(1)}, 1, 0);

            this.Children.Add(QtyBox, 1, 0);
            this.Children.Add(PlusButton, 2, 0);

            Grid.SetColumnSpan(outline, 3);

        }

        /// <summary>
        /// Parses the entry into a non-negative quantity. Unparseable text, such as an empty box,
        /// and negative numbers both become 0, so typing -5 while Quantity is 3 sets 0. Setting
        /// Quantity rewrites the text and fires TextChanged again, but the reparsed value then
        /// equals Quantity, so the cycle stops.
        /// </summary>
        private void QtyBox_TextChanged(object sender, EventArgs e)
        {
            long value;

            if (long.TryParse(QtyBox.Text, out value))
            {
                if (value <= 0)
                {
                    value = 0;
                }
            }
            else
            {
                value = 0;
            }

            // A differing value is a user edit, so it must be reported even if it is the first
            // change.
            if (value != Quantity)
            {
                InitialBinding = false;
            }
            Quantity = value;
        }

        private void PlusButton_Clicked(object sender, EventArgs e)
        {
            InitialBinding = false;
            Quantity += StepSize;
        }

        /// <summary>
        /// Clamps at zero instead of going negative. With step 1, Quantity 1 drops to 0 normally;
        /// the next tap finds 0 - 1 &lt; 0, raises DeleteTriggered when enabled and keeps 0. With
        /// Quantity 2 and step 5, the first tap already clamps and raises it.
        /// </summary>
        private void MinusButton_Clicked(object sender, EventArgs e)
        {
            InitialBinding = false;
            if ((Quantity - StepSize) < 0)
            {
                if (DeleteWhenZero) DeleteTriggered?.Invoke(this, null);
                Quantity = 0;
            }
            else
            {
                Quantity -= StepSize;
            }
        }
    }
}
