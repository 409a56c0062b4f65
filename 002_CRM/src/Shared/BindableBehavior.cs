using System;
using Xamarin.Forms;

namespace CRM.Shared
{
    /// <summary>
    /// A behavior whose bindings resolve against its view's view model, following the view's BindingContext.
    /// </summary>
    public class BindableBehavior<T> : Behavior<T> where T : BindableObject
    {
        protected T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            // The context is copied at attach, so bindings resolve before any change event fires.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
            // Clearing the context on detach stops the behavior keeping the old view model alive.
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            // AssociatedObject is set here because the handler is removed before it is cleared.
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
