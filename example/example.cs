// Builds the real classes as a caller would and calls each job of GlobalBaseService once (see README).
#:project ../src/HealthyPlusService.csproj
#:property PublishAot=false
using AutoMapper;
using DevExpress.XtraReports.UI;
using HealthyPlusModel;
using HealthyPlusMongoDBModel;
using HealthyPlusService;
using Microsoft.EntityFrameworkCore;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Net.Http;

// The options name no database provider, so the context can be constructed and handed to the
// service, but any query through it would throw.
var context = new HealthyPlusContext(new DbContextOptionsBuilder<HealthyPlusContext>().Options);
// An empty configuration, so this mapper has no type maps.
var mapper = new MapperConfiguration(cfg => { }).CreateMapper();
var settings = new MongoDBSettings { DatabaseName = "HealthyPlus" };
// MongoClient connects lazily, so nothing is contacted until the first insert; the in-memory
// server in stubs/MongoServer.cs listens on this port by default.
var service = new GlobalBaseService(context, mapper, settings, new MongoClient("mongodb://127.0.0.1:27017")) { LogType = "Example" };

await service.LogError(new Exception("Visit not saved", new Exception("No patient")), "/visits", 1, "user-1", new { PatientId = 9 });
// FirstAsync throws if no record with this user id was stored.
Console.WriteLine("LogError: " + (await service.serviceErrorLog.Find(l => l.UserId == "user-1").FirstAsync()).ToJson());

// A new HttpResponseMessage has status 200 OK, and the StringContent body is what the log keeps as
// its JSON content.
await service.RequestLog(1, "user-1", "Sms", new HttpResponseMessage(), "/send", new StringContent("{\"to\":\"0100\"}"));
Console.WriteLine("RequestLog: stored");

Console.WriteLine("SearchName: " + GlobalBaseService.SearchName("أحمد آمنة فاطِمة"));

var report = new XtraReport();
GlobalBaseService.Pdf(report);
GlobalBaseService.Excel(report, "ar");
// StringEnumConverter prints enum members by name, such as Low or SingleFile, not as numbers.
Console.WriteLine("Pdf, Excel: " + JsonConvert.SerializeObject(report.ExportOptions, new StringEnumConverter()));

// Per the tests, this call also creates wwwroot/1/pdf under the current directory.
Console.WriteLine("GetReportPath: " + GlobalBaseService.GetReportPath(1, "user-1", "pdf", "pdf"));
