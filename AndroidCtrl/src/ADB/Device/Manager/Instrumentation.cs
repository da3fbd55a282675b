namespace AndroidCtrl.ADB.Device.Manager
{
	/// <summary>
	/// An instrumentation, as listed by <c>pm list instrumentation -f</c>.
	/// </summary>
	public class Instrumentation : IInstrumentation
	{
		/// <summary>
		/// Initializes a new instance of the [Instrumentation] class.
		/// </summary>
		/// <param name="path">The path of the APK (may be empty).</param>
		/// <param name="activity">The instrumentation class.</param>
		/// <param name="package">The target package.</param>
		public Instrumentation(string path, string activity, string package)
		{
			Path = path;
			Activity = activity;
			Package = package;
		}

		/// <summary>
		/// Gets the path of the APK.
		/// </summary>
		/// <returns></returns>
		public string Path { get; }

		/// <summary>
		/// Gets the instrumentation class.
		/// </summary>
		/// <returns></returns>
		public string Activity { get; }

		/// <summary>
		/// Gets the target package.
		/// </summary>
		/// <returns></returns>
		public string Package { get; }
	}
}
