using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;

namespace AndroidCtrl.ADB.Device.Dumpsys
{
    /// <summary>
    /// This is an implementation of <c>IBattery</c> interface
    /// </summary>
    /// <seealso cref="AndroidCtrl.ADB.Device.Dumpsys.IBattery"/>
    /// <seealso cref="System.Runtime.Serialization.ISerializable"/>
    [Serializable]
    public class Battery : IBattery, ISerializable
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Battery"/> class.
        /// </summary>
        /// <param name="ac">if set to <c>true</c> [ac].</param>
        /// <param name="usb">if set to <c>true</c> [usb].</param>
        /// <param name="wireless">if set to <c>true</c> [wireless].</param>
        /// <param name="status">The status.</param>
        /// <param name="health">The health.</param>
        /// <param name="present">if set to <c>true</c> [present].</param>
        /// <param name="level">The level.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="voltage">The voltage.</param>
        /// <param name="current">The current.</param>
        /// <param name="temperature">The temperature.</param>
        /// <param name="technology">The technology.</param>
        public Battery(string ac, string usb, string wireless, string status, string health, string present, string level, string scale, string voltage, string current, string temperature, string technology)
        {
            AC = ToolBox.ParseBool(ac);
            USB = ToolBox.ParseBool(usb);
            Wireless = ToolBox.ParseBool(wireless);
            Status = int.TryParse(status, out int res) ? res : 0;
            Health = int.TryParse(health, out res) ? res : 0;
            Present = ToolBox.ParseBool(present);
            Level = int.TryParse(level, out res) ? res : 0;
            Scale = int.TryParse(scale, out res) ? res : 0;
            Voltage = double.TryParse(voltage, out double dRes) ? dRes / 1000 : 0;
            Current = double.TryParse(current, out dRes) ? dRes / 1000 : 0;
            Temperature = int.TryParse(temperature, out res) ? res : 0;
            Technology = technology ?? string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Battery"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public Battery(IDictionary<string, string> data)
        {
            if (data != null)
            {
                AC = data.ContainsKey("ac powered") && ToolBox.ParseBool(data["ac powered"]);
                USB = data.ContainsKey("usb powered") && ToolBox.ParseBool(data["usb powered"]);
                Wireless = data.ContainsKey("wireless powered") && ToolBox.ParseBool(data["wireless powered"]);
                Status = (data.ContainsKey("status") && int.TryParse(data["status"], out int res)) ? res : 0;
                Health = (data.ContainsKey("health") && int.TryParse(data["health"], out res)) ? res : 0;
                Present = data.ContainsKey("present") && ToolBox.ParseBool(data["present"]);
                Level = (data.ContainsKey("level") && int.TryParse(data["level"], out res)) ? res : 0;
                Scale = (data.ContainsKey("scale") && int.TryParse(data["scale"], out res)) ? res : 0;
                Voltage = (data.ContainsKey("voltage") && double.TryParse(data["voltage"], out double dRes)) ? dRes / 1000 : 0;
                Current = (data.ContainsKey("current now") && double.TryParse(data["current now"], out dRes)) ? dRes / 1000 : 0;
                Temperature = (data.ContainsKey("temperature") && int.TryParse(data["temperature"], out res)) ? res : 0;
                Technology = data.ContainsKey("technology") ? data["technology"] : string.Empty;
            }
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// AC connected?
        /// </summary>
        /// <value><c>true</c> if ac; otherwise, <c>false</c>.</value>
        public bool AC { get; }

        /// <summary>
        /// USB connected?
        /// </summary>
        /// <value><c>true</c> if usb; otherwise, <c>false</c>.</value>
        public bool USB { get; }

        /// <summary>
        /// Wireless connected?
        /// </summary>
        /// <value><c>true</c> if wireless; otherwise, <c>false</c>.</value>
        public bool Wireless { get; }

        /// <summary>
        /// Statusses:
        ///  1 - Unknown
        ///  2 - Charging
        ///  3 - Discharging
        ///  4 - Not charging
        ///  5 - Full
        /// </summary>
        /// <value>The status.</value>
        public int Status { get; }

        /// <summary>
        /// Healthes:
        ///  1 - Unknown
        ///  2 - Good
        ///  3 - Overheat
        ///  4 - Dead
        ///  5 - Overvoltage
        ///  6 - Unspecified failure
        ///  7 - Cold
        /// </summary>
        /// <value>The health.</value>
        public int Health { get; }

        /// <summary>
        /// Present?
        /// </summary>
        /// <value><c>true</c> if present; otherwise, <c>false</c>.</value>
        public bool Present { get; }

        /// <summary>
        /// Battery level
        /// </summary>
        /// <value>The level.</value>
        public int Level { get; }

        /// <summary>
        /// Battery scale
        /// </summary>
        /// <value>The scale.</value>
        public int Scale { get; }

        /// <summary>
        /// Battery voltage
        /// </summary>
        /// <value>The voltage.</value>
        public double Voltage { get; }

        /// <summary>
        /// Battery current
        /// </summary>
        /// <value>The current.</value>
        public double Current { get; }

        /// <summary>
        /// Battery temperature
        /// </summary>
        /// <value>The temperature.</value>
        public int Temperature { get; }

        /// <summary>
        /// Battery technology
        /// </summary>
        /// <value>The technology.</value>
        public string Technology { get; }
        #endregion Properties

        #region ISerializable

        /// <summary>
        /// Initializes a new instance of the <see cref="Battery" /> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> object with the serialized data.</param>
        /// <param name="context">The context of the serialization event.</param>
        /// <exception cref="ArgumentNullException"></exception>
        protected Battery(SerializationInfo info, StreamingContext context)
        {
            if (info == null) { throw ExFactory.ArgumentNull(nameof(info), typeof(SerializationInfo)); }
            AC = (bool)info.GetValue(nameof(AC), typeof(bool));
            USB = (bool)info.GetValue(nameof(USB), typeof(bool));
            Wireless = (bool)info.GetValue(nameof(Wireless), typeof(bool));
            Status = (int)info.GetValue(nameof(Status), typeof(int));
            Health = (int)info.GetValue(nameof(Health), typeof(int));
            Present = (bool)info.GetValue(nameof(Present), typeof(bool));
            Level = (int)info.GetValue(nameof(Level), typeof(int));
            Scale = (int)info.GetValue(nameof(Scale), typeof(int));
            Voltage = (double)info.GetValue(nameof(Voltage), typeof(double));
            Current = (double)info.GetValue(nameof(Current), typeof(double));
            Temperature = (int)info.GetValue(nameof(Temperature), typeof(int));
            Technology = (string)info.GetValue(nameof(Technology), typeof(string));
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo" /> object with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> object to populate with data.</param>
        /// <param name="context">The destination (see <see cref="StreamingContext" />) for this serialization.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) { throw ExFactory.ArgumentNull(nameof(info), typeof(SerializationInfo)); }
            info.AddValue(nameof(AC), AC, typeof(bool));
            info.AddValue(nameof(USB), USB, typeof(bool));
            info.AddValue(nameof(Wireless), Wireless, typeof(bool));
            info.AddValue(nameof(Status), Status, typeof(int));
            info.AddValue(nameof(Health), Health, typeof(int));
            info.AddValue(nameof(Present), Present, typeof(bool));
            info.AddValue(nameof(Level), Level, typeof(int));
            info.AddValue(nameof(Scale), Scale, typeof(int));
            info.AddValue(nameof(Voltage), Voltage, typeof(double));
            info.AddValue(nameof(Current), Current, typeof(double));
            info.AddValue(nameof(Temperature), Temperature, typeof(int));
            info.AddValue(nameof(Technology), Technology, typeof(string));
        }
        #endregion ISerializable
    }
}
