/*
 * Keeps an in-memory copy of the device's global, secure and system settings, and reads, writes
 * and deletes them through the device's settings shell command. The constructor fills all three
 * caches at once by listing each namespace. Refresh or RefreshAsync rebuild them later the same
 * way. Set and Delete change the matching cache first, then run the put or delete command, and
 * report success only when the command's result code is zero. Get reads the cache by default and
 * goes to the device only when asked. Every command runs through the root shell when UseSu is set
 * on the client.
 */
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Device.Settings
{
  /// <summary>
  /// Content provider for Android's settings database service.
  /// </summary>
  public class SettingsProvider : ContentProvider
  {
    /// <summary>
    /// Caches for the three namespaces, keyed by property name. They are concurrent dictionaries,
    /// so the sync and async methods and the refreshes can read and write them from several threads
    /// at once.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _global = new ConcurrentDictionary<string, string>();
    private readonly ConcurrentDictionary<string, string> _secure = new ConcurrentDictionary<string, string>();
    private readonly ConcurrentDictionary<string, string> _system = new ConcurrentDictionary<string, string>();

    /// <summary>
    /// Refresh runs during construction, so creating the provider sends three blocking list
    /// commands to the device before it returns.
    /// </summary>
    internal SettingsProvider(IADBClient adb) : base(adb) => Refresh();

    /// <summary>
    /// Execute the 'delete' command and delete the provided settings property.
    /// </summary>
    /// <param name="ns">Enum that indicates the namespace</param>
    /// <param name="property">Settings property name</param>
    /// <returns>True if the property was successfully deleted.</returns>
    public bool Delete(SettingsNamespace ns, string property)
    {
      // A null or empty name throws before any cache or device change happens.
      if (string.IsNullOrEmpty(property)) throw ExFactory.ArgumentNullOrEmpty(nameof(property), typeof(string));

      // The cached entry is removed first, and a missing key is ignored, so deleting an uncached
      // property still sends the command. An unsupported namespace throws here, before anything is
      // sent.
      switch (ns)
      {
        case SettingsNamespace.Global: _ = _global.TryRemove(property, out string _); break;
        case SettingsNamespace.Secure: _ = _secure.TryRemove(property, out string _); break;
        case SettingsNamespace.System: _ = _system.TryRemove(property, out string _); break;
        default: throw ExFactory.NotSupported("The provided namespace isn't supported!");
      }

      string command = $"settings delete {ns.GetEnumString()} {property.Quote()}";
      // UseSu selects the root shell instead of the plain shell. Any nonzero result code gives
      // false, but the cache entry stays removed.
      int res = _adb.UseSu ? _adb.Device.Su.ShellCmdHRes(command) : _adb.ShellCmdHRes(command);
      return res == 0;
    }

    /// <summary>
    /// [Async] Execute the 'delete' command and delete the provided settings property.
    /// </summary>
    /// <param name="ns">Enum that indicates the namespace</param>
    /// <param name="property">Settings property name</param>
    /// <returns>Asynchronous operation that if successful returns True.</returns>
    public async Task<bool> DeleteAsync(SettingsNamespace ns, string property)
    {
      if (string.IsNullOrEmpty(property)) throw ExFactory.ArgumentNullOrEmpty(nameof(property), typeof(string));

      // Same cache-then-command order as Delete. The awaits use ConfigureAwait(false), so the
      // method continues without returning to the caller's context.
      switch (ns)
      {
        case SettingsNamespace.Global: _ = _global.TryRemove(property, out string _); break;
        case SettingsNamespace.Secure: _ = _secure.TryRemove(property, out string _); break;
        case SettingsNamespace.System: _ = _system.TryRemove(property, out string _); break;
        default: throw ExFactory.NotSupported("The provided namespace isn't supported!");
      }

      string command = $"settings delete {ns.GetEnumString()} {property.Quote()}";
      int res = await (_adb.UseSu ? _adb.Device.Su.ShellCmdHResAsync(command) : _adb.ShellCmdHResAsync(command)).ConfigureAwait(false);
      return res == 0;
    }

    /// <summary>
    /// Executes the 'get' command.
    /// <para>Uses the stored values in the dictionaries.</para>
    /// </summary>
    /// <param name="ns">Enum that indicates the namespace</param>
    /// <param name="property">Settings property name</param>
    /// <returns>Settings property value.</returns>
    public string Get(SettingsNamespace ns, string property) => Get(ns, property, true);

    /// <summary>
    /// Executes the 'get' command.
    /// </summary>
    /// <param name="ns">Enum that indicates the namespace</param>
    /// <param name="property">Settings property name</param>
    /// <param name="dictionary">True to check the dictionaries.</param>
    /// <returns>Settings property value.</returns>
    public string Get(SettingsNamespace ns, string property, bool dictionary)
    {
      if (string.IsNullOrEmpty(property)) throw ExFactory.ArgumentNullOrEmpty(nameof(property), typeof(string));

      // With dictionary true, the answer comes only from the cache and nothing is sent to the
      // device. A property missing from the cache gives an empty string, and a change made on the
      // device since the last refresh is not seen.
      if (dictionary)
      {
        switch (ns)
        {
          case SettingsNamespace.Global: return _global.ContainsKey(property) ? _global[property] : string.Empty;
          case SettingsNamespace.Secure: return _secure.ContainsKey(property) ? _secure[property] : string.Empty;
          case SettingsNamespace.System: return _system.ContainsKey(property) ? _system[property] : string.Empty;
          default: throw ExFactory.NotSupported("The provided namespace isn't supported!");
        }
      }

      // Direct read: only the first output line is kept, and no output gives an empty string. The
      // result is not written back to the cache.
      string command = $"settings get {ns.GetEnumString()} {property.Quote()}";
      return (_adb.UseSu ? _adb.Device.Su.ShellCmd(command).FirstOrDefault() : _adb.ShellCmd(command).FirstOrDefault()) ?? string.Empty;
    }

    /// <summary>
    /// [Async]Executes the 'get' command.
    /// <para>Uses the stored values in the dictionaries.</para>
    /// </summary>
    /// <param name="ns">Enum that indicates the namespace</param>
    /// <param name="property">Settings property name</param>
    /// <returns>Asynchronous operation whose result is the settings property value.</returns>
    public Task<string> GetAsync(SettingsNamespace ns, string property) => GetAsync(ns, property, true);

    /// <summary>
    /// [Async]Executes the 'get' command.
    /// </summary>
    /// <param name="ns">Enum that indicates the namespace</param>
    /// <param name="property">Settings property name</param>
    /// <param name="dictionary">True to check the dictionaries.</param>
    /// <returns>Asynchronous operation whose result is the settings property value.</returns>
    public async Task<string> GetAsync(SettingsNamespace ns, string property, bool dictionary)
    {
      if (string.IsNullOrEmpty(property)) throw ExFactory.ArgumentNullOrEmpty(nameof(property), typeof(string));

      // Cache path identical to Get, so it completes synchronously without any device call.
      if (dictionary)
      {
        switch (ns)
        {
          case SettingsNamespace.Global: return _global.ContainsKey(property) ? _global[property] : string.Empty;
          case SettingsNamespace.Secure: return _secure.ContainsKey(property) ? _secure[property] : string.Empty;
          case SettingsNamespace.System: return _system.ContainsKey(property) ? _system[property] : string.Empty;
          default: throw ExFactory.NotSupported("The provided namespace isn't supported!");
        }
      }

      string command = $"settings get {ns.GetEnumString()} {property.Quote()}";
      return (await (_adb.UseSu ? _adb.Device.Su.ShellCmdAsync(command) : _adb.ShellCmdAsync(command)).ConfigureAwait(false)).FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// Executes the 'list' command and retrieves all the settings properties and values for provided namespace.
    /// </summary>
    /// <param name="ns">Enum that indicates the namespace</param>
    /// <returns>Result of the 'list' command.</returns>
    public IEnumerable<string> List(SettingsNamespace ns)
    {
      // Returns the raw output lines, one key=value per line, without parsing them.
      // RebuildDictionary does the parsing.
      string command = $"settings list {ns.GetEnumString()}";
      return _adb.UseSu ? _adb.Device.Su.ShellCmd(command) : _adb.ShellCmd(command);
    }

    /// <summary>
    /// [Async] Executes the 'list' command and retrieves all the settings properties and values for provided namespace.
    /// </summary>
    /// <param name="ns">Enum that indicates the namespace</param>
    /// <returns>Asynchronous operation whose result is the result of the 'list' command.</returns>
    public async Task<IEnumerable<string>> ListAsync(SettingsNamespace ns)
    {
      string command = $"settings list {ns.GetEnumString()}";
      return await (_adb.UseSu ? _adb.Device.Su.ShellCmdAsync(command) : _adb.ShellCmdAsync(command)).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets all the properties and values and caches results to dictionaries.
    /// </summary>
    public void Refresh()
    {
      // The namespaces are listed and rebuilt one after another. If one list returns an error
      // line, only that namespace's cache keeps its old content.
      RebuildDictionary(_global, List(SettingsNamespace.Global));
      RebuildDictionary(_secure, List(SettingsNamespace.Secure));
      RebuildDictionary(_system, List(SettingsNamespace.System));
    }

    /// <summary>
    /// [Async] Gets all the properties and values and caches results to dictionaries.
    /// </summary>
    /// <returns>Asynchronous operation.</returns>
    public async Task RefreshAsync()
    {
      // Each list is awaited before its cache is rebuilt, so at most one list command runs at a
      // time.
      RebuildDictionary(_global, await ListAsync(SettingsNamespace.Global).ConfigureAwait(false));
      RebuildDictionary(_secure, await ListAsync(SettingsNamespace.Secure).ConfigureAwait(false));
      RebuildDictionary(_system, await ListAsync(SettingsNamespace.System).ConfigureAwait(false));
    }

    /// <summary>
    /// Executes the 'set' command and sets the desired properties and value.
    /// </summary>
    /// <param name="ns">Enum that indicates the namespace</param>
    /// <param name="property">Settings property name</param>
    /// <param name="val">Settings property value</param>
    /// <returns>True if the value was properly set.</returns>
    public bool Set(SettingsNamespace ns, string property, string val)
    {
      // The name must be non-empty. The value must be non-null but may be an empty string.
      if (string.IsNullOrEmpty(property)) throw ExFactory.ArgumentNullOrEmpty(nameof(property), typeof(string));
      if (val == null) throw ExFactory.ArgumentNull(nameof(val), typeof(string));

      // The property is cached with val, added or replaced, before the command runs, whatever
      // result the command later returns.
      switch (ns)
      {
        case SettingsNamespace.Global: _global.AddOrUpdate(property, val, (k, v) => val); break;
        case SettingsNamespace.Secure: _secure.AddOrUpdate(property, val, (k, v) => val); break;
        case SettingsNamespace.System: _system.AddOrUpdate(property, val, (k, v) => val); break;
        default: throw ExFactory.NotSupported("The provided namespace isn't supported!");
      }

      // The put command carries both the name and the value, each passed through Quote. A result
      // code of zero gives true.
      string command = $"settings put {ns.GetEnumString()} {property.Quote()} {val.Quote()}";
      int res = _adb.UseSu ? _adb.Device.Su.ShellCmdHRes(command) : _adb.ShellCmdHRes(command);
      return res == 0;
    }

    /// <summary>
    /// [Async] Executes the 'set' command and sets the desired properties and value.
    /// </summary>
    /// <param name="ns">Enum that indicates the namespace</param>
    /// <param name="property">Settings property name</param>
    /// <param name="val">Settings property value</param>
    /// <returns>Asynchronous operation that if successful result is True.</returns>
    public async Task<bool> SetAsync(SettingsNamespace ns, string property, string val)
    {
      if (string.IsNullOrEmpty(property)) throw ExFactory.ArgumentNullOrEmpty(nameof(property), typeof(string));
      if (val == null) throw ExFactory.ArgumentNull(nameof(val), typeof(string));

      // Same validation and cache-then-command order as Set.
      switch (ns)
      {
        case SettingsNamespace.Global: _global.AddOrUpdate(property, val, (k, v) => val); break;
        case SettingsNamespace.Secure: _secure.AddOrUpdate(property, val, (k, v) => val); break;
        case SettingsNamespace.System: _system.AddOrUpdate(property, val, (k, v) => val); break;
        default: throw ExFactory.NotSupported("The provided namespace isn't supported!");
      }

      string command = $"settings put {ns.GetEnumString()} {property.Quote()} {val.Quote()}";
      int res = await (_adb.UseSu ? _adb.Device.Su.ShellCmdHResAsync(command) : _adb.ShellCmdHResAsync(command)).ConfigureAwait(false);
      return res == 0;
    }

    /// <summary>
    /// Replaces one cache's content with parsed list output, unless the output looks like an error.
    /// </summary>
    private static void RebuildDictionary(in ConcurrentDictionary<string, string> dictionary, IEnumerable<string> settingsList)
    {
      // The output is materialized once so it can be both tested and iterated without running the
      // enumeration twice.
      List<string> items = settingsList.ToList();
      // Only the first line is tested, case-insensitively, against shell error texts such as
      // permission denied or not found. On a match the method returns before Clear, so the
      // previous cache survives a failed list. Empty output passes this test and leaves the cache
      // empty.
      if (items.Any() && Regex.IsMatch(items.First(), @"(permission\s{1,}denied|operation\s{1,}not\s{1,}permitted|not\s{1,}found|no\s{1,}such\s{1,}file\s{1,}or\s{1,}directory|no\s{1,}process\s{1,}found)", RegexOptions.IgnoreCase))
        return;

      dictionary.Clear();

      foreach (string line in items)
        if (!string.IsNullOrEmpty(line))
        {
          // The lazy KEY group stops at the first '=' and VALUE takes the rest of the line. For
          // example, "a=b=c" gives key "a" and value "b=c", and "x=" stores an empty value.
          GroupCollection gc = Regex.Match(line, @"^(?<KEY>.*?)=(?<VALUE>.*?)$").Groups;
          // When a key appears twice, the update delegate returns the existing value, so the first
          // occurrence is kept.
          dictionary.AddOrUpdate(gc["KEY"].Value, gc["VALUE"].Value, (k, v) => v);
        }
    }
  }
}
