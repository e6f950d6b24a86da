using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using System;
using VelraDor.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(VelraDor.Controls.CustomEntry), typeof(VelraDor.Droid.Renderers.CustomEntryRenderer))]
namespace VelraDor.Droid.Renderers
{
    /// <summary>
    /// Entry renderer that adds a clear button, custom IME actions, and keyboard show/hide tied to
    /// focus.
    /// </summary>
    public class CustomEntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
    {
        // FIELDS
        private Drawable _ClearButtonDrawable;
        private EditText _EditTextControl;


        //  Constructor  //
        public CustomEntryRenderer(Context context) : base(context)
        {            
            // x_clear is the drawable shown as the right-hand clear button.
            int clearButtonDrawableId = Resource.Drawable.x_clear;
            if (clearButtonDrawableId > 0)
            {
                // If the id were not positive, _ClearButtonDrawable would stay null while the touch
                // and clear-button code still use it.
                _ClearButtonDrawable = AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(base.Resources, clearButtonDrawableId, null);
                // Bounds must be set because SetCompoundDrawables, unlike the intrinsic-bounds
                // variant, draws nothing without them.
                _ClearButtonDrawable.SetBounds(0, 0, _ClearButtonDrawable.IntrinsicWidth, _ClearButtonDrawable.IntrinsicHeight);
            }
        }


        // METHODS
        //  OnElementChanged  //
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> changedArgs)
        {
            base.OnElementChanged(changedArgs);


            // Make Sure there is a native view.
            if (base.Control != null)
            {
                // Reference our internal rfernce.
                _EditTextControl = base.Control;

                // Update the clear button state based on default contents
                _HandleClearButton();


                // Make sure the control has an element. Set handlers if
                //  current context implements our interface.
                if (changedArgs.OldElement == null)
                {
                    // set default actions, only if currently selected. E.g., native
                    // implementation would not set the selectAllOnFocus to false since
                    // it would be the default if current. By using the extension property
                    // you can handle this release to release to release since it is a
                    // default and not current.
                    //-----
                    // This has worked, when set from the native pagerenderer.cs of the various
                    // pages in the page architecture tree. 
                    // When I tried it from here, it did not. But, it did from where it is 
                    // set in the page render-time routines.
                    _EditTextControl.SetSelectAllOnFocus(true);

                    // This cast assumes the renderer is only registered for CustomEntry.
                    var element = (CustomEntry)base.Element;


                    _SetReturnType(element);

                    // Handlers are attached only on the first element, so they are not doubled on
                    // re-use.
                    base.Control.EditorAction += _OnEditorAction;
                    base.Control.TextChanged += _TextChangedEvent;
                    base.Control.Touch += _TouchEvent;
                    base.Control.FocusChange += _OnFocusChange;
                }


                // Release or unhook events.
                if (changedArgs.NewElement == null)
                {
                    // These unhook when the element goes away, preventing leaked handlers.
                    base.Control.EditorAction -= _OnEditorAction;
                    base.Control.TextChanged -= _TextChangedEvent;
                    base.Control.Touch -= _TouchEvent;
                    base.Control.FocusChange -= _OnFocusChange;
                }
            }
        }


        //  OnLayout  //
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            if (Control != null)
            {
                // The font is set before base layout so it takes effect in this pass.
                Control.SetTypeface(MainActivity.AppFont, Android.Graphics.TypefaceStyle.Normal);
            }

            base.OnLayout(changed, left, top, right, bottom);
        }


        //  _TouchEvent  //
        private void _TouchEvent(object sender, Android.Views.View.TouchEventArgs touchEvent)
        {
            // The event is marked unhandled first so normal text editing still receives the touch.
            touchEvent.Handled = false;

            // Handle move-up in a virtual keyboard situation when display needs
            //  needs to be moved up to make space for the virtual keyboard
            base.OnTouchEvent(touchEvent.Event);


            // If no touch event, and no drawable, exit
            if (touchEvent.Event.Action != MotionEventActions.Up) { return; }
            // Index 2 is the right-hand drawable. With no clear icon showing, taps pass through.
            if (_EditTextControl.GetCompoundDrawables()[2] == null) { return; }


            // Get where the touch event (click) happened
            float touchX = touchEvent.Event.GetX();

            // Calculate the offset where the clear control would exist.
            if (touchX > (_EditTextControl.Width - _EditTextControl.PaddingRight - _ClearButtonDrawable.IntrinsicWidth))
            {
                // Client hit the clear button, flag the clear control to respond.
                _EditTextControl.Text = string.Empty;

                // Force the drawable to not show since there is no text.
                _HandleClearButton();

                // Hanlded became "true" determined by where the click pointer was at the time the client clicked the clear button.
                touchEvent.Handled = true;
            }
        }


        //  _TextChangedEvent  //
        private void _TextChangedEvent(object sender, Android.Text.TextChangedEventArgs e)
        {
            _HandleClearButton();
        }


        //  _OnEditorAction  //
        private void _OnEditorAction(object sender, TextView.EditorActionEventArgs args)
        {
            var textView = (Android.Views.View)sender;

            // Dismiss the Keyboard if it has a Done Button
            if (args.Event != null && args.Event.KeyCode == Keycode.Enter && args.Event.Action == KeyEventActions.Up)
            {
                InputMethodManager inputKeyboard = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                inputKeyboard.HideSoftInputFromWindow(textView.WindowToken, 0);
            }

            // Dismiss the Keyboard if it has a Done Button
            if (textView.Id == 11)
            {
                // Only the Done action clears the icon and hides the keyboard for view id 11.
                if (args.ActionId != ImeAction.Done) { return; }


                // Handle custom search actions
                _EditTextControl.SetCompoundDrawables(_EditTextControl.GetCompoundDrawables()[0], _EditTextControl.GetCompoundDrawables()[1], null, _EditTextControl.GetCompoundDrawables()[3]);

                InputMethodManager inputKeyboard = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                inputKeyboard.HideSoftInputFromWindow(textView.WindowToken, 0);
            }


            // Fire native event routine on the core element
            var element = (CustomEntry)base.Element;
            // Next keeps focus so the IME can move to the following field. Every other action
            // drops focus.
            if (element.ReturnType != VelraDor.Controls.ReturnType.Next)
            {
                element.Unfocus();
            }
            
            // Completed fires for every editor action, including Next; a hardware Enter, which
            // arrives as a key down and a key up, fires it once, on the down.
            if (args.Event == null || args.Event.Action != KeyEventActions.Up)
                element.InvokeCompleted();
        }


        //  _OnFocusChange  //
        private void _OnFocusChange(object sender, Android.Views.View.FocusChangeEventArgs focusChangeEvent)
        {
            try
            {
                var textView = (Android.Views.View)sender;

                // When focus is lost, the clear icon is hidden and the keyboard dismissed.
                if (!focusChangeEvent.HasFocus)
                {
                    _EditTextControl.SetCompoundDrawables(_EditTextControl.GetCompoundDrawables()[0], _EditTextControl.GetCompoundDrawables()[1], null, _EditTextControl.GetCompoundDrawables()[3]);

                    InputMethodManager inputKeyboard = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                    inputKeyboard.HideSoftInputFromWindow(textView.WindowToken, 0);                    
                }
                else
                {
                    // Handle clear button
                    _HandleClearButton();

                    InputMethodManager imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                    imm.ShowSoftInput(textView, 0);
                }
            }
            catch (Exception ex1)
            {
                App.Log(">>>>> Android.CustomEntry._OnFocusChange --> input error: " + ex1.Message);
            }
        }


        //  _HandleClearButton  //
        private void _HandleClearButton()
        {
            // Only an exact empty string hides the icon. Whitespace still shows it.
            bool isEntryControlEmpty = (_EditTextControl.Text == string.Empty);

            if (isEntryControlEmpty)
            {
                // Index 3 and 0/1 are preserved. Only the right-hand slot is toggled.
                _EditTextControl.SetCompoundDrawables(_EditTextControl.GetCompoundDrawables()[0], _EditTextControl.GetCompoundDrawables()[1], null, _EditTextControl.GetCompoundDrawables()[3]);
            }
            else
            {
                _EditTextControl.SetCompoundDrawables(_EditTextControl.GetCompoundDrawables()[0], _EditTextControl.GetCompoundDrawables()[1], _ClearButtonDrawable, _EditTextControl.GetCompoundDrawables()[3]);
            }            
        }


        //  _SetReturnType  //
        private void _SetReturnType(CustomEntry customEntry)
        {
            // The label and the action must match, or the keyboard key and the handled ActionId
            // will differ.
            switch (customEntry.ReturnType)
            {
                case VelraDor.Controls.ReturnType.Go:
                    base.Control.ImeOptions = Android.Views.InputMethods.ImeAction.Go;
                    base.Control.SetImeActionLabel("Go", Android.Views.InputMethods.ImeAction.Go);
                    break;

                case VelraDor.Controls.ReturnType.Next:
                    base.Control.ImeOptions = Android.Views.InputMethods.ImeAction.Next;
                    base.Control.SetImeActionLabel("Next", Android.Views.InputMethods.ImeAction.Next);
                    break;

                case VelraDor.Controls.ReturnType.Send:
                    base.Control.ImeOptions = Android.Views.InputMethods.ImeAction.Send;
                    base.Control.SetImeActionLabel("Send", Android.Views.InputMethods.ImeAction.Send);
                    break;

                case VelraDor.Controls.ReturnType.Search:
                    base.Control.ImeOptions = Android.Views.InputMethods.ImeAction.Search;
                    base.Control.SetImeActionLabel("Search", Android.Views.InputMethods.ImeAction.Search);
                    break;

                // Any unlisted ReturnType falls back to Done.
                default:
                    base.Control.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
                    base.Control.SetImeActionLabel("Done", Android.Views.InputMethods.ImeAction.Done);
                    break;
            }
        }
    }
}
