/*
 * Shows a styled native alert dialog and returns a task that completes with a string outcome. Show
 * builds the dialog with custom title and body TextViews and either a positive/negative pair or a
 * single neutral button. A click completes the task with "true" or "false", and cancelling it
 * completes the task with "cancelled". Show writes the static text sizes that DialogShowListener
 * reads, so they must be set before the dialog is shown. After the dialog appears, the listener
 * fixes its width, styles the text and buttons, and hides every other child in the button panel.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Widget;

using VelraDor.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(VelraDor.Droid.Services.Dialog_Android))]
namespace VelraDor.Droid.Services {
    public class Dialog_Android : IDialog {
        /// <summary>
        /// AppBlue is shown here with no reader. The three dp sizes are turned into pixels in
        /// OnShow with the screen density; for example, 280 dp at density 2.625 becomes 735 px.
        /// </summary>
        public static readonly Android.Graphics.Color AppBlue = Android.Graphics.Color.Argb(255, 28, 81, 151);
        public static readonly float PopupWidthDP = 280;
        public static readonly float HorizontalMarginDP = 15;
        public static readonly float VerticalMarginDP = 10;

        public static float BodyTextSize;
        public static float TitleTextSize;
        public static float ButtonTextSize;

        public Dialog_Android() { }

        #region Dialog Show Management

        public Task<string> Show(string titleText, string bodyText, string positiveButtonText, string negativeButtonText, string neutralButtonText) {
            // Set our text sizes for controls with explicit size declarations.
            BodyTextSize = (float)Styling.TinyFont;
            // The title is 10% larger than the body and button text, all based on
            // Styling.TinyFont.
            TitleTextSize = (float)Styling.TinyFont * 1.1f;
            ButtonTextSize = (float)Styling.TinyFont;

            var taskCompletionSource = new TaskCompletionSource<string>();
            using (var builder = new AlertDialog.Builder(MainActivity.Instance)) {
                var titleControl = new TextView(MainActivity.Instance) { Text = titleText };
                var bodyControl = new TextView(MainActivity.Instance) { Text = bodyText, Gravity = GravityFlags.Center };
                bool isNeutral = false;

                // Only two button setups are wired: positive plus negative with no neutral, or
                // neutral alone. Any other mix adds no buttons, and then the task can only
                // complete by cancelling.
                if ((positiveButtonText != null) && (negativeButtonText != null) && (neutralButtonText == null)) {
                    builder.SetPositiveButton(positiveButtonText, (sender, args) => {
                        ((AlertDialog)sender).Dismiss();
                        // TrySetResult keeps the first outcome and ignores any later one for this
                        // task.
                        taskCompletionSource.TrySetResult("true");
                    });
                    builder.SetNegativeButton(negativeButtonText, (sender, args) => {
                        ((AlertDialog)sender).Dismiss();
                        taskCompletionSource.TrySetResult("false");
                    });
                } else if ((positiveButtonText == null) && (negativeButtonText == null) && (neutralButtonText != null)) {
                    isNeutral = true;
                    builder.SetNeutralButton(neutralButtonText, (sender, args) => {
                        ((AlertDialog)sender).Dismiss();
                        taskCompletionSource.TrySetResult("true");
                    });
                }

                builder.SetCustomTitle(titleControl);
                builder.SetView(bodyControl);
                // Cancelable lets back or a tap outside the dialog close it, which reaches the
                // cancel listener and gives "cancelled".
                builder.SetCancelable(true);

                using (var dialog = builder.Create()) {
                    // Both listeners are attached before Show, so styling runs on the first
                    // display and a cancel is never missed.
                    dialog.SetOnShowListener(new DialogShowListener(titleControl, bodyControl, isNeutral));
                    dialog.SetOnCancelListener(new DialogCancelListener(new DialogCancelListener.DialogCancel(() => {
                        taskCompletionSource.TrySetResult("cancelled");
                    })));
                    dialog.Show();
                }
            }
            // The task is returned before the user answers; callers await it to get "true",
            // "false" or "cancelled".
            return taskCompletionSource.Task;
        }

        //
        // Dialog OnShow Listener
        //
        public class DialogShowListener : Java.Lang.Object, IDialogInterfaceOnShowListener {
            private readonly TextView _Title;
            private readonly TextView _Body;
            private readonly bool _IsNeutral;

            // Constructor.
            public DialogShowListener(TextView title, TextView body, bool isNeutral) {
                _Title = title;
                _Body = body;
                _IsNeutral = isNeutral;
            }

            /// <summary>
            /// Runs after the dialog is laid out. At that point GetButton returns the real button
            /// views and the window attributes can be changed.
            /// </summary>
            void IDialogInterfaceOnShowListener.OnShow(IDialogInterface dialog) {
                App.Log(">>>>> Android.Dialog_Android.DialogShowListener.OnShow Fired");
                var d = (AlertDialog)dialog;
                var displayMetrics = MainActivity.Instance.Resources.DisplayMetrics;
                var marginHorizontal = (int)Math.Ceiling(displayMetrics.Density * HorizontalMarginDP);
                var dialogWidth = (int)Math.Ceiling(displayMetrics.Density * PopupWidthDP);

                // Insure that the dialog window has the proper fixed dimensions; the window applies
                // changed attributes only when they are set back.
                var attributes = d.Window.Attributes;
                attributes.Width = dialogWidth;
                // The window applies a changed attribute only when the attributes object is set
                // back, so the width is written back here.
                d.Window.Attributes = attributes;

                _Title.SetWidth(dialogWidth);
                _Title.SetTypeface(MainActivity.AppFontBold, TypefaceStyle.Bold);
                _Title.SetTextSize(ComplexUnitType.Sp, TitleTextSize);
                _Title.TextAlignment = TextAlignment.Center;
                _Title.SetPadding(marginHorizontal, 10, marginHorizontal, 13);
                _Title.Gravity = GravityFlags.CenterHorizontal | GravityFlags.Top;

                _Body.SetWidth(dialogWidth);
                _Body.SetTypeface(MainActivity.AppFont, TypefaceStyle.Normal);
                _Body.SetTextSize(ComplexUnitType.Sp, BodyTextSize);
                _Body.TextAlignment = TextAlignment.Gravity;
                _Body.SetPadding(marginHorizontal, 0, marginHorizontal, 0);
                _Body.Gravity = GravityFlags.Center;

                if (_IsNeutral) {
                    var nButton = d.GetButton((int)DialogButtonType.Neutral);
                    // A width of -1 is MATCH_PARENT, so the button and its panel stretch across
                    // the dialog.
                    nButton.LayoutParameters.Width = -1;
                    nButton.SetTypeface(MainActivity.AppFont, TypefaceStyle.Bold);
                    nButton.SetTextSize(ComplexUnitType.Sp, ButtonTextSize);
                    nButton.SetAllCaps(true);

                    var buttonPanel = (LinearLayout)nButton.Parent;
                    buttonPanel.SetGravity(GravityFlags.CenterHorizontal | GravityFlags.Bottom);
                    buttonPanel.LayoutParameters.Width = -1;
                    for (var i = 0; i < buttonPanel.ChildCount; i++) {
                        var btn = buttonPanel.GetChildAt(i);
                        var btnType = btn.GetType();
                        
                        // Any Space spacer and any AppCompatButton other than the neutral one are
                        // hidden, so the single button can center. Handles are compared to tell
                        // whether two wrappers refer to the same Java view.
                        if (btnType == typeof(AndroidX.Legacy.Widget.Space)) {
                            btn.Visibility = ViewStates.Gone;
                        } else if (btnType == typeof(AndroidX.AppCompat.Widget.AppCompatButton)) {
                            var b = (AndroidX.AppCompat.Widget.AppCompatButton)btn;

                            if (nButton.Handle != b.Handle) {
                                b.Visibility = ViewStates.Gone;
                            }
                        }
                    }
                } else {
                    var pButton = d.GetButton((int)DialogButtonType.Positive);
                    pButton.LayoutParameters.Width = -1;
                    pButton.SetTypeface(MainActivity.AppFontBold, TypefaceStyle.Bold);
                    pButton.SetTextSize(ComplexUnitType.Sp, ButtonTextSize);
                    pButton.SetAllCaps(true);
                    ((LinearLayout.LayoutParams)pButton.LayoutParameters).Weight = .5f;

                    var nButton = d.GetButton((int)DialogButtonType.Negative);
                    nButton.LayoutParameters.Width = -1;
                    nButton.SetTypeface(MainActivity.AppFontBold, TypefaceStyle.Bold);
                    nButton.SetTextSize(ComplexUnitType.Sp, ButtonTextSize);
                    nButton.SetAllCaps(true);
                    ((LinearLayout.LayoutParams)nButton.LayoutParameters).Weight = .5f;

                    var buttonPanel = (LinearLayout)pButton.Parent;
                    buttonPanel.WeightSum = 2f;
                    buttonPanel.SetGravity(GravityFlags.CenterHorizontal | GravityFlags.Bottom);
                    buttonPanel.LayoutParameters.Width = -1;
                    for (var i = 0; i < buttonPanel.ChildCount; i++) {
                        var btn = buttonPanel.GetChildAt(i);
                        var btnType = btn.GetType();

                        if (btnType == typeof(AndroidX.Legacy.Widget.Space)) {
                            buttonPanel.GetChildAt(i).Visibility = ViewStates.Gone;
                        } else if (btnType == typeof(AndroidX.AppCompat.Widget.AppCompatButton)) {
                            var b = (AndroidX.AppCompat.Widget.AppCompatButton)buttonPanel.GetChildAt(i);

                            // Keeps only the positive and negative buttons visible, matched by
                            // handle, and hides the spacers and any other button.
                            if ((pButton.Handle != b.Handle) && (nButton.Handle != b.Handle)) {
                                buttonPanel.GetChildAt(i).Visibility = ViewStates.Gone;
                            }
                        }
                    }
                }

                // Insure that text has the maximum width possible and otherwise stretched.
                var rect = new Rect();
                var paint = new Paint { TextSize = (float)Styling.TinyFont };
                paint.GetTextBounds(_Body.Text, 0, _Body.Text.Length, rect);

                var textWidth = (float)rect.Width() - _Body.TotalPaddingLeft - _Body.TotalPaddingRight;
                var labelWidth = (float)Math.Ceiling(_Body.Width / (float)App.Device.Density);
                // Estimates how many lines the body needs. The text width comes from a Paint at
                // TinyFont size, minus padding, and is divided by the body width in dp. Example:
                // 900 over 280 gives 4 lines, so the body switches to start alignment; with 1 line
                // it stays centered.
                var lines = (int)Math.Ceiling(textWidth / labelWidth);
                if (lines > 1) {
                    _Body.Gravity = GravityFlags.Start | GravityFlags.CenterVertical;
                    _Body.TextAlignment = TextAlignment.Gravity;
                }
            }

            //
            // Dispose Method
            //
            public new void Dispose() {
                base.Dispose();
            }
        }
        #endregion
        #region Dialog On Cancel Listener

        //
        // On Dialog Cancel Listener
        //
        public class DialogCancelListener : Java.Lang.Object, IDialogInterfaceOnCancelListener {
            public delegate void DialogCancel();

            public DialogCancel OnDialogCancel;

            // Constructor.
            public DialogCancelListener(DialogCancel onDialogCancel) {
                OnDialogCancel = onDialogCancel;
            }

            /// <summary>
            /// Called only when the dialog is cancelled. A button click dismisses the dialog, and
            /// dismissing does not trigger this listener.
            /// </summary>
            void IDialogInterfaceOnCancelListener.OnCancel(IDialogInterface dialog) {
                App.Log(">>>>> Android.Dialog_Android.DialogCancelListener.OnCancel Fired");
                OnDialogCancel?.Invoke();
            }

            //
            // Dispose Method
            //
            public new void Dispose() {
                base.Dispose();
            }
        }
        #endregion
    }
}
