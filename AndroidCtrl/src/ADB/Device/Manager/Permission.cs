namespace AndroidCtrl.ADB.Device.Manager
{
	/// <summary>
	/// A permission.
	/// </summary>
	public class Permission : IPermission
	{
		/// <summary>
		/// Initializes a new instance of the [Permission] class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="package">The package.</param>
		/// <param name="label">The label.</param>
		/// <param name="description">The description.</param>
		/// <param name="protectionlevel">The protection level.</param>
		public Permission(string name, string package, string label, string description, string protectionlevel)
		{
			Name = name;
			Package = package;
			Label = label;
			Description = description;
			ProtectionLevel = protectionlevel;
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns></returns>
		public string Name { get; }

		/// <summary>
		/// Gets the package.
		/// </summary>
		/// <returns></returns>
		public string Package { get; }

		/// <summary>
		/// Gets the label.
		/// </summary>
		/// <returns></returns>
		public string Label { get; }

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <returns></returns>
		public string Description { get; }

		/// <summary>
		/// Gets the protection level.
		/// </summary>
		/// <returns></returns>
		public string ProtectionLevel { get; }
	}
}
