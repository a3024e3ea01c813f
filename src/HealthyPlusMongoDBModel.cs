/*
 * Settings and stored record shapes for MongoDB logging: MongoDBSettings names the database,
 * ServiceErrorLog holds one caught exception with its request context, and HttpClientRequestLog
 * one outgoing HTTP call with its response.
 */
using MongoDB.Bson;
using System.Net;
using System.Net.Http;

namespace HealthyPlusMongoDBModel
{
    public interface IMongoDatabaseSettings
    {
        string DatabaseName { get; }
    }

    public class MongoDBSettings : IMongoDatabaseSettings
    {
        public string DatabaseName { get; set; }
    }

    public class ServiceErrorLog
    {
        /// <summary>
        /// Left empty by the caller, so the driver generates the ObjectId on insert.
        /// </summary>
        public ObjectId Id { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string URL { get; set; }
        public string Source { get; set; }
        public string InnerException { get; set; }
        /// <summary>
        /// Nullable so that calls without a clinic store BsonNull, as the request-log test expects.
        /// </summary>
        public int? ClinicId { get; set; }
        public string UserId { get; set; }
        public string Model { get; set; }
        public string ServiceErrorLogType { get; set; }
    }

    public class HttpClientRequestLog
    {
        public ObjectId Id { get; set; }
        public int? ClinicId { get; set; }
        public string UserId { get; set; }
        public string HttpClientRequestLogType { get; set; }
        /// <summary>
        /// Stored with the whole response object, not only its status.
        /// </summary>
        public HttpResponseMessage Response { get; set; }
        public string Url { get; set; }
        public string JsonContent { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
