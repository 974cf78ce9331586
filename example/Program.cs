// An example caller: it joins the real classes as the back end does, a fresh context for each
// job as a request scope would give, runs each job once and prints what came back.
// Usage: dotnet run --project example -- <output folder>
using GALREVAN.FileManagementService.Client;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.QRCoder;
using GALREVAN.QRService.Business;
using GALREVAN.QRService.DB;
using GALREVAN.QRService.Entities;
using GALREVAN.QRService.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

// Everything the run writes lands under this one folder: the SQLite file, uploaded images under
// "files", the copied font and labels.pdf. With no argument it is "example-output", relative to
// the working directory.
var output = Directory.CreateDirectory(args.Length > 0 ? args[0] : "example-output").FullName;
// Every context built from these options opens the same database file, so what one job saves, the
// next job reads.
var options = new DbContextOptionsBuilder<QRServiceDbContext>().UseSqlite($"Data Source={Path.Combine(output, "qrservice.db")}").Options;
using var loggerFactory = LoggerFactory.Create(logging => logging.AddConsole());
// Each run gets a new application id, and every job passes it, so rows left in the file by earlier
// runs never appear in this run's listings.
var app = Guid.NewGuid();
var actor = new RequestUser { UserId = Guid.NewGuid() };
using (var context = new QRServiceDbContext(options))
{
    // The schema is created once, before any job; EnsureCreated leaves an existing database file
    // as it is.
    context.Database.EnsureCreated();
}

// Each job gets its own context, disposed when the job ends, so nothing tracked carries from one
// job to the next. Within a job, the lot repository, the code repository and the service all share
// that context.
async Task Job(string name, Func<QrLotRepository, QRCodeService, Task> job)
{
    Console.WriteLine($"== {name}");
    using var context = new QRServiceDbContext(options);
    await job(new QrLotRepository(context), new QRCodeService(new QRCodeRepository(context), new QRCodeGeneratorService(),
        new FileManagementClient(Path.Combine(output, "files")), context, loggerFactory.CreateLogger<QRCodeService>()));
}
void Print(IEnumerable<QREntity> codes)
{
    foreach (var code in codes)
    {
        Console.WriteLine($"{code.Code}  {code.Content}  {code.ImageUrl}");
    }
}

// Later lambdas capture lot and codes, so the jobs must run in this order; lot stays null until
// the first job sets it.
QrLotEntity lot = null;
await Job("lot saved", async (lots, _) => Console.WriteLine((lot = await lots.SaveAsync(app, new QrLotEntity { Code = "LOT-1", Name = "First lot", IsPublish = true }, actor)).Id));
// Single throws unless exactly one published lot of this application exists, which holds only
// because the application id is new.
await Job("lots listed", async (lots, _) => Console.WriteLine((await lots.GetAllAsync(app, new QrLotQueryModel { IsPublish = true })).Content.Single().Name));
await Job("lot found", async (lots, _) => Console.WriteLine((await lots.FindAsync(app, lot.Id)).Code));

List<QREntity> codes = null;
// Three codes, QR-1 to QR-3, are saved with the default icon. Each code's metadata holds the lot's
// id, which is what "found by lot id" looks for. ToList keeps the saved codes for the label sheet
// and the deletes.
await Job("codes saved with their images", async (_, service) => Print(codes = (await service.SaveAsync(app, Enumerable.Range(1, 3).Select(i =>
    new QREntity { Code = $"QR-{i}", Name = $"qr-{i}", Content = $"https://qr.example/code/{i}", MetadataContentObjs = new { LotId = lot.Id } }), actor.UserId, true)).ToList()));
await Job("codes listed with a search term", async (_, service) => Print((await service.GetAllAsync(app, new QRCodeQueryModel { FullTextSearch = "qr-2" })).Content));
await Job("code found by code", async (_, service) => Print(new[] { await service.FindByCodeAsync(app, "QR-3") }));
await Job("code found by lot id", async (_, service) => Print(new[] { await service.FindByLotIdAsync(app, lot.Id) }));
var product = new RelatedObj { Id = Guid.NewGuid(), Type = "product" };
await Job("code related to a product, then found by it", async (_, service) =>
{
    // Only QR-1 is related to the product, so the listing below filters on the product's id and
    // should print that code alone.
    await service.RelateObjectToQrCode(app, new[] { "QR-1" }, new List<RelatedObj> { product }, actor.UserId);
    Print((await service.GetAllAsync(app, new QRCodeQueryModel { RelatedObject = new() { product.Id.ToString() } })).Content);
});
await Job("codes rebuilt", async (_, service) =>
{
    await service.UpdateOldQr(app, actor.UserId, true);
    Print((await service.GetAllAsync(app, new QRCodeQueryModel())).Content);
});

var fonts = Directory.CreateDirectory(Path.Combine(output, "fonts", "Unicode"));
// This path exists only where the DejaVu fonts are installed. The copy overwrites any earlier one,
// and the folder passed below is the parent of "Unicode".
File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", Path.Combine(fonts.FullName, "arial.ttf"), true);
var labels = codes.Select(code => new BarcodeCreateRequestModel
{
    BarcodeItems = new() { new() { Type = "Title", Value = code.Name }, new() { Type = "Barcode", Value = code.Code }, new() { Type = "Line" } }
}).ToList();
// Four labels to a row; each label is its code's name as a title, its code as a barcode, then a
// line.
using (var sheet = await new BarcodeService().CreateMultipleBarcode(labels, 4, fonts.Parent.FullName))
{
    File.WriteAllBytes(Path.Combine(output, "labels.pdf"), sheet.ToArray());
    Console.WriteLine($"== label sheet: {Path.Combine(output, "labels.pdf")}");
}

await Job("codes deleted", async (_, service) =>
{
    // The first code is deleted on its own and the other two together; DeleteManyAsync answers
    // with the deleted ids.
    Console.WriteLine((await service.DeleteAsync(app, codes[0].Id)).Code);
    Console.WriteLine(string.Join(", ", await service.DeleteManyAsync(app, codes.Skip(1).Select(code => code.Id))));
});
// The lot goes last, after the codes whose metadata point at it.
await Job("lot deleted", async (lots, _) => Console.WriteLine((await lots.DeleteAsync(app, lot.Id)).Name));
