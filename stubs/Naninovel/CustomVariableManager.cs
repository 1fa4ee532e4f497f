// Stand-in for Naninovel's custom variables: a store of named values read back as the asked type.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Naninovel
{
    public interface ICustomVariableManager
    {
        /// <summary>False when the variable is absent or its value does not convert to T.</summary>
        bool TryGetVariableValue<T>(string name, out T value);
        /// <summary>False when the name is empty.</summary>
        bool TrySetVariableValue<T>(string name, T value);
    }

    internal sealed class CustomVariableManager : ICustomVariableManager
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool TryGetVariableValue<T>(string name, out T value)
        {
            value = default;
            if (name == null || !values.TryGetValue(name, out var stored)) return false;
            if (stored is T typed) { value = typed; return true; }
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (stored == null) return !typeof(T).IsValueType || target != typeof(T);
            try
            {
                if (target == typeof(bool) && stored is string text)
                    value = (T)(object)bool.Parse(text.Trim());
                else
                    value = (T)Convert.ChangeType(stored, target, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }

        public bool TrySetVariableValue<T>(string name, T value)
        {
            if (string.IsNullOrEmpty(name)) return false;
            values[name] = value;
            return true;
        }

        internal void Clear() => values.Clear();
    }
}
