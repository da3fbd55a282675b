using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace AndroidCtrl.ADB.Device
{
    /// <summary>
    /// A class that reads/writes and handle all android device build properties.
    /// </summary>
    public sealed class BuildProperties
    {
        private readonly IADBClient _adb;
        private readonly ConcurrentDictionary<string, string> _props = new();

        internal BuildProperties(IADBClient adb)
        {
            _adb = adb;
            Refresh();
        }

        /// <summary>
        /// Get the value of the given property.
        /// </summary>
        /// <param name="property">the property to get.</param>
        /// <returns>The value of the given property.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public string Get(string property) => Get(property, true);

        /// <summary>
        /// Get the value of the given property.
        /// </summary>
        /// <param name="property">the property to get.</param>
        /// <param name="dictionary">get/set the property from/to dictionary or from/to android device.</param>
        /// <returns>The value of the given property.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public string Get(string property, bool dictionary)
        {
            if (string.IsNullOrEmpty(property))
                throw ExFactory.ArgumentNullOrEmpty(nameof(property), typeof(string));

            if (dictionary)
            {
                if (!_props.ContainsKey(property))
                    return string.Empty;

                return _props[property];
            }
            else
            {
                var output = _adb.ShellCmd($"getprop {ToolBox.Quote(property, noEscape: false)}");

                if (output.Any())
                    return (output.First());

                return string.Empty;
            }
        }

        /// <summary>
        /// Get the value of the given property.
        /// </summary>
        /// <param name="property">the property to get.</param>
        /// <returns>The value of the given property.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public Task<string> GetAsync(string property) => GetAsync(property, true);

        /// <summary>
        /// Get the value of the given property.
        /// </summary>
        /// <param name="property">the property to get.</param>
        /// <param name="dictionary">get/set the property from/to dictionary or from/to android device.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<string> GetAsync(string property, bool dictionary, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(property))
                throw ExFactory.ArgumentNullOrEmpty(nameof(property), typeof(string));

            if (dictionary)
                return _props.ContainsKey(property) ? _props[property] : string.Empty;
            else
            {
                var output = await _adb.ShellCmdAsync($"getprop {ToolBox.Quote(property, noEscape: false)}", cancellationToken).ConfigureAwait(false);

                return output.FirstOrDefault() ?? string.Empty;
            }
        }

        /// <summary>
        /// Get a dictionary of available properties.
        /// </summary>
        public Dictionary<string, string> GetProperties => _props.ToDictionary(e => e.Key, e => e.Value);

        /// <summary>
        /// Load all android device properties to dictionary.
        /// </summary>
        public void Refresh()
        {
            var output = _adb.ShellCmd("getprop");
            if (output.Any() &&
                !Regex.IsMatch(output.ElementAt(0), @"(permission\s{1,}denied|operation\s{1,}not\s{1,}permitted|not\s{1,}found|no\s{1,}such\s{1,}file\s{1,}or\s{1,}directory|no\s{1,}process\s{1,}found)", RegexOptions.IgnoreCase))
            {
                _props.Clear();


                foreach (string line in output)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        var m = Regex.Match(line, @"^\[(?<KEY>.*?)\]:\s{1,}\[(?<VALUE>.*?)\]$");
                        _props.AddOrUpdate(m.Groups["KEY"].Value, m.Groups["VALUE"].Value, (k, v) => v);
                    }
                }
            }
        }

        /// <summary>
        /// Load all android device properties to dictionary.
        /// </summary>
        public async Task RefreshAsync()
        {

            var output = await _adb.ShellCmdAsync("getprop").ConfigureAwait(false);
            if (output.Any() &&
                !Regex.IsMatch(output.ElementAt(0), @"(permission\s{1,}denied|operation\s{1,}not\s{1,}permitted|not\s{1,}found|no\s{1,}such\s{1,}file\s{1,}or\s{1,}directory|no\s{1,}process\s{1,}found)", RegexOptions.IgnoreCase))
            {
                _props.Clear();


                foreach (string line in output)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        var m = Regex.Match(line, @"^\[(?<KEY>.*?)\]:\s{1,}\[(?<VALUE>.*?)\]$");
                        _props.AddOrUpdate(m.Groups["KEY"].Value, m.Groups["VALUE"].Value, (k, v) => v);
                    }
                }
            }
        }

        /// <summary>
        /// Set the value of the given property.
        /// </summary>
        /// <param name="property">the property to set.</param>
        /// <param name="val">the new value.</param>
        /// <returns>True if the given property has been successfully performed.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public bool Set(string property, string val)
        {
            if (string.IsNullOrEmpty(property))
                throw ExFactory.ArgumentNullOrEmpty(nameof(property), typeof(string));
            if (val is null)
                throw ExFactory.ArgumentNull(nameof(val), typeof(string));

            string cmd = $"setprop {ToolBox.Quote(property, noEscape: false)} {ToolBox.Quote(val, noEscape: false)}";

            if ((_adb.UseSu ? _adb.Device.Su.ShellCmdHRes(cmd) : _adb.ShellCmdHRes(cmd)) != 0)
                return false;

            _props.AddOrUpdate(property, val, (k, v) => val);
            return true;

        }

        /// <summary>
        /// Set the value of the given property.
        /// </summary>
        /// <param name="property">the property to set.</param>
        /// <param name="val">the new value.</param>
        /// <returns>True if the given property has been successfully performed.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<bool> SetAsync(string property, string val)
        {
            if (string.IsNullOrEmpty(property))
                throw ExFactory.ArgumentNullOrEmpty(nameof(property), typeof(string));
            if (val is null)
                throw ExFactory.ArgumentNull(nameof(val), typeof(string));

            string cmd = $"setprop {ToolBox.Quote(property, noEscape: false)} {ToolBox.Quote(val, noEscape: false)}";

            if (await (_adb.UseSu ? _adb.Device.Su.ShellCmdHResAsync(cmd) : _adb.ShellCmdHResAsync(cmd)).ConfigureAwait(false) != 0)
                return false;

            _props.AddOrUpdate(property, val, (k, v) => val);
            return true;
        }

    }
}
