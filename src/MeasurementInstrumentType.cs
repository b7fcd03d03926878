/// <summary>
/// Enum added space for future expansions
/// </summary>
public enum MeasurementInstrumentType
{
    /// <summary>
    /// ECG is the only member and also the zero value, so an unset MeasurementInstrumentType reads
    /// as ECG.
    /// </summary>
    ECG
}
