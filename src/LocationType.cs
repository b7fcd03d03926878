/// <summary>
/// Enum added space for future expansions - e.g. when user position calculation algorithms (with minimization) are implemented
/// </summary>
public enum LocationType
{
    /// <summary>
    /// Initial is the first member, so it is the zero value a LocationType field holds until
    /// something assigns it.
    /// </summary>
    Initial,
    Response,
    Movement,
    UserSpecified
}
