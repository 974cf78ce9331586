/*
 * Tests QRCodeRepository on an in-memory SQLite database that each test instance opens and
 * disposes. Each call gets a new repository on a new context, so results come from the database
 * rather than from one context's tracked entities. Each test also gets new application and actor
 * ids.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.QRService.Business;
using GALREVAN.QRService.Entities;
using GALREVAN.QRService.Models;

namespace GALREVAN.QRService.Tests;

public sealed class QRCodeRepositoryTests : IDisposable
{
    private readonly Db _db = new();
    private readonly Guid _app = Guid.NewGuid();
    private readonly Guid _actor = Guid.NewGuid();

    public void Dispose() => _db.Dispose();

    private QRCodeRepository Repository() => new(_db.NewContext());

    private async Task<QREntity[]> Save(Guid applicationId, params QREntity[] codes)
        => (await Repository().SaveAsync(applicationId, codes, _actor)).ToArray();

    [Fact]
    public async Task CodesAreListedAndSearched()
    {
        var product = new RelatedObj { Id = Guid.NewGuid(), Type = "product" };
        // The three codes put text in the description, the labels, the related objects and the
        // metadata JSON, which the filters below search.
        await Save(_app,
            new QREntity { Code = "C1", Name = "apple", Description = "Red Fruit", IsActive = true, LabelsObjs = new() { "Fresh" } },
            new QREntity { Code = "C2", Name = "banana", RelatedObjs = new() { product } },
            new QREntity { Code = "C3", Name = "cherry", MetadataContentObjs = new { Origin = "Imported" } });
        // The same code saved under another application must not show up in _app's listings.
        await Save(Guid.NewGuid(), new QREntity { Code = "C1", Name = "apple" });

        async Task<string[]> Names(QRCodeQueryModel q) => (await Repository().GetAllAsync(_app, q)).Content.Select(x => x.Name).ToArray();
        Assert.Equal(new[] { "apple", "banana", "cherry" }, await Names(new()));
        Assert.Equal(new[] { "apple" }, await Names(new() { IsActive = true }));
        Assert.Equal(new[] { "banana", "cherry" }, await Names(new() { ListCodes = new() { "C2", "C3" } }));
        // Search terms are matched without regard to case, and a code matches on any one of them.
        // "fruit" hits apple's description "Red Fruit", and "IMPORTED" hits cherry's metadata
        // "Imported".
        Assert.Equal(new[] { "apple", "cherry" }, await Names(new() { ListTextSearch = new() { "fruit", "IMPORTED" } }));
        // With RelatedObject, a code matches only if every entry is found in its related objects.
        // The product's id with "product" finds banana; the same id with "order" finds nothing.
        Assert.Equal(new[] { "banana" }, await Names(new() { RelatedObject = new() { product.Id.ToString(), "product" } }));
        Assert.Empty(await Names(new() { RelatedObject = new() { product.Id.ToString(), "order" } }));
        // FullTextSearch also reads the labels: "fresh" finds apple by its label "Fresh".
        Assert.Equal(new[] { "apple" }, await Names(new() { FullTextSearch = "fresh" }));
        // "-Name" sorts descending; with no CurrentPage the first page of 2 is returned, cherry
        // then banana.
        Assert.Equal(new[] { "cherry", "banana" }, await Names(new() { Sort = "-Name", PageSize = 2 }));
        var page = await Repository().GetAllAsync(_app, new QRCodeQueryModel { PageSize = 2, CurrentPage = 2, Sort = "+Code" });
        // Sorted by Code ascending, page 2 of size 2 holds only C3, while TotalRecords still
        // counts all 3.
        Assert.Equal((3, "C3"), (page.TotalRecords, Assert.Single(page.Content).Code));
    }

    [Fact]
    public async Task CodesAreFoundAndDeleted()
    {
        Guid lot = Guid.NewGuid(), reference = Guid.NewGuid(), productTpm = Guid.NewGuid(), attribute = Guid.NewGuid();
        // A holds a lot id; B holds reference, product and attribute ids; C has no metadata.
        var codes = await Save(_app,
            new QREntity { Code = "A", MetadataContentObjs = new { LotId = lot } },
            new QREntity { Code = "B", MetadataContentObjs = new { ReferenceId = reference, ProductTpmId = productTpm, AttributeId = attribute } },
            new QREntity { Code = "C" });

        Assert.Equal("A", (await Repository().FindAsync(_app, codes[0].Id)).Code);
        // The right id under another application finds nothing.
        Assert.Null(await Repository().FindAsync(Guid.NewGuid(), codes[0].Id));
        Assert.Equal(codes[1].Id, (await Repository().FindByCodeAsync(_app, "B")).Id);
        // Codes with no match, such as "D", are left out without an error.
        Assert.Equal(new[] { "A", "C" }, (await Repository().FindByCodeAsync(_app, new[] { "A", "C", "D" })).Select(x => x.Code).Order());
        Assert.Equal(new[] { "B", "C" }, (await Repository().FindByIdsAsync(_app, new[] { codes[1].Id, codes[2].Id })).Select(x => x.Code).Order());
        Assert.Equal("A", (await Repository().FindByLotIdAsync(_app, lot)).Code);
        Assert.Equal("B", (await Repository().FindQRcodeAsync(_app, reference, productTpm, attribute)).Code);
        Assert.Null(await Repository().FindQRcodeAsync(_app, reference, productTpm, lot));

        Assert.Equal("A", (await Repository().DeleteAsync(_app, codes[0].Id)).Code);
        // A second delete of the same id throws ArgumentException with the message
        // "qrcodeValueNotFound".
        var error = await Assert.ThrowsAsync<ArgumentException>(() => Repository().DeleteAsync(_app, codes[0].Id));
        Assert.Equal("qrcodeValueNotFound", error.Message);
        // DeleteManyAsync skips the id already gone and returns only the id it deleted.
        Assert.Equal(new[] { codes[1].Id }, await Repository().DeleteManyAsync(_app, new[] { codes[0].Id, codes[1].Id }));
        Assert.Equal("C", Assert.Single((await Repository().GetAllAsync(_app, new QRCodeQueryModel())).Content).Code);
    }

    [Fact]
    public async Task SavingAKnownIdUpdatesTheCodeAndKeepsItsCreation()
    {
        // The id is given before the first save, and the code is still inserted.
        var created = (await Save(_app, new QREntity { Id = Guid.NewGuid(), Code = "A", Name = "old" })).Single();
        var editor = Guid.NewGuid();
        // Saving the same id again from a new context updates the row rather than adding one.
        await Repository().SaveAsync(_app, new[] { new QREntity { Id = created.Id, Code = "A", Name = "new", LabelsObjs = new() { "x" } } }, editor);

        var found = await Repository().FindAsync(_app, created.Id);
        // The update keeps the first CreatedOnDate and records the editor as LastModifiedByUserId.
        Assert.Equal(("new", created.CreatedOnDate, editor), (found.Name, found.CreatedOnDate, found.LastModifiedByUserId));
        Assert.Equal(new[] { "x" }, found.LabelsObjs);
    }
}
