namespace AndroidCtrl.ADB.Device.Manager
{
	/// <summary>
	/// An installed package, as listed by <c>pm list packages -f [-i]</c>.
	/// </summary>
	public class Package : IPackage
	{
		/// <summary>
		/// Initializes a new instance of the [Package] class.
		/// </summary>
		/// <param name="path">The path of the APK.</param>
		/// <param name="name">The package name.</param>
		/// <param name="installer">The installer, <see langword="null"/> if none.</param>
		public Package(string path, string name, string? installer)
		{
			Path = path;
			Name = name;
			Installer = installer;
		}

		/// <summary>
		/// Gets the installer.
		/// </summary>
		/// <returns></returns>
		public string? Installer { get; }

		/// <summary>
		/// Gets the path of the APK.
		/// </summary>
		/// <returns></returns>
		public string Path { get; }

		/// <summary>
		/// Gets the package name.
		/// </summary>
		/// <returns></returns>
		public string Name { get; }
	}
}
