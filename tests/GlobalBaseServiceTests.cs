using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using HealthyPlusMongoDBModel;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace HealthyPlusService.Tests
{
    public class GlobalBaseServiceTests
    {
        const string Server = "mongodb://127.0.0.1:27017";
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own database
        /// name.
        /// </summary>
        readonly MongoDBSettings settings = new MongoDBSettings { DatabaseName = "test" + Guid.NewGuid().ToString("N") };

        GlobalBaseService Service(string connectionString)
        {
            // LogType set here comes back as ServiceErrorLogType "Api" in the stored error record.
            return new GlobalBaseService(null, null, settings, new MongoClient(connectionString)) { LogType = "Api" };
        }

        [Fact]
        public async Task LogErrorStoresTheRecord()
        {
            var service = Service(Server);
            // The test expects the model serialized as JSON, giving {"Id":2}, and the inner
            // exception as JSON containing its Message "bad id".
            await service.LogError(new Exception("boom", new Exception("bad id")), "/visits", 7, "user-1", new { Id = 2 });
            // SingleAsync fails on zero or several matches, which the per-test database rules out.
            var log = await service.serviceErrorLog.Find(l => l.UserId == "user-1").SingleAsync();
            Assert.Equal(("boom", "/visits", 7, "{\"Id\":2}", "Api"), (log.Message, log.URL, log.ClinicId, log.Model, log.ServiceErrorLogType));
            Assert.Contains("\"Message\":\"bad id\"", log.InnerException);
        }

        [Fact]
        public async Task LogErrorThrowsTheCallersExceptionWhenTheInsertFails()
        {
            // Nothing listens on port 1, and the 200 ms server selection timeout makes the insert
            // fail quickly.
            var service = Service("mongodb://127.0.0.1:1/?serverSelectionTimeoutMS=200");
            var ex = new Exception("boom");
            // ThrowsAsync<Exception> needs the exact type Exception, so a driver timeout exception
            // escaping instead would fail the test, as would a new Exception that is not this same
            // object.
            Assert.Same(ex, await Assert.ThrowsAsync<Exception>(() => service.LogError(ex, "/visits", "user-1")));
        }

        [Fact]
        public async Task RequestLogStoresClinicContentAndStatus()
        {
            var service = Service(Server);
            // Without a clinic id or content, the record is expected to hold BsonNull and an empty
            // JSON string, as in "user-2 BsonNull '' 200".
            await service.RequestLog("user-2", "Sms", new HttpResponseMessage(), "/send");
            await service.RequestLog(3, "user-3", "Sms", new HttpResponseMessage(), "/send", new StringContent("{}"));
            // Read as raw BsonDocuments from the HttpClientRequestLog collection in the same
            // database, so stored field values can be checked directly.
            var logs = service.serviceErrorLog.Database.GetCollection<BsonDocument>("HttpClientRequestLog");
            var stored = (await logs.Find(new BsonDocument()).ToListAsync()).Select(l => $"{l["UserId"]} {l["ClinicId"]} '{l["JsonContent"]}' {l["StatusCode"]}");
            // The expected order is insertion order, and 200 is the default OK status of a new
            // HttpResponseMessage, stored as a number.
            Assert.Equal(new[] { "user-2 BsonNull '' 200", "user-3 3 '{}' 200" }, stored);
        }

        [Fact]
        public void SearchNameFoldsSpellingVariantsAndGivesNullForEmpty()
        {
            // "A li" becomes "ali" (lowercase, space removed); أحمد and إيمان lose the hamza on
            // the alif, آمنة loses the madda and ends in ه, and فاطِمة drops the kasra and ends in
            // ه.
            Assert.Equal("aliاحمدايمانامنهفاطمه", GlobalBaseService.SearchName("A li أحمد إيمان آمنة فاطِمة"));
            Assert.Null(GlobalBaseService.SearchName(""));
        }

        [Fact]
        public void PdfSetsSmallFileOptions()
        {
            var report = new XtraReport();
            GlobalBaseService.Pdf(report);
            var pdf = report.ExportOptions.Pdf;
            // Compression, low JPEG quality and never embedding these two fonts are what the test
            // expects to keep PDF files small.
            Assert.Equal((true, PdfJpegImageQuality.Low, "Tahoma;Courier New"), (pdf.Compressed, pdf.ImageQuality, pdf.NeverEmbeddedFonts));
        }

        [Fact]
        public void ExcelSetsOneSheetAndRightToLeftOnlyForArabic()
        {
            var arabic = new XtraReport();
            var english = new XtraReport();
            GlobalBaseService.Excel(arabic, "ar");
            GlobalBaseService.Excel(english, "en");
            var xlsx = arabic.ExportOptions.Xlsx;
            Assert.Equal((XlsxExportMode.SingleFile, "data", TextExportMode.Value), (xlsx.ExportMode, xlsx.SheetName, xlsx.TextExportMode));
            Assert.True(xlsx.ExportHyperlinks && xlsx.FitToPrintedPageHeight && xlsx.FitToPrintedPageWidth && xlsx.ShowGridLines);
            Assert.Equal(DefaultBoolean.True, xlsx.RightToLeftDocument);
            // Any language other than "ar" leaves RightToLeftDocument at its Default value.
            Assert.Equal(DefaultBoolean.Default, english.ExportOptions.Xlsx.RightToLeftDocument);
        }

        [Fact]
        public void GetReportPathLiesInTheClinicTypeFolder()
        {
            var path = GlobalBaseService.GetReportPath(5, "user-1", "pdf", "pdf");
            var folder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "5", "pdf");
            Assert.Equal(folder, Path.GetDirectoryName(path));
            Assert.True(Directory.Exists(folder));
            // The file name is expected to end with ".user-1.", a run of digits and ".pdf"; both
            // string arguments are "pdf", so the test cannot tell the folder part from the
            // extension.
            Assert.Matches(@"\.user-1\.\d+\.pdf$", path);
        }
    }
}
