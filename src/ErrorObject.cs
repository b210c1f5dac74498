/*
 * Holds a service error description as five required string members that
 * DataContractJsonSerializer maps to and from JSON. An instance can be built from individual
 * values or copied from another one.
 */
using System;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

[DataContract]
public class ErrorObject
{
    /// <summary>
    /// IsRequired makes deserialization fail with a SerializationException when this member, or any
    /// other one, is missing from the JSON.
    /// </summary>
    [DataMember(Name = "type", IsRequired = true)]
    public string type;
    [DataMember(Name = "title", IsRequired = true)]
    public string title;
    [DataMember(Name = "details", IsRequired = true)]
    public string details;
    [DataMember(Name = "status", IsRequired = true)]
    public string status;
    [DataMember(Name = "correlationId", IsRequired = true)]
    public string correlationId;

    /// <summary>
    /// Copies each field's reference, and a null argument throws NullReferenceException at the
    /// first read.
    /// </summary>
    public ErrorObject(ErrorObject errorObject)
    {
        type = errorObject.type;
        title = errorObject.title;
        details = errorObject.details;
        status = errorObject.status;
        correlationId = errorObject.correlationId;
    }
    public ErrorObject(string Type, string Title, string Details, string Status, string CorrelationId)
    {
        type = Type;
        title = Title;
        details = Details;
        status = Status;
        correlationId = CorrelationId;
    }

}
