// Replacement for the client of the AWSSDK.Rekognition package (not served by the NuGet registry
// here): each call posts the service's JSON request, signed with AWS Signature Version 4 by
// AWSSDK.Core, and reads the JSON answer into the model. AWS_ENDPOINT_URL, when set, replaces the
// region's endpoint.
using System;
using System.IO;
using System.Net;
using System.Text;
using Amazon.Rekognition.Model;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using Amazon.Runtime.Internal.Auth;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.Rekognition
{
    /// <summary>
    /// Unlike the SDK's client, which derives from AmazonServiceClient and is disposable, this stub
    /// has no base class and implements no interface.
    /// </summary>
    public class AmazonRekognitionClient
    {
        private static readonly JsonSerializerSettings reglagesJson = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new FluxEnBase64() }
        };

        private readonly AWSCredentials identifiants;
        private readonly ConfigRekognition config;
        private readonly Uri adresse;

        public AmazonRekognitionClient(AWSCredentials credentials, RegionEndpoint region)
        {
            identifiants = credentials;
            config = new ConfigRekognition
            {
                RegionEndpoint = region,
                AuthenticationRegion = region.SystemName,
                AuthenticationServiceName = "rekognition"
            };
            string autreAdresse = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
            adresse = new Uri(string.IsNullOrEmpty(autreAdresse) ? "https://rekognition." + region.SystemName + ".amazonaws.com/" : autreAdresse);
        }

        public DetectModerationLabelsResponse DetectModerationLabels(DetectModerationLabelsRequest request)
        {
            return Appeler<DetectModerationLabelsResponse>("DetectModerationLabels", request);
        }

        public DetectFacesResponse DetectFaces(DetectFacesRequest request)
        {
            return Appeler<DetectFacesResponse>("DetectFaces", request);
        }

        public CompareFacesResponse CompareFaces(CompareFacesRequest request)
        {
            return Appeler<CompareFacesResponse>("CompareFaces", request);
        }

        /// <summary>
        /// Each call makes a single attempt: the SDK's client retries throttled requests and server
        /// errors, but this stub does not.
        /// </summary>
        private T Appeler<T>(string operation, AmazonRekognitionRequest requete)
        {
            var signee = new DefaultRequest(requete, "rekognition")
            {
                Endpoint = adresse,
                ResourcePath = "/",
                HttpMethod = "POST",
                Content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(requete, reglagesJson))
            };
            signee.Headers["Content-Type"] = "application/x-amz-json-1.1";
            signee.Headers["X-Amz-Target"] = "RekognitionService." + operation;
            new AWS4Signer().Sign(signee, config, null, identifiants.GetCredentials());

            // .NET Framework refuses Host, Content-Type and Content-Length in Headers: they go
            // through their own properties.
            var http = (HttpWebRequest)WebRequest.Create(adresse);
            http.Method = "POST";
            foreach (var entete in signee.Headers)
            {
                switch (entete.Key.ToLowerInvariant())
                {
                    case "host": http.Host = entete.Value; break;
                    case "content-type": http.ContentType = entete.Value; break;
                    default: http.Headers[entete.Key] = entete.Value; break;
                }
            }
            http.ContentLength = signee.Content.Length;
            using (Stream corps = http.GetRequestStream())
            {
                corps.Write(signee.Content, 0, signee.Content.Length);
            }

            try
            {
                using (var reponse = (HttpWebResponse)http.GetResponse())
                {
                    return JsonConvert.DeserializeObject<T>(Lire(reponse));
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse erreur)
            {
                string texte = Lire(erreur);
                JObject json = texte.TrimStart().StartsWith("{") ? JObject.Parse(texte) : new JObject();
                string type = (string)json["__type"] ?? "";
                string message = (string)(json["message"] ?? json["Message"]) ?? erreur.StatusDescription;
                // Every error answer becomes a plain AmazonServiceException, whereas the SDK
                // throws the service's own exception classes, such as InvalidParameterException,
                // which derive from AmazonRekognitionException.
                throw new AmazonServiceException(message, ex,
                    (int)erreur.StatusCode >= 500 ? ErrorType.Receiver : ErrorType.Sender,
                    type.Substring(type.IndexOf('#') + 1), erreur.Headers["x-amzn-RequestId"], erreur.StatusCode);
            }
        }

        private static string Lire(HttpWebResponse reponse)
        {
            using (var lecteur = new StreamReader(reponse.GetResponseStream(), Encoding.UTF8))
            {
                return lecteur.ReadToEnd();
            }
        }

        /// <summary>What the signer needs to know of the service.</summary>
        private class ConfigRekognition : ClientConfig
        {
            public override string RegionEndpointServiceName => "rekognition";
            public override string ServiceVersion => "2016-06-27";
            public override string UserAgent => "AWSSDK.Rekognition";
        }

        /// <summary>Writes an image's bytes as the service wants them: the whole stream in base64.</summary>
        private class FluxEnBase64 : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(MemoryStream).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(Convert.ToBase64String(((MemoryStream)value).ToArray()));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
