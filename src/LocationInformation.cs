using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

/// <summary>
/// Entity holding the location information for a specific connection.
/// </summary>
public class LocationInformation
{
    /// <summary>
    /// Primary key ID member, unique for all database objects
    /// </summary>
    [Key]
    // Id field is unique, the database sets it automatically for every new entity.
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    /// <summary>
    /// Foreign key referencing the connection
    /// </summary>
    [ForeignKey("Connection")]
    public int ConnectionId { get; set; }

    /// <summary>
    /// Latitude coordinate
    /// </summary>
    public double Latitude { get; set; }

    /// <summary>
    /// Longitude coordinate
    /// </summary>
    public double Longitude { get; set; }

    /// <summary>
    /// Date of coordinate acquisition
    /// </summary>
    public DateTimeOffset AcquisitionTime { get; set; }

    /// <summary>
    /// Precision accuracy in meters
    /// </summary>
    public double AccuracyMeters { get; set; }

    /// <summary>
    /// Determines whether the location is estimated by means of the available WiFi network
    /// or determined by an accurate means albeit the power drain like GPS lock
    /// </summary>
    public LocationType LocationType { get; set; }
}
