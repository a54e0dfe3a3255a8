/*
 * Base for view models that expose a localized string source and raise change notifications. It
 * wraps the current dynamic localization in a WrapLocalizationDynamicObject, rebuilds that wrapper
 * whenever the app-wide ChangeLocalization event fires, and then notifies bindings on
 * Localization. All PropertyChanged raising is marshalled to the UI dispatcher.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using Plugin.Localization;
using App;

namespace PackageAssistant.ViewModels.Base
{
	public class TinyPackageAssistantBaseViewModel : INotifyPropertyChanged, IDisposable
	{
		[JsonIgnore]
		private WrapLocalizationDynamicObject _wrapLocalization;

		protected virtual void ChangeLocalization(Object obj, EventArgs args)
		{
			// The wrapper is rebuilt before the notification so bindings re-read the object for
			// the new language.
			SetWrapLocalization();
			OnPropertyChanged(nameof(Localization));
		}

		internal void SetWrapLocalization()
		{
			_wrapLocalization = new WrapLocalizationDynamicObject(CrossLocalization.Current.Dynamic);
		}

		public TinyPackageAssistantBaseViewModel()
		{
			SetWrapLocalization();
			// The static event keeps this instance reachable until Dispose removes the handler.
			PackageAssistantApp.ChangeLocalization += ChangeLocalization;
		}

		[JsonIgnore]
		public dynamic Localization => _wrapLocalization;

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RunOnUiThread(Action action)
		{
			// Invoke is synchronous, so the caller waits until the UI thread has raised the event.
			Application.Current.Dispatcher.Invoke(action);
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			RunOnUiThread(() => Volatile.Read(ref PropertyChanged)?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
		}

		protected void OnPropertyChanged(params string[] propertyNames)
		{
			RunOnUiThread(() =>
			{
				var handler = Volatile.Read(ref PropertyChanged);
				if (handler == null) return;
				foreach (var propertyName in propertyNames)
				{
					handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
				}
			});
		}

		public virtual void Dispose()
		{
			PackageAssistantApp.ChangeLocalization -= ChangeLocalization;
		}
	}
}
