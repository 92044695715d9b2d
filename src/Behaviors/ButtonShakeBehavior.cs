/*
 * Gives a Button a shake animation that a view model can trigger through a command. When attached,
 * the behavior remembers the button and listens to its BindingContextChanged event, copying the
 * button's context onto itself. Once that context is non-null, it builds a new Command around
 * ShakeIt and stores it in Shake. Shake is TwoWay, so a binding can carry the command back to the
 * view model. Running the command moves the button sideways in shrinking steps, and IsAnimating
 * keeps runs from overlapping.
 */
using System;
using System.Windows.Input;
using Velnobex.Services;
using Xamarin.Forms;

namespace Velnobex.Behaviors
{
    public class ButtonShakeBehavior : Behavior<Button>
    {
        private Button _buttonAsociate;
        /// <summary>
        /// Set while an animation runs; ShakeIt returns at once when it is true, so command calls
        /// made during a shake are dropped rather than queued.
        /// </summary>
        private bool _isAnimating;
        /// <summary>
        /// The default mode is TwoWay, so when the behavior assigns a command to Shake in code, a
        /// binding on Shake passes it on to the bound source property.
        /// </summary>
        public static readonly BindableProperty ShakeProperty = BindableProperty.Create("Shake", typeof(ICommand), typeof(Button), null, BindingMode.TwoWay);

        public ICommand Shake
        {
            get
            {
                return (ICommand)GetValue(ShakeProperty);
            }

            set
            {
                if (Equals(Shake, value))
                {
                    return;
                }
                SetValue(ShakeProperty, value);
                OnPropertyChanged(nameof(Shake));
            }
        }

        public Button ButtonAsociate
        {
            get
            {
                return _buttonAsociate;
            }

            private set
            {
                if (Equals(_buttonAsociate, value))
                {
                    return;
                }
                _buttonAsociate = value;
                OnPropertyChanged(nameof(ButtonAsociate));

            }
        }

        public bool IsAnimating
        {
            get { return _isAnimating; }
            set
            {
                if (_isAnimating == value) return;
                _isAnimating = value;
                OnPropertyChanged();
            }
        }


        protected override void OnAttachedTo(Button bindable)
        {
            base.OnAttachedTo(bindable);
            ButtonAsociate = bindable;
            bindable.BindingContextChanged += Bindable_BindingContextChanged;
        }

        protected override void OnDetachingFrom(Button bindable)
        {
            bindable.BindingContextChanged -= Bindable_BindingContextChanged;
            ButtonAsociate = null;
            base.OnDetachingFrom(bindable);
        }
        private void ShakeIt()
        {
            if (IsAnimating)
                return;

            IsAnimating = true;
            // The animation is posted to the main thread, so the command returns before the shake
            // has finished.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Offsets go -15, 15, -10, 10, -5, 5 at 50 ms each, about 300 ms in all,
                    // before snapping back to 0.
                    await ButtonAsociate.TranslateTo(-15, 0, 50);
                    await ButtonAsociate.TranslateTo(15, 0, 50);
                    await ButtonAsociate.TranslateTo(-10, 0, 50);
                    await ButtonAsociate.TranslateTo(10, 0, 50);
                    await ButtonAsociate.TranslateTo(-5, 0, 50);
                    await ButtonAsociate.TranslateTo(5, 0, 50);
                    ButtonAsociate.TranslationX = 0;
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Cleared in finally so that a failed animation still allows the next shake.
                    IsAnimating = false;
                }

            });
        }
        private void Bindable_BindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The button's context is copied here so that bindings on the behavior, such as Shake,
            // resolve against the same object as the button.
            BindingContext = ButtonAsociate.BindingContext;
            if (BindingContext == null)
                return;

            // A new Command is made on every non-null context change, replacing the one handed out
            // before.
            Shake = new Command(ShakeIt);
        }
    }
}
