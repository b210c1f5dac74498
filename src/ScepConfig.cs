/*
 * Carries SCEP enrollment settings (service URI, challenge, certificate subject and enrollment
 * type) as required JSON data-contract members, built from values or copied from another instance.
 */
using System;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

[DataContract]
public class ScepConfig
{
    [DataMember(Name = "scepUri", IsRequired = true)]
    public string scepUri;
    [DataMember(Name = "scepChallenge", IsRequired = true)]
    public string scepChallenge;
    [DataMember(Name = "scepCertSubject", IsRequired = true)]
    public string scepCertSubject;
    [DataMember(Name = "enrollmentType", IsRequired = true)]
    public string enrollmentType;

    public ScepConfig(ScepConfig scepConfig)
    { 
        scepUri = scepConfig.scepUri;
        scepChallenge = scepConfig.scepChallenge;
        scepCertSubject = scepConfig.scepCertSubject;
        enrollmentType = scepConfig.enrollmentType;
    }
    /// <summary>
    /// Leaves enrollmentType null, so only the copy constructor or deserialization fills it.
    /// </summary>
    public ScepConfig(string Uri, string Challenge, string CertSubject)
    {
        scepUri = Uri;
        scepChallenge = Challenge;
        scepCertSubject = CertSubject;
    }
}
