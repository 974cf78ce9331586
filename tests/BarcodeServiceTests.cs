/*
 * Tests BarcodeService.CreateMultipleBarcode by opening its output with PdfPig: how labels fall
 * into rows and pages, the barcode options, text colours and empty input. Every call gets one temp
 * folder holding Unicode/arial.ttf, built once for the class.
 */
using GALREVAN.QRService.Business;
using GALREVAN.QRService.Models;
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;

namespace GALREVAN.QRService.Tests;

public class BarcodeServiceTests
{
    // BarcodeService reads <folder>/Unicode/arial.ttf; DejaVu Sans stands in for Arial.
    private static readonly string FontFolder = MakeFontFolder();

    /// <summary>
    /// The folder is a new temp subdirectory, so the copy never meets an existing file; it needs
    /// the DejaVu fonts installed.
    /// </summary>
    private static string MakeFontFolder()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(folder, "Unicode"));
        File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", Path.Combine(folder, "Unicode/arial.ttf"));
        return folder;
    }

    /// <summary>
    /// The barcode is appended after the given items, so with no items it is BarcodeItems[0].
    /// </summary>
    private static BarcodeCreateRequestModel Label(string code, params BarcodeItem[] items)
    {
        var label = new BarcodeCreateRequestModel { BarcodeItems = items.ToList() };
        label.BarcodeItems.Add(new BarcodeItem { Type = "Barcode", Value = code });
        return label;
    }

    private static async Task<PdfDocument> Sheet(List<BarcodeCreateRequestModel> labels, int itemOnRow)
        => PdfDocument.Open((await new BarcodeService().CreateMultipleBarcode(labels, itemOnRow, FontFolder)).ToArray());

    [Fact]
    public async Task LabelsAreLaidOutFourOrFiveARow()
    {
        // There are 33 labels, each with a title, two texts, a line and its barcode.
        var labels = Enumerable.Range(1, 33).Select(i => Label($"N{i:D3}",
            new BarcodeItem { Type = "Title", Value = "Title" },
            new BarcodeItem { Type = "Text", Index = 2, Value = "Second" },
            new BarcodeItem { Type = "Text", Index = 3, Value = "Third" },
            new BarcodeItem { Type = "Line" })).ToList();

        var stream = await new BarcodeService().CreateMultipleBarcode(labels, 4, FontFolder);
        // One PDF in the stream, and no handle left open on the font file.
        Assert.Single(Regex.Matches(Encoding.Latin1.GetString(stream.ToArray()), "%%EOF"));
        // /proc/self/fd lists this process's open handles on Linux; none may still point at the
        // font file.
        Assert.DoesNotContain(Path.Combine(FontFolder, "Unicode/arial.ttf"), Directory.GetFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget));

        using var four = PdfDocument.Open(stream.ToArray());
        // At four to a row, 32 labels fill page 1, one barcode image each, so the 33rd label is
        // alone on page 2.
        Assert.Equal(2, four.NumberOfPages);
        Assert.Equal(32, four.GetPage(1).GetImages().Count());
        var last = four.GetPage(2);
        // The page text runs the title, both texts and the printed code together, with no spaces.
        Assert.Equal("TitleSecondThirdN033", last.Text);
        Assert.Single(last.GetImages());

        // At five to a row, 20 labels fit on one page.
        using var five = await Sheet(labels.Take(20).ToList(), 5);
        Assert.Equal(1, five.NumberOfPages);
    }

    [Fact]
    public async Task CodeOptionsChooseTheBarcodeTypeAndHideThePrintedCode()
    {
        var ean = Label("5901234123457");
        // 5901234123457 is a valid EAN-13. The option values are strings, so isShowCode is the
        // text "false".
        ean.BarcodeItems[0].Config = new() { ["barcodeType"] = "EAN13", ["isShowCode"] = "false" };

        using var sheet = await Sheet(new() { ean, Label("SHOWN") }, 4);

        // The page text is "SHOWN" alone, so the EAN code is drawn as bars but not printed, while
        // both barcode images are still there.
        Assert.Equal("SHOWN", sheet.GetPage(1).Text);
        Assert.Equal(2, sheet.GetPage(1).GetImages().Count());
    }

    [Fact]
    public async Task ARedThirdLineLeavesThePrintedCodeBlack()
    {
        var red = new Dictionary<string, object> { ["fontColor"] = "red" };
        using var sheet = await Sheet(new() { Label("CODE", new BarcodeItem { Type = "Text", Index = 3, Value = "third", Config = red }) }, 5);

        // Letters are split by case: the lowercase "third" must be red, and the uppercase letters
        // must be black. There are 4 of them, "CODE", the printed code.
        var colours = sheet.GetPage(1).Letters.ToLookup(letter => char.IsUpper(letter.Value[0]), letter => letter.Color.ToRGBValues());
        Assert.All(colours[false], rgb => Assert.Equal((1d, 0d, 0d), rgb));
        Assert.All(colours[true], rgb => Assert.Equal((0d, 0d, 0d), rgb));
        Assert.Equal(4, colours[true].Count());
    }

    [Fact]
    public async Task NoLabelsGiveAnEmptyStream()
    {
        // Both an empty list and null give a stream of length zero, not an empty PDF.
        Assert.Equal(0, (await new BarcodeService().CreateMultipleBarcode(new(), 4, FontFolder)).Length);
        Assert.Equal(0, (await new BarcodeService().CreateMultipleBarcode(null, 5, FontFolder)).Length);
    }
}
