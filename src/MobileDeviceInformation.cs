using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

/// <summary>
/// Entity containing mobile device information for a particular connection.
/// </summary>
public class MobileDeviceInformation
{
    /// <summary>
    /// Primary key ID member, unique for all database objects
    /// </summary>
    [Key]
    // Id field is unique, the database sets it automatically for every new entity.
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    /// <summary>
    /// Arrival time of the information
    /// </summary>
    public DateTime ArrivalTime { get; set; }

    /// <summary>
    /// Foreign key referencing the connection
    /// </summary>
    [ForeignKey("Connection")]
    public int ConnectionId { get; set; }

    /// <summary>
    /// Remaining charge of the mobile device's battery in percentage points
    /// </summary>
    public int RemainingChargePercent { get; set; }

    /// <summary>
    /// Estimated remaining time in minutes
    /// </summary>
    public int RemainingDischargeTime { get; set; }

    /// <summary>
    /// Cellular mobile operator's name. Check whether cellular access is enabled before requesting this,
    /// no information is available if cellular is deactivated.
    /// </summary>
    public string CellularMobileOperator { get; set; }

    /// <summary>
    /// Determines whether a network is available, neither WiFi nor cellular.
    /// </summary>
    public bool NetworkAvailable { get; set; }

    /// <summary>
    /// True if cellular access is enabled.
    /// </summary>
    public bool CellularEnabled { get; set; }

    /// <summary>
    /// True if cellular roaming is enabled.
    /// </summary>
    public bool RoamingEnabled { get; set; }

    /// <summary>
    /// True if WiFi is enabled.
    /// </summary>
    public bool WiFiEnabled { get; set; }
}
