/*
 * Stores the personal details a caller entered, as a database entity with its own generated key
 * and a foreign key to the connection it belongs to.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

/// <summary>
/// Mirrors PersonalInformationDto field for field, apart from the Id and ConnectionId keys, which
/// the transfer object does not carry. PhoneNumbers is a plain list of strings.
/// </summary>
public class PersonalInformation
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
    /// Name of the person requesting an emergency call
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Street address of the person requesting an emergency call
    /// </summary>
    public string StreetAddress { get; set; }

    /// <summary>
    /// Postal code of the person requesting an emergency call
    /// </summary>
    public int PostalCode { get; set; }

    /// <summary>
    /// Place of the person requesting an emergency call
    /// </summary>
    public string Locality { get; set; }

    /// <summary>
    /// One or more phone numbers associated with the requesting person
    /// </summary>
    public List<string> PhoneNumbers { get; set; }
}
