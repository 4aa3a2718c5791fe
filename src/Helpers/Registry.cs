/*
 * Typed access to single registry values, plus the value locations the installer uses.
 * RegistryKey<T> reads and writes one value by full key path and name, and falls back to
 * default(T) on any read problem. RegistrySerializedProperty<T> wraps such a key in an observable
 * property. It loads the stored value at construction, and on each change it notifies listeners,
 * lets them substitute the value, and writes the result back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Win32;

namespace SylaRel.Helpers
{
    public class RegistryKey<T>
    {
        private readonly string keyPath, keyName;

        public RegistryKey(string _key, string _name)
        {
            keyPath = _key;
            keyName = _name;
        }

        public T? Get()
        {
            try
            {
                // A missing value is null, and ChangeType throws for a value type. The catch turns
                // that into default(T).
                // An enum is stored under its name, which ChangeType cannot convert back.
                object? stored = Registry.GetValue(keyPath, keyName, null);
                // A non-string stored value makes the cast throw, which the catch also turns into
                // default(T).
                object? val = typeof(T).IsEnum ? Enum.Parse(typeof(T), (string)stored!) : Convert.ChangeType(stored, typeof(T));
                if (val is T registryValue)
                    return registryValue;
            } catch {}
            return default(T);
        }

        public void Set(T value)
        {
            // Registry.SetValue creates the key if needed and picks the value kind from the
            // runtime type, so an int is stored as a DWORD and other types as text.
            Registry.SetValue(keyPath, keyName, value);
        }
    }
    
    public static class StarcraftRegistry
    {
        public const string RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Blizzard Entertainment\Starcraft\";
        public static readonly RegistryKey<string> Program       = new(RegKey, nameof(Program));
        public static readonly RegistryKey<string> InstallPath   = new(RegKey, nameof(InstallPath));
        public static readonly RegistryKey<string> StarEdit      = new(RegKey, nameof(StarEdit));
    }
    
    public static class CosmonarchyRegistry
    {
        public const string RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\The BeldaLix Club\Cosmonarchy\";
        public static readonly RegistryKey<string> RepoKind          = new(RegKey, nameof(RepoKind));
        /// <summary>
        /// Compared against the release asset id in CrownLink to decide whether the plugin is
        /// current.
        /// </summary>
        public static readonly RegistryKey<int>    CrownLinkAssetId  = new(RegKey, nameof(CrownLinkAssetId));
    }

    public partial class RegistrySerializedProperty<T> : ObservableObject
    {
        [ObservableProperty] private T? _value;
        private readonly RegistryKey<T> _registryKey;
        
        public class ValueChangedEventArgs(T? _oldValue, T? _newValue) : EventArgs
        {
            /// <summary>
            /// Writable field, so Changed handlers can replace the value being set.
            /// </summary>
            public T? OldValue = _oldValue;
            public T? NewValue = _newValue;
        }
        
        public delegate void ValueChangedCallback(ValueChangedEventArgs e);
        public event ValueChangedCallback? Changed;

        public RegistrySerializedProperty(RegistryKey<T> registryKey, T defaultValue)
        {
            _registryKey = registryKey;
            // Setting Value through the generated setter runs OnValueChanged when the loaded value
            // differs from default(T), which writes it straight back.
            Value = _registryKey.Get() ?? defaultValue;
        }

        /// <summary>
        /// Shorthand for a value under the Cosmonarchy key.
        /// </summary>
        public RegistrySerializedProperty(string name, T defaultValue) : this(new RegistryKey<T>(CosmonarchyRegistry.RegKey, name), defaultValue) { }

        /// <summary>
        /// Runs from the generated Value setter after a real change. When a handler replaces
        /// e.NewValue, the backing field is written directly so neither the setter nor this method
        /// runs again, and PropertyChanged is raised by hand. The final value is persisted either
        /// way.
        /// </summary>
        partial void OnValueChanged(T? oldValue, T? newValue)
        {
            ValueChangedEventArgs e = new(oldValue, newValue);
            Changed?.Invoke(e);
            if (!Object.Equals(newValue, e.NewValue))
            {
                _value = e.NewValue;
                OnPropertyChanged(nameof(Value));
            }
            _registryKey.Set(Value);
        }
    }
}
