using System;

/// <summary>
/// Entity providing descriptor of a measurement instrument attached to the mobile device.
/// </summary>
public class MeasurementInstrument
{
    /// <summary>
    /// Type of device. Automatically has some associated properties, override if necessary.
    /// </summary>
    public MeasurementInstrumentType DeviceType { get; set; }

    /// <summary>
    /// Unique identifier of the concrete device, can be empty if not available.
    /// </summary>
    public string DeviceIdentifier { get; set; }

    /// <summary>
    /// Device description provided to aid the human operator.
    /// </summary>
    public string DeviceDescription { get; set; }

    /// <summary>
    /// Length of the data header in bytes (can be 0 if no header). When a header is available, it
    /// shall remain static during the lifetime of the connection.
    /// </summary>
    public int DataHeaderLength { get; set; }

    /// <summary>
    /// Length of each data sample sent in bytes.
    /// </summary>
    public int DataSampleSize { get; set; }

    /// <summary>
    /// Number of packed channels in the data sample.
    /// </summary>
    public int DataSampleChannels { get; set; }

    /// <summary>
    /// Number of samples per second of the measurement instruments.
    /// </summary>
    public int DataSamplesPerSecond { get; set; }

    /// <summary>
    /// Required if a binary header is sent to inform the server whether the header gets repeated in
    /// every packet. Typically, this is false.
    /// </summary>
    public bool HeaderRepeatsOnEveryPacket { get; set; }
}
