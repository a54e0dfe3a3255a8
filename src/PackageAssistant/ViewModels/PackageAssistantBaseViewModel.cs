/*
 * Base view model that keeps a dynamic localization wrapper current and ties its own lifetime to a
 * window. The constructor builds the wrapper and subscribes to the application's localization
 * change event, and each change rebuilds the wrapper and raises a change for Localization.
 * Assigning Window moves the Closed handler to the new window. Closing that window removes the
 * handler and calls Dispose, which detaches from the localization event.
 */
using App;
using MVVMBase.Commands;
using Newtonsoft.Json;
using Plugin.Localization;
using System;
using System.Windows;

namespace PackageAssistant.ViewModels
{
    public class PackageAssistantBaseViewModel : MVVMBase.BaseViewModel, IDisposable
    {
        #region Private
        [JsonIgnore]
        private WrapLocalizationDynamicObject? _wrapLocalization;

        [JsonIgnore]
        private Window? _currentWindow;

        private void ChangeLocalization(object obj, EventArgs args)
        {
            SetWrapLocalization();

            // Localization returns the freshly built wrapper, so bindings pick up the new language
            // only after this notification names that property.
            OnPropertyChanged("Localization");
        }

        private void HandleCloseCurrentWindow(object? sender, EventArgs e)
        {
            // This handler is attached only by the Window setter, so _currentWindow is set
            // whenever it runs.
            _currentWindow!.Closed -= HandleCloseCurrentWindow;
            Dispose();
        }
        #endregion


        #region Internal
        internal void SetWrapLocalization()
            => _wrapLocalization = new WrapLocalizationDynamicObject(CrossLocalization.Current.Dynamic);

        internal void RaiseAllPropertyChanged()
            => OnPropertyChangedForAll();
        #endregion


        #region Protected
        protected static void RunOnUiThread(Action action)
            => Application.Current.Dispatcher.Invoke(action);

        protected MessageBoxResult ShowErrorMessageBoxWith(string text, MessageBoxButton messageBoxButton)
        {
            // The dialog runs inside the dispatcher callback, so its result is captured in this
            // local; Dispatcher.Invoke blocks until the callback finishes, so the value is ready
            // when it is read below.
            MessageBoxResult? result = MessageBoxResult.None;

            RunOnUiThread(() =>
            {
                result = MessageBox.Show(text, Localization.Error, messageBoxButton, MessageBoxImage.Hand);
            });

            return result.Value;
        }
        #endregion


        #region Constructors
        public PackageAssistantBaseViewModel()
        {
            SetWrapLocalization();
            // The event is reached through the type name, so it is static and holds this instance
            // until Dispose unsubscribes.
            PackageAssistantApp.ChangeLocalization += ChangeLocalization;
        }

        public PackageAssistantBaseViewModel(Window window) : this()
        {
            Window = window;
        }
        #endregion

        #region Properties - Public
        [JsonIgnore]
        public string Title { get => GetValue<string>()!; set => SetValue(value); }

        [JsonIgnore]
        public virtual Window Window
        {
            get => _currentWindow!;
            set
            {
                if (_currentWindow != null)
                {
                    //If new current is set, remove event handler from current _currentWindow
                    _currentWindow.Closed -= HandleCloseCurrentWindow;
                }

                _currentWindow = value;
                _currentWindow.Closed += HandleCloseCurrentWindow;
            }
        }

        [JsonIgnore]
        public dynamic Localization => _wrapLocalization!;
        #endregion

        #region Methods - Public
        public virtual void Dispose()
        {
            PackageAssistantApp.ChangeLocalization -= ChangeLocalization;
        }
        #endregion
    }
}
