/*
 * Wraps an Android text-entry dialog as a task. It builds an AlertDialog holding an EditText on
 * the UI thread, applies the length limit and keyboard type, and completes with the entered text
 * on Ok or with null on Cancel. IsVisible stays true from the call until the user answers.
 */
using System.Threading.Tasks;
using Android.Widget;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Platform
{
    internal static class TextInput
    {
        private static bool _isVisible;

        public static async Task<string> ShowKeyboardInput(string title, string description, string defaultText, TextInputType inputType, int maxLength)
        {
            var tcs = new TaskCompletionSource<string>();

            IsVisible = true;

            // Android views must be created on the UI thread, so the dialog is built in a posted
            // callback while this method awaits the completion source.
            Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(() =>
            {
                var alert = new Android.App.AlertDialog.Builder(Microsoft.Xna.Framework.Game.Activity);
                alert.SetTitle(title);
                alert.SetMessage(description);

                // Create text and set to alert
                var input = new EditText(Microsoft.Xna.Framework.Game.Activity) { Text = defaultText };
                if (defaultText != null)
                {
                    // Puts the caret after the default text rather than at its start.
                    input.SetSelection(defaultText.Length);
                }

                // A maxLength of zero or less means no limit, so the filter list is replaced with
                // an empty one.
                if (maxLength > 0)
                {
                    input.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(maxLength) });
                }
                else
                {
                    input.SetFilters(new Android.Text.IInputFilter[] { });
                }

                // Email and Number get matching keyboards; every other input type falls back to
                // person-name text.
                if (inputType == TextInputType.Email)
                {
                    input.InputType = Android.Text.InputTypes.TextVariationWebEmailAddress | Android.Text.InputTypes.ClassText;
                }
                else if (inputType == TextInputType.Number)
                {
                    input.InputType = Android.Text.InputTypes.ClassNumber;
                }
                else
                {
                    input.InputType = Android.Text.InputTypes.TextVariationPersonName | Android.Text.InputTypes.ClassText;
                }

                alert.SetView(input);

                alert.SetPositiveButton("Ok", (dialog, whichButton) =>
                {
                    tcs.SetResult(input.Text);
                });

                alert.SetNegativeButton("Cancel", (dialog, whichButton) =>
                {
                    tcs.SetResult(null);
                });

                // Not cancelable, so the back key or an outside tap cannot dismiss the dialog
                // without completing the task.
                alert.SetCancelable(false);
                alert.Show();
            });

            await tcs.Task;

            IsVisible = false;

            // The task has already completed at this point, so reading Result does not block.
            return tcs.Task.Result;
        }

        public static bool IsVisible
        {
            get { return _isVisible; }
            private set
            {
                _isVisible = value;
            }
        }
    }
}
