namespace AndroidCtrl.ADB.Device.Logcat
{
	/// <summary>
	/// A log entry.
	/// </summary>
	public class LogEntry : ILogEntry
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LogEntry" /> class.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="name">The name.</param>
		/// <param name="pid">The process ID.</param>
		/// <param name="info">The info.</param>
		public LogEntry(string type, string name, string pid, string info)
			: this(type, name, pid, info, null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LogEntry" /> class.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="name">The name.</param>
		/// <param name="pid">The process ID.</param>
		/// <param name="info">The info.</param>
		/// <param name="tid">The thread ID.</param>
		/// <param name="time">The time.</param>
		public LogEntry(string type, string name, string pid, string info, string? tid, string? time)
		{
			PID = pid;
			TID = tid;
			Time = time;
			Type = type;
			Name = name;
			Info = info;
		}

		/// <summary>
		/// Gets the info.
		/// </summary>
		/// <returns></returns>
		public string Info { get; }

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns></returns>
		public string Name { get; }

		/// <summary>
		/// Gets the PID.
		/// </summary>
		/// <returns></returns>
		public string PID { get; }

		/// <summary>
		/// Gets the TID.
		/// </summary>
		/// <returns></returns>
		public string? TID { get; }

		/// <summary>
		/// Gets the time.
		/// </summary>
		/// <returns></returns>
		public string? Time { get; }

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <returns></returns>
		public string Type { get; }
	}
}
