using System.Net;
using AndroidCtrl.ADB;

namespace AndroidCtrl
{
    /// <summary>
    ///     Provides general information about a specific device and the connection mechanism.
    /// </summary>
    [Serializable]
    public class DeviceInfo : IDeviceInfo, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        ///     Initialise a new <see cref="DeviceInfo" /> instance using the provided <paramref name="mode" />,
        ///     <paramref name="serial" /> and <paramref name="state" />.<br />
        ///     This constructor assumes a generic <see cref="Transport.USB" /> connection.
        /// </summary>
        /// <param name="mode">The current device mode (e.g. <see cref="DeviceMode.ADB" />).</param>
        /// <param name="serial">The device serial number as displayed in the OS.</param>
        /// <param name="state">The current device availability status (e.g. <see cref="DeviceState.IDLE" />).</param>
        public DeviceInfo(DeviceMode mode, string serial, DeviceState state)
        {
            Mode = mode;
            Port = -1;
            Serial = serial;
            State = state;
            Transport = Transport.USB;
            TransportID = -1;
        }

        /// <summary>
        ///     Initialise a new <see cref="DeviceInfo" /> instance using the provided <paramref name="mode" />,
        ///     <paramref name="serial" />, <paramref name="state" />, <paramref name="product" />,
        ///     <paramref name="model" />, <paramref name="device" />, <paramref name="transportID" />,
        ///     <paramref name="ip" /> and <paramref name="port" />.<br />
        ///     If a valid <paramref name="port" /> number is provided, the connection mechanism is assumed to be
        ///     <see cref="Transport.Local" />, otherwise a <see cref="Transport.USB" /> connection is used.
        /// </summary>
        /// <param name="mode">The current device mode (e.g. <see cref="DeviceMode.ADB" />).</param>
        /// <param name="serial">The device serial number as displayed in the OS.</param>
        /// <param name="state">The current device availability status (e.g. <see cref="DeviceState.IDLE" />).</param>
        /// <param name="product">The device product name.</param>
        /// <param name="model">The device variant name.</param>
        /// <param name="device">The unique device name.</param>
        /// <param name="transportID">The connection mechanism ID.</param>
        /// <param name="ip">The local IP address.</param>
        /// <param name="port">The local port number.</param>
        public DeviceInfo(DeviceMode mode, string serial, DeviceState state, string product, string model,
            string device, int transportID, IPAddress? ip = null, int port = -1)
        {
            Mode = mode;
            Serial = serial;
            State = state;
            Product = product;
            Model = model;
            Device = device;
            Transport = port > 0 ? Transport.Local : Transport.USB;
            TransportID = transportID;
            IP = ip;
            Port = port;
        }

        /// <summary>
        ///     Gets the unique device name.
        /// </summary>
        public string Device { get; }

        /// <summary>
        ///     Gets the local IP address.
        /// </summary>
        public IPAddress? IP { get; }

        /// <summary>
        ///     Gets the current device mode.
        /// </summary>
        public DeviceMode Mode { get; }

        /// <summary>
        ///     Gets the device variant name.
        /// </summary>
        public string Model { get; }

        /// <summary>
        ///     Gets the local port number.
        /// </summary>
        public int Port { get; }

        /// <summary>
        ///     Gets the device product name.
        /// </summary>
        public string Product { get; }

        /// <summary>
        ///     Gets the device serial number as displayed in the OS.
        /// </summary>
        public string Serial { get; }

        /// <summary>
        ///     Gets the device availability status.
        /// </summary>
        public DeviceState State { get; }

        /// <summary>
        ///     Gets the current connection mechanism.
        /// </summary>
        public Transport Transport { get; }

        /// <summary>
        ///     Gets the connection mechanism ID.
        /// </summary>
        public int TransportID { get; }

        /// <summary>
        ///     Serialisation constructor.
        /// </summary>
        protected DeviceInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info is null)
                throw Internal.ExFactory.ArgumentNull(nameof(info), typeof(System.Runtime.Serialization.SerializationInfo));

            Device = (string)info.GetValue(nameof(Device), typeof(string))!;

            if (IPAddress.TryParse((string)info.GetValue(nameof(IP), typeof(string))!, out var ip))
                IP = ip;
            else
                IP = null;

            Mode = (DeviceMode)info.GetValue(nameof(Mode), typeof(DeviceMode))!;
            Model = (string)info.GetValue(nameof(Model), typeof(string))!;
            Port = (int)info.GetValue(nameof(Port), typeof(int))!;
            Product = (string)info.GetValue(nameof(Product), typeof(string))!;
            Serial = (string)info.GetValue(nameof(Serial), typeof(string))!;
            State = (DeviceState)info.GetValue(nameof(State), typeof(DeviceState))!;
            Transport = (Transport)info.GetValue(nameof(Transport), typeof(Transport))!;
            TransportID = (int)info.GetValue(nameof(TransportID), typeof(int))!;
        }

        /// <summary>
        ///     Populates a <see cref="System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the target
        ///     object.
        /// </summary>
        /// <param name="info">An object to hold all of the data needed for serialization.</param>
        /// <param name="context">Describes the source and destination of a given serialized stream.</param>
        protected virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            if (info is null)
                throw Internal.ExFactory.ArgumentNull(nameof(info), typeof(System.Runtime.Serialization.SerializationInfo));

            info.AddValue(nameof(Device), Device, typeof(string));
            info.AddValue(nameof(IP), IP?.ToString(), typeof(string));
            info.AddValue(nameof(Mode), Mode, typeof(DeviceMode));
            info.AddValue(nameof(Model), Model, typeof(string));
            info.AddValue(nameof(Port), Port, typeof(int));
            info.AddValue(nameof(Product), Product, typeof(string));
            info.AddValue(nameof(Serial), Serial, typeof(string));
            info.AddValue(nameof(State), State, typeof(DeviceState));
            info.AddValue(nameof(Transport), Transport, typeof(Transport));
            info.AddValue(nameof(TransportID), TransportID, typeof(int));
        }

        /// <inheritdoc cref="GetObjectData(System.Runtime.Serialization.SerializationInfo, System.Runtime.Serialization.StreamingContext)" />
        void System.Runtime.Serialization.ISerializable.GetObjectData(
            System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info is null)
                throw Internal.ExFactory.ArgumentNull(nameof(info), typeof(System.Runtime.Serialization.SerializationInfo));

            GetObjectData(info, context);
        }
    }
}
