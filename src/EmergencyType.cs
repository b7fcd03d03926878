using System;
using System.Web;

/// <summary>
/// Entity containing the emergency type for a particular connection.
/// </summary>
public class EmergencyType
{
    /// <summary>
    /// Type name of the emergency.
    /// </summary>
    public string TypeName { get; set; }
}
