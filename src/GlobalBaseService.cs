/*
 * Provides shared helpers for service classes. Errors and outgoing HTTP exchanges are written as
 * documents to two MongoDB collections in the database named by the settings. Alongside these sit
 * static helpers that normalise names for search, set PDF and Excel export options on DevExpress
 * reports, and build per-clinic report file paths under wwwroot.
 */
using AutoMapper;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using HealthyPlusModel;
using HealthyPlusMongoDBModel;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace HealthyPlusService
{
    public class GlobalBaseService
    {
        /// <summary>
        /// Injected context and mapper are stored as given and exposed to callers.
        /// </summary>
        public readonly HealthyPlusContext db;
        public readonly IMapper Mapper;
        public readonly IMongoCollection<ServiceErrorLog> serviceErrorLog;
        readonly IMongoCollection<HttpClientRequestLog> requestLog;
        /// <summary>
        /// Copied into every error log at the moment LogError runs, so callers set it beforehand.
        /// </summary>
        public string LogType;

        public GlobalBaseService(HealthyPlusContext context, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient)
        {
            db = context;
            Mapper = mapper;

            // Both collections come from the same database; each insert goes to its own named
            // collection.
            serviceErrorLog = mongoClient.GetDatabase(mongoDBSettings.DatabaseName).GetCollection<ServiceErrorLog>("ServiceErrorLog");
            requestLog = mongoClient.GetDatabase(mongoDBSettings.DatabaseName).GetCollection<HttpClientRequestLog>("HttpClientRequestLog");
        }

        public async Task LogError(Exception ex, string url, string clinicUserId, object model = null)
        {
            // Forwards with a null clinic id, so the stored ClinicId is empty.
            await LogError(ex, url, null, clinicUserId, model);
        }

        /// <summary>
        /// Each field reads ex through null-conditional access. InnerException and model are stored
        /// as JSON text rather than as objects.
        /// </summary>
        public async Task LogError(Exception ex, string url, int? clinicId, string clinicUserId, object model = null)
        {
            try
            {
                var log = new ServiceErrorLog
                {
                    Message = ex?.Message,
                    StackTrace = ex?.StackTrace,
                    URL = url,
                    Source = ex?.Source,
                    InnerException = JsonConvert.SerializeObject(ex?.InnerException),
                    ClinicId = clinicId,
                    UserId = clinicUserId,
                    Model = JsonConvert.SerializeObject(model),
                    ServiceErrorLogType = LogType,
                };
                await serviceErrorLog.InsertOneAsync(log);
            }
            catch
            {
                // If the insert fails, the caller receives the original exception instead of the
                // logging error.
                throw ex;
            }
        }
        public async Task RequestLog(string clinicUserId, string logTypeEnum, HttpResponseMessage response, string url, StringContent stringContent = null)
        {
            // The null argument resolves to the int? overload; a missing body is stored as an
            // empty string.
            await RequestLog(null, clinicUserId, logTypeEnum, response, url, stringContent == null ? "" : await stringContent.ReadAsStringAsync());
        }

        public async Task RequestLog(int clinicId, string clinicUserId, string logTypeEnum, HttpResponseMessage response, string url, StringContent stringContent)
        {
            // The int clinic id converts to int? and targets the string-content overload below.
            await RequestLog(clinicId, clinicUserId, logTypeEnum, response, url, stringContent == null ? "" : await stringContent.ReadAsStringAsync());

        }
        /// <summary>
        /// Reads response.StatusCode, so response must not be null; the whole response object is
        /// also stored on the log.
        /// </summary>
        public async Task RequestLog(int? clinicId, string clinicUserId, string logTypeEnum, HttpResponseMessage response, string url, string content)
        {
            var log = new HttpClientRequestLog
            {
                ClinicId = clinicId,
                UserId = clinicUserId,
                HttpClientRequestLogType = logTypeEnum,
                Response = response,
                Url = url,
                JsonContent = content,
                StatusCode = response.StatusCode
            };
            await requestLog.InsertOneAsync(log);
        }
        /// <summary>
        /// Builds a loose search key: lower-cases, removes spaces, folds several letter variants
        /// into one form, and strips diacritics and assorted punctuation. Both stored names and
        /// search terms must pass through it for matches to line up. Null or empty input yields
        /// null.
        /// </summary>
        public static string SearchName(string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;
            return str.ToLower().Replace(" ", "")
                .Replace("أ", "ا")
                .Replace("آ", "ا")
                .Replace("إ", "ا")
                .Replace("ة", "ه")

                .Replace("َ", "")
                .Replace("ً", "")
                .Replace("ُ", "")
                .Replace("ٌ", "")
                .Replace("‘", "")
                .Replace("×", "")
                .Replace("؛", "")
                .Replace("<", "")
                .Replace(">", "")
                .Replace("ِ", "")
                .Replace("ٍ", "")
                .Replace("]", "")
                .Replace("[", "")
                .Replace("،", "")
                .Replace("~", "")
                .Replace("ْ", "")
                .Replace("’", "")
                .Replace("ّ", "")
                .Replace("َّ", "")
                .Replace("ًّ", "")
                .Replace("ٰ", "");
        }
        public static void Pdf(XtraReport report)
        {
            // Changes the report's own export options in place, so it must run before the report
            // is exported.
            PdfExportOptions opt = report.ExportOptions.Pdf;
            opt.Compressed = true;
            opt.ImageQuality = PdfJpegImageQuality.Low;
            // Fonts are given as a semicolon-separated list.
            opt.NeverEmbeddedFonts = "Tahoma;Courier New";
        }
        public static void Excel(XtraReport report, string lang)
        {
            XlsxExportOptions opt = report.ExportOptions.Xlsx;
            opt.ExportMode = XlsxExportMode.SingleFile;
            opt.SheetName = "data";
            opt.TextExportMode = TextExportMode.Value;
            opt.ExportHyperlinks = true;
            opt.FitToPrintedPageHeight = true;
            opt.FitToPrintedPageWidth = true;
            opt.ShowGridLines = true;

            // Right-to-left is set only for an exact "ar"; any other value leaves the existing
            // setting untouched.
            if (lang == "ar")
            {
                opt.RightToLeftDocument = DefaultBoolean.True;
            }
        }
        public static string GetReportPath(int clinicId, string clinicUserId, string type, string extension)
        {
            // Files go to wwwroot/<clinicId>/<type> under the current directory, and the folder is
            // created on first use.
            string folderPath = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "wwwroot", clinicId.ToString(), type);
            if (!System.IO.Directory.Exists(folderPath))
                System.IO.Directory.CreateDirectory(folderPath);
            // The file name joins a culture-formatted UTC timestamp, the user id, and a random
            // number from 0 to 9999998. The random part separates files that the same user creates
            // within the same second.
            return folderPath + System.IO.Path.DirectorySeparatorChar + DateTime.UtcNow.ToString("dddd,dd-MMMM-yyyyTHH-mm-ss") + "." + clinicUserId + "." + new Random().Next(0, 9999999) + "." + extension;
        }

    }
}
