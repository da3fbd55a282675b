namespace AndroidCtrl.ADB.Device.Manager
{
	/// <summary>
	/// Gives access to the device's managers.
	/// </summary>
	public sealed class Manager
	{
		private readonly IADBClient _adb;
		private ActivityManager? _activityManager;
		private PackageManager? _packageManager;

		private readonly object syncActivityManager = new();
		private readonly object syncPackageManager = new();

		/// <summary>
		/// Initializes a new instance of the <see cref="Manager" /> class.
		/// </summary>
		/// <param name="adb">The ADB.</param>
		internal Manager(IADBClient adb)
		{
			_adb = adb;
		}

		/// <summary>
		/// Get <see cref="ActivityManager"/>
		/// </summary>
		public ActivityManager ActivityManager
		{
			get
			{
				if (_activityManager == null)
					lock (syncActivityManager) return _activityManager ??= new ActivityManager(_adb);
				return _activityManager;
			}
		}

		/// <summary>
		/// Get <see cref="PackageManager"/>
		/// </summary>
		public PackageManager PackageManager
		{
			get
			{
				if (_packageManager == null)
					lock (syncPackageManager) return _packageManager ??= new PackageManager(_adb);
				return _packageManager;
			}
		}
	}
}
