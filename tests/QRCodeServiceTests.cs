/*
 * Checks QRCodeService end to end against a fresh store from the Db helper, a temporary file
 * folder and an error-recording logger. Each Service() call builds a new context, so every read
 * after a save goes through a separate context from the write. Images are read back from their
 * stored file address and decoded with ZXing, so the assertions cover the encoded content as well
 * as the stored URL.
 */
using GALREVAN.FileManagementService.Client;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.QRCoder;
using GALREVAN.QRService.Business;
using GALREVAN.QRService.Entities;
using GALREVAN.QRService.Models;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using ZXing;

namespace GALREVAN.QRService.Tests;

public sealed class QRCodeServiceTests : IDisposable
{
    private readonly Db _db = new();
    /// <summary>
    /// Directory.CreateTempSubdirectory() gives each test instance its own folder, so uploads from
    /// parallel test classes do not collide.
    /// </summary>
    private readonly string _files = Directory.CreateTempSubdirectory().FullName;
    private readonly Guid _app = Guid.NewGuid();
    private readonly Guid _actor = Guid.NewGuid();
    private readonly ErrorLog _log = new();

    public void Dispose()
    {
        _db.Dispose();
        // Recursive delete is needed because uploads create a subfolder per application.
        Directory.Delete(_files, true);
    }

    /// <summary>
    /// A null fileFolder falls back to the shared temp folder; a different path lets a test force
    /// the upload to fail.
    /// </summary>
    private QRCodeService Service(string fileFolder = null)
    {
        var context = _db.NewContext();
        return new QRCodeService(new QRCodeRepository(context), new QRCodeGeneratorService(),
            new FileManagementClient(fileFolder ?? _files), context, _log);
    }

    /// <summary>
    /// Returns null when no code is found, so a failed decode shows up as an assertion mismatch and
    /// not as an exception.
    /// </summary>
    private static string Scan(string imageUrl)
    {
        // LocalPath turns the stored file URI back into a disk path, which only works because the
        // client stores local file addresses.
        using var image = SKBitmap.Decode(new Uri(imageUrl).LocalPath);
        // Only the red channel is kept, one byte per pixel, which is the layout Gray8 expects.
        var gray = image.Pixels.Select(pixel => pixel.Red).ToArray();
        return new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(gray, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.Gray8))?.Text;
    }

    [Fact]
    public async Task SavedCodesGetTheirImagesStored()
    {
        var codes = (await Service().SaveAsync(_app, new[]
        {
            new QREntity { Code = "A", Name = "first", Content = "https://qr.example/a" },
            new QREntity { Code = "B", Content = "content of b" },
            new QREntity { Code = "C", Content = "c", ImageUrl = "https://files.example/c.png" },
        }, _actor, false)).ToArray();

        // With a Name, the file is named after it under the application's folder; code B below has
        // none and falls back to its Id in "N" format.
        Assert.EndsWith($"/{_app}/first.png", codes[0].ImageUrl);
        Assert.Equal("https://qr.example/a", Scan(codes[0].ImageUrl));
        Assert.EndsWith($"/{_app}/{codes[1].Id:N}.png", codes[1].ImageUrl);
        Assert.Equal(codes[1].ImageUrl, (await Service().FindAsync(_app, codes[1].Id)).ImageUrl);
        // An ImageUrl supplied by the caller is kept and no image is generated for that code.
        Assert.Equal("https://files.example/c.png", (await Service().FindAsync(_app, codes[2].Id)).ImageUrl);

        // Passing false for the extra flag of the single-entity overload saves the code without
        // generating an image.
        var unprepared = await Service().SaveAsync(_app, new QREntity { Code = "D", Content = "d" }, false, _actor, false);
        Assert.Null((await Service().FindAsync(_app, unprepared.Id)).ImageUrl);
    }

    [Fact]
    public async Task ObjectsAreRelatedToCodesByCodeAndById()
    {
        var codes = (await Service().SaveAsync(_app, new[] { new QREntity { Code = "A" }, new QREntity { Code = "B" } }, false, _actor, false)).ToArray();
        var product = new RelatedObj { Id = Guid.NewGuid(), Type = "product" };
        var order = new RelatedObj { Id = Guid.NewGuid(), Type = "order" };
        // "unknown" matches no code; the call must still succeed and relate the product to A
        // alone.
        await Service().RelateObjectToQrCode(_app, new[] { "A", "unknown" }, new List<RelatedObj> { product }, _actor);
        await Service().RelateObjectToQrCode(_app, new[] { codes[1].Id }, new List<RelatedObj> { order }, _actor);

        async Task<QREntity> RelatedTo(RelatedObj related)
            => Assert.Single((await Service().GetAllAsync(_app, new QRCodeQueryModel { RelatedObject = new() { related.Id.ToString() } })).Content);
        var a = await RelatedTo(product);
        // Relating an object leaves the code active.
        Assert.Equal(("A", true, product.Id), (a.Code, a.IsActive, Assert.Single(a.RelatedObjs).Id));
        Assert.Equal("B", (await RelatedTo(order)).Code);
    }

    [Fact]
    public async Task RebuildingAnApplicationGivesItsCodesTheViewingAddressAndNewImages()
    {
        var mine = await Service().SaveAsync(_app, new QREntity { Code = "A", Name = "a", Content = "old" }, _actor, false);
        // This code belongs to another application, so the rebuild below must leave its content
        // and image unchanged.
        var other = await Service().SaveAsync(Guid.NewGuid(), new QREntity { Code = "B", Name = "b", Content = "old" }, _actor, false);

        Assert.True(await Service().UpdateOldQr(_app, _actor, true));

        var rebuilt = await Service().FindAsync(_app, mine.Id);
        // Rebuilt content is the viewing address built from the code's own Id; the scan proves the
        // image was regenerated to match.
        Assert.Equal($"https://qr.example/viewqr/article?qrId={mine.Id}&m=detail", rebuilt.Content);
        Assert.Equal(rebuilt.Content, Scan(rebuilt.ImageUrl));
        var untouched = await Service().FindAsync(other.ApplicationId, other.Id);
        Assert.Equal(("old", "old"), (untouched.Content, Scan(untouched.ImageUrl)));
    }

    [Fact]
    public async Task AFailedUploadIsLoggedAndRaised()
    {
        // Using a file as the upload folder makes the upload throw.
        var notAFolder = Path.Combine(_files, "file");
        File.WriteAllText(notAFolder, "");

        var error = await Assert.ThrowsAsync<ArgumentException>(() => Service(notAFolder).SaveAsync(_app, new QREntity { Code = "A", Content = "a" }, _actor, false));

        // The raised message and the single Error-level log entry must be identical.
        Assert.Equal(error.Message, Assert.Single(_log.Errors));
        // The code itself is still stored, only without an image; a null result here would throw
        // NullReferenceException and not a clean assertion failure.
        Assert.Null((await Service().FindByCodeAsync(_app, "A")).ImageUrl);
    }

    private sealed class ErrorLog : ILogger<QRCodeService>
    {
        public List<string> Errors { get; } = new();

        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        /// <summary>
        /// Only Error-level entries are kept, formatted with the supplied formatter.
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (logLevel == LogLevel.Error)
            {
                Errors.Add(formatter(state, exception));
            }
        }
    }
}
