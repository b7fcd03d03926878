/*
 * Stores one set of connection latency test results as a database entity, with its own identity
 * key and an int ConnectionId that links it to a Connection row.
 */
using VelsaRio.Model.Transfer;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

public class ConnectionLatencyInformation
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    [ForeignKey("Connection")]
    public int ConnectionId { get; set; }
    /// <summary>
    /// Round-trip times are kept as an array of milliseconds, while numberOfTests holds the test
    /// count separately.
    /// </summary>
    public long[] roundtripTimeMs { get; set; }
    public int uplinkTestPacketBytes { get; set; }
    public int downlinkTestPacketBytes { get; set; }
    public double uplinkSpeedEstimateMbPerSecond { get; set; }
    public double downlinkSpeedEstimateMbPerSecond { get; set; }
    public int numberOfTests { get; set; }
    public int smallTestPacketSizeBytes { get; set; }
    public int bigTestPacketSizeBytes { get; set; }
}
