// Stand-in for MVVMBase.BaseViewModel (the library is served by no registry): a property bag
// keyed by the caller's name, change notices that follow [DependsOnProperty], and
// RunCommandAsync, which guards a command with a bool flag.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MVVMBase
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object?> _values = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        protected T? GetValue<T>([CallerMemberName] string propertyName = "")
        {
            lock (_values)
            {
                return _values.TryGetValue(propertyName, out object? value) && value is T typed ? typed : default;
            }
        }

        protected void SetValue<T>(T value, [CallerMemberName] string propertyName = "")
        {
            lock (_values)
            {
                if (_values.TryGetValue(propertyName, out object? old) && Equals(old, value)) return;
                _values[propertyName] = value;
            }
            OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            foreach (string name in WithDependents(propertyName))
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        protected void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (string name in propertyNames)
            {
                OnPropertyChanged(name);
            }
        }

        protected void OnPropertyChangedForAll() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));

        protected async Task RunCommandAsync(Expression<Func<bool>> flag, Func<Task> action)
        {
            var member = (MemberExpression)flag.Body;
            object? owner = member.Expression == null ? null : Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            if ((bool)GetMember(member.Member, owner)!) return;
            SetMember(member.Member, owner, true);
            try
            {
                await action();
            }
            finally
            {
                SetMember(member.Member, owner, false);
            }
        }

        private static object? GetMember(MemberInfo member, object? owner)
            => member is PropertyInfo property ? property.GetValue(owner) : ((FieldInfo)member).GetValue(owner);

        private static void SetMember(MemberInfo member, object? owner, bool value)
        {
            if (member is PropertyInfo property) property.SetValue(owner, value);
            else ((FieldInfo)member).SetValue(owner, value);
        }

        // The property itself, then every property that depends on it, directly or through another.
        private List<string> WithDependents(string propertyName)
        {
            var names = new List<string> { propertyName };
            PropertyInfo[] properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < names.Count; i++)
            {
                foreach (PropertyInfo property in properties)
                {
                    if (names.Contains(property.Name)) continue;
                    if (property.GetCustomAttributes<DependsOnPropertyAttribute>(true).Any(a => a.PropertyNames.Contains(names[i])))
                    {
                        names.Add(property.Name);
                    }
                }
            }
            return names;
        }
    }
}
