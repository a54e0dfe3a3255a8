/*
 * Base for bool attached properties that animate a FrameworkElement when their value changes,
 * holding back the first animation until the element has loaded. The first update for an element
 * hides it, records it in mAlreadyLoaded as not yet loaded and waits for Loaded. Values set before
 * that go into mFirstLoadValue, and the load handler then animates once with firstLoad true. After
 * that, each changed value goes straight to DoAnimation, which subclasses override to choose the
 * actual animation.
 */
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using PackageAssistant.Animations;

namespace PackageAssistant.AttachedProperties
{
    public abstract class AnimateBaseProperty<Parent> : BaseAttachedProperty<Parent, bool>
        where Parent : BaseAttachedProperty<Parent, bool>, new()
    {
        public override void OnValueUpdated(DependencyObject sender, object value)
        {
            // Only framework elements can be animated
            if (!(sender is FrameworkElement element))
                return;

            // check whether this element has already been registered for loading
            var alreadyLoadedReference =
                mAlreadyLoaded.FirstOrDefault(f => f.Key.Target == sender);

            // get the value stored before the first load, if any
            var firstLoadReference =
                mFirstLoadValue.FirstOrDefault(f => f.Key.Target == sender);

            // don't process if loaded before and no change since last load
            if ((bool)sender.GetValue(ValueProperty) == (bool)value &&
                alreadyLoadedReference.Key != null)
                return;

            // Elements are found by scanning for a WeakReference whose Target is the sender. The
            // dictionaries key on WeakReference objects, which compare by reference, so a fresh
            // WeakReference never matches an existing key.
            if (alreadyLoadedReference.Key == null)
            {
                // Sign up for notification when loaded
                var weakReference = new System.WeakReference(sender);
                mAlreadyLoaded[weakReference] = false;

                // hide until after load
                element.Visibility = Visibility.Hidden;

                // Declared as null first so the lambda can refer to itself and unsubscribe.
                System.Windows.RoutedEventHandler onLoaded = null;
                onLoaded = async (ss, ee) =>
                {
                    element.Loaded -= onLoaded;
                    // Awaiting here lets values set right after Loaded reach mFirstLoadValue
                    // before it is read below.
                    await System.Threading.Tasks.Task.Delay(5);

                    firstLoadReference = mFirstLoadValue.FirstOrDefault(f => f.Key.Target == sender);
                    // Prefers a value stored while waiting: if true is set and then false before
                    // load, the element animates with false.
                    DoAnimation(element, firstLoadReference.Key != null ? firstLoadReference.Value : (bool)value, true);
                    mAlreadyLoaded[weakReference] = true;
                };
                element.Loaded += onLoaded;
            }
            else
            {
                // if the load has not finished yet, remember the value for it
                if (!alreadyLoadedReference.Value)
                {
                    mFirstLoadValue[firstLoadReference.Key ?? new System.WeakReference(sender)] = (bool)value;
                    return;
                }
                DoAnimation(element, (bool)value, false);
            }
        }

        /// <summary>
        /// Does nothing by default, so a subclass that does not override it shows no animation.
        /// </summary>
        protected virtual void DoAnimation(FrameworkElement element, bool value, bool firstLoad)
        {

        }

        /// <summary>
        /// Keeps track of elements that have already been loaded
        /// </summary>
        protected Dictionary<System.WeakReference, bool> mAlreadyLoaded =
            new Dictionary<System.WeakReference, bool>();

        /// <summary>
        /// Keeps track of the values set before the first load
        /// </summary>
        protected Dictionary<System.WeakReference, bool> mFirstLoadValue =
            new Dictionary<System.WeakReference, bool>();
    }
}
