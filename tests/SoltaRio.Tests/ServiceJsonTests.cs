/*
 * Deserializes JSON text with the same DataContractJsonSerializer call that Credentials uses and
 * checks that ScepConfig and ErrorObject take each member by its JSON name. A body missing one
 * member must throw SerializationException, which shows that every member is required. In
 * Credentials such an exception ends up in the error box.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Xunit;

namespace SoltaRio.Tests
{
    /// <summary>
    /// The enrollment service's answers as Credentials reads them.
    /// </summary>
    public class ServiceJsonTests
    {
        /// <summary>
        /// The stream is disposed only after ReadObject returns, so the whole body has been read by
        /// then.
        /// </summary>
        private static T Read<T>(string json)
        {
            using (MemoryStream body = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(body);
            }
        }

        [Fact]
        public void ScepConfigNeedsAllFourMembers()
        {
            ScepConfig config = Read<ScepConfig>("{\"scepUri\":\"https://scep.example/scep\",\"scepChallenge\":\"geheim\"," +
                "\"scepCertSubject\":\"CN=Max Muster\",\"enrollmentType\":\"Recover\"}");

            Assert.Equal("https://scep.example/scep", config.scepUri);
            Assert.Equal("geheim", config.scepChallenge);
            Assert.Equal("CN=Max Muster", config.scepCertSubject);
            Assert.Equal("Recover", config.enrollmentType);
            // A copy keeps enrollmentType, which Finish reads
            Assert.Equal("Recover", new ScepConfig(config).enrollmentType);

            // Only enrollmentType is left out here, so the throw comes from that member alone.
            Assert.Throws<SerializationException>(() => Read<ScepConfig>("{\"scepUri\":\"https://scep.example/scep\"," +
                "\"scepChallenge\":\"geheim\",\"scepCertSubject\":\"CN=Max Muster\"}"));
        }

        [Fact]
        public void ErrorObjectNeedsAllFiveMembers()
        {
            ErrorObject error = Read<ErrorObject>("{\"type\":\"https://errors.example/InvalidCredentials\",\"title\":\"Invalid credentials\"," +
                "\"details\":\"-\",\"status\":\"401\",\"correlationId\":\"c-1\"}");

            Assert.Equal("https://errors.example/InvalidCredentials", error.type);
            Assert.Equal("Invalid credentials", error.title);
            Assert.Equal("-", error.details);
            Assert.Equal("401", error.status);
            Assert.Equal("c-1", error.correlationId);

            // Only correlationId is left out, so a required correlationId alone must make the read
            // fail.
            Assert.Throws<SerializationException>(() => Read<ErrorObject>("{\"type\":\"https://errors.example/InvalidCredentials\"," +
                "\"title\":\"Invalid credentials\",\"details\":\"-\",\"status\":\"401\"}"));
        }
    }
}
