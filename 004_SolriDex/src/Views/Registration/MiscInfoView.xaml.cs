/*
 * Runs a registration step that builds input controls from a configurable list of misc fields,
 * shows two fixed question pickers, and passes the collected answers on once validation succeeds.
 * The constructor renders each enabled field through BuildInput and AppendInputToLayout. It
 * records the required fields and both question pickers in Inputs. Each control's event handler
 * writes its value straight back into its field view model, so GetStepData returns the same Fields
 * collection with the values already filled in. Continue is reached from the button or a completed
 * text box; it validates Inputs and then raises ContinueToNextStep with that data.
 */
using ApiModels;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Registration;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MiscInfoView : ContentView, ICarouselStep<MiscInfoStepReturn>
    {
        public event SendResultEventHandler<MiscInfoStepReturn> ContinueToNextStep;
        /// <summary>
        /// Holds only the controls that must pass validation: required misc fields and the two
        /// question pickers. Optional fields are displayed but not listed here.
        /// </summary>
        List<IValidationInput> Inputs { get; set; }

        IEnumerable<UserMiscFieldConfigViewModel> Fields { get; set; }

        ValidationPicker<string> Question2Select { get; set; }
        ValidationPicker<string> Question3Select { get; set; }

        public MiscInfoView(NewAccountDetails details)
        {
            Inputs = new List<IValidationInput>();

            Fields = details.MiscFields;

            InitializeComponent();

            // A null Fields adds no misc controls. Disabled fields are skipped entirely and keep
            // whatever Value they already had.
            Fields?.Where(f => f.Enabled).ForEach(f =>
            {
                AppendInputToLayout(f);
            });

            ContinueButton.Clicked += ContinueButton_Clicked;

            Question2Label.Text = details.Question2;

            // Both question pickers are always added to Inputs, so their answers are validated
            // regardless of the misc field configuration.
            Question2Select = new ValidationPicker<string>
            {
                Items = details.AnswerList2,
                Label = Question2Label,
                ValidationText = details.Question2 + " is required"
            };

            Inputs.Add(Question2Select);

            Question2Container.Content = Question2Select;

            Question3Label.Text = details.Question3;

            Question3Select = new ValidationPicker<string>
            {
                Items = details.AnswerList3,
                Label = Question3Label,
                ValidationText = details.Question3 + " is required"
            };

            Inputs.Add(Question3Select);

            Question3Container.Content = Question3Select;
        }

        private void ContinueButton_Clicked(object sender, EventArgs e)
        {
            Continue();
        }

        /// <summary>
        /// Returns null for any control type not handled below, and AppendInputToLayout then leaves
        /// that field out of the layout.
        /// </summary>
        private IValidationInput BuildInput(UserMiscFieldConfigViewModel field)
        {
            switch (field.ControlTypeEnum)
            {
                case UserMiscFieldConfig.FieldControlType.CheckBox:
                    var checkbox = new Checkbox(true);

                    // field.Value becomes a bool only when Toggled fires; until then it keeps its
                    // earlier value.
                    checkbox.Toggled += (object source) =>
                    {
                        if (source is Checkbox cb)
                        {
                            field.Value = cb.IsToggled;
                        }
                    };

                    return checkbox;

                case UserMiscFieldConfig.FieldControlType.TextBox:
                    var textbox = new ValidationBorderedEntry
                    {
                        Placeholder = "",
                        ValidationText = field.ValidationMessage
                    };

                    // Pressing return in a misc text box tries to advance the step.
                    textbox.Completed += TextBox_Completed;

                    textbox.TextChanged += (object source, TextChangedEventArgs args) =>
                    {
                        field.Value = args.NewTextValue;
                    };

                    return textbox;

                case UserMiscFieldConfig.FieldControlType.SelectList:
                case UserMiscFieldConfig.FieldControlType.Radios:
                    // Select lists and radio fields share one picker, and the handler stores the
                    // selected string rather than its index.
                    var picker = new ValidationPicker<string>
                    {
                        Items = field.AllowedValuesArray
                    };

                    picker.SelectedIndexChanged += (object source, string value) =>
                    {
                        field.Value = value;
                    };

                    return picker;

                case UserMiscFieldConfig.FieldControlType.MultiSelectList:
                    var list = new MultiSelect<string>(field.AllowedValuesArray.Select(v =>
                    {
                        return new SelectListItem<string>
                        {
                            Display = v,
                            Value = v
                        };
                    }))
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = Math.Min(field.AllowedValuesArray.Count() * 50, 170)
                    };
                    list.ItemSelected += (object sender, SelectedItemChangedEventArgs args) =>
                    {
                        if(sender is MultiSelect<string> select)
                            field.Value = select.GetSelectedValues();
                    };

                    return list;
            }

            return null;
        }

        private void Continue()
        {
            if (ValidateStep())
            {
                ContinueToNextStep?.Invoke(this, GetStepData());
            }
        }

        private void TextBox_Completed(object sender, EventArgs e)
        {
            // Checking every input first means that pressing return on an incomplete form shows no
            // toast and simply does nothing.
            if (Inputs.All(i => i.IsValid()))
            {
                Continue();
            }
        }

        private void AppendInputToLayout(UserMiscFieldConfigViewModel field)
        {
            var inputView = BuildInput(field);

            if (inputView != null)
            {
                var label = BuildLabel(field);

                inputView.Label = label;

                if (field.Required)
                {
                    Inputs.Add(inputView);

                    // Uses "<Label> is required" when the configured message is null or empty.
                    // This replaces the ValidationText that BuildInput set on text boxes.
                    inputView.ValidationText = field.ValidationMessage.IfNullOrEmpty(field.Label + " is required");
                }

                // Checkboxes go in a horizontal row with the label on the right, and a single tap
                // anywhere in the row flips the checkbox.
                if (field.ControlTypeEnum == UserMiscFieldConfig.FieldControlType.CheckBox)
                {
                    var stack = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { inputView as View, label },
                        HorizontalOptions = LayoutOptions.Start,
                        Padding = new Thickness(0, 10, 0, 0)
                    };

                    if (inputView is Checkbox checkbox)
                    {
                        stack.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            NumberOfTapsRequired = 1,
                            Command = new Command(() =>
                            {
                                checkbox.IsToggled = !checkbox.IsToggled;
                            })
                        });
                    }

                    MiscInputStack.Children.Add(stack);
                    // Returning here stops the label, which is already in the row, from being
                    // added again below.
                    return;
                }

                // Other controls stack the label above the input, using the same 10-unit top
                // spacing as the checkbox rows.
                label.Margin = new Thickness(0, 10, 0, 0);
                MiscInputStack.Children.Add(label);
                MiscInputStack.Children.Add(inputView as View);
            }
        }

        private Label BuildLabel(UserMiscFieldConfigViewModel field)
        {
            return new Label
            {
                Text = field.Label,
                FontAttributes = FontAttributes.Bold
            };
        }

        public bool ValidateStep()
        {
            // The helper returns the outcome and the input to report; a toast is shown only when a
            // failing input is actually returned.
            var (ok, input) = ValidationHelper.CheckRequiredInputs(Inputs);

            if (!ok && input != null)
            {
                MessageHelper.ShortToast(input.ValidationText);
            }

            return ok;
        }

        public MiscInfoStepReturn GetStepData()
        {
            // The answers come straight from the pickers' selections, while Fields carries the
            // values the control handlers have written into it.
            return new MiscInfoStepReturn
            {
                Fields = Fields,
                Answer2 = Question2Select.SelectedItem,
                Answer3 = Question3Select.SelectedItem
            };
        }
    }
}
