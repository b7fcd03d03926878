/*
 * Represents one call center client: a persisted record of its connection identifier and
 * credentials, plus a callback channel and an inactive flag that live only at runtime and are not
 * mapped to the database. Connections built through the controller constructor start active and
 * can push updated connection lists, audio/video packets and measurement data over the callback
 * channel using the Begin/End asynchronous pattern. Each push is skipped once the connection is
 * inactive. Any exception, whether thrown when starting the send or when completing it, marks the
 * connection failed and reports it to the attached controller. Instances loaded by Entity
 * Framework start inactive, so nothing is ever pushed through them.
 */
using VelsaRio.Controllers;
using VelsaRio.Services;
using VelsaRio.Model.Transfer;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

/// <summary>
/// Entity tying together all data information and methods required to enable communication with a call center client.
/// Holds all information required to reestablish a connection, as well as establishing methods to push information
/// to a client if a persistent communication channel is created.
/// Enables calls of a stateless client on a stateful server.
/// </summary>
public class CallCenterConnection
{
    /// <summary>
    /// Id of the connection entity. Unique.
    /// </summary>
    [Key]
    // Id field is unique, the database sets it automatically for every new entity.
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    /// <summary>
    /// Connection identifier assigned by the server on registration.
    /// </summary>
    public string ConnectionGuid { get; set; }

    /// <summary>
    /// User name used by the call center client during the credentials exchange.
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    /// Password used by the call center client during the credentials exchange.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Callback channel of the call center client calls are pushed 
    /// </summary>
    [NotMapped]
    public IWcfCallCenterCallback ClientCallbackChannel { get; set; }

    /// <summary>
    /// Concurrent datasets and requests can fail for a client when an issue is raised.
    /// In that case, flag the connection as inactive for all further requests and automatically
    /// remove it if no new messages arrive.
    /// </summary>
    [NotMapped]
    public bool IsInactive { get; set; }

    /// <summary>
    /// Attached call center controller for controller communication
    /// </summary>
    private CallCenterController attachedController;

    /// <summary>
    /// Parameterless ctor to use with Entity Framework, because it does not support passing arguments in ctor.
    /// A loaded entity has no callback channel, so it is inactive.
    /// </summary>
    public CallCenterConnection()
    {
        // Entity Framework uses this constructor, so no controller is attached and no callback
        // channel is set; starting inactive makes every push method return without touching
        // either.
        IsInactive = true;
    }

    /// <summary>
    /// Creates a new connection object and attaches the required controller to it
    /// </summary>
    /// <param name="callCenterController">Controller instance</param>
    public CallCenterConnection(CallCenterController callCenterController)
    {
        // Active from the start; if a push runs before ClientCallbackChannel is assigned, the
        // resulting exception is caught and the connection is marked failed.
        IsInactive = false;
        // Kept so MarkFailed can report this connection's failure back to the controller that
        // created it.
        attachedController = callCenterController;
    }

    /// <summary>
    /// Get all updated connections as DTOs and push them to the client if it is still active
    /// and if the connection between server and client is usable.
    /// Catch any occuring exception and flag the connection as inactive.
    /// </summary>
    /// <param name="updatedConnections">List of updated connections to send to the call center client</param>
    public void PushUpdatedConnections(List<ConnectionDto> updatedConnections)
    {
        // Push changes to the call center client
        if (!this.IsInactive)
        {
            // The Begin call can throw before anything is sent, for example when the channel is
            // unset; the outer catch handles that case.
            try
            {
                // The lambda runs when the asynchronous send completes, and null is passed as the
                // state object because the callback needs none.
                ClientCallbackChannel.BeginActiveConnectionsUpdated(updatedConnections, aResult =>
                    {
                        try
                        {
                            // End finishes the asynchronous call and rethrows any error the send
                            // met, so failures that happen after Begin returned only surface here.
                            ClientCallbackChannel.EndActiveConnectionsUpdated(aResult);
                        }
                        catch (Exception)
                        {
                            // Failures reported at completion mark the connection failed the same
                            // way as failures at start.
                            this.MarkFailed();
                        }
                    }, null);
            }
            catch (Exception)
            {
                // After this, IsInactive is true, so later pushes to this client are skipped.
                this.MarkFailed();                
            }
        }
    }

    /// <summary>
    /// Push audio and video data to a call center client
    /// </summary>
    /// <param name="sourceGuid">Source client connection unique identifier</param>
    /// <param name="mediaInfo">Connection information particular to the audio or video track</param>
    /// <param name="mediaData">Binary data to send</param>
    public void PushAudioVideo(string sourceGuid, MediaInformationDto mediaInfo, byte[] mediaData)
    {
        // Same guard and error handling as PushUpdatedConnections; media packets are dropped
        // without notice while the connection is inactive.
        if (!this.IsInactive)
        {
            try
            {
                // The source connection identifier travels with the bytes so the client can tell
                // which mobile connection the media belongs to.
                ClientCallbackChannel.BeginAudioVideoReceived(sourceGuid, mediaInfo, mediaData, aResult =>
                    {
                        try
                        {
                            ClientCallbackChannel.EndAudioVideoReceived(aResult);
                        }
                        catch (Exception)
                        {
                            this.MarkFailed();
                        }
                    }, null);
            }
            catch (Exception)
            {
                this.MarkFailed();                
            }
        }
    }

    /// <summary>
    /// Push arbitrary measurement data to a call center client
    /// </summary>
    /// <param name="sourceGuid">Source client connection unique identifier</param>
    /// <param name="instrument">Measurement instrument descriptor</param>
    /// <param name="measurementData">Binary data to send</param>
    public void PushMeasurementData(string sourceGuid, MeasurementInstrumentDto instrument, byte[] measurementData)
    {
        if (!this.IsInactive)
        {
            try
            {
                // Measurement streams follow the same Begin/End pattern, with both the start and
                // the completion failures routed to MarkFailed.
                ClientCallbackChannel.BeginMeasurementDataReceived(sourceGuid, instrument, measurementData, aResult =>
                {
                    try
                    {
                        ClientCallbackChannel.EndMeasurementDataReceived(aResult);
                    }
                    catch (Exception)
                    {
                        this.MarkFailed();
                    }
                }, null);
            }
            catch (Exception)
            {
                this.MarkFailed();
            }
        }
    }

    /// <summary>
    /// Performs all required actions to mark the connection as inactive.
    /// </summary>
    private void MarkFailed()
    {
        // The flag is set before the controller is notified, so pushes started during or after the
        // notification see the connection as inactive.
        this.IsInactive = true;
        // The flag is not checked before this call, so if several pending pushes fail, the
        // controller is notified once per failure.
        attachedController.CallCenterClientConnectionFaulted(this);
    }
}
