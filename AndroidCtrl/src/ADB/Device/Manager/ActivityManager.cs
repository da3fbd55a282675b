using System.Threading.Tasks;
using AndroidCtrl.Internal;

namespace AndroidCtrl.ADB.Device.Manager
{
	/// <summary>
	/// The Activity manager (<c>am</c>).
	/// </summary>
	public sealed class ActivityManager
	{
		private readonly IADBClient _adb;

		/// <summary>
		/// Initializes a new instance of the <see cref="ActivityManager" /> class.
		/// </summary>
		/// <param name="adb">The ADB.</param>
		internal ActivityManager(IADBClient adb)
		{
			_adb = adb;
		}

		/// <summary>
		/// Sends a broadcast intent: <c>am broadcast &lt;flag&gt; &lt;intent&gt; &lt;extras&gt;</c>.
		/// </summary>
		/// <param name="intent">The intent, e.g. an action name.</param>
		/// <param name="flag">The flag naming what <paramref name="intent"/> is, e.g. <c>-a</c> for an action.</param>
		/// <param name="extras">Further arguments, passed to the shell as they are.</param>
		/// <returns><see langword="true"/> if <c>am</c> ended without error.</returns>
		/// <exception cref="ArgumentNullException">Exception if <paramref name="intent"/> is null or empty.</exception>
		public bool Broadcast(string intent, string? flag = null, string? extras = null)
		{
			return _adb.ShellCmdHRes(BuildBroadcast(intent, flag, extras)) == 0;
		}

		/// <inheritdoc cref="Broadcast"/>
		public async Task<bool> BroadcastAsync(string intent, string? flag = null, string? extras = null)
		{
			return await _adb.ShellCmdHResAsync(BuildBroadcast(intent, flag, extras)).ConfigureAwait(false) == 0;
		}

		private static string BuildBroadcast(string intent, string? flag, string? extras)
		{
			if (string.IsNullOrEmpty(intent))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(intent), typeof(string));
			}

			return string.Join(' ', new[] { "am broadcast", flag, intent, extras }.Where(s => !string.IsNullOrEmpty(s)));
		}
	}
}
